/*
 * Holds a named physical quantity and its units in the order UnitsTable added them.
 * GetUnitByColumn treats the column as a 1-based position in that order, so column 1 is the first
 * unit added. Label lookup returns the first exact match, or null when no unit has that label.
 */
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace BelneLia.AspenPlus.SummaryFile.UnitsOfMeasure
{
    [ExcludeFromCodeCoverage]
    internal class PhysicalQuantity : IPhysicalQuantity
    {
        private readonly string _name;
        private readonly IList<IUnitOfMeasure> _units = new List<IUnitOfMeasure>();

        public PhysicalQuantity(string name)
        {
            _name = name;
        }

        internal void AddUnitOfMeasure(IUnitOfMeasure uom)
        {
            _units.Add(uom);
        }

        public IUnitOfMeasure GetUnitByLabel(string label)
        {
            return _units.FirstOrDefault(s => s.Label == label);
        }

        public IUnitOfMeasure GetUnitByColumn(int column)
        {
            return _units[column - 1];
        }

        public string Name
        {
            get { return _name; }
        }

        public int Count
        {
            get { return _units.Count; }
        }
    }
}
