namespace Ralnovex.Driver.Dtos
{
    /// <summary>
    /// Kinds of editor control.
    /// </summary>
    public enum ControlType
    {
        CheckBox,
        TextBox,
        OrganizationSelector,
        Radio,
        AccountGroupSelector,
        DropDownList
    }
}
