/*
 * Tests SummaryFileDoc.ParseFile, which reads a summary file into data sets addressed by
 * "|"-joined paths. Each data set's values are labelled through LSET and IDSET definitions, with
 * properties defined by number or by PSET. Values carry units and SI conversions, or take special
 * and vector forms. Syntax errors raise SummaryFileSyntaxException, while duplicate paths are only
 * noted in Messages.
 */
using System.Linq;
using System.Threading.Tasks;
using BelneLia.AspenPlus.SummaryFile;
using Xunit;
using static BelneLia.SimulationService.Extraction.Tests.InputFileTests;

namespace BelneLia.SimulationService.Extraction.Tests
{
    public class SummaryFileTests
    {
        [Fact]
        public void ParsesDataSetsWithUnitsAndSIValues()
        {
            SummaryFileDoc summary = SummaryFileDoc.ParseFile(DataPath("results.sum"));

            // FindDSets matches the whole path; the shorter "BLOCK|HEATER|B1" further down finds
            // nothing.
            DSet b1 = Assert.Single(summary.FindDSets("BLOCK|HEATER|B1|RESULTS"));
            Assert.Equal("HEATRES", b1.LSetID);
            DsetValue temp = b1.Values[0];
            Assert.Equal(("TEMP", "TEMPERATURE", "K", 353.15), (temp.PropertyName, temp.UnitType, temp.UnitLabel, temp.SIValue));
            // BARG is a gauge unit: the file's PAMB is added.
            Assert.Equal("BARG", b1.Values[1].UnitLabel);
            Assert.Equal(121325.0, b1.Values[1].SIValue, 6);
            // A missing value still keeps its unit label.
            Assert.True(b1.Values[2].IsMissing);
            Assert.Equal("BTU/HR", b1.Values[2].UnitLabel);
            // A real value without a unit has an empty unit type.
            Assert.Equal((SummaryDataType.Real, 0.5, ""), (b1.Values[3].DataType, b1.Values[3].RealValue, b1.Values[3].UnitType));
            Assert.Equal(("BLKSTAT", SummaryDataType.Integer), (b1.Values[4].PropertyName, b1.Values[4].DataType));

            // A block inside a hierarchy appears in the path as a quoted, dotted name.
            DSet b3 = summary.DataSets.Single(d => d.DSetPath == "BLOCK|HEATER|\"H1.B3\"|RESULTS");
            Assert.Equal(313.15, b3.Values[0].SIValue, 9);
            Assert.Equal(1500.0, b3.Values[2].RealValue);

            DSet currency = summary.DataSets.Single(d => d.DSetPath == "CURRENCY");
            Assert.True(currency.IsSpecial);
            // CURRENCY holds a special value instead of labelled values.
            Assert.Equal("DOLLAR", currency.SpecialValue);
            Assert.Empty(summary.FindDSets("BLOCK|HEATER|B1"));
        }

