/*
 * Builds a configuration response for an agent from the controller nodes in a configuration tree.
 * The constructors check the set of controller types and copy it once. GetConfiguration opens a
 * read session and an agent view. When the agent is primary, it collects the enabled controllers
 * of those types, oldest first, and hands the list to the subclass's Map. Any other agent reaches
 * Map with an empty list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Ralnovex.ConfigurationTree;
using Ralnovex.ConfigurationTree.Nodes;

namespace Ralnovex.Agent.Framework.Modules
{
    public abstract class ControllerConfigurationProvider<TRequest, TResponse> : IConfigurationProvider<TRequest, TResponse>
    {
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        readonly IEnumerable<ControllerType> controllerTypes;
        protected readonly IConfigTreeSessionFactory tree;

        protected ControllerConfigurationProvider(ControllerType controllerType, IConfigTreeSessionFactory tree)
            : this(new[] { controllerType }, tree)
        {
        }

        protected ControllerConfigurationProvider(IEnumerable<ControllerType> controllerTypes, IConfigTreeSessionFactory tree)
        {
            if (controllerTypes == null)
            {
                throw new ArgumentNullException("controllerTypes");
            }

            if (tree == null)
            {
                throw new ArgumentNullException("tree");
            }

            // Copying to a list enumerates the caller's sequence once, so the checks below and
            // every later filter see the same values. An empty sequence is accepted and then
            // matches no controller.
            List<ControllerType> controllerListCopy = controllerTypes.ToList();
            foreach (ControllerType controllerType in controllerListCopy)
            {
                // Enum.IsDefined rejects integers cast to ControllerType that have no named
                // member.
                if (!Enum.IsDefined(typeof(ControllerType), controllerType))
                {
                    throw new InvalidEnumArgumentException("controllerType", (int)controllerType, typeof(ControllerType));
                }
            }

            this.controllerTypes = controllerListCopy;
            this.tree = tree;
        }

        public log4net.ILog Log
        {
            get { return log; }
        }

        public virtual TResponse GetConfiguration(AgentName agent, TRequest request)
        {
            if (agent == null)
            {
                throw new ArgumentNullException("agent");
            }

            using (IConfigTreeSessionScope sessionScope = tree.BeginRead())
            using (var view = sessionScope.GetAgentView(agent.Name, "Poller"))
            {
                var controllers = new List<ControllerNode>();
                // A non-primary agent skips the tree walk entirely, so Map gets the empty list
                // created above rather than null.
                if (view.Agent.IsPrimaryAgent())
                {
                    // The Contains test runs per node against the copied list, and ordering by
                    // CreationDate gives Map a stable oldest-first sequence.
                    controllers = view.WalkAgentDefaults<ControllerNode>()
                        .Where(controller => controller.Enabled && controllerTypes.Contains(controller.Type))
                        .OrderBy(controller => controller.CreationDate)
                        .ToList();
                }

                // Map runs before the view and the session are disposed, so it can still read node
                // data through them.
                TResponse response = Map(agent, controllers);
                return response;
            }
        }

        protected abstract TResponse Map(AgentName agent, IEnumerable<ControllerNode> controllers);
    }
}
