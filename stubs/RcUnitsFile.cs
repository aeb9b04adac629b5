// Stand-in support: reads the library's units table (rcunits.dat, linked into this assembly) for the
// results-database and units-of-measure stand-ins. Not the outside libraries' own code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Stubs
{
    /// <summary>One quantity of the units table, its units in column order.</summary>
    public class UnitsRow
    {
        public string Name { get; set; }
        public IList<UnitsColumn> Columns { get; } = new List<UnitsColumn>();
    }

    /// <summary>One unit: SI value = value * A + B.</summary>
    public class UnitsColumn
    {
        public string Name { get; set; }
        public double A { get; set; }
        public double B { get; set; }
    }

    internal static class RcUnitsFile
    {
        /// <summary>Row i holds the quantity of units-table row i + 1.</summary>
        public static IList<UnitsRow> Rows { get; } = Read();

        private static IList<UnitsRow> Read()
        {
            var rows = new List<UnitsRow>();
            using (var reader = new StreamReader(typeof(RcUnitsFile).Assembly.GetManifestResourceStream("rcunits.dat")))
            {
                string line;
                // Past the comments, the table line and the count line: the header lines give
                // each quantity.
                while ((line = reader.ReadLine()).StartsWith("/*"))
                {
                }
                reader.ReadLine();
                while (!(line = reader.ReadLine()).StartsWith("ENDTABLE"))
                {
                    string[] header = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    var row = new UnitsRow { Name = header[2] };
                    for (int i = int.Parse(header[1]); i > 0; i--)
                    {
                        string[] unit = reader.ReadLine().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                        row.Columns.Add(new UnitsColumn
                        {
                            Name = unit[0],
                            A = double.Parse(unit[1], CultureInfo.InvariantCulture),
                            B = unit.Length > 2 ? double.Parse(unit[2], CultureInfo.InvariantCulture) : 0.0
                        });
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }
    }
}
