/*
 * Splits delimited flat-text records into string arrays, reading one record or all records from a
 * Stream or a TextReader.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ralnovex.Common.Utils.Parser
{
    public interface IFlatRecordParser
    {
        IReadOnlyCollection<string> Delimiters { get; set; }

        bool TrimWhiteSpace { get; set; }

        /// <summary>
        /// The Stream forms also take whether to detect the encoding and a fallback encoding to use
        /// otherwise.
        /// </summary>
        string[] ReadCurrentRecord(Stream stream, bool detectEncoding, Encoding fallbackEncoding);
        string[] ReadCurrentRecord(TextReader textReader);

        IEnumerable<string[]> ReadAllRecords(Stream stream, bool detectEncoding, Encoding fallbackEncoding);
        IEnumerable<string[]> ReadAllRecords(TextReader textReader);
    }
}
