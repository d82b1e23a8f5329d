/*
 * Restarts one agent module service from the command line: Main parses the arguments, checks that
 * the module version parses as a Version, and hands everything to the constructor, which does the
 * whole job. The constructor stops the service, deletes the requested paths, then starts it again,
 * always in that order. All three steps share one service manager, which is disposed when the
 * constructor returns. Every step reports through PrintMessage, so the same text reaches both the
 * log and the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Ralnovex.Agent.Framework.Configuration;
using Ralnovex.Agent.Framework.ServiceProcess;
using Ralnovex.Common.Utils;
using Ralnovex.Common.Utils.Parser;

using log4net;

namespace Ralnovex.Agent.Modules.Shell.Restart;

public class RestartTool
{
    public static int Main( string[] args )
    {
        LoggingConfigurator.ConfigureLogging();

        RestartToolCommandLine cmdLine = CommandLineParser.Parse<RestartToolCommandLine>( args );

        ServiceManagerFactory serviceManagerFactory = new();

        ILog log = LogManager.GetLogger( "Command" );

        PrintMessage( log, "Arguments: " + string.Join( " ", args ) );

        // A version such as 1.2.3 parses, but anything Version.TryParse rejects ends the run with
        // exit code 1 before any service is touched.
        if( !Version.TryParse( cmdLine.ModuleVersion, out Version? moduleVersion ) )
        {
            PrintMessage( log, "Version is not in the correct format (#.#.#.#) " );

            return 1;
        }

        // The object is created only for its constructor's side effects, and an exception from it
        // leaves Main instead of producing a return code.
        new RestartTool( cmdLine.AgentName, cmdLine.ModuleName, moduleVersion, cmdLine.DeletionPath, serviceManagerFactory, log );

        return 0;
    }

    public RestartTool( string agentName, string serviceName, Version version, string deletionPath, IServiceManagerFactory serviceManagerFactory, ILog log )
    {
        PrintMessage( log, $"Actioning {serviceName} {version} {agentName}" );

        using IServiceManager moduleManager = serviceManagerFactory.CreateModuleServiceManager( new ModuleName( serviceName, version ) );

        try
        {
            StopService( moduleManager, log );

            DeletePaths( deletionPath, log );

            StartService( agentName, moduleManager, log );
        }
        catch( Exception ex )
        {
            // Failures that escape the stop, delete or start steps are logged with their full text
            // and then rethrown unchanged.
            PrintMessage( log, "Error restarting service: " + ex );

            throw;
        }
    }

    /// <summary>
    /// Each attempt gets its own 30 second token; only a cancellation triggers another try, so
    /// other exceptions end the loop, and after three timeouts the last cancellation is rethrown.
    /// </summary>
    private static void StartService( string agentName, IServiceManager moduleManager, ILog log )
    {
        int numberOfTimesToRetry = 3;
        for( int retry = 0; retry < numberOfTimesToRetry; retry++ )
        {
            using CancellationTokenSource cancellationTokenSource = new( TimeSpan.FromSeconds( 30 ) );

            try
            {
                PrintMessage( log, "Starting service." );

                AgentModuleServiceCommandLine commandLine = new( (AgentName)agentName );
                moduleManager.Start( commandLine, cancellationTokenSource.Token );
                break;
            }
            catch( OperationCanceledException )
            {
                PrintMessage( log, $"The service couldn't start. {retry + 1}/{numberOfTimesToRetry}" );

                if( retry == numberOfTimesToRetry - 1 ) throw;
            }
        }
    }

    private static void DeletePaths( string deletionPath, ILog log )
    {
        // A null or empty list means nothing is deleted, and the restart goes straight on to
        // starting the service.
        if( string.IsNullOrEmpty( deletionPath ) ) return;

        // Paths are separated by semicolons and empty pieces are dropped, so "a;;b;" yields two
        // entries.
        string[] paths = deletionPath.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries );
        foreach( string path in paths )
        {
            try
            {
                string? basePath = Path.GetDirectoryName( path );
                string fileMask = Path.GetFileName( path );
                // A last segment containing * or ? is treated as a mask. For C:\logs\*.txt, the
                // files matching *.txt directly in C:\logs are deleted, without recursing into
                // subdirectories.
                if( !string.IsNullOrEmpty( basePath ) && !string.IsNullOrEmpty( fileMask ) &&
                    ( fileMask.Contains( "*" ) || fileMask.Contains( "?" ) ) )
                {
                    //We have a directory with filter mask
                    foreach( string file in Directory.EnumerateFiles( basePath, fileMask ) )
                    {
                        DeleteFile( file, log );
                    }
                }
                else
                {
                    //We could not split the directory into path and file mask, therefore it's a path or a file
                    FileAttributes attributes = File.GetAttributes( path );
                    // Without a mask the path must exist, because File.GetAttributes throws
                    // otherwise. A directory goes to DeleteDirectory, and anything else is deleted
                    // as a file.
                    if( ( attributes & FileAttributes.Directory ) == FileAttributes.Directory )
                    {
                        DeleteDirectory( path, log );
                    }
                    else
                    {
                        DeleteFile( path, log );
                    }
                }
            }
            catch( Exception ex )
            {
                // A failure on one entry is only logged, so the remaining entries are still
                // processed and the restart continues.
                PrintMessage( log, $"Unable to delete {path}: {ex}" );
            }
        }
    }

    /// <summary>
    /// Removes every subdirectory of path together with its contents, but leaves files directly
    /// inside path, and path itself, in place. The first failure is logged and stops the remaining
    /// subdirectories.
    /// </summary>
    private static void DeleteDirectory( string path, ILog log )
    {
        try
        {
            IEnumerable<string> directories = Directory.EnumerateDirectories( path );
            foreach( string directory in directories )
            {
                Directory.Delete( directory, recursive: true );
                PrintMessage( log, "Deleted directory " + directory );
            }
        }
        catch( Exception ex )
        {
            PrintMessage( log, ex.Message );
        }
    }

    /// <summary>
    /// Errors are logged by message only and swallowed, so one failing file does not stop the
    /// others being deleted.
    /// </summary>
    private static void DeleteFile( string path, ILog log )
    {
        try
        {
            File.Delete( path );
            PrintMessage( log, "Deleted file " + path );
        }
        catch( Exception ex )
        {
            PrintMessage( log, ex.Message );
        }
    }

    /// <summary>
    /// Waits up to five minutes for a clean stop and kills the service on timeout. Either way the
    /// caller moves on to deletion, unless Stop or Kill throws some other exception.
    /// </summary>
    private static void StopService( IServiceManager moduleManager, ILog log )
    {
        using CancellationTokenSource cancellationTokenSource = new( TimeSpan.FromMinutes( 5 ) );

        try
        {
            PrintMessage( log, "Stopping service." );

            moduleManager.Stop( cancellationTokenSource.Token );
        }
        catch( OperationCanceledException )
        {
            PrintMessage( log, "The stopping was cancelled, killing the service." );

            moduleManager.Kill();
        }
    }

    private static void PrintMessage( ILog log, string message )
    {
        log.Info( message );

        Console.WriteLine( message );
    }
}
