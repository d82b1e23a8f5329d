namespace Ralnovex.Driver.Attributes
{
    /// <summary>
    /// The tabs of a controller's form.
    /// </summary>
    public static class TabName
    {
        public const string Main = "Main";

        public const string Advanced = "Advanced";
    }
}
