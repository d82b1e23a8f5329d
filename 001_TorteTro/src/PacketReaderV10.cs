using log4net;
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;

namespace TorteTro
{
	/// <summary>
	/// A concrete implementation of the <see cref="PacketReader" /> class for reading IPFIX packets/datagrams.
	/// </summary>
	public class PacketReaderV10 : PacketReader
	{
		/// <summary>
		/// Indicates whether or not the field specifier is for an enterprise number.
		/// </summary>
		private const int EnterpriseBitMask = 0x8000;
		/// <summary>
		/// Set ID (2 bytes) plus set length (2 bytes).
		/// </summary>
		private const int FlowSetHeaderSize = 4;
		private const int MaximumOptionTemplatePaddingSize = 2;
		/// <summary>
		/// The minimum size of a template in bytes.
		/// </summary>
		private const int MinimumTemplateSize = 8;
		/// <summary>
		/// The size of the option templates header in bytes.
		/// </summary>
		private const int OptionsTemplateHeaderSize = 6;
		/// <summary>
		/// The set identifier for options templates.
		/// </summary>
		private const int OptionsTemplateSetId = 3;
		/// <summary>
		/// The size of the templates header in bytes.
		/// </summary>
		private const int TemplateHeaderSize = 4;
		/// <summary>
		/// The set identifier for templates.
		/// </summary>
		private const int TemplateSetId = 2;
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Constructs a <see cref="PacketReaderV10" /> object.
		/// </summary>
		/// <param name="packet">A <see cref="RawPacket" /> used to construct the concreate implementation of the <see cref="PacketReader" />.</param>
		public PacketReaderV10(RawPacket packet)
			: base(packet)
		{ }

		protected override IList<DataRecord> ReadDataFlowSet(Header packetHeader, FlowSetHeader flowSetHeader, TemplateDictionary templates)
		{
			if (packetHeader == null)
				throw new ArgumentNullException("packetHeader");

			var drs = DataFlowSetReader.ReadDataFlowSet(this, flowSetHeader, templates);
			// IPFIX sequence numbers count data records, so the expected next sequence advances by
			// the number of records read.
			packetHeader.NextSequence += (uint)drs.Count;

			return drs;
		}

		public override DataValue ReadDataValue(Field field)
		{
			if (field == null) throw new ArgumentNullException("field");

			ushort length = field.Length;
			// A length of 65535 marks a variable-length field. The next byte holds the length, and
			// 255 there means a 2-byte length follows. For example, FF 01 2C gives 300.
			if (length == ushort.MaxValue)
			{
				length = this.ReadByte();
				// If the length is longer than 1 byte. Indicated by a length of 255.
				if (length == Byte.MaxValue)
					length = this.ReadUInt16();
			}

			// A variable length that decodes to 0 gives an empty value without calling ReadBytes.
			var bytes = length == 0 ? new byte[0] : this.ReadBytes(length);

			return new DataValue(bytes, field.FieldType);
		}

		public override Header ReadHeader()
		{
			// Always parses from the start of the datagram, whatever the current position is.
			Position = 0;

			var ver = ReadUInt16();

			if (ver != 10)
			{
				throw new ProtocolViolationException("The header version is not correct for this packet type: " + ver);
			}

			var length = ReadUInt16();
			var exportTime = ReadUnixTime();
			var observationUdpSequence = ReadUInt32();
			// Starts equal to the header's sequence number and is advanced in ReadDataFlowSet as
			// records are read.
			var nextUdpSequence = observationUdpSequence;
			var observationDomainId = ReadUInt32();

			return new HeaderV10(Source, length, exportTime, observationUdpSequence, nextUdpSequence, observationDomainId);
		}

		protected override IList<OptionsTemplate> ReadOptionsTemplateFlowSet(Header packetHeader, FlowSetHeader flowSetHeader)
		{
			if (log.IsDebugEnabled) log.Debug("Reading Options Template flow set.");

			if (packetHeader == null)
				throw new ArgumentNullException("packetHeader");
			if (flowSetHeader == null)
				throw new ArgumentNullException("flowSetHeader");

			if (flowSetHeader.FlowSetType != FlowSetType.OptionsTemplate)
				throw new ArgumentException("The header is not a template flow set header.");

			// NOTE: As indicated in section 3.4.2.2 of the IPFIX RFC 5101, padding, if needed, will occupy less than one
			//  existing option template record. Normally, we would look to the existing templates to find the size of a record
			//  to determine the padding size. But since we don't have previous knowledgs of the templates, it is easier to simply
			//  read the options template and check the size of the remaining bytes as being padding.
			var templates = new List<OptionsTemplate>();
			// Counts the set header, so the total compares directly with flowSetHeader.Length.
			var readLength = FlowSetHeaderSize;

			OptionsTemplate template;
			// Options templates are read until at most 2 bytes remain. Whatever remains is treated as padding
			// and may be at most 2 zero bytes, or the set is rejected.
			do
			{
				readLength += ReadOptionsTemplate(out template);

				if (readLength > flowSetHeader.Length)
					throw new ProtocolViolationException("The flowset header length is incorrect.");

				templates.Add(template);
			} while (flowSetHeader.Length - readLength > MaximumOptionTemplatePaddingSize);

			// Any remaining bytes are assumed to be padding.
			var paddingSize = flowSetHeader.Length - readLength;

			if (paddingSize > MaximumOptionTemplatePaddingSize)
				throw new ProtocolViolationException("There is an unexpected number of padding bytes in the flowset.");

			// Skip any padding to get to the next template.
			ReadPadding(paddingSize);

			return templates;
		}

