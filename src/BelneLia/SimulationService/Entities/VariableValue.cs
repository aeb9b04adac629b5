namespace BelneLia.SimulationService.Entities
{
    /// <summary>
    /// A value of a variable, named by its full name or its definition.
    /// </summary>
    public class VariableValue
    {
        public string Value { get; set; }
        public string FullName { get; set; }
        public VariableDefinition VariableDefinition { get; set; }
    }
}
