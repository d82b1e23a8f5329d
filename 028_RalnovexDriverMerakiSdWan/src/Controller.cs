/*
 * Holds the settings for one Meraki SD-WAN organization and builds the components that act on
 * them. Most properties are user-editable options whose attributes place them on tabs and
 * sections, limit their length and fix their JSON names. CreateDiscovery, CreatePoller and
 * CreateScheduler build the working parts; discovery and the poller each get a fresh API object
 * from CreateApi, which checks the policy and reuses a single lazily built ApiFactory. UpdateThis
 * refreshes the organization name and link from a discovered model, and equality compares nearly
 * every setting.
 */
using Ralnovex.Driver.Attributes;
using Ralnovex.Driver.Discovery;
using Ralnovex.Driver.Dtos;
using Ralnovex.Driver.Meraki.Api.v1;
using Ralnovex.Driver.Meraki.SdWan.Policy;
using Ralnovex.Driver.Network;
using Ralnovex.Driver.Samples;
using Ralnovex.Driver.Security;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Ralnovex.Driver.Meraki.SdWan
{
    [Manufacturer(Name = "Meraki")]
    [DeviceCategory(Category = DeviceCategory.SDWAN)]
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public sealed class Controller : PollableController<Controller>, IController, IPollPeriod, ILinkSettings, ICertificateSettings, ILinkable
    {
        /// <summary>
        /// These limits feed the MaxLength validation attributes below; MaxApiKeyLength is also
        /// passed to the Poller constructor.
        /// </summary>
        public const int MaxOrgIdLength = 100;
        public const int MaxOrgNameLength = 100;
        public const int MaxApiKeyLength = 200;

        /// <summary>
        /// Built on the first CreateApi call and reused after that, so discovery and the poller
        /// share one factory and one HttpClientFactory.
        /// </summary>
        private ApiFactory apiFactory = null;

        [SuppressMessage("Usage", "CA2214:Do not call overridable methods in constructors", Justification = "System.Text.Json Serialization")]
        public Controller()
        {
            // Both constructors start from the default policy, so Policy is not null unless a
            // caller or the deserializer later assigns null.
            Policy = Ralnovex.Driver.Meraki.SdWan.Policy.Policy.Default;
        }

        [SuppressMessage("Usage", "CA2214:Do not call overridable methods in constructors", Justification = "System.Text.Json Serialization")]
        public Controller(string id) : base(id)
        {
            Policy = Ralnovex.Driver.Meraki.SdWan.Policy.Policy.Default;
        }

        /// <summary>
        /// Required and non-empty, at most 200 characters, and shown as a masked password field.
        /// Both CreateApi and the equality check read it.
        /// </summary>
        [UserConfigured(Editable.Root)]
        [Tab("Main")]
        [Required(AllowEmptyStrings = false), MaxLength(MaxApiKeyLength)]
        [PasswordPropertyText(true), DisplayName("API key")]
        [JsonProperty("apiKey")]
        [ControlType(ControlType.Password)]
        [Display(Order = 3)]
        public string ApiKey { get; set; }

        /// <summary>
        /// This has no UI attributes. It goes to apiFactory.Create unchanged, null included.
        /// </summary>
        [JsonProperty("apiUri")]
        public string ApiUri { get; set; }

        [Section("Autodiscovery", "Automatically detect devices and features and add them to Ralnovex", "zoom", 2)]
        [Tab("SD-WAN", 1)]
        [UserConfigured(Editable.Root)]
        [DefaultValue(PollingMethod.UplinksAndPerformanceTests)]
        [JsonProperty("autoDiscoverBearerWatches", DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonConverter(typeof(StringEnumConverter))]
        [ControlType(ControlType.NameValueList), HtmlClass("noneList")]
        [ReadOnlyText("Bearer watches")]
        [ReadOnlyDisplayName("Uplink bearers")]
        [Display(Order = 5)]
        [DisplayName("Bearer watches")]
        public PollingMethod AutoDiscoverBearerWatches { get; set; }

        [Section("Autodiscovery", "Automatically detect devices and features and add them to Ralnovex", "zoom", 2)]
        [Tab("Cellular", 0, false, Order = 3)]
        [UserConfigured(Editable.Root)]
        [DefaultValue(AutoDiscoverCellularOptions.Enabled)]
        [JsonProperty("autoDiscoverCellular", DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonConverter(typeof(StringEnumConverter))]
        [ControlType(ControlType.NameValueList), HtmlClass("noneList")]
        [ReadOnlyText("Cellular disabled")]
        [ReadOnlyDisplayName("Uplink bearers")]
        [Display(Order = 1)]
        [DisplayName("Cellular")]
        public AutoDiscoverCellularOptions AutoDiscoverCellular { get; set; }

        [Section("Autodiscovery", "Automatically detect devices and features and add them to Ralnovex", "zoom", 2)]
        [Tab("WiFi", 0, false, Order = 4)]
        [UserConfigured(Editable.Root)]
        [DefaultValue(AutoDiscoverWiFiOptions.Enabled)]
        [JsonProperty("autoDiscoverWifi", DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonConverter(typeof(StringEnumConverter))]
        [ControlType(ControlType.NameValueList), HtmlClass("noneList")]
        [ReadOnlyText("WiFi disabled")]
        [ReadOnlyDisplayName("WiFi")]
        [Display(Order = 1)]
        [DisplayName("WiFi")]
        public AutoDiscoverWiFiOptions AutoDiscoverWiFi { get; set; }

        [HideOnLocalParameter("ShowMerakiSwitches")]
        [Section("Autodiscovery", "Automatically detect devices and features and add them to Ralnovex", "zoom", 2)]
        [Tab("Switches", 0, false, Order = 5)]
        [UserConfigured(Editable.Root)]
        [DefaultValue(AutoDiscoverSwitchesOptions.EnabledWithPortDetail)]
        [JsonProperty("autoDiscoverSwitches", DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonConverter(typeof(StringEnumConverter))]
        [ControlType(ControlType.NameValueList), HtmlClass("noneList")]
        [ReadOnlyText("Switches disabled")]
        [ReadOnlyDisplayName("Switches")]
        [Display(Order = 1)]
        [DisplayName("Switches")]
        public AutoDiscoverSwitchesOptions AutoDiscoverSwitches { get; set; }

        [Section("Autodiscovery", "Automatically detect devices and features and add them to Ralnovex", "zoom", 2)]
        [Tab("IoT", 0, false, Order = 6)]
        [UserConfigured(Editable.Root)]
        [DefaultValue(AutoDiscoverCameraOptions.Enabled)]
        [JsonProperty("autoDiscoverCameras", DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonConverter(typeof(StringEnumConverter))]
        [ControlType(ControlType.NameValueList), HtmlClass("noneList")]
        [ReadOnlyText("Cameras disabled")]
        [ReadOnlyDisplayName("Cameras")]
        [Display(Order = 1)]
        [DisplayName("Cameras")]
        public AutoDiscoverCameraOptions AutoDiscoverCameras { get; set; }

        [Section("Autodiscovery", "Automatically detect devices and features and add them to Ralnovex", "zoom", 2)]
        [Tab("IoT", 0, false, Order = 6)]
        [UserConfigured(Editable.Root)]
        [DefaultValue(AutoDiscoverSensorsOptions.Enabled)]
        [JsonProperty("autoDiscoverSensors", DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonConverter(typeof(StringEnumConverter))]
        [ControlType(ControlType.NameValueList), HtmlClass("noneList")]
        [ReadOnlyText("Sensors disabled")]
        [ReadOnlyDisplayName("Sensors")]
        [Display(Order = 1)]
        [DisplayName("Sensors")]
        public AutoDiscoverSensorsOptions AutoDiscoverSensors { get; set; }

        /// <summary>
        /// Unlike the other auto-discovery options, this one has no DefaultValue attribute.
        /// IncludeTunnels and IncludePerformanceTests below are derived from it.
        /// </summary>
        [Section("Autodiscovery", "Automatically detect devices and features and add them to Ralnovex", "zoom", 2)]
        [Tab("SD-WAN", 1)]
        [UserConfigured(Editable.Root)]
        [JsonProperty("autoDiscoverTunnelWatches", DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonConverter(typeof(StringEnumConverter))]
        [ControlType(ControlType.NameValueList), HtmlClass("noneList")]
        [ReadOnlyText("Tunnel watches disabled")]
        [ReadOnlyDisplayName("Meraki VPN peer")]
        [Display(Order = 6)]
        [DisplayName("Tunnel watches")]
        public AutoDiscoverTunnelWatchesOptions AutoDiscoverTunnelWatches { get; set; }

        /// <summary>
        /// Every option except None enables tunnels. Only TunnelsAndPerformanceTests also enables
        /// performance tests, so performance tests always imply tunnels.
        /// </summary>
        [JsonIgnore]
        public bool IncludeTunnels => AutoDiscoverTunnelWatches != AutoDiscoverTunnelWatchesOptions.None;

        /// <summary>
        /// This is derived on each read and never stored, so it always follows the current
        /// AutoDiscoverTunnelWatches value.
        /// </summary>
        [JsonIgnore]
        public bool IncludePerformanceTests => AutoDiscoverTunnelWatches == AutoDiscoverTunnelWatchesOptions.TunnelsAndPerformanceTests;

        /// <summary>
        /// The default string is TimeSpan format for one day. When the value is null,
        /// CreateDiscovery uses Discovery.DefaultCacheExpiry instead.
        /// </summary>
        [DefaultValue(typeof(TimeSpan), "1.00:00:00")]
        [DisplayName("Bandwidth Discovery Interval")]
        [JsonProperty("bandwidthDiscoveryInterval", DefaultValueHandling = DefaultValueHandling.Include)]
        public TimeSpan? BandwidthDiscoveryInterval { get; set; }

        /// <summary>
        /// Child devices are grouped by location only when CreateLocations is true; otherwise no
        /// grouping is applied.
        /// </summary>
        [JsonIgnore]
        public override DeviceGrouping ChildGrouping => CreateLocations ? DeviceGrouping.Location : DeviceGrouping.None;

        /// <summary>
        /// With DefaultValueHandling.Ignore, a false value equals the bool default and is left out
        /// of the JSON.
        /// </summary>
        [UserConfigured(Editable.Root)]
        [Tab("Main")]
        [Display(Order = 5), DisplayName("Locations"), ReadOnlyDisplayName("Auto create"), ReadOnlyText("Locations disabled")]
        [JsonProperty("createLocations", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool CreateLocations { get; set; }

        /// <summary>
        /// This is required and limited to 100 characters. The same value goes to both the
        /// ApiClient used by discovery and the API factory.
        /// </summary>
        [Required(AllowEmptyStrings = false), MaxLength(MaxOrgIdLength), DisplayName("Organization Id")]
        [Tab("Main")]
        [UserConfigured(Editable.Root)]
        [ControlType(ControlType.Password)]
        [JsonProperty("organizationId")]
        public string OrganizationId { get; set; }

        /// <summary>
        /// It is not user-configured. UpdateThis fills it from a discovered model, and the equality
        /// check does not compare it.
        /// </summary>
        [MaxLength(MaxOrgNameLength), DisplayName("Organization Name")]
        public string OrganizationName { get; set; }

        /// <summary>
        /// Serialized even when it matches a default. CreateApi checks it with IsValid before using
        /// it.
        /// </summary>
        [JsonProperty("policy", DefaultValueHandling = DefaultValueHandling.Include)]
        public Ralnovex.Driver.Meraki.SdWan.Policy.Policy Policy { get; set; }

        /// <summary>
        /// Always written to JSON, as null when unset. The equality check does not compare it.
        /// </summary>
        [JsonProperty("filter", DefaultValueHandling = DefaultValueHandling.Include)]
        [DefaultValue(null)]
        public string Filter { get; set; }

        [UserConfigured(Editable.Root)]
        [Tab("Main")]
        [Display(Order = 4), DisplayName("Display Link"), ReadOnlyDisplayName("Dashboard"), ReadOnlyText("Display Link disabled")]
        [JsonProperty("showLinks")]
        public bool ShowLinks { get; set; }
        /// <summary>
        /// This has no UI or JSON attributes. It is passed to the API factory and takes part in
        /// equality.
        /// </summary>
        public bool IgnoreCertificateErrors { get; set; }


        /// <summary>
        /// On the Advanced tab, which is marked root-user only.
        /// </summary>
        [UserConfigured(Editable.Root)]
        [Tab("Advanced", Order = 99, IsRootUserOnly = true)]
        [ControlType(ControlType.Text)]
        [Display(Order = 1), DisplayName("Thumbprint")]
        [JsonProperty("thumbprint")]
        public string Thumbprint { get; set; }

        /// <summary>
        /// An explicit JsonProperty name is kept as written by the camel-case naming strategy, so
        /// this key stays PascalCase unlike its neighbours.
        /// </summary>
        [UserConfigured(Editable.Root)]
        [Tab("Advanced", Order = 99, IsRootUserOnly = true)]
        [ControlType(ControlType.Checkbox), DefaultValue(true)]
        [Display(Order = 1), DisplayName("Treat WAN Ready As Dormant")]
        [JsonProperty("ReadyAsDormant")]
        public bool ReadyAsDormant { get; set; }

        [UserConfigured(Editable.Root)]
        [Tab("Advanced", Order = 99, IsRootUserOnly = true)]
        [ControlType(ControlType.Checkbox), DefaultValue(false)]
        [Display(Order = 2), DisplayName("Exclude WiFi Traffic Collection")]
        [JsonProperty("excludeWifiTraffic", DefaultValueHandling = DefaultValueHandling.Include)]
        public bool ExcludeWifiTraffic { get; set; }

        [UserConfigured(Editable.Root)]
        [Tab("Advanced", Order = 99, IsRootUserOnly = true)]
        [ControlType(ControlType.Checkbox), DefaultValue(false)]
        [Display(Order = 3), DisplayName("Exclude WiFi Client Count Collection")]
        [JsonProperty("excludeWifiClientCount", DefaultValueHandling = DefaultValueHandling.Include)]
        public bool ExcludeWifiClientCount { get; set; }

        /// <summary>
        /// The attribute default here is true, while the two WiFi exclusions default to false.
        /// </summary>
        [UserConfigured(Editable.Root)]
        [Tab("Advanced", Order = 99, IsRootUserOnly = true)]
        [ControlType(ControlType.Checkbox), DefaultValue(true)]
        [Display(Order = 4), DisplayName("Exclude Switch Port Traffic / Errors Collection")]
        [JsonProperty("excludeSwitchTrafficAndErrors", DefaultValueHandling = DefaultValueHandling.Include)]
        public bool ExcludeSwitchTrafficAndErrors { get; set; }

        /// <summary>
        /// Set from a discovered model by UpdateThis along with OrganizationName.
        /// </summary>
        [JsonProperty("link")]
        public Uri Link { get; set; }

        /// <summary>
        /// The interval is fixed at five minutes and does not depend on any setting.
        /// </summary>
        public override TimeSpan GetPollInterval()
        {
            return TimeSpan.FromMinutes(5);
        }

        public override bool Equals(object obj)
        {
            // After the reference shortcut, the pattern match rejects null and any object that is
            // not a Controller, then hands off to the private field-by-field Equals.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            return obj is Controller a && Equals(a);
        }

        /// <summary>
        /// Only the base hash is used, so none of the settings compared in Equals change the hash.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #region Component Factory

        /// <summary>
        /// Each call builds a new API object. The ApiClient wraps it with the organization id and a
        /// cache expiry that falls back to Discovery.DefaultCacheExpiry when
        /// BandwidthDiscoveryInterval is null.
        /// </summary>
        protected override IDiscovery CreateDiscovery()
        {
            IMerakiApi api = CreateApi();
            return new Discovery(this, new ApiClient(OrganizationId, BandwidthDiscoveryInterval ?? Discovery.DefaultCacheExpiry, api));
        }

        protected override IPoller CreatePoller(BlockingCollection<PollItem<Controller>> queue)
        {
            // One API object is shared by the Poller and its PollerFactory, and the controller's
            // Watches are handed over along with the queue.
            var api = CreateApi();
            return new Poller(api, Name, MaxApiKeyLength, queue, new PollerFactory(api), this.Watches);
        }

        protected override IScheduler<Controller> CreateScheduler(BlockingCollection<PollItem<Controller>> queue)
        {
            // The clock is passed in as a delegate returning UTC now, and the scheduler feeds the
            // same queue the poller reads.
            return new Scheduler<Controller>(Name, Poller.PollInterval, queue, () => DateTime.UtcNow);
        }

        /// <summary>
        /// Returns true only when something changed. The direct cast throws InvalidCastException if
        /// the model is not a Controller.
        /// </summary>
        protected override bool UpdateThis(IDevice model)
        {
            var controller = (Controller)model;
            // The static string.Equals counts two nulls as equal. For example, the same name with
            // a new link fails this test, so both fields are copied and the method returns true.
            if (string.Equals(OrganizationName, controller.OrganizationName) && Equals(Link, controller.Link))
            {
                return false;
            }

            OrganizationName = controller.OrganizationName;
            Link = controller.Link;
            return true;
        }

        /// <summary>
        /// Picks the policy to use, falling back to the default when Policy is null or fails
        /// IsValid, then asks the shared factory for an API built from the key, organization id,
        /// URI, policy settings and certificate flag.
        /// </summary>
        private IMerakiApi CreateApi()
        {
            SdWan.Policy.Policy policy;
            if (this.Policy != null && this.Policy.IsValid())
            {
                policy = this.Policy;
            }
            else
            {
                policy = Ralnovex.Driver.Meraki.SdWan.Policy.Policy.Default;
              
                // The warning is logged on every CreateApi call while the policy stays invalid, so
                // once for discovery and once for the poller.
                PollableController<Controller>.log.Warn("Policy has some invalid settings, using default policy.");
            }
            // Creating the factory lazily means it is built once per Controller instance, on the
            // first call.
            if (apiFactory == null)
            {
                Ralnovex.Common.Adapters.Net.Http.HttpClientFactory httpClientFactory = new Common.Adapters.Net.Http.HttpClientFactory();
                apiFactory = new ApiFactory(httpClientFactory);
            }
            var merakiApi = apiFactory.Create(ApiKey, OrganizationId, ApiUri, null, policy.CreateSettings(), IgnoreCertificateErrors);
            
            return merakiApi;
        }

        #endregion Component Factory
        #region IEquatable..
        /// <summary>
        /// OrganizationName and Filter are not compared, so two controllers that differ only in
        /// those count as equal. Policy and Link use the static object.Equals, which handles nulls.
        /// </summary>
        private bool Equals(Controller other)
        {
            return base.Equals(other) &&
                   ApiKey == other.ApiKey &&
                   ApiUri == other.ApiUri &&
                   Equals(BandwidthDiscoveryInterval, other.BandwidthDiscoveryInterval) &&
                   CreateLocations == other.CreateLocations &&
                   OrganizationId == other.OrganizationId &&
                   AutoDiscoverBearerWatches == other.AutoDiscoverBearerWatches &&
                   AutoDiscoverTunnelWatches == other.AutoDiscoverTunnelWatches &&
                   AutoDiscoverSwitches == other.AutoDiscoverSwitches &&
                   AutoDiscoverWiFi == other.AutoDiscoverWiFi &&
                   AutoDiscoverCellular == other.AutoDiscoverCellular &&
                   AutoDiscoverCameras == other.AutoDiscoverCameras &&
                   AutoDiscoverSensors == other.AutoDiscoverSensors &&
                   IgnoreCertificateErrors == other.IgnoreCertificateErrors &&
                   ShowLinks == other.ShowLinks &&
                   Thumbprint == other.Thumbprint &&
                   ReadyAsDormant == other.ReadyAsDormant &&
                   ExcludeWifiTraffic == other.ExcludeWifiTraffic &&
                   ExcludeWifiClientCount == other.ExcludeWifiClientCount &&
                   ExcludeSwitchTrafficAndErrors == other.ExcludeSwitchTrafficAndErrors &&
                   Equals(Policy, other.Policy) &&
                   Equals(Link, other.Link);
        }

        #endregion IEquatable..
    }
}