		protected override IList<Template> ReadDataTemplateFlowSet(Header packetHeader, FlowSetHeader flowSetHeader)
		{
			log.Debug("Reading Data Template flow set.");

			if (packetHeader == null) throw new ArgumentNullException("packetHeader");
			if (flowSetHeader == null) throw new ArgumentNullException("flowSetHeader");

			if (flowSetHeader.FlowSetType != FlowSetType.Template)
				throw new ArgumentException("The header is not a template flow set header.");

			// The set length must be a multiple of 4. For example, 28 is accepted and 30 throws.
			if ((flowSetHeader.Length % 4) != 0) // Must be 32-bit aligned (multiple of 4 bytes).
				throw new ProtocolViolationException("The header length is invalid. It must be a multiple of 4 bytes. Length=" + flowSetHeader.Length);

			// NOTE: As indicated in section 3.4.1 of IPFIX RFC 5101, this value may be padded at the end with 1-3 bytes to ensure 32-bit alignment.

			var templates = new List<Template>();

			// Start with what is assumed to be the maximum size of the padding at the end ensuring 32-bit alignment.
			// - An optimization would be to know what the minimum template data record size based on its fields
			//   would be.  In this way we would know exactly when we reached the point where the rest was padding.
			int remainingBytes = flowSetHeader.Length - 4;
			while (remainingBytes > 0)
			{
				DataTemplate template;
				remainingBytes -= ReadDataTemplate(out template);

				LogTemplate(template);

				templates.Add(template);

				// A negative count means a template ran past the set's declared length.
				if (remainingBytes < 0)
					throw new ProtocolViolationException("The flow set header length is incorrect.Too many or too few template fields were specified for one of the templates within the flow set.");

				// The remaining bytes can be padding for 32-bit alignment and will not be enough to contain a template,
				//  and are therefore left over. Netflow doesn't care about padding, but since we move the position to the end
				//  of the flowset after this method finishes, we'll might as well skip it.
				if (remainingBytes < MinimumTemplateSize)
				{
					// Fewer than 8 bytes cannot hold another template, so they must be zero
					// padding. For example, a set of 28 bytes minus the 4-byte header minus a
					// 20-byte template leaves 4.
					ReadPadding(remainingBytes);
					remainingBytes = 0;
				}
			}

			return templates;
		}

		protected override FlowSetHeader ReadFlowSetHeader(Header packetHeader)
		{
			if (packetHeader == null) throw new ArgumentNullException("packetHeader");

			var flowsetId = ReadUInt16();
			var length = ReadUInt16();
			var type = GetFlowSetType(flowsetId);

			if (log.IsDebugEnabled)
			{
				log.DebugFormat("Flowset header - ID: {0} Length: {1} Flowset Type: {2}", flowsetId, length, type);
				log.Debug("---------------------------------------------------------------------");
			}

			return new FlowSetHeader(flowsetId, length, type);
		}

		protected override FlowSetType GetFlowSetType(ushort id)
		{
			switch (id)
			{
				case TemplateSetId:
					return FlowSetType.Template;
				case OptionsTemplateSetId:
					return FlowSetType.OptionsTemplate;
				default:
					// Data sets are those flowsets using a template-id as their id.
					if (id >= 256)
						return FlowSetType.Data;
					// Only IDs 2, 3 and 256 and above are accepted. IDs 0, 1 and 4 to 255 throw.
					throw new ProtocolViolationException("Flowset type is not supported by IPFIX: " + id);
			}
		}

