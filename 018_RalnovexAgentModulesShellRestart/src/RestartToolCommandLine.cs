/*
 * Holds the restart tool's command-line options, with each property reading and writing the
 * underlying CommandLine store under a key given by the constants below. Name, Version and Agent
 * are marked required, while Deletion is optional.
 */
using System.Configuration;

using Ralnovex.Common.Utils;

namespace Ralnovex.Agent.Modules.Shell.Restart;

[System.Diagnostics.DebuggerDisplay( "ModuleName: {ModuleName} ModuleVersion: {ModuleVersion} AgentName: {AgentName} BufferPath: {PollerBufferPath} CachePath: {PollerCachePath}" )]
internal class RestartToolCommandLine : CommandLine
{
    /// <summary>
    /// Each key is used both in the ConfigurationProperty attribute and in the indexer, so both
    /// places refer to the same constant.
    /// </summary>
    private const string KeyModuleName     = "Name";
    private const string KeyModuleVersion  = "Version";
    private const string KeyAgentName      = "Agent";
    private const string KeyDeletionPath = "Deletion";

    [ConfigurationProperty( KeyModuleName, IsRequired = true )]
    public string ModuleName
    {
        get => (string)base[KeyModuleName];
        set => base[KeyModuleName] = value;
    }

    [ConfigurationProperty( KeyModuleVersion, IsRequired = true )]
    public string ModuleVersion
    {
        // Kept as text here; Main parses it into a Version and exits with code 1 if that fails.
        get => (string)base[KeyModuleVersion];
        set => base[KeyModuleVersion] = value;
    }

    [ConfigurationProperty( KeyAgentName, IsRequired = true )]
    public string AgentName
    {
        get => (string)base[KeyAgentName];
        set => base[KeyAgentName] = value;
    }

    [ConfigurationProperty( KeyDeletionPath, IsRequired = false )]
    public string DeletionPath
    {
        // RestartTool treats a null or empty value as nothing to delete.
        get => (string)base[KeyDeletionPath];
        set => base[KeyDeletionPath] = value;
    }
}
