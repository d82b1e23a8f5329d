/*
 * Holds the exit code and the captured standard output and error text of one finished process, set
 * in the constructor and read-only from outside.
 */
namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Command
{
    public sealed class ProcessResult
    {
        public ProcessResult(int exitCode, string standardOutput, string standardError)
        {
            this.StandardOutput = standardOutput;
            this.StandardError = standardError;
            this.ExitCode = exitCode;
        }

        public int ExitCode { get; private set; }

        public string StandardError { get; private set; }

        public string StandardOutput { get; private set; }
    }
}
