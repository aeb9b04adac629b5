/*
 * Holds a case's objects and merges further objects into them by name and parent flowsheet, so
 * results from several sources end up on the objects already there instead of as duplicates.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelneLia.SimulationService.Entities
{
    /// <summary>
    /// A simulation case: its objects, one per name and parent flowsheet.
    /// </summary>
    public class SimulationCase
    {
        public string CaseType { get; set; }
        public string CaseName { get; set; }
        public ICollection<SimulationObject> SimulationObjects { get; set; } = new List<SimulationObject>();

        public void AddSimulationObject(SimulationObject simulationObject)
        {
            // Adds without looking for a match; only AddSimulationObjects keeps one object per
            // name and flowsheet.
            SimulationObjects.Add(simulationObject);
        }

        public SimulationObject FindSimulationObject(string name, string parentFlowsheet)
        {
            // A null and an empty parent flowsheet count as the same, so main-flowsheet objects
            // match either way; no match yields null.
            return SimulationObjects.FirstOrDefault(o => o.Name == name
                && (o.ParentFlowsheet ?? string.Empty) == (parentFlowsheet ?? string.Empty));
        }

        /// <summary>
        /// Merges the objects: one already in the case takes the newcomer's variables, any other
        /// is added.
        /// </summary>
        public void AddSimulationObjects(IEnumerable<SimulationObject> simulationObjects)
        {
            foreach (SimulationObject newObject in simulationObjects)
            {
                SimulationObject existing = FindSimulationObject(newObject.Name, newObject.ParentFlowsheet);
                if (existing == null)
                {
                    AddSimulationObject(newObject);
                }
                else
                {
                    // The existing object keeps its own Type and Parent; only the newcomer's
                    // variables move over, and each one without a full name gets the existing
                    // object's dotted full name.
                    existing.AddVariablesResults(newObject.VariableDefinitions);
                }
            }
        }

        public void AddSimulationObjects(SimulationCase simulationCase)
        {
            AddSimulationObjects(simulationCase.SimulationObjects);
        }
    }
}
