/*
 * Builds the list of physical quantities and their units from an embedded text resource when it is
 * constructed, then answers lookups by name or by 1-based row. The resource is read in sequence:
 * comment lines, a header line, a count line, and then one block per quantity. Each block is a
 * header giving a unit count and the quantity name, followed by that many unit lines. Rows are
 * numbered in the order the blocks appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.SimulationService.Extraction;
using System.IO;
using System.Diagnostics.CodeAnalysis;

namespace BelneLia.AspenPlus.SummaryFile.UnitsOfMeasure
{
    [ExcludeFromCodeCoverage]
    internal class UnitsTable : IPhysicalQuantities
    {
        private IList<IPhysicalQuantity> _uomTable;

        public UnitsTable()
        {
            LoadUnitsTable();
        }

        private void LoadUnitsTable()
        {
            StreamReader file = new StreamReader(typeof(AdsExtractor).Assembly.GetManifestResourceStream("BelneLia.SimulationService.Extraction.Resources.rcunits.dat"));
            string line = file.ReadLine();
            while (line.StartsWith("/*"))
                line = file.ReadLine();
            if (line != "ADD UNITS   TABLE" && line != "REPLACE UNITS   TABLE")
                throw new InvalidDataException("Invalid syntax is rcunits.dat");
            line = file.ReadLine();
            // The count line holds numbers joined by "+" tokens. The loop sums each number and
            // continues while the token after it is "+". The total only sets the list's initial
            // capacity.
            string[] chunks = line.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            int numberOfUnits = 0;
            int chunk = 0;
            do
            {
                int quantitiesInThisChunk;
                if (!int.TryParse(chunks[chunk++], out quantitiesInThisChunk)) 
                    throw new InvalidDataException("Invalid syntax is rcunits.dat");
                numberOfUnits += quantitiesInThisChunk;
            } while (chunks[chunk++] == "+");
            _uomTable = new List<IPhysicalQuantity>(numberOfUnits);
            int number = 0;
            while (true)
            {
                line = file.ReadLine();
                if (line.StartsWith("ENDTABLE"))
                    break;
                // In an #IFDEF section, the lines up to #ELSE are dropped and the #ELSE branch is
                // kept; a line starting with #ENDIF is skipped.
                if (line.StartsWith("#IFDEF"))
                {
                    do
                    {
                        line = file.ReadLine();
                    } while (!line.StartsWith("#ELSE"));
                    line = file.ReadLine();
                }
                if (line.StartsWith("#ENDIF"))
                    line = file.ReadLine();
                // In a block header such as "Q 2 NAME", the second field gives the number of unit
                // lines that follow and the third field names the quantity.
                chunks = line.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                if (!int.TryParse(chunks[1], out number)) 
                    throw new InvalidDataException("Invalid property number in rcpropnu.dat");
                PhysicalQuantity quantity = new PhysicalQuantity(chunks[2]);
                _uomTable.Add(quantity);

                for (int i = 0; i < number; i++)
                {
                    line = file.ReadLine();
                    chunks = line.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    // A unit line is split on spaces, or on tabs if it has no spaces. Its fields
                    // are the label, the factor and an optional offset (0 when absent), both
                    // parsed with the invariant culture.
                    if (chunks.Length == 1)
                    {
                        chunks = line.Split(new string[] { "\t" }, StringSplitOptions.RemoveEmptyEntries);
                    }
                    double convFactor = double.Parse(chunks[1], System.Globalization.CultureInfo.InvariantCulture);
                    double offset = chunks.Length > 2 ? double.Parse(chunks[2], System.Globalization.CultureInfo.InvariantCulture) : 0.0;
                    IUnitOfMeasure uom = new UnitOfMeasure(chunks[0], convFactor, offset);
                    quantity.AddUnitOfMeasure(uom);
                }
            }
            file.Close();
        }

        private int GetNumberOfUnits()
        {
            return _uomTable.Count;
        }

        public int Count
        {
            get { return GetNumberOfUnits(); }
        }

        private string[] GetUnitNames()
        {
            return _uomTable.Select(s => s.Name).ToArray();
        }

        public string[] PhysicalQuantities
        {
            get { return GetUnitNames(); }
        }

        public IPhysicalQuantity GetQuantityByName(string name)
        {
            return _uomTable.FirstOrDefault(s => s.Name == name);
        }

        /// <summary>
        /// The row is 1-based, so row 1 is the first quantity block in the resource.
        /// </summary>
        public IPhysicalQuantity GetQuantityByRow(int row)
        {
            return _uomTable[row - 1];
        }
    }
}
