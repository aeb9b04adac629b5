/*
 * Carries one requested value through contrast matching: the identifier and parsed number come
 * from the VariableValue, while the matched fragment's bounds and original text are filled in
 * afterwards.
 */
using BelneLia.SimulationService.Entities;
using System.Globalization;

// A class that holds important data about variables that are identifiable and editable. 
namespace BelneLia.SimulationService.Extraction.Input
{
    internal class EditableInputVariable
    {
        public float NumericValue
        {
            get; private set;
        }
        public string BaseStringValue
        {
            get; set;
        }
        public string CxsPath
        {
            get; private set;
        }
        public FragmentBounds BoundsInfo
        {
            get; set;
        }
        public EditableInputVariable(VariableValue variableValue)
        {
            CxsPath = variableValue.VariableDefinition.Identifier;
            // Parsed with the invariant culture, so "1.5" reads as 1.5 in any locale; a
            // non-numeric value throws here.
            NumericValue = float.Parse(variableValue.Value, CultureInfo.InvariantCulture);
        }
    }
}
