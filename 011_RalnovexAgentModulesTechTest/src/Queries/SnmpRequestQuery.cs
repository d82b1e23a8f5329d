/*
 * Runs one SNMP request from start to finish. Create picks the concrete query by the request's
 * runtime type. ExecuteAsync resolves the target, or its proxy, to an endpoint, maps that to
 * bindings, builds a request context and passes it to the subclass's ExecuteAsync overload. One
 * timeout from Request.Timeout, linked with the caller's token, bounds the DNS and SNMP stages
 * together. Failures become error responses from the subclass, tagged with a DnsStatus, while
 * cancellation by the caller is rethrown. A version 2 SNMP timeout retries once as version 1.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Snmp;
using log4net;

namespace Ralnovex.Agent.Modules.TechTest.Queries
{
	internal abstract class SnmpRequestQuery : IQuery<SnmpResponse>
	{
		/// <summary>
		/// Dispatches on the request's runtime type; an SnmpRequest that is neither a
		/// TechTestRequest nor a WapRequest throws NotSupportedException.
		/// </summary>
		public static SnmpRequestQuery Create(SnmpRequest request, IRequestContextFactory contextFactory, IManager manager)
		{
			if (request == null)
				throw new ArgumentNullException("request");
			if (contextFactory == null)
				throw new ArgumentNullException("contextFactory");
			if (manager == null)
				throw new ArgumentNullException("manager");

			TechTestRequest techTestRequest;
			if ((techTestRequest = request as TechTestRequest) != null)
				return new TechTestRequestQuery(techTestRequest, contextFactory, manager);

			WapRequest wapRequest;
			if ((wapRequest = request as WapRequest) != null)
				return new WapRequestQuery(wapRequest, contextFactory, manager);

			throw new NotSupportedException("Request type not supported: " + request.GetType().Name);
		}

		protected SnmpRequestQuery(SnmpRequest request, IRequestContextFactory contextFactory, IManager manager)
		{
			if (request == null)
				throw new ArgumentNullException("request");
			if (contextFactory == null)
				throw new ArgumentNullException("contextFactory");
			if (manager == null)
				throw new ArgumentNullException("manager");

			Request = request;
			ContextFactory = contextFactory;
			Manager = manager;
		}

		protected IRequestContextFactory ContextFactory { get; private set; }
		protected IManager Manager { get; private set; }
		protected SnmpRequest Request { get; private set; }

		public async Task<SnmpResponse> ExecuteAsync(CancellationToken cancellationToken)
		{
			// The timeout starts counting here, so Request.Timeout covers resolution and every
			// SNMP attempt; the linked token fires on either the caller's cancellation or this
			// timeout.
			using (var timeoutTokenSource = new CancellationTokenSource(Request.Timeout))
			using (var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutTokenSource.Token))
			{
				IPEndPoint endPoint;
				DnsStatus dnsStatus;
				try
				{
					// With proxy data, the endpoint comes from the proxy's address and port
					// instead of the target's.
					if (Request.ProxyInfo.HasProxyData())
					{
						endPoint = await ResolveAsync(Request.ProxyInfo.RalnovexProxyServerAddress, Request.ProxyInfo.ProxyPort, linkedTokenSource.Token);
					}
					else
					{
						endPoint = await ResolveAsync(Request.Address, Request.Port, linkedTokenSource.Token);
					}

					dnsStatus = IsIpAddress(Request.Address) ? DnsStatus.NotUsed : DnsStatus.Success;
				}
				catch (SocketException ex)
				{
					log.WarnFormat("Error resolving address {0}: {1}", Request.Address, ex);
					return CreateErrorResponse(ex.Message, DnsStatus.Fail);
				}
				catch (OperationCanceledException)
				{
					// Caller cancellation propagates as OperationCanceledException; only the
					// internal timeout becomes an error response, and any other cancellation is
					// rethrown.
					cancellationToken.ThrowIfCancellationRequested();
					if (timeoutTokenSource.IsCancellationRequested)
					{
						log.WarnFormat("[{0}] query timed out after {1}", Request.Address, Request.Timeout);
						return CreateErrorResponse("DNS Timeout.", DnsStatus.Fail);
					}
					else
					{
						throw;
					}
				}

				// The version can drop inside the loop, so the Version stamped on a response is
				// the one that produced it.
				int version = Request.PreferredSnmpVersion;
				var bindings = Mapper.Map(Request, endPoint);
				var retryPolicy = new RetryPolicy(Request.SnmpRetries, Request.SnmpTimeout);
				// The loop repeats only after a version 2 TimeoutException; every other path
				// returns or throws, so there are at most two attempts.
				while (true)
				{
					try
					{
						var context = await ContextFactory.CreateAsync(bindings, version, AccessMode.ReadOnly, retryPolicy, cancellationToken);
						log.InfoFormat("[{0}] Query: {1} Version: {2}", context.Binding.EndPoint, Request.GetType().Name, version);
						var response = await ExecuteAsync(context, bindings, linkedTokenSource.Token);
						// DnsStatus and Version are set after the subclass builds the response, so
						// subclasses need not set them.
						response.DnsStatus = dnsStatus;
						response.Version = version;
						return response;
					}
					catch (OperationCanceledException)
					{
						cancellationToken.ThrowIfCancellationRequested();
						if (timeoutTokenSource.IsCancellationRequested)
						{
							log.WarnFormat("[{0}] query test timed out after {1}", Request.Address, Request.Timeout);
							return CreateErrorResponse("SNMP Timeout.", dnsStatus);
						}
						else
						{
							throw;
						}
					}
					catch (TimeoutException)
					{
						// This is separate from the overall timeout above. For example, with
						// preferred version 2 the first TimeoutException retries as version 1, and
						// a second one returns an error; versions other than 2 get no fallback.
						if (version == 2)
						{
							log.WarnFormat("[{0}] query SNMP request timed out after {1}. Dropping to SNMP v1", Request.Address, Request.SnmpTimeout);
							// if request timed out for version 2 then fallback to version 1.
							version = 1;
						}
						else
						{
							return CreateErrorResponse("SNMP Timeout.", dnsStatus);
						}
					}
					catch (Exception ex)
					{
						// Any other failure, including one from context creation or the subclass,
						// becomes an error response carrying the DNS status already reached.
						log.WarnFormat("[{0}] Unable to complete the query: {1}", endPoint, ex);
						return CreateErrorResponse(ex.Message, dnsStatus);
					}
				}
			}
		}

		/// <summary>
		/// Subclasses build a failed response of their own type; when no status is passed,
		/// DnsStatus is the enum's default value.
		/// </summary>
		protected abstract SnmpResponse CreateErrorResponse(string error, DnsStatus dnsStatus = default(DnsStatus));

		/// <summary>
		/// Does the subclass-specific SNMP work once a context exists; it receives the linked
		/// token, so the overall timeout can cancel it.
		/// </summary>
		protected abstract Task<SnmpResponse> ExecuteAsync(RequestContext context, System.Collections.Generic.IList<Binding> bindings, CancellationToken cancellationToken);

		private static bool IsIpAddress(string address)
		{
			return IPAddress.TryParse(address, out var ip);
		}

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// IP literals return at once; otherwise the DNS lookup cannot take a token, so
		/// cancellation is emulated by racing it against an endless delay tied to the token.
		/// </summary>
		private static async Task<IPEndPoint> ResolveAsync(string address, int port, CancellationToken cancellationToken)
		{
			if (IPAddress.TryParse(address, out var ip))
			{
				return new IPEndPoint(ip, port);
			}

			// A private linked source lets the finally block stop the delay without cancelling the
			// caller's token.
			using (var delayCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, CancellationToken.None))
			using (var delayTask = Task.Delay(Timeout.Infinite, delayCts.Token))
			{
				try
				{
					var hostEntryTask = Dns.GetHostEntryAsync(address); // This does does not take a CancellationToken.
					await Task.WhenAny(delayTask, hostEntryTask);
					// If the token fired first, this throws while the lookup keeps running in the
					// background.
					cancellationToken.ThrowIfCancellationRequested();

					var hostEntry = await hostEntryTask;
					if (hostEntry != null && hostEntry.AddressList.Length > 0)
					{
						// Only the first address is used, so when a name has several addresses,
						// the resolver's order decides which one.
						return new IPEndPoint(hostEntry.AddressList[0], port);
					}

					// 11004 => "The requested name is valid, but no data of the requested type was found"
					// https://msdn.microsoft.com/en-us/library/windows/desktop/ms740668(v=vs.85).aspx
					throw new SocketException(11004);
				}
				finally
				{
					// Cancels the endless delay on every exit path so that its wait does not
					// linger.
					delayCts.Cancel();
				}
			}
		}
	}
}
