/*
 * Checks that InputEditor can find which numbers in an input file belong to given variables, by
 * contrasting two input files. It then checks that the editor writes new values back as a full
 * file, a partial body or an EDIT input. Identified builds the shared fixture from two variable
 * values and three data files. The other test checks each way identification or a later change can
 * be refused.
 */
using System;
using BelneLia.SimulationService.Entities;
using BelneLia.SimulationService.Extraction.Input;
using Xunit;
using static BelneLia.SimulationService.Extraction.Tests.InputFileTests;

namespace BelneLia.SimulationService.Extraction.Tests
{
    public class InputEditorTests
    {
        private const string B1Temp = "Top.appModel.Blocks.B1.Input.TEMP";
        private const string B2Pres = "Top.appModel.Blocks.B2.Input.PRES";

        /// <summary>
        /// Only the identifier is set on the definition, which is all these tests rely on.
        /// </summary>
        private static VariableValue Value(string identifier, string value) =>
            new VariableValue { Value = value, VariableDefinition = new VariableDefinition { Identifier = identifier } };

        private static InputEditor Identified()
        {
            var editor = new InputEditor();
            editor.IdentifyVariablesThroughContrast(new[] { Value(B1Temp, "123.4999"), Value(B2Pres, "7.25") },
                DataPath("editor/contrast1.inp"), DataPath("editor/contrast2.inp"), DataPath("editor/edit.inp"));
            return editor;
        }

        [Fact]
        public void IdentifiesChangedVariablesAndWritesNewValues()
        {
            InputEditor editor = Identified();
            var newValues = new[] { Value(B1Temp, "95") };

            Assert.True(editor.CanChangeValues(newValues));
            // Only B1's TEMP changes to 95. B2's PRES was identified but is not in newValues, so
            // it keeps the "1." from the edit file.
            Assert.Equal("TITLE 'Editor'\r\n\r\nBLOCK B1 HEATER\r\n    PARAM TEMP=95 PRES=1.2\r\n\r\nBLOCK B2 HEATER\r\n    PARAM TEMP=60. PRES=1.\r\n",
                editor.ChangeValuesFullInput(newValues));
            // The partial form drops the TITLE paragraph and the final line break.
            string partial = "BLOCK B1 HEATER\r\n    PARAM TEMP=95 PRES=1.2\r\n\r\nBLOCK B2 HEATER\r\n    PARAM TEMP=60. PRES=1.";
            Assert.Equal(partial, editor.ChangeValuesPartialInput(newValues));
            // The EDIT form is the partial body behind an "EDIT " header and a blank line.
            Assert.Equal("EDIT \r\n\r\n" + partial, editor.ChangeValuesEditInput(newValues));
        }

        [Fact]
        public void RejectsChangesThatMatchNoVariable()
        {
            var editor = new InputEditor();
            string contrast1 = DataPath("editor/contrast1.inp"), contrast2 = DataPath("editor/contrast2.inp"), edit = DataPath("editor/edit.inp");

            // Without a B1 value, nothing accounts for the contrasting number "123.5", so
            // identification throws instead of ignoring it.
            var unmatched = Assert.Throws<InputFileException>(() => editor.IdentifyVariablesThroughContrast(new[] { Value(B2Pres, "7.25") }, contrast1, contrast2, edit));
            Assert.Contains("\"123.5\" was found in a contrast input file but could not be matched", unmatched.Message);
            // Contrasting a file with itself shows no differences, so no variable can be
            // identified.
            var none = Assert.Throws<InputFileException>(() => editor.IdentifyVariablesThroughContrast(new[] { Value(B1Temp, "1") }, contrast2, contrast2, edit));
            Assert.StartsWith("Could not identify variables to change", none.Message);
            // B9 was never identified, so the check returns false rather than throwing.
            Assert.False(Identified().CanChangeValues(new[] { Value("Top.appModel.Blocks.B9.Input.TEMP", "1") }));
        }
    }
}
