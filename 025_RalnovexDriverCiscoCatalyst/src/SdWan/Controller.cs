/*
 * Models an SD-WAN controller device whose settings (host, credentials, certificate handling,
 * autodiscovery choices, per-device collection exclusions and poll interval) are serialized as
 * camelCase JSON and described for a settings form through attributes. It overrides the base class
 * factory methods so that discovery and the poller each get their own API client, built from the
 * current credentials and Policy. The scheduler it creates reads the poll interval and builds a
 * PollerState for each device from the exclusion flags. UpdateThis takes name, host and CPU count
 * from another Controller. Equals compares the base state plus the settings listed in it.
 */
using Ralnovex.Driver.Attributes;
using Ralnovex.Driver.CiscoCatalyst.Api;
using Ralnovex.Driver.Discovery;
using Ralnovex.Driver.Dtos;
using Ralnovex.Driver.Policies;
using Ralnovex.Driver.Samples;
using Ralnovex.Driver.Security;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Ralnovex.Driver.CiscoCatalyst.SdWan
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    [DeviceCategory(Category = DeviceCategory.Network)]
    [Manufacturer(Name = "CiscoCatalyst")]
    public sealed class Controller : PollableController<Device>, ICiscoCatalystDevice, ICertificateSettings
    {
        /// <summary>
        /// Length caps used by the MaxLength validation attributes below; maxUrlLength is also
        /// passed to the Poller.
        /// </summary>
        const int maxPasswordLength = 50;
        const int maxUrlLength = 200;
        const int maxUserNameLength = 50;
        /// <summary>
        /// Starting value for HubTunnelThreshold, set by both constructors.
        /// </summary>
        const int defaultHubTunnelThreshold = 20;
        /// <summary>
        /// Sets the autodiscovery options to the same values their DefaultValue attributes declare;
        /// the id constructor below leaves those two properties at their enum default.
        /// </summary>
        public Controller()
        {
            AutoDiscoverBearerWatches = PollingMethod.Api;
            AutoDiscoverTunnelWatches = AutoDiscoverTunnelWatchesOptions.TunnelsAndPerformanceTests;
            HubTunnelThreshold = defaultHubTunnelThreshold;
            // Policy must be non-null before MaxConcurrency is read or written, because that
            // property goes straight through Policy.
            Policy = Api.Policy.Default;
        }

        /// <summary>
        /// Passes the id to the base class and sets only the threshold and Policy; the
        /// autodiscovery settings are left at their enum defaults.
        /// </summary>
        public Controller(string id) : base(id)
        {
            HubTunnelThreshold = defaultHubTunnelThreshold;
            Policy = Api.Policy.Default;
        }

        [Required(AllowEmptyStrings = false), MaxLength(maxUrlLength)]
        [UserConfigured(Editable.Construction)]
        [JsonProperty("hostname")]
        [Display(Order = 1)]
        [DisplayName("Hostname")]
        [HostnamePort]
        [Tab("Main", 0)]
        public string Hostname { get; set; }

        [Required(AllowEmptyStrings = false), MaxLength(maxUserNameLength)]
        [UserConfigured(Editable.Construction)]
        [JsonProperty("userName")]
        [Display(Order = 3)]
        [DisplayName("Username")]
        [Tab("Main", 0)]
        public string UserName { get; set; }

        [Required(AllowEmptyStrings = false), MaxLength(maxPasswordLength)]
        [UserConfigured(Editable.Construction)]
        [JsonProperty("password")]
        [DisplayName("Password")]
        [PasswordPropertyText(true)]
        [Display(Order = 4)]
        [Tab("Main", 0)]
        public string Password { get; set; }

        [ReadOnlyDisplayName("Auto create")]
        [ReadOnlyText("Locations disabled")]
        [UserConfigured(Editable.Construction)]
        [JsonProperty("createLocations")]
        [DisplayName("Locations")]
        [Display(Order = 5)]
        [Tab("Main", 0)]
        public bool CreateLocations { get; set; }

        /// <summary>
        /// Has no UserConfigured, display or tab attributes, unlike the fields around it; both
        /// constructors start it at 20.
        /// </summary>
        [JsonProperty("hubTunnelThreshold")]
        public int HubTunnelThreshold { get; set; }

        [UserConfigured(Editable.Construction)]
        [JsonProperty("ignoreCertificateErrors", DefaultValueHandling = DefaultValueHandling.Include)]
        [WarningText("This is a security risk. Proceed with caution.")]
        [ControlType(Ralnovex.Driver.Dtos.ControlType.CheckBox)]
        [DisplayName("Ignore certificate errors")]
        [Display(Order = 2)]
        [Tab("Main", 0)]
        public bool IgnoreCertificateErrors { get; set; }

        [ControlType(Ralnovex.Driver.Dtos.ControlType.LongText)]
        [JsonProperty("thumbprint")]
        [DisplayName("Thumbprint")]
        [Display(Order = 1)]
        [Tab("Advanced", 0, Order = 99, IsRootUserOnly = true)]
        [UserConfigured(Editable.Construction)]
        public string Thumbprint { get; set; }

        /// <summary>
        /// Written to JSON even when it holds a default value. It also stores the value shown as
        /// MaxConcurrency.
        /// </summary>
        [JsonProperty("policy", DefaultValueHandling = DefaultValueHandling.Include)]
        public Api.Policy Policy { get; set; }

        [ControlType(Ralnovex.Driver.Dtos.ControlType.CheckBox)]
        [UserConfigured(Editable.Construction)]
        [JsonProperty("excludePerDeviceStatisticsCollection", DefaultValueHandling = DefaultValueHandling.Include)]
        [DefaultValue(false)]
        [DisplayName("Exclude CPU statistics collection")]
        [Display(Order = 3)]
        [Tab("Advanced", 0, Order = 99, IsRootUserOnly = true)]
        public bool ExcludePerDeviceStatisticsCollection { get; set; }

        [ControlType(Ralnovex.Driver.Dtos.ControlType.CheckBox)]
        [UserConfigured(Editable.Construction)]
        [JsonProperty("excludePerDeviceInterfaceCollection", DefaultValueHandling = DefaultValueHandling.Include)]
        [DefaultValue(false)]
        [DisplayName("Exclude Uplink Load and Health collection")]
        [Display(Order = 4)]
        [Tab("Advanced", 0, Order = 99, IsRootUserOnly = true)]
        public bool ExcludePerDeviceInterfaceCollection { get; set; }

        [ControlType(Ralnovex.Driver.Dtos.ControlType.CheckBox)]
        [UserConfigured(Editable.Construction)]
        [JsonProperty("excludePerDeviceTunnelCollection", DefaultValueHandling = DefaultValueHandling.Include)]
        [DefaultValue(false)]
        [DisplayName("Exclude Tunnel Load and Health collection")]
        [Display(Order = 5)]
        [Tab("Advanced", 0, Order = 99, IsRootUserOnly = true)]
        public bool ExcludePerDeviceTunnelCollection { get; set; }

        [ControlType(Ralnovex.Driver.Dtos.ControlType.CheckBox)]
        [UserConfigured(Editable.Construction)]
        [JsonProperty("excludePerDeviceAppRouteCollection", DefaultValueHandling = DefaultValueHandling.Include)]
        [DefaultValue(false)]
        [DisplayName("Exclude Tunnel Perf test collection")]
        [Display(Order = 6)]
        [Tab("Advanced", 0, Order = 99, IsRootUserOnly = true)]
        public bool ExcludePerDeviceAppRouteCollection { get; set; }

        /// <summary>
        /// Has no storage of its own and reads and writes Policy.ConcurrentRequests. The setter
        /// does no range check, so the Range(1, 100) limit holds only where validation runs.
        /// </summary>
        [Range(1, 100)]
        [UserConfigured(Editable.Construction)]
        [JsonProperty("maxConcurrency")]
        [DefaultValue(24)]
        [DisplayName("Max. Concurrent Requests")]
        [Display(Order = 2)]
        [Tab("Advanced", 0, Order = 99, IsRootUserOnly = true)]
        public int MaxConcurrency
        {
            get => Policy.ConcurrentRequests;
            set => Policy.ConcurrentRequests = value;
        }

        /// <summary>
        /// GetPollInterval reads the enum's numeric value as minutes, so an underlying value of 3
        /// gives a three-minute schedule. Editable.Read marks it as read-only for construction.
        /// </summary>
        [ControlType(Ralnovex.Driver.Dtos.ControlType.Dropdown)]
        [ReadOnlyDisplayName("Poll Interval (min)")]
        [ReadOnlyText("poll Interval disabled")]
        [DefaultValue(PollingInterval.Three)]
        [HtmlClass("noneList")]
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("pollInterval", DefaultValueHandling = DefaultValueHandling.Include)]
        [UserConfigured(Editable.Read)]
        [DisplayName("Poll Interval (min)")]
        [Display(Order = 7)]
        [Tab("Advanced", 0, Order = 99, IsRootUserOnly = true)]
        public PollingInterval PollInterval { get; set; }

        [ReadOnlyDisplayName("Uplink bearers")]
        [ReadOnlyText("Bearer watches")]
        [ControlType(ControlType.Select)]
        [UserConfigured(Editable.Construction)]
        [JsonProperty("autoDiscoverBearerWatches", DefaultValueHandling = DefaultValueHandling.Include)]
        [HtmlClass("noneList")]
        [JsonConverter(typeof(StringEnumConverter))]
        [DefaultValue(PollingMethod.Api)]
        [DisplayName("Bearer watches")]
        [Display(Order = 5)]
        [Section("Autodiscovery", "Automatically detect devices and features and add them to Ralnovex", "zoom", 2)]
        [Tab("SD-WAN", 1)]
        public PollingMethod AutoDiscoverBearerWatches { get; set; }

        [ReadOnlyDisplayName("Cisco Catalyst VPN peer")]
        [ReadOnlyText("Tunnel watches disabled")]
        [ControlType(ControlType.Select)]
        [UserConfigured(Editable.Construction)]
        [JsonProperty("autoDiscoverTunnelWatches", DefaultValueHandling = DefaultValueHandling.Include)]
        [HtmlClass("noneList")]
        [JsonConverter(typeof(StringEnumConverter))]
        [DefaultValue(AutoDiscoverTunnelWatchesOptions.TunnelsAndPerformanceTests)]
        [DisplayName("Tunnel watches")]
        [Display(Order = 6)]
        [Section("Autodiscovery", "Automatically detect devices and features and add them to Ralnovex", "zoom", 2)]
        [Tab("SD-WAN", 1)]
        public AutoDiscoverTunnelWatchesOptions AutoDiscoverTunnelWatches { get; set; }

        /// <summary>
        /// True only when bearer watches use PollingMethod.Api; any other option turns interface
        /// discovery off.
        /// </summary>
        [JsonIgnore]
        public bool IncludeInterfaces => AutoDiscoverBearerWatches == PollingMethod.Api;

        /// <summary>
        /// True only for TunnelsAndPerformanceTests, so performance tests are never included
        /// without tunnels.
        /// </summary>
        [JsonIgnore]
        public bool IncludePerformanceTests => AutoDiscoverTunnelWatches == AutoDiscoverTunnelWatchesOptions.TunnelsAndPerformanceTests;

        /// <summary>
        /// True for both Tunnels and TunnelsAndPerformanceTests, so turning on performance tests
        /// also turns this on.
        /// </summary>
        [JsonIgnore]
        public bool IncludeTunnels => AutoDiscoverTunnelWatches == AutoDiscoverTunnelWatchesOptions.Tunnels || AutoDiscoverTunnelWatches == AutoDiscoverTunnelWatchesOptions.TunnelsAndPerformanceTests;

        /// <summary>
        /// Groups child devices by location only when CreateLocations is set; otherwise no grouping
        /// is used.
        /// </summary>
        [JsonIgnore]
        public override DeviceGrouping ChildGrouping => CreateLocations ? DeviceGrouping.Location : DeviceGrouping.None;

        public int CpuCount { get; set; }

        [JsonProperty("cpuUtilizationType")]
        [DisplayName("CPU Utilization Type")]
        public CpuUtilizationType CpuUtilizationType { get; set; }

        public HostDetails Host { get; set; }

        /// <summary>
        /// Returns early when both references are the same object. Otherwise it defers to the typed
        /// overload below, which returns false for null or for any object that is not a Controller.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            return obj is Controller d && Equals(d);
        }

        /// <summary>
        /// Hashes only the base state. This stays consistent with Equals, because two equal
        /// controllers must first pass base.Equals.
        /// </summary>
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Each call builds a fresh API client from the current settings, so the discovery does not
        /// share a client with the poller.
        /// </summary>
        protected override IDiscovery CreateDiscovery() => new Discovery(this, CreateApi(), log);

        /// <summary>
        /// The poller gets its own API client and reads from the same queue that the scheduler
        /// below writes to.
        /// </summary>
        protected override IPoller CreatePoller(BlockingCollection<PollItem<Device>> queue) => new Poller(Name, CreateApi(), maxUrlLength, queue);

        protected override IScheduler<Device> CreateScheduler(BlockingCollection<PollItem<Device>> queue)
        {
            // Computed once, so a later change to PollInterval does not affect a scheduler that
            // has already been created.
            TimeSpan interval = GetPollInterval();
            // Devices are keyed by Id. stateProvider is a lambda that reads this controller's
            // properties each time it runs, so changes to CpuUtilizationType or the exclusion
            // flags show up in PollerState objects built after the change.
            return new Scheduler<Device>(
                name: Name,
                interval: interval,
                queue: queue,
                clock: () => DateTime.UtcNow,
                keyProvider: device => device.Id,
                stateProvider: device => new PollerState
                {
                    CpuUtilizationType = CpuUtilizationType,
                    ExcludePerDeviceAppRouteCall = ExcludePerDeviceAppRouteCollection,
                    ExcludePerDeviceInterfaceCall = ExcludePerDeviceInterfaceCollection,
                    ExcludePerDeviceStatisticsCall = ExcludePerDeviceStatisticsCollection,
                    ExcludePerDeviceTunnelCall = ExcludePerDeviceTunnelCollection,
                });
        }

        /// <summary>
        /// The cast throws InvalidCastException if model is not a Controller. Only Name, Host and
        /// CpuCount are copied. The method returns true if at least one of them changed and false
        /// when all three already match.
        /// </summary>
        protected override bool UpdateThis(IDevice model)
        {
            bool isUpdated = false;
            Controller d = (Controller)model;
            if (Name != d.Name)
            {
                Name = d.Name;
                isUpdated = true;
            }
            // object.Equals handles a null Host on either side before it calls HostDetails' own
            // equality.
            if (!object.Equals(Host, d.Host))
            {
                Host = d.Host;
                isUpdated = true;
            }
            if (CpuCount != d.CpuCount)
            {
                CpuCount = d.CpuCount;
                isUpdated = true;
            }
            return isUpdated;
        }

        /// <summary>
        /// Converts the enum's numeric value to minutes; for example, 5 becomes 00:05:00.
        /// </summary>
        public override TimeSpan GetPollInterval() => TimeSpan.FromMinutes((int)PollInterval);

        /// <summary>
        /// Explicit implementation, so Host can be set through ICiscoCatalystDevice without a
        /// second public setter.
        /// </summary>
        void ICiscoCatalystDevice.SetHost(HostDetails host) => Host = host;

        /// <summary>
        /// Builds a new client on every call; a null Policy, for example one cleared by
        /// deserialization, falls back to Api.Policy.Default.
        /// </summary>
        private ICiscoCatalystApi CreateApi() => ApiFactory.Create(Hostname, UserName, Password, IgnoreCertificateErrors, Policy ?? Api.Policy.Default, Name);

        /// <summary>
        /// Compares each listed setting one by one; HubTunnelThreshold goes through object.Equals,
        /// which still compares the boxed int values. Host and Policy rely on their types' Equals.
        /// </summary>
        private bool Equals(Controller other) => base.Equals(other)
            && AutoDiscoverBearerWatches == other.AutoDiscoverBearerWatches
            && AutoDiscoverTunnelWatches == other.AutoDiscoverTunnelWatches
            && CpuCount == other.CpuCount
            && CpuUtilizationType == other.CpuUtilizationType
            && CreateLocations == other.CreateLocations
            && object.Equals(Host, other.Host)
            && object.Equals(Hostname, other.Hostname)
            && object.Equals(HubTunnelThreshold, other.HubTunnelThreshold)
            && IgnoreCertificateErrors == other.IgnoreCertificateErrors
            && Password == other.Password
            && object.Equals(Policy, other.Policy)
            && PollInterval == other.PollInterval
            && Thumbprint == other.Thumbprint
            && UserName == other.UserName
            && ExcludePerDeviceStatisticsCollection == other.ExcludePerDeviceStatisticsCollection
            && ExcludePerDeviceTunnelCollection == other.ExcludePerDeviceTunnelCollection
            && ExcludePerDeviceAppRouteCollection == other.ExcludePerDeviceAppRouteCollection
            && ExcludePerDeviceInterfaceCollection == other.ExcludePerDeviceInterfaceCollection;

    }
}
