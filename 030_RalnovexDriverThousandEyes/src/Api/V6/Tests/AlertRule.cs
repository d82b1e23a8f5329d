/*
 * An alert rule attached to a test. Direction and RoundsViolatingMode stay raw strings and Default
 * is an int, with no converters applied.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.Tests
{
    public sealed class AlertRule
    {
        public string AlertType { get; set; }

        public int Default { get; set; }

        public string Expression { get; set; }

        public int MinimumSources { get; set; }

        public string Direction { get; set; }

        public int RoundsViolatingOutOf { get; set; }

        public int RoundsViolatingRequired { get; set; }

        public string RoundsViolatingMode { get; set; }

        public int RuleId { get; set; }

        public string RuleName { get; set; }
    }
}
