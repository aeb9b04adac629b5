using System.Collections.Generic;

namespace BelneLia.SimulationService.Entities
{
    /// <summary>
    /// A block, stream or hierarchy of a flowsheet with its variables.
    /// </summary>
    public class SimulationObject
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string ParentFlowsheet { get; set; }
        public SimulationObject Parent { get; set; }
        public ICollection<VariableDefinition> VariableDefinitions { get; } = new List<VariableDefinition>();

        /// <summary>
        /// The name prefixed with the dotted parent flowsheet, for example "H1.B3"; the main
        /// flowsheet adds no prefix.
        /// </summary>
        public string FullName()
        {
            return string.IsNullOrEmpty(ParentFlowsheet) ? Name : ParentFlowsheet + "." + Name;
        }

        /// <summary>
        /// Adds the variables; one without a full name gets this object's full name and its own
        /// name, dotted.
        /// </summary>
        public void AddVariablesResults(IEnumerable<VariableDefinition> variables)
        {
            foreach (VariableDefinition variable in variables)
            {
                if (string.IsNullOrEmpty(variable.FullName))
                {
                    variable.FullName = FullName() + "." + variable.Name;
                }
                VariableDefinitions.Add(variable);
            }
        }
    }
}
