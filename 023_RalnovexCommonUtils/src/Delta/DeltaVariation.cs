namespace Ralnovex.Common.Utils.Delta
{
    /// <summary>
    /// One difference that IAuditableObject.AuditObject records.
    /// </summary>
    public class DeltaVariation
    {
    }
}
