/*
 * Holds the user-configured settings for an Extreme cloud WiFi controller and builds the objects
 * that monitor it. Attributes on each property drive how a setting is shown, validated, serialized
 * and when it may be edited. CreateDiscovery and CreatePoller each build a fresh API client from
 * ApiUrl, the credentials and LogJson, while CreateScheduler pairs PollInterval with a UTC clock.
 * Equality covers every configured setting, so changing any one of them makes two instances
 * unequal.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Ralnovex.Driver.Attributes;
using Ralnovex.Driver.Discovery;
using Ralnovex.Driver.Dtos;
using Ralnovex.Driver.Extreme.Api;
using Ralnovex.Driver.Samples;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ralnovex.Driver.Extreme
{
  [ManufacturerAttribute(Name = "Extreme")]
  [DeviceCategory(Category = DeviceCategory.WiFiController)]
  [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
  [List(Order = 99)]
  public sealed class Controller : PollableController<Controller>
  {
    /// <summary>
    /// Constants because attribute arguments such as MaxLength must be compile-time values; both
    /// limits are 50 characters.
    /// </summary>
    const int maxUserNameLength = 50;
    const int maxPasswordLength = 50;

    [UserConfigured(Editable.AtProvisionAndMonitor)]
    [Display(Order = 3)]
    [DisplayName("Username")]
    [Required(AllowEmptyStrings = false)]
    [MaxLength(maxUserNameLength)]
    [JsonProperty("userName")]
    [Tab(TabName.Main)]
    public string UserName { get; set; }

    [UserConfigured(Editable.AtProvisionAndMonitor)]
    [DisplayName("Password")]
    [Display(Order = 4)]
    [Required(AllowEmptyStrings = false)]
    [MaxLength(maxPasswordLength)]
    [PasswordPropertyText(true)]
    [JsonProperty("password")]
    [Tab(TabName.Main)]
    public string Password { get; set; }

    /// <summary>
    /// DefaultValue only describes a default to code that reads the attribute; the auto-property
    /// itself starts false until something sets it.
    /// </summary>
    [Display(Order = 5)]
    [DisplayName("Locations")]
    [JsonProperty("createLocations")]
    [ReadOnlyDisplayName("Auto create")]
    [ReadOnlyText("Locations disabled")]
    [DefaultValue(true)]
    [Tab(TabName.Main)]
    [UserConfigured(Editable.AtProvisionAndMonitor)]
    public bool CreateLocations { get; set; }

    /// <summary>
    /// Children are grouped by location only when CreateLocations is true; otherwise no grouping is
    /// applied.
    /// </summary>
    public override DeviceGrouping ChildGrouping => CreateLocations ? DeviceGrouping.Location : DeviceGrouping.None;

    [UserConfigured(Editable.AtProvisionAndMonitor)]
    [Display(Order = 1)]
    [DisplayName("WiFi")]
    [ReadOnlyDisplayName("WiFi")]
    [ReadOnlyText("WiFi disabled")]
    [JsonProperty("autoDiscoverWifi", DefaultValueHandling = DefaultValueHandling.Include)]
    [JsonConverter(typeof(StringEnumConverter))]
    [HtmlClass("noneList")]
    [ControlTypeAttribute(ControlType.RadioGroup)]
    [DefaultValue(AutoDiscoverWiFiOptions.Enabled)]
    [Section("Autodiscovery", "Automatically detect devices and features and add them to Ralnovex", "zoom", 2)]
    [Tab("WiFi", Order = 2, IsRootUserOnly = false)]
    public AutoDiscoverWiFiOptions AutoDiscoverWiFi { get; set; }

    /// <summary>
    /// Unlike most settings here, this one is marked editable at provision only; the initializer
    /// and the DefaultValue string both give five minutes.
    /// </summary>
    [Display(Order = 1)]
    [DisplayName("Polling interval")]
    [ControlType(ControlType.Textbox)]
    [JsonProperty("pollInterval")]
    [Tab(TabName.Advanced, Order = 3, IsRootUserOnly = true)]
    [DefaultValue("00:05:00")]
    [UserConfigured(Editable.AtProvision)]
    public TimeSpan PollInterval { get; set; } = TimeSpan.FromMinutes(5);

    [Display(Order = 2)]
    [DisplayName("API URL")]
    [ControlType(ControlType.Textbox)]
    [JsonProperty("apiUrl")]
    [Tab(TabName.Advanced, Order = 3, IsRootUserOnly = true)]
    [DefaultValue("https://api.extremecloudiq.com")]
    [UserConfigured(Editable.AtProvisionAndMonitor)]
    public string ApiUrl { get; set; }

    [Display(Order = 3)]
    [DisplayName("Include Interface Statistics")]
    [ControlType(ControlType.Checkbox)]
    [JsonProperty("includeInterfaceStatistics")]
    [Tab(TabName.Advanced, Order = 3, IsRootUserOnly = true)]
    [DefaultValue(true)]
    [UserConfigured(Editable.AtProvisionAndMonitor)]
    public bool IncludeInterfaceStatistics { get; set; }

    [Display(Order = 4)]
    [DisplayName("Include Simulated Devices")]
    [ControlType(ControlType.Checkbox)]
    [JsonProperty("includeSimulatedDevices")]
    [Tab(TabName.Advanced, Order = 3, IsRootUserOnly = true)]
    [DefaultValue(false)]
    [UserConfigured(Editable.AtProvisionAndMonitor)]
    public bool IncludeSimulatedDevices { get; set; }

    [Display(Order = 5)]
    [DisplayName("Log JSON")]
    [ControlType(ControlType.Checkbox)]
    [JsonProperty("logJson")]
    [Tab(TabName.Advanced, Order = 3, IsRootUserOnly = true)]
    [UserConfigured(Editable.AtProvisionAndMonitor)]
    public bool LogJson { get; set; }

    public override TimeSpan GetPollInterval()
    {
      return PollInterval;
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(this, obj))
      {
        return true;
      }

      Controller child = obj as Controller;

      return child != null && Equals(child);
    }

    /// <summary>
    /// The hash comes from the base only, so the settings compared in Equals do not affect it.
    /// </summary>
    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    /// <summary>
    /// Discovery gets its own API client rather than sharing one with the poller.
    /// </summary>
    protected override IDiscovery CreateDiscovery()
    {
      IExtremeApi api = CreateApi();
      return new Discovery(this, api);
    }

    protected override IPoller CreatePoller(BlockingCollection<PollItem<Controller>> queue)
    {
      // The poller gets a new API client, this controller's name, the value 100 and the queue
      // passed in.
      return new Poller(CreateApi(), this.Name, 100, queue);
    }

    protected override IScheduler<Controller> CreateScheduler(BlockingCollection<PollItem<Controller>> queue)
    {
      // The clock is a delegate, so the scheduler reads the current UTC time each time it calls
      // it.
      return new Scheduler<Controller>(Name, PollInterval, queue, () => DateTime.UtcNow);
    }

    /// <summary>
    /// The client is built from the property values at call time, so later setting changes reach
    /// only clients created afterwards.
    /// </summary>
    IExtremeApi CreateApi()
    {
      ILog logger = LogManager.GetLogger("IExtremeApi");

      ApiFactory apiFactory = new ApiFactory();

      return apiFactory.Create(ApiUrl, UserName, Password, LogJson, logger);
    }

    /// <summary>
    /// Static object.Equals per field tolerates null strings; Password is compared too, so a
    /// credential change alone makes instances unequal.
    /// </summary>
    bool Equals(Controller other)
    {
      return base.Equals(other) &&
             Equals(UserName, other.UserName) &&
             Equals(Password, other.Password) &&
             Equals(CreateLocations, other.CreateLocations) &&
             Equals(AutoDiscoverWiFi, other.AutoDiscoverWiFi) &&
             Equals(PollInterval, other.PollInterval) &&
             Equals(ApiUrl, other.ApiUrl) &&
             Equals(IncludeInterfaceStatistics, other.IncludeInterfaceStatistics) &&
             Equals(IncludeSimulatedDevices, other.IncludeSimulatedDevices) &&
             Equals(LogJson, other.LogJson);
    }

    /// <summary>
    /// Always reports that nothing was updated from the given model.
    /// </summary>
    protected override bool UpdateThis(IDevice model)
    {
      return false;
    }
  }
}
