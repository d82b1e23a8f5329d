/*
 * Disposable handle on one module process, exposing its name, command line and behavior, with
 * Start and Stop controls.
 */
using System;
using Ralnovex.Agent.Framework.Configuration;
using Ralnovex.Agent.Framework.ServiceProcess;
using Ralnovex.Common.Utils;

namespace Ralnovex.Agent.Framework.Modules {
    interface IModuleProcess : IDisposable {
        ModuleName Name { get; }
        CommandLine CommandLine { get; }
        ModuleBehavior Behavior { get; }
        void Start();
        void Stop();
    }
}
