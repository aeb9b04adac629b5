// Stand-in for the units-of-measure library (namespaces BelneLia.ATUOM and BelneLia.ATUOM.Models),
// which can't be had here. It converts for real between the units of the library's rcunits.dat.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BelneLia.ATUOM.Models;
using Stubs;

namespace BelneLia.ATUOM.Models
{
    /// <summary>A unit of a quantity: SI value = value * A + B; a gauge unit takes the ambient pressure for B.</summary>
    public class Unit
    {
        public string PhysicalType { get; set; }
        public IList<string> AllNames { get; set; }
        public double A { get; set; }
        public double B { get; set; }
    }
}

namespace BelneLia.ATUOM
{
    public enum UOMSource
    {
        AspenPlus
    }

    /// <summary>The units of a source, loaded when the source is set.</summary>
    public class UnitGroup : IEnumerable<Unit>
    {
        private List<Unit> units = new List<Unit>();
        private UOMSource currentUOMSource;

        public UOMSource CurrentUOMSource
        {
            get { return currentUOMSource; }
            set
            {
                currentUOMSource = value;
                units = RcUnitsFile.Rows.SelectMany(row => row.Columns.Select(column => new Unit
                {
                    PhysicalType = row.Name,
                    AllNames = new[] { column.Name },
                    A = column.A,
                    B = column.B
                })).ToList();
            }
        }

        /// <summary>Returns an empty string, or an error text where no source is loaded.</summary>
        public string Where(Func<Unit, bool> predicate, out IEnumerable<Unit> matchingUnits)
        {
            matchingUnits = units.Where(predicate).ToList();
            return units.Count == 0 ? "No units loaded: set CurrentUOMSource first" : string.Empty;
        }

        public IEnumerator<Unit> GetEnumerator()
        {
            return units.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class UnitConversion
    {
        private const double AmbientPressure = 101325;

        public UnitConversion(UnitGroup unitGroup)
        {
        }

        /// <summary>
        /// Converts through SI; returns an empty string, or an error text where the units are of
        /// different quantities.
        /// </summary>
        public string Convert(Unit from, Unit to, double value, out double result)
        {
            result = double.NaN;
            if (!string.Equals(from.PhysicalType, to.PhysicalType, StringComparison.OrdinalIgnoreCase))
                return $"Cannot convert {from.PhysicalType} to {to.PhysicalType}";
            double si = value * from.A + OffsetOf(from);
            result = (si - OffsetOf(to)) / to.A;
            return string.Empty;
        }

        private static double OffsetOf(Unit unit)
        {
            return unit.B < -99990 ? AmbientPressure : unit.B;
        }
    }
}
