/*
 * Checks that OurStreamReader.ReadLine turns CRLF and LF line ends into a single '\n', writes '\0'
 * after the characters it returns, splits lines longer than the limit it is given, and returns
 * nothing once the file is used up. Each test writes a temporary file, reads it back through
 * ReadOne, and deletes it.
 */
using System.IO;
using Xunit;

namespace CalvoTia.TE.Tests
{
    public class OurStreamReaderTests
    {
        private static string ReadOne(OurStreamReader reader, int MaxChars)
        {
            // One more slot than MaxChars, so the '\0' still fits after a full piece of MaxChars
            // characters.
            char[] line = new char[MaxChars + 1];
            int count = reader.ReadLine(line, MaxChars);
            Assert.Equal('\0', line[count]);
            return new string(line, 0, count);
        }

        [Fact]
        public void ReadsLinesEndingInCrLfAndLfUpToTheEndOfTheFile()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "first\r\nsecond\nlast");
            using (OurStreamReader reader = new OurStreamReader(path))
            {
                Assert.Equal("first\n", ReadOne(reader, 80));
                Assert.Equal("second\n", ReadOne(reader, 80));
                Assert.Equal("last", ReadOne(reader, 80));
                // At the end of the file the read gives zero characters, which comes back as "".
                Assert.Equal("", ReadOne(reader, 80));
            }
            File.Delete(path);
        }

        [Fact]
        public void SplitsALineLongerThanMaxCharsAndLinesAcrossTheBufferRefill()
        {
            string path = Path.GetTempFileName();
            string filler = new string('x', 4090);
            File.WriteAllText(path, "abcdefghij\n" + filler + "\nacross the refill\n");
            using (OurStreamReader reader = new OurStreamReader(path))
            {
                // With MaxChars 4, "abcdefghij\n" comes back as "abcd", "efgh" and "ij\n": the
                // '\n' stays with the last piece.
                Assert.Equal("abcd", ReadOne(reader, 4));
                Assert.Equal("efgh", ReadOne(reader, 4));
                Assert.Equal("ij\n", ReadOne(reader, 4));
                Assert.Equal(filler + "\n", ReadOne(reader, 5000));
                Assert.Equal("across the refill\n", ReadOne(reader, 5000));
                Assert.Equal("", ReadOne(reader, 5000));
            }
            File.Delete(path);
        }
    }
}
