/*
 * Checks AspenPlusExtractor end to end on hand-made data: the base case built from flowsheet.inp,
 * case.bkp, results.sum and results.ads, and the extraction of listed values. It also checks the
 * run-status test and how unit names, Fortran-style numbers and model names in the input file are
 * handled. Edited inputs come from InputWith, which returns a changed copy of flowsheet.inp, so
 * each test changes only the text it names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BelneLia.AspenPlus.SummaryFile;
using BelneLia.SimulationService.Entities;
using BelneLia.SimulationService.Extraction.Input;
using Xunit;
using static BelneLia.SimulationService.Extraction.Tests.InputFileTests;

namespace BelneLia.SimulationService.Extraction.Tests
{
    public class ExtractorTests
    {
        private static AspenPlusExtractor Extractor(string inputFile = null) =>
            new AspenPlusExtractor(new InputFile(inputFile ?? DataPath("flowsheet.inp")));

        /// <summary>The hand-made input file with texts replaced, given as pairs.</summary>
        private static string InputWith(params string[] replacements)
        {
            // Replacements come as old, new pairs applied in turn, so a later pair sees earlier
            // changes; an odd count makes replacements[i + 1] go out of range.
            string contents = File.ReadAllText(DataPath("flowsheet.inp"));
            for (int i = 0; i < replacements.Length; i += 2)
                contents = contents.Replace(replacements[i], replacements[i + 1]);
            return TempFile(".inp", contents);
        }

        private static SimulationCase BaseCase(AspenPlusExtractor extractor)
        {
            // The case is disposed only after the extraction returns, so the extractor reads it
            // while it is open.
            using (var cxsCase = new AspenPlusCxsCase(DataPath("case.bkp")))
            {
                return extractor.ExtractBaseSimulationCase(cxsCase, DataPath("results.sum"), DataPath("results.ads"));
            }
        }

        /// <summary>
        /// ToDictionary throws on a repeated full name, so every test using this also checks that
        /// variable names are unique.
        /// </summary>
        private static Dictionary<string, VariableDefinition> Variables(SimulationCase simulationCase) =>
            simulationCase.SimulationObjects.SelectMany(o => o.VariableDefinitions).ToDictionary(v => v.FullName);

        /// <summary>
        /// Rounds to six decimals and prints missing limits as empty, so a result variable reads
        /// like "80 C [, ]".
        /// </summary>
        private static string Describe(VariableDefinition v) =>
            $"{Math.Round(double.Parse(v.BaseValue, CultureInfo.InvariantCulture), 6).ToString(CultureInfo.InvariantCulture)} {v.Unit} [{v.MinValue}, {v.MaxValue}]";

        [Fact]
        public void ExtractsTheBaseCaseFromInputCaseSummaryAndResults()
        {
            SimulationCase simulationCase = BaseCase(Extractor());

            Assert.Equal("case", simulationCase.CaseName);
            // Objects from the results database, such as B2, S3 and H1.S4, merge into the input's
            // objects rather than being added twice, giving nine in all.
            Assert.Equal(new[] { "B1", "B2", "F1", "S2", "S3", "H1", "H1.B3", "H1.S4", "H1.P1" }, simulationCase.SimulationObjects.Select(o => o.FullName()));
            var variables = Variables(simulationCase);
            // Input variables: limits from the case where it has them, else from the model list.
            Assert.Equal("80 C [-50, 500]", Describe(variables["B1.TEMP"]));
            // The case gives B1's pressure no upper limit, so these limits come from the model
            // list, here ±1E+35.
            Assert.Equal("1.2 bar [-1E+35, 1E+35]", Describe(variables["B1.PRES"]));
            Assert.Equal("40 C [-273.15, 300]", Describe(variables["H1.B3.TEMP"]));
            Assert.Equal("1.5 bar [0, 1E+35]", Describe(variables["F1.PRES"]));
            Assert.Equal("10 kmol/hr [0, 1E+35]", Describe(variables["F1.FLOW.MIXED.WATER"]));
            Assert.Equal("5 kmol/hr [0, 1E+35]", Describe(variables["F1.FLOW.MIXED.ETHANOL"]));
            Assert.Equal("10 Unitless [2, 1000]", Describe(variables["B1.NPOINT.1"]));
            // Summary results (K, gauge bar, F, W) and ADS results, in the input's units.
            Assert.Equal("80 C [, ]", Describe(variables["B1.B_TEMP"]));
            // Gauge to absolute, for example 0.2 gauge bar: 0.2 * 100000 + 101325 = 121325 Pa, or
            // 1.21325 bar.
            Assert.Equal("1.21325 bar [, ]", Describe(variables["B1.B_PRES"]));
            Assert.Equal("40 C [, ]", Describe(variables["H1.B3.B_TEMP"]));
            // Watts to calories per second: 1500 W / 4.1868 = 358.268845 CAL/SEC.
            Assert.Equal("358.268845 CAL/SEC [, ]", Describe(variables["H1.B3.QCALC"]));
            Assert.Equal("78 C [, ]", Describe(variables["B2.Stages.1.Temp"]));
            // Results-database values convert too: 0.5 kg/s * 3600 = 1800 kg/hr, and 351.15 K -
            // 273.15 = 78 C just above.
            Assert.Equal("1800 kg/hr [, ]", Describe(variables["S3.MassFlow"]));
            Assert.Equal("80 C [, ]", Describe(variables["H1.S4.Temp"]));
        }

        [Fact]
        public void ExtractsTheListedVariableValues()
        {
            var listed = new[] { "H1.B3.QCALC", "B2.Stages.2.Temp", "B1.B_TEMP" }.Select(n => new VariableDefinition { FullName = n }).ToList();
            SummaryFileDoc summary = SummaryFileDoc.ParseFile(DataPath("results.sum"));

            var values = Extractor().ExtractVariablesValues(summary, DataPath("results.ads"), listed);

            // Values come back in source order, not list order: the summary's B1.B_TEMP and
            // H1.B3.QCALC come before the results file's B2.Stages.2.Temp (361.15 K, so 88 C).
            // They are not rounded.
            Assert.Equal(new[] { "B1.B_TEMP=80", "H1.B3.QCALC=358.2688449412439", "B2.Stages.2.Temp=88" }, values.Select(v => $"{v.FullName}={v.Value}"));
            // Values are written in invariant form, so a culture with "." as group separator reads them the same.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(values.Select(v => v.Value), Extractor().ExtractVariablesValues(summary, DataPath("results.ads"), listed).Select(v => v.Value));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // An empty list filters nothing and returns every value the summary and results file
            // give, 19 here.
            Assert.Equal(19, Extractor().ExtractVariablesValues(summary, DataPath("results.ads"), new List<VariableDefinition>()).Count);
        }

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
            // A summary with a status set but no converged RUN-STATUS: status 9, or a status under
            // another set name, both read as not converged.
            string summary = TempFile(".sum", "MMSUMMARY\nIDSET RSTAT (PROPERTIES) (1 *1)\nLSET STATUS (%RSTAT)\n" + dset);
            Assert.False(Extractor().IsConverged(SummaryFileDoc.ParseFile(summary)));
        }

        [Fact]
        public void ConversionFailsForAUnitUnknownToItsQuantity()
        {
            AspenPlusExtractor extractor = Extractor(InputWith("TEMPERATURE=C", "TEMPERATURE=DEGX"));

            // The unknown unit DEGX makes conversion of the summary values fail even with no
            // results file and no list given.
            var error = Assert.Throws<ArgumentException>(() => extractor.ExtractVariablesValues(SummaryFileDoc.ParseFile(DataPath("results.sum")), null, null));
            Assert.Equal("A+ Simulator Unit Name DEGX not found for this Physical Type TEMPERATURE", error.Message);
        }

        [Fact]
        public void ParsesFortranNumbersAndClampsHugeOnes()
        {
            var variables = Variables(BaseCase(Extractor(InputWith("PARAM TEMP=80. PRES=1.2", "PARAM TEMP=1.5D+03 PRES=-2.5D+34 DUTY=none"))));

            // 1.5D+03 reads as 1500, -2.5D+34 becomes the -1E+35 bound, and the unreadable "none"
            // becomes 0.
            Assert.Equal(new[] { "1500", "-1E+35", "0" }, new[] { "B1.TEMP", "B1.PRES", "B1.DUTY" }.Select(n => variables[n].BaseValue));
        }

        [Fact]
        public void MatchesModelNamesIgnoringCaseAndSummaryModelsByTheirFirstSixLetters()
        {
            SimulationCase simulationCase = BaseCase(Extractor(InputWith("BLOCK B1 HEATER", "BLOCK B1 heater", "BLOCK B2 RADFRAC", "BLOCK B2 MIXER")));

            var b1 = simulationCase.SimulationObjects.Single(o => o.Name == "B1").VariableDefinitions.Select(v => v.Name);
            var b2 = simulationCase.SimulationObjects.Single(o => o.Name == "B2").VariableDefinitions.Select(v => v.Name);
            // Lower-case "heater" still gives the heater's input variables, followed by its
            // summary results.
            Assert.Equal(new[] { "TEMP", "PRES", "DUTY", "NPOINT.1", "B_TEMP", "B_PRES", "VFRAC" }, b1);
            // No input variables for an unknown model; RADFRAC results map through "RADFRA"; VFRAC keeps its name.
            Assert.Equal(new[] { "TOP_TEMP", "PRES", "QCALC", "VFRAC" }, b2.Take(4));
        }

        [Fact]
        public void LooksForListedNamesInTheResultsFileOnlyWhenTheSummaryLacksThem()
        {
            SummaryFileDoc summary = SummaryFileDoc.ParseFile(DataPath("results.sum"));
            var listed = new[] { "B2.PRES", "B2.Stages.1.Pres", "B9.NONE" }.Select(n => new VariableDefinition { FullName = n }).ToList();

            var values = Extractor().ExtractVariablesValues(summary, DataPath("results.ads"), listed);

            // B2.PRES comes from the summary and B2.Stages.1.Pres from the results file; B9.NONE,
            // found in neither, is dropped without an error.
            Assert.Equal(new[] { "B2.PRES", "B2.Stages.1.Pres" }, values.Select(v => v.FullName));
            // With no results file, only the summary's match remains.
            Assert.Equal(new[] { "B2.PRES" }, Extractor().ExtractVariablesValues(summary, null, listed).Select(v => v.FullName));
        }
    }
}
