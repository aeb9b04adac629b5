/*
 * Tests InputFile, which parses a simulation input file into several parts: component and unit
 * definitions, the main flowsheet and its nested hierarchies, and raw paragraphs with their
 * positions. It also offers static helpers for unit rows, stream classes and number formatting.
 * DataPath, TempFile and Within5Seconds are shared with the other test classes through using
 * static. Each test builds its own InputFile, either from a prepared data file or from a throwaway
 * temp file. Malformed flowsheets are expected to raise InputFileException.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AspenPlusExtraction.InputParsing.InputData;
using BelneLia.SimulationService.Extraction.Input;
using Xunit;

namespace BelneLia.SimulationService.Extraction.Tests
{
    public class InputFileTests
    {
        /// <summary>
        /// A relative path, so it resolves against the test run's current directory.
        /// </summary>
        internal static string DataPath(string file) => Path.Combine("Data", file);

        /// <summary>Writes a small hand-made file for one test and returns its path.</summary>
        internal static string TempFile(string extension, string contents)
        {
            // The random name keeps tests from clashing; the helper never deletes the file.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
            File.WriteAllText(path, contents);
            return path;
        }

        /// <summary>Runs a parse and fails the test where it doesn't end within five seconds.</summary>
        internal static async Task<T> Within5Seconds<T>(Func<T> parse)
        {
            // Running the parse on the thread pool lets the delay win the race if the parse hangs.
            // A hung parse keeps running in the background after the failure.
            var parsing = Task.Run(parse);
            Assert.Same(parsing, await Task.WhenAny(parsing, Task.Delay(TimeSpan.FromSeconds(5))));
            // Awaiting the finished task passes on any exception the parse threw.
            return await parsing;
        }

        [Fact]
        public void ParsesDefinitionsFlowsheetAndParagraphs()
        {
            var input = new InputFile(DataPath("flowsheet.inp"));

            Assert.Equal(new[] { "WATER", "ETHANOL" }, input.GetComponentsBySubstream("MIXED"));
            Assert.Equal("CONVEN", input.StreamClass);
            Assert.Equal("C", input.GetDefinedUnitForPhysicalType("TEMPERATURE"));
            Assert.Equal("kg/hr", input.GetDefinedUnitForPhysicalType("MASS-FLOW"));
            Assert.Equal("KMOL/HR", input.GetDefinedUnitForPhysicalType("MOLE-FLOW"));
            Assert.Equal("UNITLESS", input.GetDefinedUnitForPhysicalType("DIMENSIONLES"));
            // The default unit comes from the ENG column of the unit table, not from the file's
            // own definitions.
            Assert.Equal("PSIA", input.GetDefaultUnitForPhysicalType("PRESSURE", InputFile.UnitColumn.ENG));

            InputHierarchy main = input.MainFlowsheet;
            InputBlock b1 = main.Blocks.Single(b => b.Name == "B1");
            Assert.Equal("HEATER", b1.Model);
            Assert.Equal("80.", b1.Values["TEMP"].Value);
            Assert.Equal(new[] { "F1" }, b1.InputStreams.Select(s => s.Name));
            Assert.Equal(new[] { "S2" }, b1.OutputStreams.Select(s => s.Name));
            InputStream f1 = main.Streams.Single(s => s.Name == "F1");
            Assert.Equal("bar", f1.Values["PRES"].Unit);
            // F1 is a feed: it has no source block, and its destination is the very B1 instance,
            // so links are object references.
            Assert.Null(f1.Input);
            Assert.Same(b1, f1.Output);

            InputHierarchy h1 = Assert.Single(main.Hierarchies);
            // Connections maps the outer stream S3 to the inner stream S4 of hierarchy H1.
            Assert.Equal("S4", h1.Connections["S3"]);
            Assert.Equal("HEATER", Assert.Single(h1.Blocks).Model);
            InputStream s4 = h1.Streams.Single(s => s.Name == "S4");
            // The inner stream's source is the outer S3 object itself, so streams are linked
            // across the hierarchy boundary.
            Assert.Same(main.Streams.Single(s => s.Name == "S3"), s4.Input);
            // Only main-level blocks and streams are listed here; B3 inside H1 is absent, while
            // the recursive call below counts nested ones too.
            Assert.Equal(new[] { "B1", "B2", "F1", "S2", "S3" }, main.GetAllUnitOps().Select(u => u.Name).OrderBy(n => n));
            Assert.Equal(9, main.GetAllUnitOpsRecursive().Count);

            InputUnitOp c1 = Assert.Single(main.Calculators);
            Assert.Equal("B1", c1.Values["BLOCK"].Value);
            // The raw definition keeps the calculator's text as written, down to its last line.
            Assert.EndsWith("\nF   T = T + 1", c1.RawInputDefinition);

            Assert.Equal("TITLE", input.Paragraphs[0].Class);
            InputParagraph inner = input.Paragraphs.Single(p => p.CompleteName == "BLOCK B3 HEATER");
            // Paragraphs inside a hierarchy carry its dotted path; top-level ones carry an empty
            // string.
            Assert.Equal(".H1", inner.HierarchyInfo);
            Assert.Equal("PARAM TEMP=40. PRES=1.", inner.Content.Trim());
            Assert.Equal(string.Empty, input.Paragraphs.Last().HierarchyInfo);
            Assert.Equal("CALCULATOR", input.Paragraphs.Last().Class);
        }

        [Fact]
        public void ParsesSectionHierarchiesNestedLayersAndContinuedLines()
        {
            var input = new InputFile(DataPath("sections.inp"));

            InputHierarchy main = input.MainFlowsheet;
            InputHierarchy h1 = Assert.Single(main.Hierarchies);
            Assert.Equal("S4", h1.Connections["S3"]);
            InputStream s3 = Assert.Single(main.GetAllFlowsheetBlocks().Single(b => b.Name == "B2").OutputStreams);
            Assert.Same(s3, Assert.Single(h1.InputStreams));
            Assert.Same(s3, h1.Streams.Single(s => s.Name == "S4").Input);

            string raw = input.RawFileContents;
            // Bounds give a start index and an exclusive end into RawFileContents, and the slice
            // equals the paragraph's raw text without trailing whitespace.
            Assert.All(input.Paragraphs, p => Assert.Equal(p.RawContent.TrimEnd(), raw.Substring(p.Bounds.Beginning, p.Bounds.End - p.Bounds.Beginning)));
            Assert.Equal("SUBSTREAM MIXED TEMP=25. PRES=2.", input.Paragraphs.Single(p => p.CompleteName == "STREAM F1").Content.Trim());
            // Nested layers add to the path: B4 sits in a hierarchy H inside H1.
            Assert.Equal(".H1.H", input.Paragraphs.Single(p => p.CompleteName == "BLOCK B4 HEATER").HierarchyInfo);
            Assert.Equal(".H1", input.Paragraphs.Single(p => p.CompleteName == "BLOCK B3 HEATER").HierarchyInfo);
        }

        [Fact]
        public async Task ReadsAFileWithoutUnitsEndingInAContinuationAndReleasesIt()
        {
            // The file has no units section and ends on a continuation "&" with nothing after it.
            // The time limit catches a parser stuck waiting for the next line.
            string path = TempFile(".inp", "FLOWSHEET\n    BLOCK B1 IN=F1 OUT=S2 &\n");
            InputFile input = await Within5Seconds(() => new InputFile(path));

            Assert.Equal(new[] { "S2" }, Assert.Single(input.MainFlowsheet.Blocks).OutputStreams.Select(s => s.Name));
            Assert.Equal("UNITLESS", input.GetDefinedUnitForPhysicalType("DIMENSIONLES"));
            input.Close();
            // FileShare.None makes Open throw while any handle is still open, so this passes only
            // if Close released the file.
            File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Theory]
        [InlineData("TITLE 'x'\n\nBLOCK B1 HEATER\n    PARAM TEMP=1.\n", "Couldn't find any flowsheet declaration")]
        [InlineData("IN-UNITS SI\n\nFLOWSHEET\n    HIERARCHY H1\n\nPROPERTIES NRTL\n\nHIERARCHY H1\n\nFLOWSHEET\n    BLOCK B1 IN=A OUT=B\n\nPROPERTIES NRTL\n\nENDHIERARCHY H2\n", "Hierarchy H1 didn't end as expected")]
        public void RejectsBrokenFlowsheets(string contents, string message)
        {
            var error = Assert.Throws<InputFileException>(() => new InputFile(TempFile(".inp", contents)));
            Assert.StartsWith(message, error.Message);
        }

        [Fact]
        public void MapsUnitRowsAndStreamClasses()
        {
            Assert.Equal("TEMPERATURE", InputFile.GetPhysycalTypeFromRow("2"));
            // A row that is not a known number maps to an empty string, not an exception.
            Assert.Equal(string.Empty, InputFile.GetPhysycalTypeFromRow("TEMP"));
            Assert.Equal(new[] { "MIXED", "CISOLID", "NC" }, InputFile.GetSubstreamsFromStreamClass("MIXCINC"));
            Assert.Throws<InputFileException>(() => InputFile.GetSubstreamsFromStreamClass("NOCLASS"));
            // Here a long number becomes seven significant digits with a three-digit exponent,
            // while the shorter "123.45" is kept as written.
            Assert.Equal("1.234568E+002", InputFile.FormatNumberForInputFile("123.456789012345"));
            Assert.Equal("123.45", InputFile.FormatNumberForInputFile("123.45"));
        }
    }
}
