/*
 * Pairs a value string with its unit string, both readonly and set once in the constructor.
 */
using System.Diagnostics.CodeAnalysis;

namespace BelneLia.SimulationService.Extraction.Input
{
    [ExcludeFromCodeCoverage]
    public class InputValue
    {
        public readonly string Value, Unit;
        public InputValue(string value, string unit)
        {
            Value = value;
            Unit = unit;
        }
    }
}
