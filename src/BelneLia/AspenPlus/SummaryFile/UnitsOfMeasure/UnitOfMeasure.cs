/*
 * Holds an unchangeable unit label with two coefficients, which SummaryFileDoc.ConvertToSI applies
 * as value × A + B. UseAmbientPressureForB reports the same below −99990 test that ConvertToSI
 * uses to replace B with the document's ambient pressure.
 */
using System.Diagnostics.CodeAnalysis;

namespace BelneLia.AspenPlus.SummaryFile.UnitsOfMeasure
{
    [ExcludeFromCodeCoverage]
    internal class UnitOfMeasure : IUnitOfMeasure
    {
        private readonly string _label;
        private readonly double _coefficientA;
        private readonly double _coefficientB;

        public UnitOfMeasure(string label, double a, double b)
        {
            _label = label;
            _coefficientA = a;
            _coefficientB = b;
        }

        public string Label
        {
            get { return _label; }
        }

        public double CoefficientA
        {
            get { return _coefficientA; }
        }

        public double CoefficientB
        {
            get { return _coefficientB; }
        }

        public bool UseAmbientPressureForB
        {
            get { return _coefficientB < -99990; }
        }
    }
}
