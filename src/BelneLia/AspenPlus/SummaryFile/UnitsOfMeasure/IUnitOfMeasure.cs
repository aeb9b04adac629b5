namespace BelneLia.AspenPlus.SummaryFile.UnitsOfMeasure
{
    /// <summary>
    /// The Aspen Plus Unit of Measure interface.
    /// </summary>
    public interface IUnitOfMeasure
    {
        /// <summary>
        /// Gets the label of the Aspen Plus Unit of Measure.
        /// </summary>
        /// <returns>Label of the Aspen Plus Unit of Measure</returns>
        string Label { get; }


        /// <summary>
        /// Gets the conversion factor of the Aspen Plus Unit of Measure. Generally, this number is the scale factor for a base Aspen Plus Unit of Measure.
        /// </summary>
        /// <returns>Conversion factor of the Aspen Plus Unit of Measure</returns>
        double CoefficientA { get; }


        /// <summary>
        /// Gets the offset coefficient of the Aspen Plus Unit of Measure.
        /// </summary>
        /// <returns>Offset coefficient of the Aspen Plus Unit of Measure</returns>
        double CoefficientB { get; }


        /// <summary>
        /// Gets a value indicating whether the Coefficient B is the same as the base Unit of Measure. For example, the Coefficient B for the Fahrenheit Temperature Unit of Measure is the same as the Coefficient B for the Rankin Unit as both are based on absolute temperature.
        /// </summary>
        /// <returns>True if the Coefficient B is the ambient pressure-based, false if the Coefficient B is zero-based</returns>
        bool UseAmbientPressureForB { get; }
    }
}
