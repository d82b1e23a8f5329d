/*
 * Describes, by reflection, every type in loaded assemblies marked with DriverAttribute whose
 * DeviceCategoryAttribute.Get result is not DeviceCategory.None. Each such type becomes an
 * EndpointDefinitionDto listing its properties tagged with UserConfiguredAttribute.
 * GetControllerDefinitions walks the assemblies and types, and GetEndpointPropertyDtos maps each
 * tagged property to an EndpointPropertyDto. The small GetProperty helpers each read one attribute
 * and supply a fallback when it is absent. No state is kept between calls, and
 * GenericEqualityComparer adapts delegates into an IEqualityComparer.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Collections.Generic;
using Ralnovex.Driver.Attributes;
using Ralnovex.Driver.Dtos;
using System.Reflection;
using Newtonsoft.Json;

namespace Ralnovex.Driver
{
    public class EndpointDefinitionProvider
    {
        /// <summary>
        /// Computed on every access, not cached, so each read rescans all loaded assemblies and
        /// builds a new array.
        /// </summary>
        public static EndpointDefinitionDto[] EndpointDefinitions =>
            GetControllerDefinitions();

        /// <summary>
        /// Returns the attribute's Editable value as declared; unlike GetPropertyEditable it
        /// ignores CanWrite, so a property without a setter can still yield a value other than None
        /// here.
        /// </summary>
        public static bool TryGetEditable(PropertyInfo prop, out Editable editable)
        {
            var attr = prop.GetCustomAttribute<UserConfiguredAttribute>();
            if (attr == null)
            {
                editable = Editable.None;
                return false;
            }
            editable = attr.Editable;
            return true;
        }

        private static EndpointDefinitionDto[] GetControllerDefinitions()
        {
            // Only assemblies already loaded at call time are seen. Types sort by
            // ListAttribute.Order, 0 when absent; OrderBy is stable, so equal orders keep assembly
            // and type enumeration order.
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => assembly.GetCustomAttribute<DriverAttribute>() != null)
                .SelectMany(assembly => assembly.GetTypes().Where(typ => DeviceCategoryAttribute.Get(typ) != DeviceCategory.None))
                .Select(typ =>
                {
                    var deviceDefinition = DeviceCategoryAttribute.Get(typ);
                    var manufacturer = typ.GetCustomAttribute<ManufacturerAttribute>()?.Name ?? string.Empty;
                    var listAttribute = typ.GetCustomAttribute<ListAttribute>();
                    var hideOnLocal = typ.GetCustomAttribute<HideOnLocalParameterAttribute>(true)?.LocalParameterName ?? string.Empty;

                    return new
                    {
                        Order = listAttribute?.Order ?? 0,
                        Controller = new EndpointDefinitionDto
                        {
                            DeviceCategory = deviceDefinition,
                            HideOnLocalParameter = hideOnLocal,
                            Manufacturer = manufacturer,
                            Properties = GetEndpointPropertyDtos(typ)
                        }
                    };
                })
                .OrderBy(controller => controller.Order)
                .Select(controller => controller.Controller)
                .ToArray();
        }

        /// <summary>
        /// Takes public properties, keeps those with UserConfiguredAttribute and sorts them by
        /// DisplayAttribute order with 999 as fallback, so Order=2 precedes an unannotated
        /// property, which precedes Order=1000.
        /// </summary>
        private static ICollection<EndpointPropertyDto> GetEndpointPropertyDtos(Type typ)
        {
            return typ.GetProperties()
                .Where(prop => prop.GetCustomAttribute<UserConfiguredAttribute>() != null)
                .OrderBy(GetPropertyDisplayOrder)
                .Select(prop => new EndpointPropertyDto
                {
                    DisplayLabel = GetPropertyDisplayLabel(prop),
                    Editable = GetPropertyEditable(prop),
                    FieldName = GetPropertyFieldName(prop),
                    FieldType = GetPropertyFieldType(prop),
                    HideOnLocalParameter = GetPropertyHideOnLocalParameter(prop),
                    IsPassword = GetPropertyIsPassword(prop),
                    IsRequired = GetPropertyIsRequired(prop),
                    MaxLength = GetPropertyMaxLength(prop),
                    Order = GetPropertyDisplayOrder(prop),
                    ReadOnlyDisplayName = GetPropertyReadOnlyDisplayName(prop),
                    ReadOnlyText = GetPropertyReadOnlyText(prop),
                    HtmlClass = GetPropertyHtmlClass(prop),
                    Section = GetPropertySection(prop),
                    DefaultValue = GetPropertyDefaultValue(prop),
                    WarningText = GetPropertyViewCertificateWarning(prop),
                    Tab = GetPropertyTab(prop),
                    RadioOptionsWithLocalParameter = GetPropertyAvailableOptions(prop),
                })
                .ToList();
        }

        /// <summary>
        /// Builds one option per enum value, keyed by member name; a non-enum property gets an
        /// empty dictionary, not null. Each option reads the enum field found by the value's name:
        /// its HideOnLocalParameterAttribute, its DisplayAttribute.Name (falling back to the name)
        /// and whether EnableForAdminOnly is present.
        /// </summary>
        private static Dictionary<string, RadioOptionsDto> GetPropertyAvailableOptions(PropertyInfo prop)
        {
            var radioOptions = new Dictionary<string, RadioOptionsDto>();

            if (!prop.PropertyType.IsEnum)
            {
                return radioOptions;
            }

            foreach (var i in Enum.GetValues(prop.PropertyType))
            {
                var availableOption = new RadioOptionsDto
                {
                    LocalParameterName = i.GetType().GetMember(i.ToString()).First().GetCustomAttribute<HideOnLocalParameterAttribute>(true)?.LocalParameterName ?? string.Empty,
                    Name = i.GetType().GetMember(i.ToString()).First().Name,
                    DisplayName = i.GetType().GetMember(i.ToString()).First().GetCustomAttribute<DisplayAttribute>()?.Name ?? i.ToString(),
                    ShowForAdminOnly = i.GetType().GetMember(i.ToString()).First().GetCustomAttribute<EnableForAdminOnly>(false) != null,
                };

                // Add throws on a repeated key, and two enum members sharing one value print the
                // same name, so they map to the same key.
                radioOptions.Add(availableOption.Name, availableOption);
            }

            return radioOptions;
        }

        /// <summary>
        /// A property without a setter is always None, whatever UserConfiguredAttribute says.
        /// </summary>
        private static Editable GetPropertyEditable(PropertyInfo prop) =>
            prop.CanWrite
                ? prop.GetCustomAttribute<UserConfiguredAttribute>()?.Editable ?? Editable.None
                : Editable.None;

        /// <summary>
        /// DisplayNameAttribute wins; a null, empty or whitespace value falls through to
        /// DisplayAttribute.Name, and the result is empty when neither gives one.
        /// </summary>
        private static string GetPropertyDisplayLabel(PropertyInfo prop)
        {
            var propName =
                prop.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? string.Empty;
            if (string.IsNullOrWhiteSpace(propName))
                propName =
                    prop.GetCustomAttribute<DisplayAttribute>()?.Name ?? string.Empty;
            return propName;
        }

        /// <summary>
        /// GetOrder returns null when Order was not set, so such properties rank like those without
        /// the attribute, at 999.
        /// </summary>
        private static int GetPropertyDisplayOrder(PropertyInfo prop) =>
            prop.GetCustomAttribute<DisplayAttribute>()?.GetOrder() ?? 999;

        /// <summary>
        /// Uses the JSON name, e.g. [JsonProperty("host")] on Hostname gives "host"; a JsonProperty
        /// with no name falls back to the property name.
        /// </summary>
        private static string GetPropertyFieldName(PropertyInfo prop) =>
            prop.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName ?? prop.Name;

        /// <summary>
        /// An explicit ControlTypeAttribute wins; otherwise bool becomes CheckBox and every other
        /// type, enums included, becomes TextBox.
        /// </summary>
        private static ControlType GetPropertyFieldType(PropertyInfo prop) =>
            prop.GetCustomAttribute<ControlTypeAttribute>()?.ControlType ?? 
               (prop.PropertyType == typeof(bool) ? ControlType.CheckBox : ControlType.TextBox);

        private static string GetPropertyHideOnLocalParameter(PropertyInfo prop) =>
            prop.GetCustomAttribute<HideOnLocalParameterAttribute>()?.LocalParameterName ?? string.Empty;

        private static bool GetPropertyIsPassword(PropertyInfo prop) =>
            prop.GetCustomAttribute<PasswordPropertyTextAttribute>()?.Password ?? false;

        private static bool GetPropertyIsRequired(PropertyInfo prop) =>
            prop.GetCustomAttribute<RequiredAttribute>() != null;

        /// <summary>
        /// Empty string when absent, whereas the read-only name, read-only text and HTML class
        /// helpers below return null.
        /// </summary>
        private static string GetPropertyViewCertificateWarning(PropertyInfo prop) =>
            prop.GetCustomAttribute<WarningTextAttribute>()?.WarningText ?? "";

        private static int? GetPropertyMaxLength(PropertyInfo prop) =>
            prop.GetCustomAttribute<MaxLengthAttribute>()?.Length;

        private static string GetPropertyReadOnlyDisplayName(PropertyInfo prop) =>
            prop.GetCustomAttribute<ReadOnlyDisplayNameAttribute>()?.ReadOnlyDisplayName;

        private static string GetPropertyReadOnlyText(PropertyInfo prop) =>
            prop.GetCustomAttribute<ReadOnlyTextAttribute>()?.ReadOnlyText;

        private static string GetPropertyHtmlClass(PropertyInfo prop) =>
            prop.GetCustomAttribute<HtmlClassAttribute>()?.HtmlClass;
        
        /// <summary>
        /// Booleans are lowercased, so DefaultValue(true) yields "true" rather than "True";
        /// DefaultValue(443) gives "443". Null when the attribute or its value is missing.
        /// </summary>
        private static string GetPropertyDefaultValue(PropertyInfo prop) =>
            prop.PropertyType == typeof(bool) ? 
            prop.GetCustomAttribute<DefaultValueAttribute>()?.Value?.ToString().ToLower() :
            prop.GetCustomAttribute<DefaultValueAttribute>()?.Value?.ToString();

        /// <summary>
        /// A missing SectionAttribute yields an empty section with Order 0 rather than null.
        /// </summary>
        private static EndpointSectionDto GetPropertySection(PropertyInfo prop)
        {
            var section = prop.GetCustomAttribute<SectionAttribute>();
            if (section == null)
            {
                return new EndpointSectionDto { Description = "", ImageName = "", Name = "", Order = 0 };
            }
            return new EndpointSectionDto
            {
                Description = section.Description,
                ImageName = section.ImageName,
                Name = section.Name,
                Order = section.Order
            };
        }
        
        /// <summary>
        /// Likewise an empty, non-root tab with Order 0 when TabAttribute is missing.
        /// </summary>
        private static EndpointTabDto GetPropertyTab(PropertyInfo prop)
        {
            var tab = prop.GetCustomAttribute<TabAttribute>();
            if (tab == null)
            {
                return new EndpointTabDto { IsRootUserOnly = false, Name = string.Empty, Order = 0 };
            }
            return new EndpointTabDto
            {
                IsRootUserOnly = tab.IsRootUserOnly,
                Name = tab.Name,
                Order = tab.Order
            };
        }
    }

    /// <summary>
    /// The hash delegate must give equal results for items the comparer calls equal.
    /// </summary>
    public sealed class GenericEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> comparer;
        private readonly Func<T, int> hash;

        /// <summary>
        /// Hashes every item to 0, which agrees with any comparer but puts all items in one bucket,
        /// so hashed lookups test the comparer against each stored item.
        /// </summary>
        public GenericEqualityComparer(Func<T, T, bool> comparer)
            : this(comparer, t => 0)
        {
        }

        public GenericEqualityComparer(Func<T, T, bool> comparer, Func<T, int> hash)
        {
            this.comparer = comparer;
            this.hash = hash;
        }

        public bool Equals (T x, T y)
        {
            return comparer(x, y);
        }

        public int GetHashCode(T obj)
        {
            return hash(obj);
        }
    }
}
