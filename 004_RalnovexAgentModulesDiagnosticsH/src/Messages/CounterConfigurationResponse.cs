/*
 * Carries a list of counter configurations as a watch configuration response, handing it to the
 * generic base constructor.
 */
using System;
using System.Collections.Generic;
using Ralnovex.Agent.Framework.Modules.Messages;

namespace Ralnovex.Agent.Modules.Diagnostics.Messages
{
    [Serializable]
    public sealed class CounterConfigurationResponse : WatchConfigurationResponse<CounterConfiguration>
    {
        public CounterConfigurationResponse(IList<CounterConfiguration> configuration) : base(configuration)
        {
        }
    }
}
