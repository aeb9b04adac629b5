/*
 * Checks the results-database extraction against results.ads and small generated files. It covers
 * which blocks and streams become objects and how nested records become dotted variable names with
 * units and quantities. It also covers which records are left out, and how custom path lists and
 * missing files are handled.
 */
using System;
using System.IO;
using System.Linq;
using BelneLia.SimulationService.Entities;
using Xunit;
using static BelneLia.SimulationService.Extraction.Tests.InputFileTests;

namespace BelneLia.SimulationService.Extraction.Tests
{
    public class AdsExtractorTests
    {
        /// <summary>
        /// One line per variable: full name, value, unit and quantity; an empty unit shows as two
        /// spaces, as for NStages.
        /// </summary>
        private static string Describe(VariableDefinition v) => $"{v.FullName}={v.BaseValue} {v.Unit} {v.PhysicalType}";

        [Fact]
        public void ExtractsRadFracBlocksAndStreamsOfEveryFlowsheet()
        {
            SimulationCase simulationCase = new AdsExtractor(DataPath("results.ads")).GetAsSimulationCase;

            // Only the RadFrac block and the two material streams become objects; S4 keeps its
            // hierarchy H1 as parent flowsheet, while main-flowsheet objects have an empty one.
            Assert.Equal(new[] { "B2 RadFrac ", "S4 MaterialStream H1", "S3 MaterialStream " },
                simulationCase.SimulationObjects.Select(o => $"{o.Name} {o.Type} {o.ParentFlowsheet}"));
            // Nested records join into the name below the object, so stage 1's temperature is
            // B2.Stages.1.Temp, and a stream in H1 is prefixed with H1.
            Assert.Equal(new[]
            {
                "B2.Duty=3600 WATT ENTHALPY-FLO", "B2.NStages=10  UNITLESS", "B2.Stages.1.Temp=351.15 K TEMPERATURE",
                "B2.Stages.1.Pres=101325 N/SQM PRESSURE", "B2.Stages.2.Temp=361.15 K TEMPERATURE",
                "H1.S4.Temp=353.15 K TEMPERATURE", "S3.Temp=363.15 K TEMPERATURE", "S3.MassFlow=0.5 KG/SEC MASS-FLOW"
            }, simulationCase.SimulationObjects.SelectMany(o => o.VariableDefinitions).Select(Describe));
        }

        [Fact]
        public void ExtractsOnlyTheCustomPaths()
        {
            var extractor = new AdsExtractor(DataPath("results.ads"));

            SimulationCase custom = extractor.CustomExtractSimulationCase(new[] { "B2.Duty", "B2.Stages.2.Temp", "H1.S4.Temp" });

            Assert.Equal(new[] { "B2.Duty", "B2.Stages.2.Temp", "H1.S4.Temp" },
                custom.SimulationObjects.SelectMany(o => o.VariableDefinitions).Select(v => v.FullName));
            // An empty path list yields no case at all, while null means no filter and gives all
            // eight variables of the file.
            Assert.Null(extractor.CustomExtractSimulationCase(new string[0]));
            Assert.Equal(8, extractor.CustomExtractSimulationCase(null).SimulationObjects.Sum(o => o.VariableDefinitions.Count));
        }

        [Fact]
        public void MissingFileFailsOnOpening()
        {
            // The file is loaded at construction, so a missing path fails there rather than on
            // first use.
            Assert.Throws<FileNotFoundException>(() => new AdsExtractor(DataPath("missing.ads")));
            var extractor = new AdsExtractor(DataPath("results.ads"));
            Assert.Throws<FileNotFoundException>(() => extractor.ImportADSFile(DataPath("missing.ads")));
        }

        [Theory]
        [InlineData("<Record name='X' type='double' value='null'/>")]
        [InlineData("<Record name='Empty' type='Array of double'/>")]
        [InlineData("<Record name='Parent' type='AdbFlowsheet'><Record name='Z' type='double' value='1'/></Record>")]
        [InlineData("<Record name='Link' type='AdbConnection'><Record name='Z' type='double' value='1'/></Record>")]
        [InlineData("<Record name='Method' type='string' value='NRTL'/>")]
        [InlineData("<Record name='A' type='AdbA'><Record name='B' type='AdbB'><Record name='C' type='AdbC'><Record name='D' type='AdbD'><Record name='E' type='AdbE'>"
            + "<Record name='F' type='AdbF'><Record name='G' type='double' value='1'/></Record></Record></Record></Record></Record></Record>")]
        public void SkipsNullsEmptyArraysLinksStringsAndDeepValues(string skipped)
        {
            // Wraps the skipped record beside Kept inside block B9; Kept's value sits six levels
            // below B9, the skipped deep case's value seven.
            string ads = TempFile(".ads", "<Record name='Top' type='AdbTopRecord'><Record name='Flowsheet' type='AdbFlowsheet'>"
                + "<Record name='Blocks' type='Array of AdbBlock'><Record name='B9' type='AdbAPRadFrac'>"
                + skipped + "<Record name='Kept' type='AdbK'><Record name='1' type='AdbK'><Record name='2' type='AdbK'><Record name='3' type='AdbK'><Record name='4' type='AdbK'>"
                + "<Record name='Y' type='double' value='2'/></Record></Record></Record></Record></Record></Record></Record></Record></Record>");

            SimulationObject b9 = Assert.Single(new AdsExtractor(ads).GetAsSimulationCase.SimulationObjects);
            // Only the kept value survives, so null values, empty arrays, values under a nested
            // flowsheet or a connection, strings and the seventh level are all dropped.
            Assert.Equal("B9.Kept.1.2.3.4.Y", Assert.Single(b9.VariableDefinitions).FullName);
        }
    }
}
