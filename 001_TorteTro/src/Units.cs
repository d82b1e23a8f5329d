namespace TorteTro
{
    /// <summary>
    /// The unit of a time field's raw value.
    /// </summary>
    public enum Units
    {
        None,
        Seconds,
        Milliseconds,
        Microseconds,
        Nanoseconds,
    }
}
