namespace Ralnovex.Driver.Samples
{
    public enum HealthIssue : ushort
    {
        /// <summary>
        /// Flag values, each occupying one bit of the ushort.
        /// </summary>
        None = 0,
        General = 1 << 0,

        // The Meraki driver's name for a device that is up but alerting.
        Degraded = General,
    }
}
