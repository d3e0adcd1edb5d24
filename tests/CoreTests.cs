/*
 * Checks two helpers: the gzip string compression and the digit file-name generator.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace TelteZa.Tests
{
    public class CoreTests
    {
        [Fact]
        public void CompressStringGzipsTheText()
        {
            foreach (string lcText in new[] { "hello LD", "नमस्ते LD" })
            {
                string lcCompressed = TelteZaClass.CompressString(lcText);
                // Each char of the returned string is taken as one byte, so the test expects the
                // gzip output packed one byte per char. The Devanagari text checks that multibyte
                // UTF-8 survives the round trip.
                var loStream = new GZipStream(new MemoryStream(lcCompressed.Select(c => (byte)c).ToArray()), CompressionMode.Decompress);
                Assert.Equal(lcText, new StreamReader(loStream).ReadToEnd());
            }
        }

        [Fact]
        public void GetFileNameAnswersDigitsThatDifferEachCall()
        {
            var loClass = new TelteZaClass();
            string lcFirst = loClass.getFileName();
            Assert.Matches("^[0-9]+$", lcFirst);
            // Two calls made back to back must give different names.
            Assert.NotEqual(lcFirst, loClass.getFileName());
        }
    }
}
