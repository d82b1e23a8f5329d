/*
 * Decodes the body of a data flow set into data records, using the template stored under the
 * header's ID in the supplied dictionary. An unknown ID or a template that is not a data template
 * yields an empty list. Otherwise every template field is read from the packet reader in order,
 * one record per pass. A byte count tracks progress from the end of the 4-byte header to the end
 * of the data, which stops before any trailing padding.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using log4net;

namespace TorteTro
{
    internal static class DataFlowSetReader
    {
        private const int FlowSetHeaderSize = 4;
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static IList<DataRecord> ReadDataFlowSet(PacketReader packetReader, FlowSetHeader header, TemplateDictionary templates)
        {
            if (packetReader == null) throw new ArgumentNullException("packetReader");
            if (header == null) throw new ArgumentNullException("header");
            if (templates == null) throw new ArgumentNullException("templates");

            if (header.FlowSetType != FlowSetType.Data) throw new ArgumentException("The header is not a data flow set header.");

            log.Debug("Reading Data flow set.");

            var list = new List<DataRecord>();

            Template template;
            if (!templates.TryGetValue(header.Id, out template))
            {
                // According to RFC 3954, if a data flowset is received before its corresponding
                // template flowset, it may be silently discarded. 
                log.DebugFormat("Template {0} not found for Data flowset", header.Id);

                // Return the empty list.
                return list;
            }

            var dataTemplate = template as DataTemplate;
            if (dataTemplate == null)
            {
                log.DebugFormat("Flowset ignored - Template {0} contains option data.", header.Id);
                return list;
            }

            // Rejects a flow set whose declared length is too short to hold even one record of
            // this template.
            if (header.Length < dataTemplate.Length)
            {
                throw new ProtocolViolationException(string.Format(CultureInfo.InvariantCulture, "The header length is invalid. It must be equal or greater than template length. Header Length={0}, Template Length={1}", header.Length, dataTemplate.Length));
            }

            // Counting starts after the header, because header.Length includes the header's own 4
            // bytes.
            var currentPosition = FlowSetHeaderSize;

            // Calculate the number of padding bytes and the end of the records
            var padding = (header.Length - FlowSetHeaderSize) % template.Length;
            // For example, header.Length 46 with template length 20 gives padding (46-4)%20=2 and
            // end 44, so two records are read as the position moves 4→24→44.
            var endOfDataPosition = header.Length - padding;

            var recordCount = 1;
            while (currentPosition < endOfDataPosition)
            {
                var fields = new List<DataValue>(template.Fields.Count);
                log.DebugFormat("Record {0}", recordCount);

                foreach (var field in template.Fields)
                {
                    var value = packetReader.ReadDataValue(field);
                    if (log.IsDebugEnabled)
                        log.DebugFormat("\t{0}: {1}", field.FieldType, value);
                    fields.Add(value);

                    // The position comes from each field's template length, not from anything the
                    // packet reader reports.
                    currentPosition += field.Length;
                }

                list.Add(new DataRecord(fields));
                recordCount++;
            }

            if (currentPosition != endOfDataPosition)
            {
                throw new ProtocolViolationException(
                    string.Format(CultureInfo.InvariantCulture, "The header length is invalid. Header length: {0}, Template length: {1}, expected bytes read: {2}, actual bytes read: {3}",
                                        header.Length, template.Length, endOfDataPosition, currentPosition));
            }

            return list;
        }
    }
}
