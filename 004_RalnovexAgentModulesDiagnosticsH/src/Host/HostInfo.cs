/*
 * Gathers host facts for the metrics handler: addresses and name from DNS, CPU load, drives, the
 * OS name, physical memory from a native call, per-process memory and service status. The CPU
 * counter is created and primed when the object is built and is released by Dispose. After
 * disposal, the CPU, volume, memory, process and service methods throw ObjectDisposedException.
 * The address, host-name and OS-name methods do not check.
 */
namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Host
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ralnovex.Agent.Modules.Diagnostics.Interop;
    using Ralnovex.Common.Utils.Adapters;
    using Ralnovex.Common.Utils.Adapters.IO;
    using Microsoft.VisualBasic.Devices;
    using System.Diagnostics;
    using System.Management;

    public sealed class HostInfo : IHostInfo, IDisposable
    {
        private readonly PerformanceCounter cpuCounter;
        private readonly DriveInfoFactory driveInfoFactory;
        private bool disposed;

        internal HostInfo()
        {
            this.cpuCounter = CreateCpuCounter();
            this.driveInfoFactory = new DriveInfoFactory();
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        public IEnumerable<System.Net.IPAddress> GetAddresses()
        {
            var hostName = System.Net.Dns.GetHostName();
            var host = System.Net.Dns.GetHostEntry(hostName);
            // This is an iterator, so the DNS lookup runs only when enumeration starts, not when
            // the method is called.
            foreach (var address in host.AddressList)
            {
                yield return address;
            }
        }

        public float GetCpuLoad()
        {
            this.CheckDisposed();
            // Each call returns the load since the previous NextValue call. The priming read at
            // construction keeps the first real call from returning zero.
            return this.cpuCounter.NextValue();
        }

        public string GetHostName()
        {
            return System.Net.Dns.GetHostName();
        }

        public IEnumerable<IDriveInfo> GetVolumes()
        {
            this.CheckDisposed();
            return this.driveInfoFactory.GetDrives();
        }

        public string GetWindowsVersion()
        {
            var info = new ComputerInfo();
            return info.OSFullName;
        }

        public bool TryGetPhysicalMemory(out ulong usedPhysicalMemory, out ulong totalPhysicalMemory)
        {
            this.CheckDisposed();

            // A null result means the native query failed; both outputs are then zero and false is
            // returned.
            var memoryStatusEx = SafeNativeMethods.GlobalMemoryStatusEx();
            
            if (memoryStatusEx == null)
            {
                usedPhysicalMemory = 0;
                totalPhysicalMemory = 0;
                return false;
            }

            var availPhysicalMemory = memoryStatusEx.ullAvailPhys;

            totalPhysicalMemory = memoryStatusEx.ullTotalPhys;
            // Used memory is total minus available. For example, 16 GiB total with 6 GiB available
            // reports 10 GiB used.
            usedPhysicalMemory = totalPhysicalMemory - availPhysicalMemory;

            return true;
        }

        public bool TryGetProcessMemory(string name, out long virtualMemorySize, out long workingSet)
        {
            this.CheckDisposed();

            var processes = Process.GetProcessesByName(name);
            if (processes.Length == 0)
            {
                virtualMemorySize = 0;
                workingSet = 0;
                return false;
            }

            // When several processes share the name, the one with the earliest start time is
            // reported.
            var process = processes
                .OrderBy(process1 => process1.StartTime)
                .First();

            virtualMemorySize = process.VirtualMemorySize64;
            workingSet = process.WorkingSet64;
            return true;
        }

        public System.ServiceProcess.ServiceControllerStatus? GetServiceState(string name)
        {
            this.CheckDisposed();

            // Reading Status on a service that does not exist throws InvalidOperationException,
            // which is returned as null.
            var service = new System.ServiceProcess.ServiceController(name);
            try
            {
                var status = service.Status;
                return status;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        private static PerformanceCounter CreateCpuCounter()
        {
            var counter = new PerformanceCounter()
            {
                CategoryName = "Processor",
                CounterName = "% Processor Time",
                InstanceName = "_Total",
            };

            // Discard the first value
            counter.NextValue();

            return counter;
        }

        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }
        }

        /// <summary>
        /// The disposed flag makes repeated Dispose calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.cpuCounter.Dispose();
                }

                this.disposed = true;
            }
        }
    }
}
