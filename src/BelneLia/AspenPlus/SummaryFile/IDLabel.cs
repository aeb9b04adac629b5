using System.Diagnostics.CodeAnalysis;

namespace BelneLia.AspenPlus.SummaryFile
{
    /// <summary>
    ///     This is a definition for a coordinate in an IDSET.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class IDLabel
    {
        /// <summary>
        ///     Creates a property identifier in a ID set.
        /// </summary>
        public IDLabel(string prop)
        {
            LabelType = "PROPERTIES";
            IsProperty = true;
            PropertyName = prop;
            // Integer is the default type; IDSet parsing overwrites it from the "*n" code that
            // follows.
            DataType = SummaryDataType.Integer;
            Units = 0;
            PhysicalQuantity = "";
            Label = "";
            IsArray = false;
        }

        /// <summary>
        ///     Creates an ordinary identifier in an ID Set.
        /// </summary>
        public IDLabel(string label, string labelType)
        {
            LabelType = labelType;
            IsProperty = false;
            PropertyName = "";
            DataType = SummaryDataType.Integer;
            Units = 0;
            PhysicalQuantity = "";
            Label = label;
            IsArray = false;
        }

        /// <summary>
        ///     Gets the type of the label.
        /// </summary>
        public string LabelType { get; set; }

        /// <summary>
        ///     Indicates if the label represents the property being observed.
        /// </summary>
        public bool IsProperty { get; set; }

        /// <summary>
        ///     The name of the property.
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        ///     The data type for the given property.
        /// </summary>
        public SummaryDataType DataType { get; set; }

        /// <summary>
        ///     The unit type for the property.
        /// </summary>
        public int Units { get; set; }

        /// <summary>
        ///     Gets a label that represents the associated physical quantity.
        /// </summary>
        /// <remarks>
        ///     Not all properties are tied to a value. For example, PROPERTIES example is type. This is a reference to a value
        ///     that is contained on the UNITS line also.
        /// </remarks>
        public string PhysicalQuantity { get; set; }

        /// <summary>
        ///     The label for the index (e.g. CRUDE )
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        ///     Flag to indicate that the value is an array.
        /// </summary>
        public bool IsArray { get; set; }
    }
}
