/*
 * Keeps one account's settings and turns them into the parts the base class runs. Discovery and
 * the poller each get their own API client from CreateClient. The scheduler and the poller share
 * the queue the base class hands in, and both use the poller's interval. Equality compares the
 * base plus every setting, so any edited setting makes two controllers unequal.
 */
namespace Ralnovex.Driver.ThousandEyes
{
	using System;
	using System.Collections.Concurrent;
	using System.ComponentModel;
	using System.ComponentModel.DataAnnotations;
	using log4net;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;
	using Ralnovex.Driver.Attributes;
	using Ralnovex.Driver.Discovery;
	using Ralnovex.Driver.Dtos;
	using Ralnovex.Driver.Samples;

	/// <summary>
	/// One ThousandEyes account (an account group of it): discovers its agents and the ping and
	/// HTTP server tests they run, and polls their state and results every five minutes.
	/// </summary>
	[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
	[Manufacturer(Name = Oem.Manufacturer)]
	[DeviceCategory(Category = DeviceCategory.Network)]
	public sealed class Controller : PollableController<Controller>
	{
		/// <summary>
		/// The same limit goes both to the poller and to the client factory, so changing it here
		/// keeps the two equal.
		/// </summary>
		private const int maxServerConnections = 10;
		/// <summary>
		/// Used only as the upper bound on the length of BaseUri.
		/// </summary>
		private const int maxUrlLength = 200;

		/// <summary>
		/// Logger named for the API type, shared by every client and by its text serializer.
		/// </summary>
		private static readonly ILog apiLog = LogManager.GetLogger(typeof(Api.V6.Api));

		public Controller()
		{
			// Both constructors start from the API's default URL, so a controller has one until
			// the user sets another.
			BaseUri = Api.V6.Api.DefaultBaseUri;
		}

		public Controller(string id) : base(id)
		{
			BaseUri = Api.V6.Api.DefaultBaseUri;
		}

		[Required(AllowEmptyStrings = false), MaxLength(maxUrlLength)]
		[UserConfigured(Editable.Construction)]
		[DisplayName("API URL")]
		public string BaseUri { get; set; }

		[Required(AllowEmptyStrings = false)]
		[UserConfigured(Editable.AtProvisionAndMonitor)]
		[PasswordPropertyText(true), DisplayName("OAuth bearer token")]
		[ControlType(ControlType.Password)]
		public string BearerToken { get; set; }

		/// <summary>
		/// Null means every account group: discovery then keeps tests of any group, and the client
		/// factory receives null.
		/// </summary>
		[UserConfigured(Editable.AtProvisionAndMonitor)]
		[ControlType(ControlType.AccountGroupSelector)]
		[DisplayName("Account group")]
		public int? AccountGroupId { get; set; }

		[UserConfigured(Editable.AtProvisionAndMonitor)]
		[JsonConverter(typeof(StringEnumConverter))]
		[DisplayName("HTTP server tests")]
		public AutoDiscoverHttpServerOptions AutoDiscoverHttpServer { get; set; }

		[UserConfigured(Editable.AtProvisionAndMonitor)]
		[JsonConverter(typeof(StringEnumConverter))]
		[DisplayName("ICMP ping tests")]
		public AutoDiscoverICMPPingOptions AutoDiscoverICMPPing { get; set; }

		[UserConfigured(Editable.AtProvisionAndMonitor)]
		[WarningText("This is a security risk. Proceed with caution.")]
		public bool IgnoreCertificateErrors { get; set; }

		[JsonIgnore]
		public override DeviceGrouping ChildGrouping => DeviceGrouping.Controller;

		public override TimeSpan GetPollInterval() => Poller.PollInterval;

		/// <summary>
		/// A change to any setting listed here makes the configurations unequal; a setting added to
		/// the class must be added here too.
		/// </summary>
		public override bool Equals(object obj) =>
			ReferenceEquals(this, obj) || obj is Controller other && base.Equals(other) && BaseUri == other.BaseUri && BearerToken == other.BearerToken &&
			AccountGroupId == other.AccountGroupId && AutoDiscoverHttpServer == other.AutoDiscoverHttpServer &&
			AutoDiscoverICMPPing == other.AutoDiscoverICMPPing && IgnoreCertificateErrors == other.IgnoreCertificateErrors;

		/// <summary>
		/// Keeping the base hash is consistent, because Equals is true only when base.Equals is
		/// also true.
		/// </summary>
		public override int GetHashCode() => base.GetHashCode();

		protected override IDiscovery CreateDiscovery() => new Discovery(this, CreateClient());

		/// <summary>
		/// The poller gets a client separate from the one discovery uses.
		/// </summary>
		protected override IPoller CreatePoller(BlockingCollection<PollItem<Controller>> queue) =>
			new Poller(Name, maxServerConnections, queue, CreateClient());

		/// <summary>
		/// The clock is passed as a delegate that returns DateTime.UtcNow.
		/// </summary>
		protected override IScheduler<Controller> CreateScheduler(BlockingCollection<PollItem<Controller>> queue) =>
			new Scheduler<Controller>(Name, Poller.PollInterval, queue, () => DateTime.UtcNow);

		/// <summary>
		/// The discovered model carries nothing of the controller's own.
		/// </summary>
		protected override bool UpdateThis(IDevice model) => false;

		/// <summary>
		/// Builds a new client on every call from the current settings, so edited settings take
		/// effect in the next discovery or poller.
		/// </summary>
		private IApiClient CreateClient() =>
			new ApiClientFactory().Create(BaseUri, BearerToken, maxServerConnections, IgnoreCertificateErrors, apiLog,
				new Api.V6.Serialization.TextSerializer(apiLog, false), AccountGroupId);
	}
}
