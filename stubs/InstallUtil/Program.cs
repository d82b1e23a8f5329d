// Stand-in for installutil (Mono's Installer.Install does not run the installers an installer
// holds, so Mono's installutil installs no service). Usage: mono InstallUtil.exe [/u] <assembly>.
// Runs every [RunInstaller(true)] installer of the assembly, and the installers it holds, in an
// AppDomain based in the assembly's folder, so that the stand-ins beside the program serve it.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;

namespace InstallUtil
{
    public sealed class Runner : MarshalByRefObject
    {
        public void Run(string path, bool uninstall)
        {
            var assembly = Assembly.LoadFrom(path);
            var types = assembly.GetTypes().Where(type => typeof(Installer).IsAssignableFrom(type)
                && type.GetCustomAttribute<RunInstallerAttribute>()?.RunInstaller == true);
            foreach (var type in types)
            {
                var installer = (Installer)Activator.CreateInstance(type);
                var context = new InstallContext();
                context.Parameters["assemblypath"] = path;
                foreach (var part in new[] { installer }.Concat(installer.Installers.Cast<Installer>()))
                {
                    part.Context = context;
                    if (uninstall)
                    {
                        part.Uninstall(new Hashtable());
                    }
                    else
                    {
                        part.Install(new Hashtable());
                    }
                }

                Console.WriteLine("{0} {1}", uninstall ? "Uninstalled" : "Installed", type.FullName);
            }
        }
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            var uninstall = args.Contains("/u");
            var path = args.LastOrDefault(arg => arg != "/u");
            if (path == null)
            {
                Console.Error.WriteLine("Usage: InstallUtil.exe [/u] <assembly>");
                return 2;
            }

            path = Path.GetFullPath(path);
            var domain = AppDomain.CreateDomain("install", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(path) });
            var runner = (Runner)domain.CreateInstanceFromAndUnwrap(typeof(Runner).Assembly.Location, typeof(Runner).FullName);
            runner.Run(path, uninstall);
            return 0;
        }
    }
}