        [Fact]
        public async Task ParsesListsClosedOnAnyTokenVectorsGroupsAndSpecialValues()
        {
            // PSET defines property 9001 as MYPROP in K. The IDSETs list property numbers, and the
            // LSETs combine them by nesting in parentheses or grouping with "&". The list "( ?
            // 9001 *2 )" tests closing on an unexpected token, and the time limit catches a parser
            // that never closes it.
            string path = TempFile(".sum", "MMSUMMARY\nPSET (1 9001 MYPROP K)\n" +
                "IDSET A (PROPERTIES) (2 *2 <2>)\nIDSET B (PROPERTIES) (3 *2 <1>)\nIDSET S (STREAMS) (S1 S2)\nIDSET VEC (PROPERTIES) ( ? 9001 *2 )\n" +
                "LSET A (%A)\nLSET VEC (%VEC)\nLSET NEST (%A (%B %A))\nLSET GROUP (%A & (%S ) %B)\n" +
                "DSET BLOCK HEATER B1 RESULTS @A (300 <1>)\nDSET BLOCK HEATER B2 RESULTS @NEST (300 <1> 2 <1> 310 <1> )\n" +
                "DSET BLOCK HEATER B3 RESULTS @GROUP (300 <1> 310 <1> 2 <1> )\nDSET PROFILE B1 TEMP @VEC (3 1. 2. 3. )\nDSET COMPSTAT @X ( 5)\n" +
                "DSET PROPERTIES REGRESSION PCES FRED @X (R1 P1 1. 2.)\nDSET PROPERTIES REGRESSION PCES FRED R1 @X (P1 C1 3.)\n");
            SummaryFileDoc summary = await Within5Seconds(() => SummaryFileDoc.ParseFile(path));

            DSet nested = summary.DataSets.Single(d => d.DSetPath == "BLOCK|HEATER|B2|RESULTS");
            // NEST expands to A then (B A), giving TEMP, PRES, TEMP, and the values 300, 2 and 310
            // are taken in that order.
            Assert.Equal(new[] { "TEMP", "PRES", "TEMP" }, nested.Values.Select(v => v.PropertyName));
            Assert.Equal(310.0, nested.Values[2].RealValue);
            DSet grouped = summary.DataSets.Single(d => d.DSetPath == "BLOCK|HEATER|B3|RESULTS");
            // In GROUP, A's property is paired with each stream of S, giving "S1 TEMP" and "S2
            // TEMP", then B adds PRES; each label shows either a property name or a plain label.
            Assert.Equal(new[] { "S1 TEMP", "S2 TEMP", "PRES" }, grouped.Values.Select(v => string.Join(" ", v.Labels.Labels.Select(l => l.IsProperty ? l.PropertyName : l.Label))));
            // The leading 3 is the element count; the elements stay as strings.
            Assert.Equal(new[] { "1.", "2.", "3." }, summary.DataSets.Single(d => d.DSetPath == "PROFILE|B1|TEMP").VectorValues);
            Assert.Equal(5, summary.DataSets.Single(d => d.DSetPath == "COMPSTAT").SpecialValue);
            Assert.Single(summary.DataSets, d => d.DSetPath.StartsWith("PROPERTIES|REGRESSION"));
            // The first REGRESSION set's leading "R1 P1" tokens join its path, which then clashes
            // with the second set, so only one is kept.
            Assert.Contains(summary.Messages, m => m.Contains("Duplicate DSET/LSET path: PROPERTIES|REGRESSION|PCES|FRED|R1|P1|C1"));
        }

        [Theory]
        [InlineData("SUMMARY\n", "File contains invalid first line")]
        [InlineData("MMSUMMARY\nTABLE\n", "Unknown construct in file \"TABLE\"")]
        [InlineData("MMSUMMARY\nIDSET A (PROPERTIES) (99 *1)\n", "Invalid PropertyNumber in Summary File: 99")]
        [InlineData("MMSUMMARY\nDSET BLOCK HEATER B1 RESULTS @NOSET (1)\n", "DSET definition references invalid LSET \"NOSET\"")]
        [InlineData("MMSUMMARY\nIDSET A (PROPERTIES) (2 *2 <2>)\nLSET A (%A)\nDSET B @A (300 <9> )\n", "Invalid Unit Column Specification 9 for row 2")]
        public void RejectsSyntaxErrors(string contents, string message)
        {
            var error = Assert.Throws<SummaryFileSyntaxException>(() => SummaryFileDoc.ParseFile(TempFile(".sum", contents)));
            // Only part of the message is checked, so extra context around it doesn't break the
            // test.
            Assert.Contains(message, error.Message);
        }

        [Fact]
        public void TakesPropertiesFromPSetAndReportsDuplicatePaths()
        {
            SummaryFileDoc summary = SummaryFileDoc.ParseFile(TempFile(".sum",
                "MMSUMMARY\nPSET (1 9001 MYPROP K )\nIDSET A (PROPERTIES) (9001 *2 <2>)\nLSET A (%A)\n" +
                "DSET BLOCK HEATER B9 RESULTS @A (300 <1> )\nDSET BLOCK HEATER B9 RESULTS @A (310 <1> )\n"));

            DSet dset = Assert.Single(summary.DataSets);
            // The first of two DSETs with the same path is kept: 300, not 310.
            Assert.Equal(("MYPROP", 300.0), (dset.Values[0].PropertyName, dset.Values[0].RealValue));
            Assert.Contains(summary.Messages, m => m.Contains("Duplicate DSET/LSET path: BLOCK|HEATER|B9|RESULTS"));
        }
    }
}
