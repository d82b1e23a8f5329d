/*
 * Parses delimited text records by applying this instance's delimiters and trim setting to a
 * TextFieldParser for each read. Single-record reads from a Stream go through RecordReader, which
 * decodes one byte at a time so that the stream is left just after the record and a later call can
 * continue from there. Whole-stream reads give the stream straight to TextFieldParser with
 * leaveOpen set. Every parse failure surfaces as FlatRecordParserException. The ReadAllRecords
 * methods are iterators, so their null checks run when enumeration begins, not at the call.
 */
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Ralnovex.Common.Utils.Parser
{
    /// <summary>
    /// Generic class that internally wraps <see cref="TextFieldParser" /> so
    /// that it can be a dependency instead.
    /// </summary>
    /// <seealso cref="Ralnovex.Common.Utils.Parser.IFlatRecordParser" />
    public class StandardCsvParser : IFlatRecordParser
    {
        /// <summary>
        /// Never null or empty once constructed, since both constructors go through the validating
        /// setter.
        /// </summary>
        private string[] delimiters;

        /// <summary>
        /// Builds a new array on each access.
        /// </summary>
        public static IReadOnlyCollection<string> DefaultDelimiters => new[] { "," };

        public IReadOnlyCollection<string> Delimiters
        {
            get => delimiters;
            set
            {
                // Null and empty collections are both rejected with ArgumentOutOfRangeException;
                // accepted ones are copied, so later changes to the caller's collection have no
                // effect.
                if (value == null)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                else if (!value.Any())
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                else
                {
                    delimiters = value.ToArray();
                }
            }
        }

        /// <summary>
        /// Read when each parse begins, so a change applies from the next read onward.
        /// </summary>
        public bool TrimWhiteSpace { get; set; }

        public StandardCsvParser() : this(DefaultDelimiters)
        {
        }

        public StandardCsvParser(IReadOnlyCollection<string> delimiters)
        {
            Delimiters = delimiters;
        }

        public string[] ReadCurrentRecord(Stream stream, bool detectEncoding, Encoding fallbackEncoding)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            if (fallbackEncoding == null)
            {
                throw new ArgumentNullException("fallbackEncoding");
            }

            // The parser reads through a reader that takes no more of the stream than the record,
            // so the next call reads the next record; the stream stays open for the caller.
            using (var reader = new TextFieldParser(new RecordReader(stream, detectEncoding, fallbackEncoding)))
            {
                return ReadFieldsForCurrentRecord(reader);
            }
        }

        public IEnumerable<string[]> ReadAllRecords(Stream stream, bool detectEncoding, Encoding fallbackEncoding)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            if (fallbackEncoding == null)
            {
                throw new ArgumentNullException("fallbackEncoding");
            }

            // The final true leaves the stream open when the parser is disposed at the end of
            // enumeration.
            using (var parser = new TextFieldParser(stream, fallbackEncoding, detectEncoding, true))
            {
                foreach (var record in ReadFieldsForAllRecords(parser))
                {
                    yield return record;
                }
            }
        }

        public string[] ReadCurrentRecord(TextReader textReader)
        {
            if (textReader == null)
            {
                throw new ArgumentNullException("textReader");
            }

            using (var reader = new TextFieldParser(textReader))
            {
                return ReadFieldsForCurrentRecord(reader);
            }
        }

        public IEnumerable<string[]> ReadAllRecords(TextReader textReader)
        {
            if (textReader == null)
            {
                throw new ArgumentNullException("textReader");
            }

            using (var parser = new TextFieldParser(textReader))
            {
                foreach (var record in ReadFieldsForAllRecords(parser))
                {
                    yield return record;
                }
            }
        }

        private string[] ReadFieldsForCurrentRecord(TextFieldParser textFieldParser)
        {
            textFieldParser.Delimiters = delimiters;
            textFieldParser.TrimWhiteSpace = TrimWhiteSpace;
            try
            {
                var fields = textFieldParser.ReadFields();
                // ReadFields gives null when no data is left; an empty array is returned instead,
                // so callers never get null.
                return fields ?? new string[0];
            }
            catch (Exception e)
            {
                // Any failure, including a malformed line, is wrapped with the original as the
                // inner exception.
                throw new FlatRecordParserException("Record failed to be parsed. The inner exception may provide additional information.", e);
            }
        }

        /// <summary>
        /// Reads a stream one character at a time, so that a parser over it buffers nothing beyond
        /// what it has parsed. A byte order mark at the start names the encoding when it is to be
        /// detected, as StreamReader reads it; else the fallback encoding is used.
        /// </summary>
        private sealed class RecordReader : TextReader
        {
            /// <summary>
            /// UTF-32 little-endian is listed before UTF-16 little-endian because the latter's
            /// two-byte mark is a prefix of the former's four-byte mark; FirstOrDefault later takes
            /// the first full match, so the longer mark wins.
            /// </summary>
            private static readonly Encoding[] MarkedEncodings = { new UTF32Encoding(false, true), new UTF32Encoding(true, true), Encoding.UTF8, Encoding.Unicode, Encoding.BigEndianUnicode };
            private readonly Stream stream;
            private readonly Decoder decoder;
            private readonly Queue<byte> pending;
            /// <summary>
            /// One byte goes in at a time; two chars come out because a single code point decoded
            /// from UTF-32 can yield a surrogate pair.
            /// </summary>
            private readonly byte[] bytes = new byte[1];
            private readonly char[] chars = new char[2];
            /// <summary>
            /// Chars decoded from the last byte, and how many of them have been handed out.
            /// </summary>
            private int count;
            private int index;

            public RecordReader(Stream stream, bool detectEncoding, Encoding fallbackEncoding)
            {
                this.stream = stream;
                var read = new List<byte>();
                int next;
                // Reads bytes only while some mark is longer than what has been read and starts
                // with it. For input EF BB BF only the UTF-8 mark keeps matching, so three bytes
                // are read; for a first byte of 41, no mark starts with it, so reading stops after
                // that one byte.
                while (detectEncoding && MarkedEncodings.Any(e => e.GetPreamble().Length > read.Count && e.GetPreamble().Take(read.Count).SequenceEqual(read)) && (next = stream.ReadByte()) >= 0)
                {
                    read.Add((byte)next);
                }

                // With detection off nothing was read, and an empty list matches no mark, so the
                // fallback encoding is used.
                var marked = MarkedEncodings.FirstOrDefault(e => read.Take(e.GetPreamble().Length).SequenceEqual(e.GetPreamble()));
                decoder = (marked ?? fallbackEncoding).GetDecoder();
                // Bytes read while probing that are not part of a mark, such as the 41 above, are
                // queued so they are decoded before any further stream bytes.
                pending = new Queue<byte>(read.Skip(marked?.GetPreamble().Length ?? 0));
            }

            public override int Peek()
            {
                // Queued bytes are drained first, since the short-circuit skips the stream read
                // while any remain. A byte that completes no char, such as the lead byte of a
                // multibyte UTF-8 sequence, gives a count of 0, so the loop feeds the next byte.
                while (index == count && (pending.Count > 0 || stream.Read(bytes, 0, 1) == 1))
                {
                    if (pending.Count > 0)
                    {
                        bytes[0] = pending.Dequeue();
                    }

                    index = 0;
                    count = decoder.GetChars(bytes, 0, 1, chars, 0);
                }

                return index < count ? chars[index] : -1;
            }

            public override int Read()
            {
                var next = Peek();
                // Advances only when a char was available, so reads at the end keep returning -1.
                index += next < 0 ? 0 : 1;
                return next;
            }

            /// <summary>
            /// Hands out at most one char per call and 0 at the end, so a caller never pulls more
            /// than it asks for one char at a time.
            /// </summary>
            public override int Read(char[] buffer, int offset, int length)
            {
                var next = Read();
                if (next < 0)
                {
                    return 0;
                }

                buffer[offset] = (char)next;
                return 1;
            }
        }

        private IEnumerable<string[]> ReadFieldsForAllRecords(TextFieldParser textFieldParser)
        {
            textFieldParser.Delimiters = delimiters;
            textFieldParser.TrimWhiteSpace = TrimWhiteSpace;
            string[] fields;
            // Stops once no character is left; each loop pass parses exactly one record, lazily as
            // the caller enumerates.
            while (!string.IsNullOrEmpty(textFieldParser.PeekChars(1)))
            {
                fields = this.ReadFieldsForCurrentRecord(textFieldParser);
                yield return fields;
            }
        }
    }
}
