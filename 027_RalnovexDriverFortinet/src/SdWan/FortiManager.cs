/*
 * Describes a FortiManager controller: its user-set connection and autodiscovery settings, how
 * they are validated and serialized, and how it builds the API client that its discovery and
 * poller use. Settings are bound from camel-cased JSON, and the attributes drive validation,
 * defaults and the editor layout. CreateApi turns the credentials, hostname, certificate flag and
 * concurrency limit into an HttpClient wrapped in a FortinetApi. CreateDiscovery and CreatePoller
 * each call CreateApi, so each gets its own client. The poller and scheduler share the queue
 * passed in by the base class, and the scheduler runs at Poller.PollInterval.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using Ralnovex.Driver.Attributes;
using Ralnovex.Driver.Discovery;
using Ralnovex.Driver.Dtos;
using Ralnovex.Driver.Fortinet.Api;
using Ralnovex.Driver.Samples;
using Ralnovex.Driver.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Ralnovex.Driver.Fortinet.SdWan
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    [Manufacturer(Name = "Fortinet")]
    [DeviceCategory(Category = DeviceCategory.Management)]
    public sealed class FortiManager : PollableController<FortiManager>, IController, IPollPeriod, ICertificateSettings
    {
        /// <summary>
        /// Upper bounds for the MaxLength attributes below; the admin-domain limit also caps Vdom.
        /// </summary>
        private const int maxAdminDomainLength = 100;
        private const int maxPasswordLength = 50;
        private const int maxUrlLength = 200;
        private const int maxUserNameLength = 50;

        /// <summary>
        /// Creates a controller with a freshly generated GUID string as its id.
        /// </summary>
        public FortiManager()
            : this(Guid.NewGuid().ToString())
        {
        }

        public FortiManager(string id)
            : base(id)
        {
        }

        /// <summary>
        /// Children are grouped by location only when CreateLocations is set; otherwise no
        /// grouping.
        /// </summary>
        [JsonIgnore]
        public override DeviceGrouping ChildGrouping => CreateLocations ? DeviceGrouping.Location : DeviceGrouping.None;
        
        [UserConfigured(Editable.Create)]
        [Display(Order = 5)]
        [DisplayName("Admin domain")]
        [Required(AllowEmptyStrings = false)]
        [MaxLength(FortiManager.maxAdminDomainLength)]
        [JsonProperty("adminDomain")]
        [Tab("Main")]
        public string AdminDomain { get; set; }
        
        /// <summary>
        /// Populate together with DefaultValue means that when the JSON has no autoDiscoverUplinks,
        /// the property is set to Wans instead of the enum's default.
        /// </summary>
        [UserConfigured(Editable.Create)]
        [Display(Order = 6)]
        [DisplayName("Bearer watches")]
        [JsonProperty("autoDiscoverUplinks", DefaultValueHandling = DefaultValueHandling.Populate)]
        [ReadOnlyDisplayName("Uplink bearers")]
        [ReadOnlyText("Bearer watches")]
        [Section("Autodiscovery", "Automatically detect devices and features and add them to Ralnovex", "zoom", 2)]
        [ControlType(ControlType.InputEnum)]
        [HtmlClass("noneList")]
        [DefaultValue(AutoDiscoverUplinks.Wans)]
        [JsonConverter(typeof(StringEnumConverter))]
        [Tab("SD-WAN", 1)]
        public AutoDiscoverUplinks AutoDiscoverUplinks { get; set; }

        [UserConfigured(Editable.Create)]
        [Display(Order = 6)]
        [DisplayName("Locations")]
        [ReadOnlyDisplayName("Auto create")]
        [ReadOnlyText("Locations disabled")]
        [JsonProperty("createLocations")]
        [Tab("Main")]
        public bool CreateLocations { get; set; }

        /// <summary>
        /// Missing from JSON, this becomes TunnelsAndPerformanceTests through Populate and the
        /// DefaultValue.
        /// </summary>
        [Display(Order = 7)]
        [DisplayName("Tunnel watches")]
        [JsonProperty("autoDiscoverTunnelWatches", DefaultValueHandling = DefaultValueHandling.Populate)]
        [ReadOnlyDisplayName("Fortinet VPN peer")]
        [ReadOnlyText("Tunnel watches disabled")]
        [Section("Autodiscovery", "Automatically detect devices and features and add them to Ralnovex", "zoom", 2)]
        [UserConfigured(Editable.Create)]
        [HtmlClass("noneList")]
        [ControlType(ControlType.InputEnum)]
        [DefaultValue(AutoDiscoverTunnelWatchesOptions.TunnelsAndPerformanceTests)]
        [JsonConverter(typeof(StringEnumConverter))]
        [Tab("SD-WAN", 1)]
        public AutoDiscoverTunnelWatchesOptions AutoDiscoverTunnelWatches { get; set; }

        
        [UserConfigured(Editable.Create)]
        [Display(Order = 1)]
        [DisplayName("Hostname")]
        [Required(AllowEmptyStrings = false)]
        [MaxLength(maxUrlLength)]
        [JsonProperty("hostname")]
        [HostnamePort]
        [Tab("Main")]
        public string Hostname { get; set; }

        /// <summary>
        /// True only for Wans; any other uplink option turns interface discovery off.
        /// </summary>
        [JsonIgnore]
        public bool IncludeInterfaces => AutoDiscoverUplinks == AutoDiscoverUplinks.Wans;

        /// <summary>
        /// Performance tests need the TunnelsAndPerformanceTests option, and that option also turns
        /// IncludeTunnels on.
        /// </summary>
        [JsonIgnore]
        public bool IncludePerformanceTests => AutoDiscoverTunnelWatches == AutoDiscoverTunnelWatchesOptions.TunnelsAndPerformanceTests;

        /// <summary>
        /// Every option except None enables tunnel discovery, so TunnelsAndPerformanceTests
        /// discovers tunnels as well.
        /// </summary>
        [JsonIgnore]
        public bool IncludeTunnels => AutoDiscoverTunnelWatches != AutoDiscoverTunnelWatchesOptions.None;


        [DisplayName("Ignore certificate errors")]
        [Display(Order = 2)]
        [ControlType(ControlType.CheckboxCollection)]
        [UserConfigured(Editable.Create)]
        [JsonProperty("ignoreCertificateErrors", DefaultValueHandling = DefaultValueHandling.Populate)]
        [WarningText("This is a security risk. Proceed with caution.")]
        [Tab("Main")]
        public bool IgnoreCertificateErrors { get; set; }

        /// <summary>
        /// Has no DefaultValue attribute, so a missing value stays null, and CreateApi then uses
        /// 20.
        /// </summary>
        [JsonProperty("maxConcurrentRequests", DefaultValueHandling = DefaultValueHandling.Populate)]
        public int? MaxConcurrentRequests { get; set; }

        [UserConfigured(Editable.Create)]
        [DisplayName("Password")]
        [Display(Order = 4)]
        [Required(AllowEmptyStrings = false)]
        [MaxLength(maxPasswordLength)]
        [PasswordPropertyText(true)]
        [JsonProperty("password")]
        [Tab("Main")]
        public string Password { get; set; }
        
        /// <summary>
        /// Shown only to root users, on the Advanced tab.
        /// </summary>
        [Display(Order = 1)]
        [DisplayName("Thumbprint")]
        [ControlType(ControlType.Text)]
        [JsonProperty("thumbprint")]
        [Tab("Advanced", Order = 99, IsRootUserOnly = true)]
        [UserConfigured(Editable.Create)]
        public string Thumbprint { get; set; }

        /// <summary>
        /// A missing vdom is filled with "root".
        /// </summary>
        [Display(Order = 2)]
        [DisplayName("Vdom")]
        [ControlType(ControlType.Text)]
        [JsonProperty("vdom")]
        [Tab("Advanced", Order = 99, IsRootUserOnly = true)]
        [UserConfigured(Editable.Create)]
        [DefaultValue("root")]
        [MaxLength(maxAdminDomainLength)]
        public string Vdom { get; set; }

        [UserConfigured(Editable.Create)]
        [Display(Order = 3)]
        [DisplayName("Username")]
        [Required(AllowEmptyStrings = false)]
        [MaxLength(maxUserNameLength)]
        [JsonProperty("userName")]
        [Tab("Main")]
        public string UserName { get; set; }

        public HostDetails Host { get; set; }


        /// <summary>
        /// The interval is a fixed three minutes and does not depend on any setting.
        /// </summary>
        public override TimeSpan GetPollInterval()
        {
            return TimeSpan.FromMinutes(3);
        }

        /// <summary>
        /// Returns true at once when obj is this same instance; otherwise obj must be a
        /// FortiManager with equal settings.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this == obj || obj is FortiManager p && Equals(p);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Compares the base state and every setting field, Password and Host included, so changing
        /// any one of them makes two controllers unequal.
        /// </summary>
        private bool Equals(FortiManager other)
        {
            return base.Equals(other) && AdminDomain == other.AdminDomain
                   && CreateLocations == other.CreateLocations && Equals(Host, other.Host)
                   && Hostname == other.Hostname && IgnoreCertificateErrors == other.IgnoreCertificateErrors
                   && MaxConcurrentRequests == other.MaxConcurrentRequests && Password == other.Password
                   && Thumbprint == other.Thumbprint && AutoDiscoverUplinks == other.AutoDiscoverUplinks
                   && AutoDiscoverTunnelWatches == other.AutoDiscoverTunnelWatches && UserName == other.UserName && Vdom == other.Vdom;
        }

        private IFortinetApi CreateApi()
        {
            // A nullable compare with null gives false, so null, 0 or a negative value all give
            // 20, while 8 stays 8.
            int maxConcurrentRequests = MaxConcurrentRequests > 0 ? MaxConcurrentRequests.Value : 20;

            HttpClient httpClient;
            // The callback returns true for every certificate, so TLS validation errors are
            // ignored only when the user has ticked this box.
            if (IgnoreCertificateErrors)
            {
                httpClient = HttpClientFactory.Create(Hostname, maxConcurrentRequests,
                    (message, certificate, chain, errors) => { return true; });
            }
            else
            {
                httpClient = HttpClientFactory.Create(Hostname, maxConcurrentRequests);
            }

            // The same concurrency limit goes to the HTTP client and to the API wrapper.
            return new FortinetApi(UserName, Password, AdminDomain, httpClient, maxConcurrentRequests);
        }

        protected override IDiscovery CreateDiscovery()
        {
            var api = CreateApi();
            return new Discovery(this, api);
        }

        /// <summary>
        /// Each call builds a separate API client through CreateApi, apart from the one used by
        /// discovery. The clock is passed as a delegate that returns the current UTC time.
        /// </summary>
        protected override IPoller CreatePoller(BlockingCollection<PollItem<FortiManager>> queue)
        {
            return new Poller(CreateApi(), Name, maxUrlLength, queue, 20, () => DateTime.UtcNow);
        }

        protected override IScheduler<FortiManager> CreateScheduler(BlockingCollection<PollItem<FortiManager>> queue)
        {
            return new Scheduler<FortiManager>(Name, Poller.PollInterval, queue, () => DateTime.UtcNow);
        }

        /// <summary>
        /// Throws InvalidCastException if model is not a FortiManager. Only Name and Host are
        /// copied, and the return value tells the caller whether anything changed.
        /// </summary>
        protected override bool UpdateThis(IDevice model)
        {
            var source = (FortiManager)model;
            // When both already match, nothing is written and false is returned.
            if (Name.Equals(source.Name) && Equals(Host, source.Host))
            {
                return false;
            }

            Name = source.Name;
            Host = source.Host;
            return true;
        }
    }
}
