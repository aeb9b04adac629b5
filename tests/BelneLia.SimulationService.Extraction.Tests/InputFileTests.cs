using System.IO;
using System.Linq;
using AspenPlusExtraction.InputParsing.InputData;
using BelneLia.SimulationService.Extraction.Input;
using Xunit;

namespace BelneLia.SimulationService.Extraction.Tests
{
    public class InputFileTests
    {
        internal static string DataPath(string file) => Path.Combine("Data", file);

        /// <summary>Writes a small hand-made file for one test and returns its path.</summary>
        internal static string TempFile(string extension, string contents)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
            File.WriteAllText(path, contents);
            return path;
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
            Assert.Equal("PSIA", input.GetDefaultUnitForPhysicalType("PRESSURE", InputFile.UnitColumn.ENG));

            InputHierarchy main = input.MainFlowsheet;
            InputBlock b1 = main.Blocks.Single(b => b.Name == "B1");
            Assert.Equal("HEATER", b1.Model);
            Assert.Equal("80.", b1.Values["TEMP"].Value);
            Assert.Equal(new[] { "F1" }, b1.InputStreams.Select(s => s.Name));
            Assert.Equal(new[] { "S2" }, b1.OutputStreams.Select(s => s.Name));
            InputStream f1 = main.Streams.Single(s => s.Name == "F1");
            Assert.Equal("bar", f1.Values["PRES"].Unit);
            Assert.Null(f1.Input);
            Assert.Same(b1, f1.Output);

            InputHierarchy h1 = Assert.Single(main.Hierarchies);
            Assert.Equal("S4", h1.Connections["S3"]);
            Assert.Equal("HEATER", Assert.Single(h1.Blocks).Model);
            InputStream s4 = h1.Streams.Single(s => s.Name == "S4");
            Assert.Same(main.Streams.Single(s => s.Name == "S3"), s4.Input);
            Assert.Equal(new[] { "B1", "B2", "F1", "S2", "S3" }, main.GetAllUnitOps().Select(u => u.Name).OrderBy(n => n));
            Assert.Equal(9, main.GetAllUnitOpsRecursive().Count);

            InputUnitOp c1 = Assert.Single(main.Calculators);
            Assert.Equal("B1", c1.Values["BLOCK"].Value);
            Assert.EndsWith("\nF   T = T + 1", c1.RawInputDefinition);

            Assert.Equal("TITLE", input.Paragraphs[0].Class);
            InputParagraph inner = input.Paragraphs.Single(p => p.CompleteName == "BLOCK B3 HEATER");
            Assert.Equal(".H1", inner.HierarchyInfo);
            Assert.Equal("PARAM TEMP=40. PRES=1.", inner.Content.Trim());
            Assert.Equal(string.Empty, input.Paragraphs.Last().HierarchyInfo);
            Assert.Equal("CALCULATOR", input.Paragraphs.Last().Class);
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
            Assert.Equal(string.Empty, InputFile.GetPhysycalTypeFromRow("TEMP"));
            Assert.Equal(new[] { "MIXED", "CISOLID", "NC" }, InputFile.GetSubstreamsFromStreamClass("MIXCINC"));
            Assert.Throws<InputFileException>(() => InputFile.GetSubstreamsFromStreamClass("NOCLASS"));
            Assert.Equal("1.234568E+002", InputFile.FormatNumberForInputFile("123.456789012345"));
            Assert.Equal("123.45", InputFile.FormatNumberForInputFile("123.45"));
        }
    }
}
