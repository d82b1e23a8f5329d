/*
 * Runs one controller's lifecycle. Start builds a discovery, a scheduler and a poller through the
 * abstract factory methods, and hands the same BlockingCollection of PollItem<T> to both the
 * scheduler and the poller. The scheduler's items are clones of either this controller or its
 * children of type T. When discovery completes, the controller updates its children and itself and
 * raises the device events and ConfigurationRequested. Samples from the poller are raised again as
 * SamplesCollected with this controller as sender. Start, Stop, Pause, Resume and Discover all
 * hold startLock, and the started and paused flags make repeated lifecycle calls do nothing.
 */
using System.Reflection;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Ralnovex.Driver.Discovery;
using Ralnovex.Driver.Samples;
using log4net;
using Newtonsoft.Json;

namespace Ralnovex.Driver
{
    /// <summary>
    ///     Provides top-level discovery and sampling of samples to/from child devices.
    /// </summary>
    public abstract class PollableController<T> : Device, IPollable, IController, IPollPeriod, IControllable, ISampleSource
        where T : class, IDevice
    {
        /// <summary>
        /// The logger is named after the declaring type, which is found by reflection when the type
        /// is initialized.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        protected static readonly TimeSpan defaultPollInterval = TimeSpan.FromMinutes(3.0);

        /// <summary>
        /// discovery, poller and scheduler stay null until Start runs. Stop disposes them but
        /// leaves the references set. Pause, Resume and Stop check started before they touch them.
        /// </summary>
        IDiscovery discovery;
        bool paused;
        IPoller poller;
        IScheduler<T> scheduler;
        bool started;
        /// <summary>
        /// Serializes the lifecycle methods and Discover, so one start or stop cannot interleave
        /// with another.
        /// </summary>
        readonly object startLock;

        protected PollableController()
        {
            startLock = new object();
            Watches = new WatchCollection();
        }

        /// <summary>
        /// Does the same setup as the parameterless constructor and passes id on to the Device
        /// base.
        /// </summary>
        protected PollableController(string id)
            : base(id)
        {
            startLock = new object();
            Watches = new WatchCollection();
        }

        /// <summary>
        ///     Gets the grouping of child devices.
        /// </summary>
        /// <value>
        ///     The grouping of child devices.
        /// </value>
        [JsonIgnore]
        public abstract DeviceGrouping ChildGrouping { get; }

        /// <summary>
        ///     Gets the watches that belong to this device.
        /// </summary>
        /// <value>
        ///     The watches that belong to this device.
        /// </value>
        [JsonIgnore]
        public WatchCollection Watches { get; }

        /// <summary>
        ///     Gets the sample poll interval.
        /// </summary>
        /// <returns>
        ///     The sample poll interval.
        /// </returns>
        public abstract TimeSpan GetPollInterval();

        /// <summary>
        ///     Occurs when the controller requests device configuration.
        /// </summary>
        public event EventHandler ConfigurationRequested;

        /// <summary>
        ///     Occurs when the controller collects samples from child devices.
        /// </summary>
        public event EventHandler<SamplesCollectedEventArgs> SamplesCollected;

        /// <summary>
        ///     Called when the device is starting.
        /// </summary>
        protected virtual void OnStarting()
        {
        }

        /// <summary>
        ///     Called when the device has stopped.
        /// </summary>
        protected virtual void OnStopped()
        {
        }

        /// <summary>
        /// Stops the scheduler and pauses discovery but leaves the poller running. Does nothing if
        /// the controller is not started or is already paused.
        /// </summary>
        void IControllable.Pause()
        {
            lock (startLock)
            {
                if (!started)
                    return;
                if (paused)
                    return;
                log.InfoFormat("Pausing '{0}'", Name);
                scheduler.Stop();
                discovery.Pause();
                paused = true;
                log.InfoFormat("Paused '{0}'", Name);
            }
        }

        void IControllable.Resume()
        {
            lock (startLock)
            {
                if (!started)
                    return;
                if (!paused)
                    return;
                log.InfoFormat("Resuming '{0}'", Name);
                // Rebuilds the scheduler items from the current state before the scheduler
                // restarts, so children that discovery found while paused get polled.
                AddSchedulerItems();
                scheduler.Start();
                discovery.Resume();
                paused = false;
                log.InfoFormat("Resumed '{0}'", Name);
            }
        }

        void IControllable.Start()
        {
            lock (startLock)
            {
                if (started)
                    return;
                log.InfoFormat("Starting '{0}'", Name);
                OnStarting();

                // instances
                discovery = CreateDiscovery();
                // The handler is attached before discovery.Start, so a completion raised while
                // discovery is starting still reaches this controller.
                discovery.DiscoveryCompleted += Discovery_DiscoveryCompleted;

                // The same queue goes to the scheduler and the poller and links the two.
                var queue = new BlockingCollection<PollItem<T>>();
                scheduler = CreateScheduler(queue);
                AddSchedulerItems();
                poller = CreatePoller(queue);

                // Samples are forwarded only when the poller also implements ISampleSource;
                // otherwise SamplesCollected never fires.
                if (poller is ISampleSource samples)
                    samples.SamplesCollected += OnSamplesCollected;

                // start
                discovery.Start();
                // The three parts start in this order. started becomes true only after all three
                // return, so an exception leaves the controller marked as not started.
                scheduler.Start();
                poller.Start();

                started = true;
                paused = false;
                log.InfoFormat("Started '{0}'", Name);
            }
        }

        /// <summary>
        /// An exception while stopping is only logged. The finally block still detaches the
        /// handlers, disposes all three parts, clears both flags and calls OnStopped. If
        /// discovery.Stop throws, the scheduler and the poller are disposed without being stopped.
        /// </summary>
        void IControllable.Stop()
        {
            lock (startLock)
            {
                if (!started)
                    return;
                log.InfoFormat("Stopping '{0}'", Name);
                try
                {
                    discovery.Stop();
                    scheduler.Stop();
                    poller.Stop();
                }
                catch (Exception e)
                {
                    log.InfoFormat("Error stopping '{0}':\n{1}", Name, e);
                }
                finally
                {
                    discovery.DiscoveryCompleted -= Discovery_DiscoveryCompleted;
                    if (poller is ISampleSource samples)
                        samples.SamplesCollected -= OnSamplesCollected;
                    discovery.Dispose();
                    scheduler.Dispose();
                    poller.Dispose();
                    started = false;
                    paused = false;
                    OnStopped();
                    log.InfoFormat("Stopped '{0}'", Name);
                }
            }
        }

        /// <summary>
        ///     Re-discovers a device's state.
        /// </summary>
        void IController.Discover()
        {
            // Runs under startLock so it cannot overlap Start or Stop.
            lock (startLock)
            {
                log.InfoFormat("ReDiscover '{0}'", Name);
                discovery.Discover();
                log.InfoFormat("Started '{0}'", Name);
            }
        }

        /// <summary>
        /// Clearing first means repeated calls from Start and Resume do not add duplicates. When
        /// the concrete controller type is T itself, the controller schedules a clone of itself;
        /// otherwise it schedules clones of its children of type T.
        /// </summary>
        void AddSchedulerItems()
        {
            scheduler.Items.Clear();
            if (typeof(T) == GetType())
            {
                var item = Clone.Device((T) (IDevice) this, true, true);
                scheduler.Items.Add(item);
            }
            else
            {
                var items = Clone.Device<T>(Children.OfType<T>().ToList(), true, true);
                scheduler.Items.AddRange(items);
            }
        }

        /// <summary>
        ///     Called when the controller should reconfigure itself.
        /// </summary>
        void OnConfigurationRequested()
        {
            ConfigurationRequested?.Invoke(this, EventArgs.Empty);
        }

        void OnSamplesCollected(object sender, SamplesCollectedEventArgs args)
        {
            SamplesCollected?.Invoke(this, args);
        }

        /// <summary>
        /// Materializes the three sequences once, then raises the added, deleted and updated events
        /// in that order, each only when its list is non-empty. Returns whatever Children.Update
        /// reports.
        /// </summary>
        bool UpdateChildren(DeviceCollection children)
        {
            var result = Children.Update(children, out var added, out var updated, out var removed);

            var addedChildren = added.ToList();
            var removedChildren = removed.ToList();
            var updatedChildren = updated.ToList();

            if (addedChildren.Count > 0)
                OnDevicesAdded(new DevicesAddedEventArgs(this, addedChildren));
            if (removedChildren.Count > 0)
                OnDevicesDeleted(new DevicesDeletedEventArgs(removedChildren));
            if (updatedChildren.Count > 0)
                OnDevicesUpdated(new DevicesUpdatedEventArgs(updatedChildren));

            return result;
        }

        /// <summary>
        /// A null model skips the child and self updates, but DevicesUpdated for this controller
        /// and ConfigurationRequested are still raised.
        /// </summary>
        void Discovery_DiscoveryCompleted(object sender, DiscoveryCompletedEventArgs e)
        {
            if (e.Model != null)
            {
                UpdateChildren(e.Model.Children);
                UpdateThis(e.Model);
            }

            OnDevicesUpdated(new DevicesUpdatedEventArgs(this));
            OnConfigurationRequested();
        }


        /// <summary>
        /// Any IController is compared through the base Device equality, and GetHashCode also
        /// defers to the base, so the two stay consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            return obj is IController other && Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        private bool Equals(IController other)
        {
            return base.Equals(other);
        }

        /// <summary>
        /// Each factory method is called once per Start, and Stop disposes the object it returns.
        /// </summary>
        protected abstract IDiscovery CreateDiscovery();
        protected abstract IPoller CreatePoller(BlockingCollection<PollItem<T>> queue);

        protected abstract IScheduler<T>
            CreateScheduler(BlockingCollection<PollItem<T>> queue);

        protected abstract bool UpdateThis(IDevice model);
    }
}
