/*
 * Internal lookup of physical quantities by name or by row, where each quantity gives access to
 * its units of measure.
 */
namespace BelneLia.AspenPlus.SummaryFile.UnitsOfMeasure
{
    internal interface IPhysicalQuantities
    {
        int Count { get; }

        string[] PhysicalQuantities { get; }

        IPhysicalQuantity GetQuantityByName(string name);

        IPhysicalQuantity GetQuantityByRow(int row);
    }
}
