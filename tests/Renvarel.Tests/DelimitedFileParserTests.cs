/*
 * Checks DelimitedFileParser mapping columns to properties by index, by header, by repeated header
 * and by pattern. It reads from a path, a stream and a reader, both sync and async. It also covers
 * the settings that choose the header, the first data row and the handling of short rows and blank
 * cells, and the exceptions for missing or bad input.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Renvarel.IO;
using Xunit;

namespace Renvarel.Tests
{
    public class DelimitedFileParserTests
    {
        public class Part
        {
            /// <summary>
            /// Field(0) maps by column index and Field with a name maps by header. Field("Tag", 1)
            /// picks the second column headed Tag, and Pattern keeps only the matched text, so
            /// 100073HF gives 100073.
            /// </summary>
            [Field(0)]
            public int Id { get; set; }

            [Field("Part Name")]
            public string Name { get; set; }

            [Field("Tag", 1)]
            public string SecondTag { get; set; }

            [Field("Code", Pattern = @"\d+")]
            public int Code { get; set; }
        }

        public class NoDefaultConstructor
        {
            public NoDefaultConstructor(int id) { }
        }

        /// <summary>
        /// Tag appears twice, so SecondTag reads t2 and t4; the blank line between the rows yields
        /// no record.
        /// </summary>
        private const string Parts = "Id,Part Name,Tag,Code,Tag\r\n1,Pump,t1,100073HF,t2\r\n\r\n2,Fan,t3,7,t4\r\n";

        private static string Describe(Part part) => $"{part.Id} {part.Name} {part.SecondTag} {part.Code}";

        private static TextReader Text(string text) => new StringReader(text);

        [Fact]
        public async Task ParsesFromAFileAStreamAndAReaderIntoMappedClasses()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, Parts);
            var parser = new DelimitedFileParser();
            var expected = new[] { "1 Pump t2 100073", "2 Fan t4 7" };

            Assert.Equal(expected, parser.Parse<Part>(file).Select(Describe));
            Assert.Equal(expected, parser.ParseAll<Part>(new MemoryStream(Encoding.UTF8.GetBytes(Parts))).Select(Describe));
            Assert.Equal(expected, parser.ParseAll<Part>(Text(Parts)).Select(Describe));
            Assert.Equal(expected, (await parser.ParseAllAsync<Part>(file)).Select(Describe));
            Assert.Equal(expected, (await parser.ParseAllAsync<Part>(new MemoryStream(Encoding.UTF8.GetBytes(Parts)))).Select(Describe));
            Assert.Equal(expected, (await parser.ParseAllAsync<Part>(Text(Parts))).Select(Describe));

            // For int, a row of empty cells gives 0. For string, each whole row comes back with
            // its delimiter included.
            Assert.Equal(new[] { 5, 0, 6 }, parser.ParseAll<int>(Text("N\n5\n,\n6\n")));
            Assert.Equal(new[] { "a;b" }, new DelimitedFileParser(';').ParseAll<string>(Text("h\na;b\n")));
        }

        [Fact]
        public async Task SettingsChooseTheHeaderTheFirstRowAndWhichRowsCount()
        {
            var parser = new DelimitedFileParser();

            // AlternateHeaders supplies the column names, so the first line of text is already
            // data.
            var alternateHeaders = new DelimitedFileSettings { AlternateHeaders = new[] { "Id", "Part Name", "Tag", "Code", "Tag" } };
            Assert.Equal(new[] { "3 Valve t2 12" }, parser.ParseAll<Part>(Text("3,Valve,t1,12,t2"), alternateHeaders).Select(Describe));

            // AlternateHeaderRow counts from 0, so 1 skips the title line and reads the names from
            // the second line.
            var headerRow = new DelimitedFileSettings { AlternateHeaderRow = 1 };
            Assert.Equal(new[] { "4 Tank b 9" }, parser.ParseAll<Part>(Text("title,line\nId,Part Name,Tag,Code,Tag\n4,Tank,a,9,b"), headerRow).Select(Describe));

            var dataStart = new DelimitedFileSettings { DataStartRow = 3 };
            Assert.Equal(new[] { "B,2" }, parser.Parse<string>(Text("Name,Id\n\nA,1\nB,2\n"), dataStart));
            Assert.Equal(new[] { "B,2" }, await parser.ParseAllAsync<string>(Text("Name,Id\n\nA,1\nB,2\n"), dataStart));

            const string shortRow = "Id,Part Name,Tag,Code,Tag\n5,Short\n6,Full,a,1,b";
            // A short row still maps the cells it has and leaves the rest unset, giving "5 Short
            // 0"; IgnoreRowsWithInvalidLength drops such a row instead.
            Assert.Equal(new[] { "5 Short  0", "6 Full b 1" }, parser.ParseAll<Part>(Text(shortRow)).Select(Describe));
            Assert.Equal(new[] { "6 Full b 1" }, parser.ParseAll<Part>(Text(shortRow), new DelimitedFileSettings { IgnoreRowsWithInvalidLength = true }).Select(Describe));
            Assert.Equal(new[] { "6 Full b 1" }, (await parser.ParseAllAsync<Part>(Text(shortRow), new DelimitedFileSettings { IgnoreRowsWithInvalidLength = true })).Select(Describe));

            const string blankCell = "Id,Part Name,Tag,Code,Tag\n7,,a,,b";
            // Blank cells give nothing for Name and 0 for Code, unless ThrowErrorOnEmptyColumn
            // turns them into an InvalidDataException.
            Assert.Equal(new[] { "7  b 0" }, parser.ParseAll<Part>(Text(blankCell)).Select(Describe));
            var strict = new DelimitedFileSettings { ThrowErrorOnEmptyColumn = true };
            Assert.Throws<InvalidDataException>(() => parser.ParseAll<Part>(Text(blankCell), strict));
            Assert.Throws<InvalidDataException>(() => parser.ParseAll<int>(Text("N\n,\n"), strict));
        }

        [Fact]
        public async Task BadInputIsRefused()
        {
            var parser = new DelimitedFileParser();

            Assert.Throws<FileNotFoundException>(() => parser.Parse<Part>(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv")));
            Assert.Throws<EndOfStreamException>(() => parser.ParseAll<Part>(Text("")));
            await Assert.ThrowsAsync<EndOfStreamException>(() => parser.ParseAllAsync<Part>(Text("")));
            Assert.Throws<NotSupportedException>(() => parser.ParseAll<NoDefaultConstructor>(Text("a\n1")));
            var headerRow = new DelimitedFileSettings { AlternateHeaderRow = 1 };
            // Header row 1 of this text is the blank line, which the parser refuses with a
            // DataMisalignedException.
            Assert.Throws<DataMisalignedException>(() => parser.ParseAll<Part>(Text("x\n\n1,2"), headerRow));
            await Assert.ThrowsAsync<DataMisalignedException>(() => parser.ParseAllAsync<Part>(Text("x\n\n1,2"), headerRow));
        }
    }
}
