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
        DropDownList,

        // A text box of several lines; and the names the drivers give the drop-down list.
        LongText,
        Dropdown = DropDownList,
        Select = DropDownList,

        // The names the WiFi drivers give the same controls.
        Checkbox = CheckBox,
        Textbox = TextBox,
        RadioGroup = Radio,

        // A masked text box and a list of choices shown by name; and the Meraki driver's names for
        // the text boxes.
        Password,
        NameValueList,
        Text = TextBox,
        TextArea = LongText,

        // The Fortinet driver's names: a choice of values, and a set of check boxes.
        InputEnum = DropDownList,
        CheckboxCollection
    }
}
