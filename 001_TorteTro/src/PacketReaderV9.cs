using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using log4net;
using TorteTro;

namespace TorteTro
{
    /// <summary>
    /// Reads version 9 packets. Every flowset length checked here counts the 4-byte flowset header,
    /// so the running positions below start at FlowSetHeaderSize.
    /// </summary>
    internal sealed class PacketReaderV9: PacketReader
    {
        internal PacketReaderV9(RawPacket packet): base(packet)
        {
        }

        /// <summary>
        /// ID 0 is a template set, 1 an options template set and 256 or more a data set. IDs 2 to
        /// 255 throw, so Parse stops with an exception on such a flowset.
        /// </summary>
        protected override FlowSetType GetFlowSetType(ushort id)
        {
            switch (id)
            {
                case 0:
                    return FlowSetType.Template;
                case 1:
                    return FlowSetType.OptionsTemplate;
                default:
                    if (id >= 256)
                    {
                        return FlowSetType.Data;
                    }
                    throw new ProtocolViolationException("The flow set ID is not valid: " + id);
            }
        }

        /// <summary>
        /// Reads a data flow set from the stream. The reader stream be positioned
        /// immediately after a flow set header.
        /// </summary>
        protected override IList<DataRecord> ReadDataFlowSet(Header packetHeader, FlowSetHeader flowSetHeader, TemplateDictionary templates)
        {
            if (packetHeader == null)
            {
                throw new ArgumentNullException("packetHeader");
            }

            return DataFlowSetReader.ReadDataFlowSet(this, flowSetHeader, templates);
        }

        public override DataValue ReadDataValue(Field field)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }

