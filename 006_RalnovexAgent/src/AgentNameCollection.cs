/*
 * A read-only list of AgentName values, with one shared empty instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace Ralnovex.Agent
{
    [Serializable]
    public sealed class AgentNameCollection : ReadOnlyCollection<AgentName>
    {
        private static readonly AgentNameCollection empty = new AgentNameCollection(new AgentName[0]);

        public static AgentNameCollection Empty
        {
            get { return empty; }
        }

        /// <summary>
        /// ReadOnlyCollection wraps the given list without copying it, so later changes to that
        /// list show through.
        /// </summary>
        public AgentNameCollection(IList<AgentName> list) : base(list) { }
    }
}
