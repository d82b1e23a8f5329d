/*
 * Checks that one StandardCsvParser reads successive records from one stream, taking the encoding
 * from a byte order mark, keeping a newline inside a quoted field, and giving an empty record
 * after the last one.
 */
using System.IO;
using System.Linq;
using System.Text;
using Ralnovex.Common.Utils.Parser;
using Xunit;

namespace Ralnovex.Common.Utils.Tests
{
    public class StandardCsvParserTests
    {
        [Fact]
        public void RecordsAreReadOneAtATimeFromOneStream()
        {
            // The data is a UTF-8 BOM, then "á,\"b\nc\"\r\nd,é\ne,f": the quoted field holds a
            // newline, so the first record must end at the \r\n and not at the \n.
            var stream = new MemoryStream(Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes("á,\"b\nc\"\r\nd,é\ne,f")).ToArray());
            var parser = new StandardCsvParser();

            // The byte order mark names the encoding, whatever the fallback.
            Assert.Equal(new[] { "á", "b\nc" }, parser.ReadCurrentRecord(stream, true, Encoding.ASCII));
            // The é of the second record is decoded correctly.
            Assert.Equal(new[] { "d", "é" }, parser.ReadCurrentRecord(stream, true, Encoding.UTF8));
            Assert.Equal(new[] { "e", "f" }, parser.ReadCurrentRecord(stream, false, Encoding.UTF8));
            // The stream is used up after "e,f", so a further read gives an empty record instead
            // of throwing.
            Assert.Empty(parser.ReadCurrentRecord(stream, false, Encoding.UTF8));
        }
    }
}