            // Exactly field.Length bytes are taken raw and paired with the field type; nothing is
            // decoded here.
            var value = ReadBytes(field.Length);
            return new DataValue(value, field.FieldType);
        }

        public override Header ReadHeader()
        {
            // Rewinds to offset 0 so the header is read from the start whatever was read before.
            // Parser later checks that the position left here is the header size.
            Position = 0;

            log.Debug("Reading packet header.");
            // Parse the netflow version.
            var version = ReadUInt16();
            // Any version other than 9 throws rather than being parsed with the wrong layout.
            if (version != 9)
            {
                throw new ProtocolViolationException("The header version is not correct for this packet type: " + version);
            }

            // Parse the transaction count.
            var count = ReadUInt16();

            // Uptime arrives as milliseconds.
            var systemUptime = ToTimeSpan(ReadUInt32());

            // The number of seconds since UNIX epoch.
            var unixSeconds = ReadUnixTime();

            var sequenceNumber = ReadUInt32();

            var sourceId = ReadUInt32();

            // In the default unchecked context a sequence number of 4294967295 wraps to 0 in
            // sequenceNumber + 1.
            return new HeaderV9(Source, count, unixSeconds, sequenceNumber, sequenceNumber + 1, sourceId, systemUptime);
        }

        protected override IList<OptionsTemplate> ReadOptionsTemplateFlowSet(Header packetHeader, FlowSetHeader flowSetHeader)
        {
            log.Debug("Reading Options Template flow set.");

            if (packetHeader == null)
            {
                throw new ArgumentNullException("packetHeader");
            }

            if (flowSetHeader == null)
            {
                throw new ArgumentNullException("flowSetHeader");
            }

            if (flowSetHeader.FlowSetType != FlowSetType.OptionsTemplate)
            {
                throw new ArgumentException("The header is not a template flow set header.");
            }

            // MinimumOptionTemplateSize is 10: six bytes of ID and lengths plus one four-byte
            // entry. A shorter set cannot hold a single entry.
            if (flowSetHeader.Length < MinimumOptionTemplateSize)
            {
                throw new ProtocolViolationException("The flowset header length is less than the minimum size for an options template: " + flowSetHeader.Length);
            }

            // Starts at 4 because the flowset length counts its own header, which has already been
            // read.
            var streamPosition = FlowSetHeaderSize;

            OptionsTemplate template;

            // Read the Option template.
            streamPosition += ReadOptionsTemplate(out template);

            // Is there overread beyond the end of the flowset?
            if (streamPosition > flowSetHeader.Length)
            {
                throw new ProtocolViolationException("The flowset header length is incorrect.");
            }

            // Example: one scope and one option entry give 4 + 6 + 4 + 4 = 18, so a length of 18
            // or 20 is accepted and 21 throws with 3 bytes left.
            var remaining = flowSetHeader.Length - streamPosition;

            // A flowset header length that has extra bytes can indicate too many
            // template fields were specified
            if (remaining > MaximumOptionTemplatePaddingSize)
            {
                throw new ProtocolViolationException("There is an unexpected number of padding bytes in the flowset.");
            }

            // We only ever read 1 options template out from the flowset which is allowed by the spec.
            // If we kept going until emptied there is the chance we would return a bad extra
            // template as there are often extra 'padding' bytes at the end of a flowset.
            LogTemplate(template);
            return new List<OptionsTemplate> { template };
        }


        protected override IList<Template> ReadDataTemplateFlowSet(Header packetHeader, FlowSetHeader flowSetHeader)
        {
            log.Debug("Reading Data Template flow set.");

            if (packetHeader == null)
            {
                throw new ArgumentNullException("packetHeader");
            }

            if (flowSetHeader == null)
            {
                throw new ArgumentNullException("flowSetHeader");
            }

            if (flowSetHeader.FlowSetType != FlowSetType.Template)
            {
                throw new ArgumentException("The header is not a template flow set header.");
            }

            // Templates are padded to 4 bytes
            if ((flowSetHeader.Length % 4) != 0)
            {
                throw new ProtocolViolationException("The header length is invalid. It must be a multiple of 4 bytes. Length=" + flowSetHeader.Length);
            }

            var streamPos = FlowSetHeaderSize;

            var templates = new List<Template>();

            // Each pass consumes one template. A length of exactly 4 yields an empty list.
            while (streamPos < flowSetHeader.Length)
            {
                DataTemplate template;

                streamPos += ReadDataTemplate(out template);

                LogTemplate(template);
                templates.Add(template);
            }

            // Is there overread beyond the end of the flowset?
            if (streamPos > flowSetHeader.Length)
            {
                throw new ProtocolViolationException(
                    "The flow set header length is incorrect." +
                    "Too many or too few template fields were specified for one of the templates within the flow set.");
            }

            return templates;
        }

        protected override FlowSetHeader ReadFlowSetHeader(Header packetHeader)
        {
            if (packetHeader == null)
            {
                throw new ArgumentNullException("packetHeader");
            }
            // ID is read before length, matching the wire order. GetFlowSetType throws before the
            // log call, so invalid IDs are never logged here.
            var id = ReadUInt16();
            var length = ReadUInt16();
            var flowsetType = GetFlowSetType(id);

            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Flowset header - ID: {0} Length: {1} Flowset Type: {2}", id, length, flowsetType);
                log.Debug("---------------------------------------------------------------------");
            }

            return new FlowSetHeader(id, length, flowsetType);
        }

        /// <summary>
        /// Writes information about the template to the log. No logging
        /// is performed if the logger does not have debug enabled.
        /// </summary>
        /// <param name="template">The template to log.</param>
        private static void LogTemplate(OptionsTemplate template)
        {
            // The guard skips the field and scope loops entirely when debug logging is off.
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Template ID {0}, Length {1}", template.Id, template.Length);
                foreach (var field in template.Fields)
                {
                    log.DebugFormat("\tField: {0} ({1}), Length: {2}", field.FieldType, (ushort)field.FieldType, field.Length);
                }
                foreach (var scope in template.Scope)
                {
                    log.DebugFormat("\tScope: {0} ({1}), Length: {2}", scope.OptionScopeType, (ushort) scope.OptionScopeType, scope.Length);
                }
            }
        }

        private int ReadOptionsTemplate(out OptionsTemplate template)
        {
            // Each scope or option entry is a two-byte type plus a two-byte length, so every entry
            // adds 4 bytes.
            const int twoByteFieldLength = 2;

            var scopeSize = 0;
            var optionSize = 0;
            var scopeFields = new List<OptionScope>();
            var optionFields = new List<Field>();
            //- TemplateId: The template ID for this data.
            //- OptionScopeLength: The length (in bytes) of
            //  Option Scope bytes within records of this
            //  options template.
            //- OptionLength: The length (in bytes) of all
            //  Options bytes within records of this options
            //  template.
            //- Option Scope Entries: A list of OptionScope
            //  Type/OptionScopelength pairs.
            //- Option Entries: A list of Option Type/ Option
            //  Length pairs.
            var templateId = ReadUInt16();
            if (templateId < Template.MinimumTemplateId)
            {
                throw new ProtocolViolationException("The options template ID must be >= " + Template.MinimumTemplateId);
            }

            var scopeDataSize = ReadUInt16();
            // Both lengths must be multiples of 4 because entries are 4 bytes each; this makes the
            // loops below stop exactly on the declared size. A length of 0 yields no entries.
            if (scopeDataSize % 4 != 0)
            {
                throw new ProtocolViolationException("Option Scope Length is invalid. It must be a multiple of 4 bytes. Length=" + scopeDataSize);
            }
            var optionDataSize = ReadUInt16();
            if (optionDataSize % 4 != 0)
            {
                throw new ProtocolViolationException("Option Length is invalid. It must be a multiple of 4 bytes. Length=" + optionDataSize);
            }

            // scopeSize is in bytes, so after each scope field is read
            // increase the value by the size of its type and length
            while (scopeSize < scopeDataSize)
            {
                var scopeType = (OptionScopeType)ReadUInt16();
                // Scope types outside the range System to Template throw instead of being stored.
                if (scopeType < OptionScopeType.System || scopeType > OptionScopeType.Template)
                {
                    throw new ProtocolViolationException("Option scope type not valid: " + scopeType);
                }

                var scopeTypeLength = ReadUInt16();
                scopeSize += twoByteFieldLength * 2;
                scopeFields.Add(new OptionScope(scopeType, scopeTypeLength));
            }

            while (optionSize < optionDataSize)
            {
                var fieldType = (FieldType)ReadUInt16();
                var fieldLength = ReadUInt16();
                optionSize += twoByteFieldLength * 2;
                optionFields.Add(new Field(fieldType, fieldLength));
            }
            
            template = new OptionsTemplate(templateId, optionFields, scopeFields);

            // Six bytes of ID and lengths plus the entries. Since the loops end exactly on the
            // declared sizes, this equals 6 + scopeDataSize + optionDataSize; 4 and 8 give 18.
            return sizeof(UInt16) * 3 + scopeSize + optionSize;
        }


        /// <summary>
        /// Reads a template from the stream. The stream must be positioned
        /// immediately after the data template header.
        /// </summary>
        /// <param name="template">When this function returns, contains the Template that was read from the stream.</param>
        private int ReadDataTemplate(out DataTemplate template)
        {
            // Starts at 4 for the first two values; each field adds 4, so three fields return 16.
            var templateHeaderSize = 4;
            var count = ReadUInt16();
            // The first value read is checked as a template ID and is passed as the ID below.
            if (count < Template.MinimumTemplateId)
            {
                throw new ProtocolViolationException("The data template ID must be >= " + Template.MinimumTemplateId);
            }


            var fieldCount = ReadUInt16();

            // A field count of 0 gives a template with no fields and a size of 4.
            var fields = new List<Field>(fieldCount);

            // Read the remaining unread template fields
            for (int index = 0; index < fieldCount; index++)
            {
                // An unsigned value in network byte order representing the type of the
                // field as it directed by the device.
                var fieldType = (FieldType)ReadUInt16();
                // An unsigned value indicating the byte length of the specified Information Element.
                var fieldLength = ReadUInt16();
                fields.Add(new Field(fieldType, fieldLength));
                templateHeaderSize += 4;
            }
            template = new DataTemplate(count, fields);
            return templateHeaderSize;
        }

        private static TimeSpan ToTimeSpan(uint milliseconds)
        {
            // The uint is widened to long before multiplying, so even 4294967295 ms, about 49.7
            // days, gives 42949672950000 ticks without overflow.
            var ticks = milliseconds * TimeSpan.TicksPerMillisecond;
            return new TimeSpan(ticks);
        }

        /// <summary>
        /// 4-byte field in the header and the FlowSet header.
        /// </summary>
        private const int FlowSetHeaderSize = 4;

        // There can be up to 2 bytes left over from flowset header for netflow padding
        private const int MaximumOptionTemplatePaddingSize = 2;

        // 2 bytes for template id, 2 bytes for scope size, 2 bytes for data size, 4 bytes for template data (type and length)
        private const int MinimumOptionTemplateSize = sizeof(UInt16) * 3 + 4;

        /// <summary>
        /// Logs important information.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }

}
