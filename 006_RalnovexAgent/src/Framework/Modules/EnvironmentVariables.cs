/*
 * Constant names for agent and module environment variables. Each nested class pairs the bare Name
 * with a Variable form wrapped in percent signs.
 */
namespace Ralnovex.Agent.Framework.Modules {
    public static class EnvironmentVariables {
        public static class AgentName {
            public const string Name = "agentname";
            /// <summary>
            /// Concatenated at compile time, so for AgentName this is %agentname%. Changing Name
            /// changes both constants in every nested class built this way.
            /// </summary>
            public const string Variable = "%" + Name + "%";
        }

        public static class ModuleDataPath {
            public const string Name = "moduledatapath";
            public const string Variable = "%" + Name + "%";
        }

        public static class ModuleName {
            public const string Name = "modulename";
            public const string Variable = "%" + Name + "%";
        }

        public static class ModuleVersion {
            public const string Name = "moduleversion";
            public const string Variable = "%" + Name + "%";
        }

        public static class ModuleVersionDataPath {
            public const string Name = "moduleversiondatapath";
            public const string Variable = "%" + Name + "%";
        }
    }
}
