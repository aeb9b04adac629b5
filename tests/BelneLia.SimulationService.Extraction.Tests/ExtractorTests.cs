using BelneLia.AspenPlus.SummaryFile;
using BelneLia.SimulationService.Extraction.Input;
using Xunit;
using static BelneLia.SimulationService.Extraction.Tests.InputFileTests;

namespace BelneLia.SimulationService.Extraction.Tests
{
    public class ExtractorTests
    {
        private static AspenPlusExtractor Extractor() => new AspenPlusExtractor(new InputFile(DataPath("flowsheet.inp")));

        [Fact]
        public void IsConvergedReadsTheRunStatus()
        {
            Assert.True(Extractor().IsConverged(SummaryFileDoc.ParseFile(DataPath("results.sum"))));
        }

        [Theory]
        [InlineData("DSET RUN-STATUS STATUS @STATUS (9)\n")]
        [InlineData("DSET OTHER STATUS @STATUS (0)\n")]
        public void IsNotConvergedOnErrorStatusOrNoStatus(string dset)
        {
            string summary = TempFile(".sum", "MMSUMMARY\nIDSET RSTAT (PROPERTIES) (1 *1)\nLSET STATUS (%RSTAT)\n" + dset);
            Assert.False(Extractor().IsConverged(SummaryFileDoc.ParseFile(summary)));
        }
    }
}
