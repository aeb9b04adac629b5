using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using BelneLia.SimulationService.Entities;
using System.IO;

namespace BelneLia.SimulationService.Extraction.Input
{
    public class InputEditor
    {
        /// <summary>
        /// Prefix that turns the partial template into an edit input file.
        /// </summary>
        private const string EditHeader = "EDIT \r\n\r\n";
        private List<EditableInputVariable> IdentifiedVariables
        {
            get; set;
        }
        private List<EditableInputVariable> UnidentifiedVariables
        {
            get; set;
        }
        private string FullEditableInputTemplate
        {
            get; set;
        }
        private string PartialEditableInputTemplate
        {
            get; set;
        }
        public InputEditor()
        {
            IdentifiedVariables = new List<EditableInputVariable>();
            UnidentifiedVariables = new List<EditableInputVariable>();
        }
        /// <summary>
        /// Fills the full template's {0}, {1}, ... placeholders in IdentifiedVariables order;
        /// variables with no new value keep their original text.
        /// </summary>
        public string ChangeValuesFullInput(IEnumerable<VariableValue> variableValues)
        {
            string inputFile = FullEditableInputTemplate;
            object[] orderedValues = GetOrderedVariableValuesArray(variableValues);
            return string.Format(inputFile, orderedValues);
        }
        public string ChangeValuesPartialInput(IEnumerable<VariableValue> variableValues)
        {
            string inputFile = PartialEditableInputTemplate;
            object[] orderedValues = GetOrderedVariableValuesArray(variableValues);
            return string.Format(inputFile, orderedValues);
        }
        public string ChangeValuesEditInput(IEnumerable<VariableValue> variableValues)
        {
            return EditHeader + ChangeValuesPartialInput(variableValues);
        }
        /// <summary>
        /// True only when every requested value maps to a known variable, identified or not; an
        /// empty set of values gives true.
        /// </summary>
        public bool CanChangeValues(IEnumerable<VariableValue> variableValues)
        {
            List<EditableInputVariable> editableVars = new List<EditableInputVariable>(IdentifiedVariables);
            editableVars.AddRange(UnidentifiedVariables);
            foreach (VariableValue varValue in variableValues)
            {
                EditableInputVariable ivv = editableVars.FirstOrDefault(x => x.CxsPath == varValue.VariableDefinition.Identifier);
                if (ivv == null)
                    return false;
            }
            return true;

        }
        /// <summary>
        /// Contrast 2 differs from contrast 1 only in the changed variables. Each differing
        /// fragment is matched by its contrast 1 value to a requested variable, recording its
        /// position and original text in contrast 2.
        /// </summary>
        public void IdentifyVariablesThroughContrast(IEnumerable<VariableValue> variableValues, string contrast1FilePath, string contrast2FilePath, string editInputFile)
        {
            IdentifiedVariables.Clear();
            UnidentifiedVariables = VarValuesToEditVars(variableValues);

            ComparableInputFile contrast1File = new ComparableInputFile(contrast1FilePath);
            ComparableInputFile contrast2File = new ComparableInputFile(contrast2FilePath);

            // Both files are walked fragment by fragment in step, so they must share the same
            // layout apart from the changed values.
            while (UnidentifiedVariables.Count > 0 && contrast2File.TryGetNextFragment(out string frag2, out FragmentBounds bounds) && contrast1File.TryGetNextFragment(out string frag1, out _))
            {
                if (frag2 != frag1)
                {
                    string cutDotFrag1 = frag1.Trim('.'); // Some numbers in the input are cut off with a ".". This will strip it so that the value can still be compared as a float.
                    if (!float.TryParse(cutDotFrag1, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out float frag1Float))
                        throw new InputFileException($"Could not parse {cutDotFrag1} to float.", contrast1FilePath);
                    bool identified = false;
                    foreach (EditableInputVariable unidentifiedVar in UnidentifiedVariables)
                    {
                        // Equality within a relative 1e-4, as the contrast file may write the value
                        // rounded; the first unidentified variable with that value claims the
                        // fragment, so two variables with the same value are matched in list order.
                        if (Math.Abs(unidentifiedVar.NumericValue - frag1Float) <= 1e-4 * Math.Abs(frag1Float))
                        {
                            unidentifiedVar.BoundsInfo = bounds;
                            unidentifiedVar.BaseStringValue = frag2;
                            // Removing during foreach is allowed only because the loop breaks
                            // right away.
                            UnidentifiedVariables.Remove(unidentifiedVar);
                            IdentifiedVariables.Add(unidentifiedVar);
                            identified = true;
                            break;
                        }

                    }
                    if (!identified)
                        throw new InputFileException($"A change \"{cutDotFrag1}\" was found in a contrast input file but could not be matched with changed variables.", contrast1FilePath);
                }
            }
            if (!IdentifiedVariables.Any())
                throw new InputFileException($"Could not identify variables to change for case {Path.GetDirectoryName(editInputFile)}. Make sure you're trying to change valid variables for the case.");

            ComparableInputFile contEditFile = new ComparableInputFile(editInputFile);

            GenerateEditableInputTemplates(contrast2File, contEditFile);
            
        }
        private void GenerateEditableInputTemplates(ComparableInputFile inpuFile, ComparableInputFile editInputFile)
        {
            StringBuilder inputTempBuilder = new StringBuilder(inpuFile.FileContents);
            // Placeholders must be inserted in position order so the running displacement stays
            // correct.
            IdentifiedVariables.Sort((o, t) => o.BoundsInfo.Beginning - t.BoundsInfo.Beginning);
            int displacement = 0;
            int tempNumber = 0;
            foreach (EditableInputVariable variable in IdentifiedVariables)
            {
                FragmentBounds varBounds = variable.BoundsInfo;
                // Earlier replacements change the text length; e.g. swapping "12.5" (4 chars) for
                // "{0}" (3 chars) moves every later fragment 1 to the left.
                varBounds.Beginning += displacement;
                inputTempBuilder.Remove(varBounds.Beginning, variable.BaseStringValue.Length);
                // Doubled braces yield literal braces, so the placeholder reads {0}, {1}, ... for
                // string.Format.
                string id = $"{{{tempNumber++}}}";
                inputTempBuilder.Insert(varBounds.Beginning, id);
                displacement += id.Length - variable.BaseStringValue.Length;
            }
            FullEditableInputTemplate = inputTempBuilder.ToString();

            // Look for the FullEditableInput fragment with changes in the edit input. This is done for the case that the edit input
            // is missing some intermediary fragments, so that we can't assume that we can simply replace the fragment's content. 
            StringBuilder editTempBuilder = new StringBuilder(editInputFile.FileContents);
            List<string> fragments = new List<string>();

            //First, identify the respective fragments of the full input from the changed fragments. 
            //This is necessary since the changed fragments do not contain all the lines of the original fragment, and ovewrwriting 
            //the fragment content in the edit file can result in losing lines.
            for (int i = 0; i < IdentifiedVariables.Count; i++)
            {
                EditableInputVariable currentVar = IdentifiedVariables[i];
                // This is necessary because the formatting process can cause 
                // a change to appear as more than one change. For example, momitum units changes formatting enough that it is identified as two changes.
                int fragmentStart = FindBlockLimit(currentVar.BoundsInfo.Beginning, -1, FullEditableInputTemplate);
                int fragmentEnd = FindBlockLimit(currentVar.BoundsInfo.Beginning, 1, FullEditableInputTemplate);
                // Variables inside the fragment just taken are skipped so each block is copied
                // only once.
                while ((i < IdentifiedVariables.Count - 1) && (IdentifiedVariables[i + 1].BoundsInfo.Beginning < fragmentEnd))
                {
                    i++;
                }
                fragments.Add(FullEditableInputTemplate.Substring(fragmentStart, fragmentEnd - fragmentStart + 1));
            }
            foreach(string fragment in fragments)
            {
                // The block's first line serves as the key to find the same block in the edit
                // input.
                string firstLine = fragment.Split('\n')[0];
                int fragmentBeginning = editTempBuilder.ToString().IndexOf(firstLine);
                if (fragmentBeginning != -1 )
                {
                    int fragmentStart = FindBlockLimit(fragmentBeginning, -1, editTempBuilder.ToString());
                    int fragmentEnd = FindBlockLimit(fragmentBeginning, 1, editTempBuilder.ToString());
                    // The whole matching block in the edit input is replaced by the template
                    // block, keeping lines the edit export lacks.
                    editTempBuilder = editTempBuilder.Remove(fragmentStart, fragmentEnd - fragmentStart + 1);
                    editTempBuilder = editTempBuilder.Insert(fragmentStart, fragment);
                }
                else
                {
                    throw new InputFileException($"Could not find changed fragment \"{fragment}\" in exported partial input file.", editInputFile.FilePath);
                }
            }
            PartialEditableInputTemplate = editTempBuilder.ToString().Trim();

            // Blocks are separated by an empty line.
            int FindBlockLimit(int index, int direction, string text)
            {
                while (index + direction >= 0 && index + direction < text.Length)
                {
                    // Assumes CRLF line endings; an empty line shows up as "\r\n\r\n".
                    if (text[index] == '\r' && (index + 2 >= text.Length || string.CompareOrdinal(text, index, "\r\n\r\n", 0, 4) == 0))
                        return direction == -1 ? index + 4 : index - 1;
                    index += direction;
                }
                return index;
            }
        }
        /// <summary>
        /// One entry per identified variable in position order, matching the placeholder numbers.
        /// </summary>
        private string[] GetOrderedVariableValuesArray(IEnumerable<VariableValue> variableValues)
        {
            string[] inputVars = new string[IdentifiedVariables.Count];
            int i = 0;
            foreach (EditableInputVariable editableVariable in IdentifiedVariables)
            {
                string valueToInsert;
                VariableValue valToUse = variableValues.FirstOrDefault(vv => vv.VariableDefinition.Identifier == editableVariable.CxsPath);
                if (valToUse != null)
                {
                    valueToInsert = InputFile.FormatNumberForInputFile(valToUse.Value);
                }
                else
                {
                    valueToInsert = editableVariable.BaseStringValue;
                }
                inputVars[i++] = valueToInsert;
            }
            return inputVars;
        }

        private List<EditableInputVariable> VarValuesToEditVars(IEnumerable<VariableValue> variableValues)
        {
            List<EditableInputVariable> editVariables = new List<EditableInputVariable>();
            foreach (VariableValue varVal in variableValues)
            {
                editVariables.Add(new EditableInputVariable(varVal));
            }
            return editVariables;
        }
    }
}
