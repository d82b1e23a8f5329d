using log4net;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace TorteTro
{
	/// <summary>
	/// A NetFlow version 5, 9, or 10 (IPFIX) collector that supports IP version 4 and 6.
	/// </summary>
	public sealed class NetFlowClient : INetFlowClient
	{
		private const int MaxUdpPacketSize = 65536;
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private readonly BlockingCollection<RawPacket> flowPacketQueue;
		private readonly CancellationTokenSource cts;
		private readonly ushort port;
		private bool closed;
		private Task collectorTask;
		private readonly UdpClient udpClient;

		/// <summary>
		/// Initializes a new instance of the <see cref="NetFlowClient" /> class.
		/// </summary>
		public NetFlowClient()
			: this(Properties.Settings.Default.FlowPort, AddressFamily.InterNetwork)
		{}

		/// <summary>
		/// Initializes a new instance of the <see cref="NetFlowClient" /> class on the specified port.
		/// </summary>
		/// <param name="port">The UDP port on which to listen.</param>
		/// <param name="addressFamily">The AddressFamily used to initialize the underlying socket.</param>
		public NetFlowClient(ushort port, AddressFamily addressFamily)
		{
			// A 1 MB socket receive buffer lets the OS hold a burst of datagrams while this loop
			// copies and queues the previous one.
			this.udpClient = new UdpClient(addressFamily) { Client = { ReceiveBufferSize = 1048576 /*1MB*/ } };
			this.port = port;
			flowPacketQueue = new BlockingCollection<RawPacket>();
			cts = new CancellationTokenSource();
		}

		/// <summary>
		/// Gets the number of pending flow packets in the buffer.
		/// </summary>
		public long BufferSize => flowPacketQueue.Count;

		/// <summary>
		/// Gets the port number for the client.
		/// </summary>
		public ushort Port => port;

		/// <summary>
		/// Gets the AddressFamily for the client.
		/// </summary>
		public AddressFamily AddressFamily => udpClient.Client.AddressFamily;

		/// <summary>
		/// Starts collecting flow packets.
		/// </summary>
		public void Open()
		{
			if (closed)
				throw new ObjectDisposedException(GetType().Name);

			if (collectorTask != null)
				throw new InvalidOperationException("Already opened.");

			udpClient.Client.Bind(new IPEndPoint(this.AddressFamily == AddressFamily.InterNetwork ? IPAddress.Any : IPAddress.IPv6Any, port));

			// LongRunning because Receive blocks in ReceiveFrom for the client's whole life. The
			// token only keeps the task from starting if cancellation has already happened.
			collectorTask = Task.Factory.StartNew(Receive, cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
		}

		/// <summary>
		/// Stops listening for incoming flow packets.
		/// </summary>
		public void Dispose()
		{
			// Close first so the receive task has stopped before the queue it adds to is disposed.
			Close();
			flowPacketQueue.Dispose();
			cts.Dispose();
		}

		/// <summary>
		/// Stops listening for incoming flow packets.
		/// </summary>
		public void Close()
		{
			if (closed)
				return;

			closed = true;

			// Cancel the cancellation token to fast-track the end of the CollectorTask.
			cts.Cancel();

			// Closing the socket ends a blocked ReceiveFrom. Cancelling the token alone does not
			// wake it.
			if (udpClient != null)
				udpClient.Close();

			// Wait for the task to finish gracefully.
			if (collectorTask != null)
			{
				try
				{
					// Waits up to 30 seconds. A timeout or a faulted task is logged and not
					// rethrown, so Close never throws from here.
					if (!collectorTask.Wait(30000))
						throw new TimeoutException();
				}
				catch (Exception ex)
				{
					log.Error("NetFlow collector task did not stop gracefully.", ex);
				}
			}
		}

		/// <summary>
		/// Gets the next available datagram.
		/// </summary>
		/// <param name="cancellationToken">A cancellation token to observe.</param>
		/// <returns></returns>
		public RawPacket TakePacket(CancellationToken cancellationToken)
		{
			return flowPacketQueue.Take(cancellationToken);
		}

		/// <summary>
		/// Listens for and collects flow packets.
		/// </summary>
		private void Receive()
		{
			log.Debug("Starting flows collection");

			try
			{
				// One 64 KiB buffer is reused for every receive. Each datagram is copied out below
				// so queued packets never share it.
				var data = new byte[MaxUdpPacketSize];
				var sender = new IPEndPoint(this.AddressFamily == AddressFamily.InterNetwork ? IPAddress.Any : IPAddress.IPv6Any, 0);
				var receiveErrorCount = 0ul;

				while (!cts.IsCancellationRequested)
				{
					// Reset every pass because ReceiveFrom overwrites the endpoint through the ref
					// argument.
					var endPoint = (EndPoint)sender;
					var received = 0;

					try
					{
						received = udpClient.Client.ReceiveFrom(data, MaxUdpPacketSize, SocketFlags.None, ref endPoint);

						if (received < 1)
						{
							cts.Token.ThrowIfCancellationRequested();

							var errorCount = receiveErrorCount;

							// This path logs on the 1st, 31st, 61st... consecutive failure. With
							// the 1 second wait below, that is about one log line every 30
							// seconds.
							if (errorCount % 30 == 0)
							{
								log.ErrorFormat("Failed to receive UDP packets from {0}.", endPoint);
							}

							receiveErrorCount++;
						}
						else
						{
							if (receiveErrorCount > 0)
							{
								log.Info("Resumed receive of NetFlow packets.");
							}

							receiveErrorCount = 0;
						}
					}
					catch (Exception ex)
					{
						// The count is incremented before the modulo test, so exceptions are
						// logged on the 30th, 60th... consecutive failure, not the first.
						receiveErrorCount++;

						var errorCount = receiveErrorCount;

						if (errorCount % 30 == 0)
						{
							log.Error("Failed to receive UDP packets.", ex);
						}
					}

					// If we can't receive UDP packets retry in a bit and continue trying until a cancellation is requested.
					if (receiveErrorCount > 0)
					{
						// Returns early when cancellation is signalled, so shutdown does not wait
						// out the full second.
						cts.Token.WaitHandle.WaitOne(1000);
						continue;
					}

					if (log.IsDebugEnabled)
						log.DebugFormat("Received {0} data bytes from : {1}", received, endPoint);

					// Exact-size copy, e.g. 1464 bytes received gives a 1464-byte array and not
					// the 64 KiB buffer.
					var datagramExact = new byte[received];
					Buffer.BlockCopy(data, 0, datagramExact, 0, received);
					var packet = new RawPacket(datagramExact, (IPEndPoint)endPoint);
					// Add packet to datagram queue.
					flowPacketQueue.TryAdd(packet);
				}
			}
			catch (Exception ex)
			{
				// Chooses the log level: Info for a shutdown in progress, Fatal when collection
				// stops on its own.
				if (cts.IsCancellationRequested)
				{
					log.Info("Receive of flow packets cancelled.", ex);
				}
				else
				{
					log.Fatal("Unexpected error in FlowCollector. Flow packets are no longer being collected.", ex);
				}
			}
		}
	}
}
