using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace BelneLia.AspenPlus.SummaryFile
{
    /// <summary>
    ///     This provides a complete set of labels for a given DSET value.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class IDLabelSet
    {
        /// <summary>
        ///     Instantiates an instance of the IDLabelSet class.
        /// </summary>
        public IDLabelSet()
        {
            // An index of -1 means no PROPERTIES label has been added yet.
            _labels = new List<IDLabel>();
            _propertyIndex = -1;
        }

        /// <summary>
        ///     Gets the list of ID Labels.
        /// </summary>
        public IList<IDLabel> Labels
        {
            get { return _labels; }
        }

        /// <summary>
        ///     Adds a label to the collection.
        /// </summary>
        public void AddLabel(IDLabel label)
        {
            if (label.IsProperty)
            {
                // A label set may hold at most one property label; its position is remembered for
                // Property.
                if (_propertyIndex != -1)
                {
                    throw new SummaryFileSyntaxException("LSET definition combines multiple PROPERTIES identifiers");
                }
                _propertyIndex = _labels.Count;
            }
            _labels.Add(label);
        }

        /// <summary>
        ///     Gets the property identifier label
        /// </summary>
        public IDLabel Property
        {
            get
            {
                if ((_propertyIndex == -1) || (_propertyIndex >= _labels.Count))
                {
                    return null;
                }
                return _labels[_propertyIndex];
            }
        }

        /// <summary>
        ///     Gets a description of the properties found in the label set
        /// </summary>
        public string PropLabels
        {
            get
            {
                var buffer = new StringBuilder();
                // Without a property label only the other labels are described.
                var prop = Property;
                if ((prop != null) && (prop.DataType == SummaryDataType.Real) && (prop.Units > 0))
                {
                    buffer.Append(string.Format("{0}[{1}]<{2}> :", prop.PropertyName, prop.DataType, prop.Units));
                }
                else if (prop != null)
                {
                    buffer.Append(string.Format("{0}[{1}] :", prop.PropertyName, prop.DataType));
                }
                foreach (var id in _labels)
                {
                    if (id.IsProperty)
                    {
                        continue;
                    }
                    buffer.Append(string.Format(" {0}[{1}]", id.LabelType, id.Label));
                }
                return buffer.ToString();
            }
        }

        private readonly List<IDLabel> _labels;
        private int _propertyIndex;
    }
}
