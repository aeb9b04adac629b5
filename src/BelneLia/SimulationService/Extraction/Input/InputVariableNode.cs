/*
 * Named tree node whose Children start as an empty list, so it is never null unless reassigned.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace BelneLia.SimulationService.Extraction.Input
{
    [ExcludeFromCodeCoverage]
    public class InputVariableNode
    {
        public string Name
        {
            get; set;
        }
        public ICollection<InputVariableNode> Children
        {
            get; set;
        } = new List<InputVariableNode>();

    }
}
