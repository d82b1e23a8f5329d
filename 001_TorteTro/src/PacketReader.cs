using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;

namespace TorteTro
{
	/// <summary>
	/// Provides a binary reader that is specialized for reading Netflow packets/datagrams.
	/// </summary>
	/// <remarks>
	/// NOTE: Because all Netflow packet/datagram information is always be in network byte order
	/// we must bypass the Win32 implicit conversion in all BinaryReader.ReadXXX methods.
	/// </remarks>
	public abstract class PacketReader : IPacketReader
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private byte[] datagram;
		private int position;
		private IPEndPoint source;

		/// <summary>
		/// Initializes an instance of the <see cref="PacketReader" /> class.
		/// </summary>
		/// <param name="packet">A raw netFlow packet/datagram.</param>
		protected PacketReader(RawPacket packet)
		{
			Initialize(packet);
		}

		/// <summary>
		/// Resets the position to 0 and swaps in the new datagram and source. This lets the factory
		/// reuse one reader per version for packet after packet.
		/// </summary>
		internal void Initialize(RawPacket packet)
		{
			this.datagram = packet.Datagram;
			this.position = 0;
			this.source = packet.Source;
		}

		/// <summary>
		/// Gets or sets the position within the current stream.
		/// </summary>
		/// <exception cref="System.ArgumentOutOfRangeException">The position value is negative or greater than packet length.</exception>
		public int Position
		{
			get { return position; }
			set
			{
				if (value < 0 || value > datagram.Length)
					throw new ArgumentOutOfRangeException("value", "The position must be within the packet.");

				position = value;
			}
		}

		/// <summary>
		/// Indicates whether or not the underlying stream has been fully read
		/// </summary>
		public bool IsEndOfStream
		{
			get { return position >= datagram.Length; }
		}

		/// <summary>
		/// Reads the next single-byte unsigned integer from the current packet and advances the current position of the stream by one byte.
		/// </summary>
		/// <returns>The next byte read from the current packet.</returns>
		public byte ReadByte()
		{
			// Bounds check before the read. On failure the position jumps to the end, so nothing
			// is consumed partially.
			ThrowOnEndOfStream(1);
			var value = datagram[position];
			position++;
			return value;
		}

		/// <summary>
		/// Reads the specified number of single-byte unsigned integers from the current packet and advances the current position of the stream by the number of bytes specified.
		/// </summary>
		/// <param name="count">The number of bytes to read.</param>
		/// <returns>
		/// A byte array containing data read from the underlying packet.
		/// </returns>
		/// <exception cref="System.ArgumentOutOfRangeException"><paramref name="count" /> is less than one.</exception>
		public byte[] ReadBytes(int count)
		{
			// Zero is rejected, so a field declared with length 0 makes the read throw.
			if (count < 1)
				throw new ArgumentOutOfRangeException("count", "count must be > 0.");

			ThrowOnEndOfStream(count);
			var bytes = new byte[count];
			Array.Copy(datagram, position, bytes, 0, count);
			position += count;
			return bytes;
		}

		/// <summary>
		/// Reads the next flowset from the stream.
		/// </summary>
		/// <param name="packetHeader"></param>
		/// <param name="templates">Templates that may be needed for decoding flow set.</param>
		/// <returns></returns>
		public FlowSet ReadFlowSet(Header packetHeader, TemplateDictionary templates)
		{
			if (templates == null)
				throw new ArgumentNullException("templates");

			// Captured before the header is read, so header.Length is measured from the start of
			// the set including its own header.
			var startpos = Position;

			var header = ReadFlowSetHeader(packetHeader);

			// A zero-length set yields an empty set of the matching type. Any other type throws
			// NotSupportedException here, before the switch below.
			if (header.Length == 0)
			{
				switch (header.FlowSetType)
				{
					case FlowSetType.Template:
						return new TemplateFlowSet(
							header,
							new List<Template>()
							);
					case FlowSetType.OptionsTemplate:
						return new OptionsTemplateFlowSet(
							header,
							new List<OptionsTemplate>()
							);
					case FlowSetType.Data:
						return new DataFlowSet(
							header,
							new List<DataRecord>()
							);
				}

				throw new NotSupportedException("Flow set type not supported: " + header.FlowSetType);
			}

			FlowSet flowSet;

			switch (header.FlowSetType)
			{
				case FlowSetType.Template:
					flowSet = new TemplateFlowSet(header, ReadDataTemplateFlowSet(packetHeader, header));
					break;
				case FlowSetType.OptionsTemplate:
					flowSet = new OptionsTemplateFlowSet(header, ReadOptionsTemplateFlowSet(packetHeader, header));
					break;
				case FlowSetType.Data:
					flowSet = new DataFlowSet(header, ReadDataFlowSet(packetHeader, header, templates));
					break;
				default:
					// Moves past the unsupported set before throwing, so a caller that catches can
					// continue with the next set.
					position = startpos + header.Length; // Move to the end of the flowset.
					throw new ProtocolViolationException("Flow set type not supported: " + header.FlowSetType);
			}

			// The end position comes from the header and not from what the type reader consumed.
			// For example, start 20 and length 52 gives 72, which skips trailing padding.
			position = startpos + header.Length; // Skip any padding and move to the end of the flowset.

			return flowSet;
		}

