/*
 * Checks CommTools' time-string conversions, weekday helpers, text loading with encoding
 * detection, file fingerprints, shared log appending and masked hex against fixed inputs and
 * expected outputs. FileToolsTests gives each test a fresh temporary directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using CommTools;
using Xunit;

namespace Tests.CommTools
{
    public class DateWeekToolTests
    {
        [Fact]
        public void MillisecondsToTimeStringAndBack()
        {
            // 3723005 ms is 3600000 + 120000 + 3000 + 5, that is 1 h 2 min 3 s 5 ms. The fraction
            // ".5" is expected to mean 5 ms, not 500.
            Assert.Equal("01:02:03.005", DateWeekTool.MsToTimeStringHHMMSSmmm(3723005));
            Assert.Equal(3723005, DateWeekTool.HHMMSSmmmStringToMs("1:02:03.5"));
            // Minutes are not carried into hours: 3723456 ms is 62 min (3720000) plus 3.456 s.
            Assert.Equal("62:03.456", DateWeekTool.MsToTimeStringMMSSmmm(3723456));
            Assert.Equal(3723456, DateWeekTool.MMSSmmmStringToMs("62:03.456"));
        }

        /// <summary>
        /// Both parsers must agree for one, two or three fields and accept full-width colon and
        /// period. A field that is not a number counts as 0, so "1:y:03" is 3600000 + 0 + 3000.
        /// </summary>
        [Theory]
        [InlineData("3.5", 3005)]
        [InlineData("7", 7000)]
        [InlineData("2：03．5", 123005)]
        [InlineData("1：02:03.500", 3723500)]
        [InlineData("x:03.1", 3001)]
        [InlineData("1:y:03", 3603000)]
        public void StringToMsReadsOneTwoOrThreeFields(string text, int ms)
        {
            Assert.Equal(ms, DateWeekTool.HHMMSSmmmStringToMs(text));
            Assert.Equal(ms, DateWeekTool.MMSSmmmStringToMs(text));
        }

        /// <summary>
        /// Fields are taken from the right as seconds, minutes and hours, so "a:02:05" is 0 h + 2
        /// min + 5 s = 125.
        /// </summary>
        [Theory]
        [InlineData("7", 7)]
        [InlineData("2:5", 125)]
        [InlineData("1：02：05", 3725)]
        [InlineData("a:02:05", 125)]
        public void TimeStringToSecondReadsFieldsFromTheRight(string text, int seconds)
        {
            Assert.Equal(seconds, DateWeekTool.TimeStringToSecond(text));
        }

        [Fact]
        public void SecondsAndDatesFormat()
        {
            Assert.Equal("01:02:05", DateWeekTool.SecondToTimeString(3725));
            // The chosen day is a Sunday, which GetWeek must number 0, and the next day must be
            // named Monday.
            DateTime sunday = new DateTime(2026, 12, 13);
            Assert.Equal("2026-12-13", DateWeekTool.DateToStr(sunday));
            Assert.Equal(0, DateWeekTool.GetWeek(sunday));
            Assert.Equal("星期日", DateWeekTool.GetWeekString(sunday));
            Assert.Equal("星期一", DateWeekTool.GetWeekString(sunday.AddDays(1)));
        }
    }

    public class FileToolsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own directory, which
        /// Dispose deletes with its contents.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public FileToolsTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        string Write(string name, params byte[] bytes)
        {
            string fn = Path.Combine(dir, name);
            File.WriteAllBytes(fn, bytes);
            return fn;
        }

        [Fact]
        public void LoadTextFileReadsDetectedEncodingAndDropsBlankLines()
        {
            // The text mixes CRLF, a lone LF and a final lone CR with empty lines. All three must
            // split lines, the empty lines must be dropped, and the byte order mark must not reach
            // the first line.
            byte[] text = Encoding.UTF8.GetBytes("第一行\r\n\r\nsecond\n\nthird\r");
            string fn = Write("a.txt", new byte[] { 0xEF, 0xBB, 0xBF }.Concat(text).ToArray());
            Assert.Equal(new[] { "第一行", "second", "third" }, Utility.LoadTextFile(fn));
            Assert.Null(Utility.LoadTextFile(Path.Combine(dir, "missing.txt")));
            // A UTF-8 sequence cut off at the end is not UTF-8: the text is read in the ANSI code page.
            Assert.StartsWith("A", Utility.LoadTextFile(Write("cut.txt", 0x41, 0xE4, 0xB8)).Single());
        }

        [Fact]
        public void GetTypeDetectsEncodingFromBytes()
        {
            // UTF-8 must be recognized from the bytes alone, even without a byte order mark.
            Assert.Equal(Encoding.UTF8, FileCoding.GetType(Write("u8.txt", Encoding.UTF8.GetBytes("中文 text"))));
            Assert.Equal(Encoding.UTF8, FileCoding.GetType(Write("bom.txt", 0xEF, 0xBB, 0xBF, 0x41)));
            Assert.Equal(Encoding.Unicode, FileCoding.GetType(Write("le.txt", 0xFF, 0xFE, 0x41, 0x00)));
            Assert.Equal(Encoding.BigEndianUnicode, FileCoding.GetType(Write("be.txt", 0xFE, 0xFF, 0x00, 0x41)));
            // "中文" in GB2312 is not valid UTF-8 and falls back to the ANSI code page.
            Assert.Equal(Encoding.Default, FileCoding.GetType(Write("gb.txt", 0xD6, 0xD0, 0xCE, 0xC4)));
        }

        [Fact]
        public void GetTypeKnowsUtf16ByItsByteOrderMarkWhateverTheFirstCharacter()
        {
            // "中" after the byte order mark.
            Assert.Equal(Encoding.Unicode, FileCoding.GetType(Write("le.txt", 0xFF, 0xFE, 0x2D, 0x4E)));
            Assert.Equal(Encoding.BigEndianUnicode, FileCoding.GetType(Write("be.txt", 0xFE, 0xFF, 0x4E, 0x2D)));
        }

        [Fact]
        public void MD5HashIsTheMaskedDigestOfTheFile()
        {
            byte[] data = Encoding.UTF8.GetBytes("fingerprint me");
            string fn = Write("f.bin", data);
            byte[] md5 = MD5.Create().ComputeHash(data);
            // Each MD5 byte is XORed with its index 0 to 15 and written as two lowercase hex
            // digits.
            string expected = string.Concat(md5.Select((b, i) => (b ^ i).ToString("x2")));
            Assert.Equal(expected, MD5Hash.GetMD5HashFromFile(fn));
            Assert.Equal("0", MD5Hash.GetMD5HashFromFile(Path.Combine(dir, "missing.bin")));
        }

        [Fact]
        public void ShareWriteAppendAddsOneLineWhileAnotherWriterHoldsTheFile()
        {
            string fn = Path.Combine(dir, "log.txt");
            // This stream shares writing, so ShareWriteAppend can open the file too. Each call
            // must append its text and CRLF as UTF-8 without a byte order mark, in call order.
            using (FileStream other = new FileStream(fn, FileMode.Append, FileAccess.Write, FileShare.Write))
            {
                FileShareReadWrite.ShareWriteAppend("第一", fn);
                FileShareReadWrite.ShareWriteAppend("second", fn);
            }
            Assert.Equal(Encoding.UTF8.GetBytes("第一\r\nsecond\r\n"), File.ReadAllBytes(fn));
        }

        [Fact]
        public void ShareWriteAppendWaitsForAWriterThatDoesNotShare()
        {
            string fn = Path.Combine(dir, "held.txt");
            // This writer shares only reading, so opening the file for writing fails until the
            // delayed task disposes it about 300 ms later. The call must wait and then append
            // rather than fail or lose the line.
            FileStream other = new FileStream(fn, FileMode.Append, FileAccess.Write, FileShare.Read);
            System.Threading.Tasks.Task.Delay(300).ContinueWith(t => other.Dispose());
            FileShareReadWrite.ShareWriteAppend("after", fn);
            Assert.Equal(Encoding.UTF8.GetBytes("after\r\n"), File.ReadAllBytes(fn));
        }
    }

    public class HexTests
    {
        [Fact]
        public void MaskedHexRoundTrips()
        {
            // Two characters give four hex digits that are not their plain byte values. The round
            // trip must keep Chinese text and spaces.
            Assert.Equal("0003", Utility.TextToHexString("AB"));
            Assert.Equal("时间 AB", Utility.HexStringToANSIString(Utility.TextToHexString("时间 AB")));
        }

        [Fact]
        public void HexStringToANSIStringToleratesBadInput()
        {
            // An invalid pair becomes a zero byte; an odd trailing character is ignored.
            Assert.Equal("A\0B", Utility.HexStringToANSIString("00ZZ03"));
            Assert.Equal("AB", Utility.HexStringToANSIString("00030"));
            Assert.Equal("", Utility.HexStringToANSIString("0"));
        }
    }
}
