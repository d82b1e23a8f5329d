using Ralnovex.Driver.Meraki.Api.v1.Dto;

public static class UsageExtensions
{
    /// <summary>
    /// Returns a new record and leaves both inputs unchanged.
    /// </summary>
    public static UsageInKB Add(this UsageInKB a, UsageInKB b)
    {
        return new UsageInKB
        {
            Received = a.Received + b.Received,
            Sent = a.Sent + b.Sent,
            Total = a.Total + b.Total,
        };
    }

    /// <summary>
    /// Subtracts each field on its own; Total is not recomputed, e.g. Received 10 - 4 gives 6.
    /// </summary>
    public static UsageInKB Subtract(this UsageInKB a, UsageInKB b)
    {
        return new UsageInKB
        {
            Received = a.Received - b.Received,
            Sent = a.Sent - b.Sent,
            Total = a.Total - b.Total,
        };
    }
}
