/*
 * Data shapes that describe a configurable controller type. A definition gives its category and
 * manufacturer and lists its form fields. Each field refers to its section and its tab and, for
 * choice fields, to a dictionary of options. Every class has only public settable properties, so a
 * serializer can fill them.
 */
using System.Collections.Generic;
using Ralnovex.Driver.Attributes;

namespace Ralnovex.Driver.Dtos
{
    /// <summary>
    /// A kind of controller a user can configure, with the fields of its form.
    /// </summary>
    public sealed class EndpointDefinitionDto
    {
        public DeviceCategory DeviceCategory { get; set; }

        public string HideOnLocalParameter { get; set; }

        public string Manufacturer { get; set; }

        /// <summary>
        /// Nothing here creates this collection, so it stays null until it is set.
        /// </summary>
        public ICollection<EndpointPropertyDto> Properties { get; set; }
    }

    /// <summary>
    /// One field of a controller's form.
    /// </summary>
    public sealed class EndpointPropertyDto
    {
        public string DisplayLabel { get; set; }

        public Editable Editable { get; set; }

        public string FieldName { get; set; }

        public ControlType FieldType { get; set; }

        public string HideOnLocalParameter { get; set; }

        public bool IsPassword { get; set; }

        public bool IsRequired { get; set; }

        /// <summary>
        /// Nullable: null means no maximum length is given.
        /// </summary>
        public int? MaxLength { get; set; }

        public int Order { get; set; }

        public string ReadOnlyDisplayName { get; set; }

        public string ReadOnlyText { get; set; }

        public string HtmlClass { get; set; }

        /// <summary>
        /// Each field refers to its section and tab objects itself; the definition holds no
        /// separate list of sections or tabs.
        /// </summary>
        public EndpointSectionDto Section { get; set; }

        public string DefaultValue { get; set; }

        public string WarningText { get; set; }

        public EndpointTabDto Tab { get; set; }

        /// <summary>
        /// Like Properties, this dictionary has no initializer and is null until it is set.
        /// </summary>
        public Dictionary<string, RadioOptionsDto> RadioOptionsWithLocalParameter { get; set; }
    }

    public sealed class EndpointSectionDto
    {
        public string Description { get; set; }

        public string ImageName { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Sections, tabs and fields each have their own Order value.
        /// </summary>
        public int Order { get; set; }
    }

    public sealed class EndpointTabDto
    {
        public bool IsRootUserOnly { get; set; }

        public string Name { get; set; }

        public int Order { get; set; }
    }

    /// <summary>
    /// One choice of an enum field, hidden where its local parameter says.
    /// </summary>
    public sealed class RadioOptionsDto
    {
        public string LocalParameterName { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public bool ShowForAdminOnly { get; set; }
    }
}
