using System;

namespace TorteTro
{
	/// <summary>
	/// Provides a factory for creating concreate implementations of the <see cref="PacketReader" />.
	/// </summary>
	public sealed class PacketReaderFactory
	{
		/// <summary>
		/// One cached reader per version, used only by TryGetInstance. Each call re-initializes it,
		/// so a reader handed out earlier then reads the newer packet.
		/// </summary>
		private PacketReader instanceV5, instanceV9, instanceV10;

		/// <summary>
		/// Returns a concreate implementation of the <see cref="IPacketReader" />.
		/// </summary>
		/// <param name="packet">A <see cref="RawPacket" /> used to initialize the reader.</param>
		/// <returns>A concreate implementation of the packet reader.</returns>
		/// <exception cref="System.NotSupportedException"><paramref name="packet" /> is not a supported version.</exception>
		public IPacketReader Create(RawPacket packet)
		{
			IPacketReader reader;

			// Create always builds a new reader, unlike TryGetInstance.
			if (!TryCreate(packet, out reader))
			{
				throw new NotSupportedException("Netflow version is not supported: " + packet.Version);
			}

			return reader;
		}

		public bool TryCreate(RawPacket packet, out IPacketReader reader)
		{
			if (packet == null)
				throw new ArgumentNullException("packet");

			// Versions other than 5, 9 and 10 give false with a null reader. Only Create turns
			// that into an exception.
			switch (packet.Version)
			{
			case 5:
				reader = new PacketReaderV5(packet);
				return true;
			case 9:
				reader = new PacketReaderV9(packet);
				return true;
			case 10:
				reader = new PacketReaderV10(packet);
				return true;
			}

			reader = null;
			return false;
		}

		public bool TryGetInstance(RawPacket packet, out IPacketReader reader)
		{
			if (packet == null)
				throw new ArgumentNullException("packet");

			switch (packet.Version)
			{
			case 5:
				if (this.instanceV5 == null)
				{
					this.instanceV5 = new PacketReaderV5(packet);
				}
				else
				{
					// Reuses the existing reader. Its position and source are reset to the new
					// packet.
					this.instanceV5.Initialize(packet);
				}

				reader = this.instanceV5;
				return true;
			case 9:
				if (this.instanceV9 == null)
				{
					this.instanceV9 = new PacketReaderV9(packet);
				}
				else
				{
					this.instanceV9.Initialize(packet);
				}

				reader = this.instanceV9;
				return true;
			case 10:
				if (this.instanceV10 == null)
				{
					this.instanceV10 = new PacketReaderV10(packet);
				}
				else
				{
					this.instanceV10.Initialize(packet);
				}

				reader = this.instanceV10;
				return true;
			}

			reader = null;
			return false;
		}
	}
}
