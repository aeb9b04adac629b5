using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

namespace BelneLia.AspenPlus.SummaryFile
{
    /// <summary>
    ///     This is a row in the DSET data.
    /// </summary>
    /// <remarks>
    ///     This is essentially a row in the DSET data. Each row contains the identifier for
    ///     the column headers, the property name, the unit information for the property and
    ///     finally the actual value for the property.
    /// </remarks>
    [ExcludeFromCodeCoverage]
    public class DsetValue
    {
        /// <summary>
        ///     Gets a value indicating the property method name, in capitals.
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        ///     The string value for the property.
        /// </summary>
        public string StringValue { get; set; }

        /// <summary>
        ///     The integer value for a property.
        /// </summary>
        public int IntegerValue { get; set; }

        /// <summary>
        ///     The real value for a property.
        /// </summary>
        /// <remarks>
        ///     Note that the value is in the units specified by the Units record.
        /// </remarks>
        public double RealValue { get; set; }

        /// <summary>
        ///     The real value for a property converted into SI units.
        /// </summary>
        public double SIValue { get; set; }

        /// <summary>
        ///     Gets a value indicating the type of the data in the cell.
        /// </summary>
        public SummaryDataType DataType { get; set; }

        /// <summary>
        ///     Gets a value indicating the row for the unit Type, if any.
        /// </summary>
        public int UnitRow { get; set; }

        /// <summary>
        ///     Gets a value indicating the string for the Unit Type, if any.
        /// </summary>
        public string UnitType { get; set; }

        /// <summary>
        ///     Gets a value indicating the unit column for value being reported.
        /// </summary>
        /// <remarks>
        ///     For Example, the cell may contain the value 21.23 "BAR". This value
        ///     would be the value in bar in the Gauge unit system.
        /// </remarks>
        /// <list type="bullet">
        ///     <item>
        ///         <term>-1</term>
        ///         <description>The value is a non-database value and can be visualized as apparent M.K.S.</description>
        ///     </item>
        ///     <item>
        ///         <term>0</term>
        ///         <description>The value is a dimensionless value.</description>
        ///     </item>
        ///     <item>
        ///         <term>1 .. n</term>
        ///         <description>The value is a dimensional value given in the appropriate unit column.</description>
        ///     </item>
        /// </list>
        public int UnitColumn { get; set; }

        /// <summary>
        ///     Gets the unit label, e.g. "psi" for the given unit row and column.
        /// </summary>
        public string UnitLabel { get; set; }

        /// <summary>
        ///     Gets the Label Set for this DSET value.
        /// </summary>
        public IDLabelSet Labels
        {
            get { return _labels; }
            internal set { _labels = value; }
        }

        /// <summary>
        ///     Gets a value indicationg if the value is a missing value.
        /// </summary>
        /// <remarks>
        ///     Even if the value is missing (i.e. an asterisk "*") it is still dimensional and has a unit label.
        /// </remarks>
        public bool IsMissing { get; set; }

        private IDLabelSet _labels;
        private StreamWriter _writer;

        /// <summary>
        ///     Writes the object value to a stream.
        /// </summary>
        public void WriteToStream(StreamWriter writer)
        {
            _writer = writer;
            var builder = new StringBuilder(PropertyName);
            // A unit type is printed only for real values with a nonzero unit row; row 0 means
            // dimensionless.
            if ((DataType == SummaryDataType.Real) && (UnitRow > 0))
            {
                builder.AppendFormat("[{0}]", UnitType);
            }
            foreach (var label in Labels.Labels)
            {
                if (label.IsProperty)
                {
                    continue;
                }
                builder.AppendFormat(",{0}[{1}]", label.LabelType, label.Label);
            }
            if (IsMissing)
            {
                // Even a missing value still has the unit label...
                builder.Append(" = *");
                // Missing values still print a unit label for dimensional reals.
                if ((DataType == SummaryDataType.Real) && (UnitRow > 0))
                {
                    builder.AppendFormat(" [{0}]", UnitLabel);
                }
            }
            else
            {
                switch (DataType)
                {
                    case SummaryDataType.Integer:
                        builder.AppendFormat(" = {0}", IntegerValue);
                        break;
                    case SummaryDataType.Real:
                        builder.AppendFormat(" = {0}", RealValue);
                        if (UnitRow > 0)
                        {
                            builder.AppendFormat(" [{0}]", UnitLabel);
                        }
                        break;
                    default:
                        builder.AppendFormat(" = \"{0}\"", StringValue);
                        break;
                }
            }
            if (_writer == null)
            {
                // ReSharper disable once LocalizableElement
                System.Console.WriteLine(builder.ToString());
            }
            else
            {
                _writer.WriteLine(builder.ToString());
            }
        }
    } // DsetValue
}
