namespace TorteTro
{
    /// <summary>
    /// The scope of an options template record (NetFlow v9 scope field types 1 to 5).
    /// </summary>
    public enum OptionScopeType : ushort
    {
        System = 1,
        Interface = 2,
        LineCard = 3,
        Cache = 4,
        Template = 5,
    }
}