		/// <summary>
		/// Reads a data set template from the current position in the stream.
		/// </summary>
		/// <param name="template">The template read from the stream.</param>
		/// <returns>The number of bytes read from the stream for this template.</returns>
		private int ReadDataTemplate(out DataTemplate template)
		{
			// Starts at 4 bytes for the template ID and field count already being read.
			var readLength = TemplateHeaderSize;

			var id = ReadUInt16();

			// Tested before the range check so ID 2 gets its own withdrawal message.
			if (id == TemplateSetId)
				throw new NotSupportedException("Template set withdrawal messages are not supported.");

			if (id < 256)
				throw new ProtocolViolationException("The data template ID must be > 255.");

			var fieldCount = ReadUInt16();
			// A field count of 0 marks a withdrawal, which is not supported.
			if (fieldCount == 0)
				throw new NotSupportedException("Template withdrawal messages are not supported.");

			var fields = new List<Field>(fieldCount);

			for (int i = 0; i < fieldCount; i++)
			{
				ushort fieldType;
				ushort fieldLength;
				uint enterpriseNumber;
				readLength += ReadTemplateField(out fieldType, out fieldLength, out enterpriseNumber);
				fields.Add(new Field((FieldType)fieldType, fieldLength, enterpriseNumber));
			}

			template = new DataTemplate(id, fields);
			return readLength;
		}

		/// <summary>
		/// Reads an options set template from the current position in the stream.
		/// </summary>
		/// <param name="template">The options template read from the stream.</param>
		/// <returns>The number of bytes read from the stream for this options template.</returns>
		private int ReadOptionsTemplate(out OptionsTemplate template)
		{
			// Starts at 6 bytes for the template ID, field count and scope field count.
			var readLength = OptionsTemplateHeaderSize;

			var options_id = this.ReadUInt16();

			if (options_id == OptionsTemplateSetId)
				throw new NotSupportedException("Option template set withdrawal messages are not supported.");
			if (options_id < 256)
				throw new ProtocolViolationException("The options template ID must be >= " + 256);

			ushort fieldCount = this.ReadUInt16();
			if (fieldCount == 0)
				throw new NotSupportedException("Option template withdrawal messages are not supported.");

			ushort scopeFieldCount = this.ReadUInt16(); // Specifies how many of the fields in the template record are scope fields.  The scope fieldCount MUST NOT be zero.
			if (scopeFieldCount == 0)
				throw new ProtocolViolationException("The options template scope field count must be > 0.");

			// The field count includes the scope fields. For example, 5 fields with 2 scope fields
			// leaves 3 option fields.
			int optionFieldCount = fieldCount - scopeFieldCount;

			var optionFields = new List<Field>(optionFieldCount);

			var optionScopeFields = new List<OptionScope>(scopeFieldCount);

			// Scope fields come first in the record, so this loop must run before the option field
			// loop.
			for (int i = 0; i < scopeFieldCount; i++)
			{
				ushort scopefieldType;
				ushort scopeFieldLength;
				uint enterpriseNumber;
				readLength += ReadTemplateField(out scopefieldType, out scopeFieldLength, out enterpriseNumber);
				optionScopeFields.Add(new OptionScope((OptionScopeType)scopefieldType, scopeFieldLength, enterpriseNumber));
			}

			for (int i = 0; i < optionFieldCount; i++)
			{
				ushort fieldType;
				ushort fieldLength;
				uint enterpriseNumber;
				readLength += ReadTemplateField(out fieldType, out fieldLength, out enterpriseNumber);
				optionFields.Add(new Field((FieldType)fieldType, fieldLength, enterpriseNumber));
			}

			template = new OptionsTemplate(options_id, optionFields, optionScopeFields);
			return readLength;
		}

		private void ReadPadding(int count)
		{
			for (int i = 0; i < count; i++)
			{
				byte paddingByte = this.ReadByte();
				// Padding must be all zero bytes. Anything else is treated as malformed.
				if (paddingByte != 0x00)
					throw new ProtocolViolationException("The flow set contains unexpected bytes at the end of the flowset that do not appear to be padding.");
			}
		}

		private int ReadTemplateField(out ushort type, out ushort length, out uint enterpriseNumber)
		{
			// 4 bytes for type and length, plus 4 more when the enterprise bit is set.
			int readLength = TemplateHeaderSize;

			var fieldType = ReadUInt16();
			var fieldLength = ReadUInt16();
			uint enterpriseNum;

			// Is enterprise number bit set?
			if ((fieldType & EnterpriseBitMask) > 0)
			{
				enterpriseNum = ReadUInt32();
				readLength += 4;
			}
			else
			{
				enterpriseNum = 0;
			}

			// The type keeps the enterprise bit, so 0x8001 is cast to FieldType as 0x8001, not 1.
			type = fieldType;
			length = fieldLength;
			enterpriseNumber = enterpriseNum;

			return readLength;
		}
	}
}
