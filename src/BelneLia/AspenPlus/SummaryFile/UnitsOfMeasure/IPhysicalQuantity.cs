namespace BelneLia.AspenPlus.SummaryFile.UnitsOfMeasure
{
    /// <summary>
    /// The Aspen Plus Physical Quantity interface.
    /// </summary>
    public interface IPhysicalQuantity
    {
        /// <summary>
        /// Gets the name of the Aspen Plus Physical Quantity.
        /// </summary>
        /// <returns>Name of the Aspen Plus Physical Quantity</returns>
        string Name { get; }


        /// <summary>
        /// Gets the Number of Aspen Plus Units of Measure supported by the Aspen Plus Physical Quantity.
        /// </summary>
        /// <returns>Number of Aspen Plus Units of Measure supported by the Aspen Plus Physical Quantity</returns>
        int Count { get; }


        /// <summary>
        /// Gets the label of a specified Aspen Plus Unit of Measure that is based on the Aspen Plus Physical Quantity
        /// </summary>
        /// <param name="label">label of the Aspen Plus Unit of Measure.</param>
        /// <returns>label of a specified Aspen Plus Unit of Measure that is based on the Aspen Plus Physical Quantity.</returns>
        IUnitOfMeasure GetUnitByLabel(string label);


        /// <summary>
        /// Gets a specified supported Aspen Plus Unit of Measure that is available to the user 
        /// </summary>
        /// <param name="column">Column number of the Aspen Plus Unit of Measure, this is only for advanced use</param>
        /// <returns>Specified supported Aspen Plus Unit of Measure that is available to the user</returns>
        IUnitOfMeasure GetUnitByColumn(int column);
    }
}