		/// <summary>
		/// Reads the next two-byte unsigned integer from the current packet and advances the current position of the stream by two bytes.
		/// </summary>
		/// <returns>The next value read from the current packet.</returns>
		public ushort ReadUInt16()
		{
			ThrowOnEndOfStream(2);
			// Netflow fields are big-endian, so the converter is used instead of BinaryReader's
			// little-endian reads.
			var value = BigEndianConverter.ToUInt16(datagram, position);
			position += 2;
			return value;
		}

		/// <summary>
		/// Reads the next four-byte unsigned integer from the current packet and advances the current position of the stream by four bytes.
		/// </summary>
		/// <returns>The next value read from the current packet.</returns>
		public uint ReadUInt32()
		{
			ThrowOnEndOfStream(4);
			var value = BigEndianConverter.ToUInt32(datagram, position);
			position += 4;
			return value;
		}

		public ulong ReadUInt64()
		{
			ThrowOnEndOfStream(8);

			var value = BigEndianConverter.ToUInt64(datagram, position);
			position += 8;
			return value;
		}

		/// <summary>
		/// Reads a Unix Timestamp and converts it to a .NET <see cref="DateTime" />.
		/// </summary>
		/// <returns></returns>
		public DateTime ReadUnixTime()
		{
			var secs = ReadUInt32();

			// An unsigned 32-bit seconds count, so values above int.MaxValue still add correctly.
			return Epoch.Unix.AddSeconds(secs);
		}

		protected IPEndPoint Source => source;

		protected static void LogTemplate(DataTemplate template)
		{
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("Template ID {0}, Length {1}", template.Id, template.Length);

				foreach (var field in template.Fields)
				{
					log.DebugFormat("\tField: {0} ({1}), Length: {2}, Enterprise Number: {3}",
						field.FieldType, (ushort)field.FieldType,
						field.Length,
						field.EnterpriseNumber
					);
				}
			}
		}

		private void ThrowOnEndOfStream(int bytesToRead)
		{
			// Written as position > Length - bytesToRead to avoid adding to position. For example,
			// length 10, position 8, reading 4 gives 8 > 6, so it throws.
			if (position > datagram.Length - bytesToRead)
			{
				log.Error("Unexpected end of stream in datagram.");

				// Forces IsEndOfStream to true, so loops driven by it stop after the exception.
				position = datagram.Length; // Move to the end of the datagram.

				throw new EndOfStreamException();
			}
		}

		#region AbstractMethods

		/// <summary>
		/// Reads a <see cref="DataFlowSet"/> from the current position in the stream.
		/// </summary>
		/// <param name="packetHeader">The packet header describing this packet/datagram.</param>
		/// <param name="flowSetHeader">The header provided at the start of the flow set.</param>
		/// <param name="templates">A collection of previously read templates defining the flow sets we receive.</param>
		/// <returns>The <see cref="DataRecord" />s read from the packet or an empty list if no <see cref="DataRecord" />s are found.</returns>
		protected abstract IList<DataRecord> ReadDataFlowSet(Header packetHeader, FlowSetHeader flowSetHeader, TemplateDictionary templates);

		/// <summary>
		/// Reads a metric from the stream using the specified <paramref name="field"/>.
		/// </summary>
		/// <param name="field">The <see cref="Template"/> field definition that describes the item to be read.</param>
		/// <returns></returns>
		public abstract DataValue ReadDataValue(Field field);

		/// <summary>
		/// Reads a packet header from the current stream and advances the current position of the stream to the end of packet header.
		/// </summary>
		/// <returns></returns>
		public abstract Header ReadHeader();

		/// <summary>
		/// Reads a <see cref="OptionsTemplateFlowSet"/> from the current position in the stream.
		/// </summary>
		/// <param name="packetHeader">The packet header describing this packet/datagram.</param>
		/// <param name="flowSetHeader">The header provided at the start of the templates flow set.</param>
		/// <returns></returns>
		protected abstract IList<OptionsTemplate> ReadOptionsTemplateFlowSet(Header packetHeader, FlowSetHeader flowSetHeader);

		/// <summary>
		/// Reads a <see cref="TemplateFlowSet"/> from the current position in the stream.
		/// </summary>
		/// <param name="packetHeader">The packet header describing this packet/datagram.</param>
		/// <param name="flowSetHeader">The header provided at the start of the templates flow set.</param>
		/// <returns></returns>
		protected abstract IList<Template> ReadDataTemplateFlowSet(Header packetHeader, FlowSetHeader flowSetHeader);

		protected abstract FlowSetHeader ReadFlowSetHeader(Header packetHeader);

		protected abstract FlowSetType GetFlowSetType(ushort id);

		#endregion AbstractMethods
	}
}
