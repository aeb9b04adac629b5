namespace BelneLia.SimulationService.Entities
{
    /// <summary>
    /// One variable of a simulation object: its names, unit, quantity, value and limits, all as
    /// invariant-culture text.
    /// </summary>
    public class VariableDefinition
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public string Identifier { get; set; }
        public string PhysicalType { get; set; }
        public string Unit { get; set; }
        public string BaseValue { get; set; }
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public bool IsDependent { get; set; }
    }
}
