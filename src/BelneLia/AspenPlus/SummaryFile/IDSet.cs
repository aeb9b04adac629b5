using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using BelneLia.SimulationService.Extraction;

namespace BelneLia.AspenPlus.SummaryFile
{
    /// <summary>
    ///     This class provides a set of labels for a given DSET value.
    /// </summary>
    /// <remarks>
    ///     The IDSET is basically a multi-dimensional vector. Each column in the database value has
    ///     a vector of identifiers that describe the column (e.g. PROPERTIES, CRUDE, AMBIENT). The
    ///     IDSET class basically defines a two dimensional array where each element contains the
    ///     labels. Each element contains an array of labels that is as long as the label set length.
    /// </remarks>
    [ExcludeFromCodeCoverage]
    internal class IDSet
    {
        /// <summary>
        ///     Parses the text of the file to define an IDSET
        /// </summary>
        internal IDSet(SummaryFileDoc parentFile)
        {
            _isVector = false;
            var parser = parentFile.Parser;
            _id = parser.GetToken();
            // A leading "%" is stripped from the ID and reported as a message.
            if (_id.StartsWith("%"))
            {
                _id = _id.Substring(1);
                parentFile.Messages.Add("Line(" + parser.LineNumber + "): IDSET found with ID including \"%\"");
            }
            var token = parser.GetToken();

            if (!token.StartsWith("("))
            {
                throw new SummaryFileSyntaxException(parser.LineNumber, "IDSET does not contain valid Types.");
            }

            _types = new List<string>();
            var numColumns = 0;
            if (token.EndsWith(")"))
            {
                // We've found a single type with the parenthesis attached...
                numColumns = 1;
                var type = token.Substring(1, token.Length - 2);
                // The single type COMPONENTS on the ALIAS IDSET is mapped to PROPERTIES, so its
                // values are parsed as property numbers.
                if ((_id == "ALIAS") && (type == "COMPONENTS"))
                {
                    _types.Add("PROPERTIES");
                }
                else
                {
                    _types.Add(type);
                }
                token = parser.GetToken();
            }
            else
            {
                numColumns = 0; // Determined by the main loop
                token = token.Substring(1);
                if (token.Length == 0)
                {
                    token = parser.GetToken();
                }

                // Map the types. Multiple types can be separated by a directive, and multiple columns in a row. The directive is weird becuase it looks like a type.
                while (!token.Contains(")"))
                {
                    if (token == ",")
                    {
                        token = parser.GetToken();
                        // We found a ",", which is probably just a directive to combine the following types into
                        // a multidimensional array. I'm going to ignore it for now.
                        continue;
                    }
                    if (token.EndsWith(","))
                    {
                        token = token.Replace(",", "");
                    }
                    numColumns++;
                    _types.Add(token);
                    token = parser.GetToken();
                }
                // When ")" is attached to the last type, that type is counted, and the next token
                // begins the list.
                if (token[0] != ')')
                {
                    var type = token.Substring(0, token.Length - 1);
                    numColumns++;
                    _types.Add(type);
                    token = "";
                }
                else
                {
                    // Whatever follows the ")", for example "(" in ")(", is kept as the start of
                    // the list.
                    token = token.Substring(1);
                }

                // We need to read the next token if we are done...
                if (token.Length == 0)
                {
                    token = parser.GetToken();
                }
            }
            if (!token.StartsWith("("))
            {
                throw new SummaryFileSyntaxException(parentFile.Parser.LineNumber, "IDSET does not contain a valid List.");
            }
            if (token == "(")
            {
                token = parentFile.Parser.GetToken();
            }
            else
            {
                token = token.Substring(1);
            }

            var columnIndex = 0;
            _identifiers = new List<IDLabel>();
            var moreValues = true;  // Cleared once the closing ")" of the list has been seen.

            while (moreValues)
            {
                if (token == ")")
                {
                    break;
                }

                if (token.EndsWith(")"))
                {
                    moreValues = false;
                    token = token.Substring(0, token.Length - 1);
                }

                if (token == "?")
                {
                    // "?" marks a vector IDSET and takes no column.
                    _isVector = true;
                    if (moreValues)
                        token = parser.GetToken();
                }
                else if (token == ",")
                {
                    token = parentFile.Parser.GetToken();
                }
                else
                {
                    if (token.EndsWith(","))
                    {
                        token = token.Substring(0, token.Length - 1);
                    }

                    var lookedAhead = false;    // Set when the next value has already been read.
                    // Values fill the type columns in rotation, so the identifiers list is
                    // row-major: each label's values, one per type, are stored together.
                    var type = _types[columnIndex++];
                    if (type == "PROPERTIES")
                    {
                        int properties;
                        if (!int.TryParse(token, out properties))
                        {
                            throw new SummaryFileSyntaxException(parser.LineNumber, string.Format("Unable to parse \"{0}\" as property number", token));
                        }
                        // A property entry is a number followed by a type code, and optionally a
                        // "<n>" unit token.
                        var label = new IDLabel(parentFile.PropertyName(properties));  // Hacky
                        token = parentFile.Parser.GetToken();
                        var typeCode = token;
                        if (token.EndsWith(")"))
                        {
                            typeCode = token.Replace(")", "");
                        }
                        if (typeCode == "*1")
                        {
                            label.DataType = SummaryDataType.Integer;
                        }
                        else if (typeCode == "*2")
                        {
                            label.DataType = SummaryDataType.Real;
                        }
                        else if (typeCode == "*5")
                        {
                            label.DataType = SummaryDataType.String;
                        }
                        else if (typeCode == "*6")
                        {
                            label.DataType = SummaryDataType.LongString;
                        }
                        else
                        {
                            throw new SummaryFileSyntaxException(parser.LineNumber, "IDSET contains unknown data type \"" + typeCode + "\"");
                        }
                        // Need to look ahead for the units...
                        if (!token.EndsWith(")"))
                        {
                            // The token read here is the next value unless it turns out to be a
                            // unit, so lookedAhead stops it from being skipped.
                            token = parser.GetToken();
                            lookedAhead = true;
                            if ((label.DataType == SummaryDataType.Real) && token.StartsWith("<"))
                            {
                                lookedAhead = false;
                                var unitClose = token.IndexOf('>');
                                // The unit number sits between "<" and ">", for example "<3>"
                                // gives unit type 3.
                                label.Units = int.Parse(token.Substring(1, unitClose - 1));
                                label.PhysicalQuantity = parentFile.UnitType(label.Units);
                                if (token.EndsWith(")"))
                                {
                                    moreValues = false;
                                }
                            }
                        }
                        else
                        {
                            moreValues = false;
                        }

                        _identifiers.Add(label);
                    }
                    else if (token.StartsWith("#"))
                    {
                        // A "#n" entry stands for the numbered labels 1 through n.
                        var maxIDs = int.Parse(token.Substring(1));
                        for (var i = 1; i <= maxIDs; i++)
                        {
                            _identifiers.Add(new IDLabel(String.Format("{0:d}", i), type));
                        }
                    }
                    else
                    {
                        _identifiers.Add(new IDLabel(token, type));
                    }

                    // Wraps the column counter after the last type so the next value starts a new
                    // label.
                    if (columnIndex == numColumns)
                    {
                        columnIndex = 0;
                    }

                    if (moreValues && !lookedAhead)
                    {
                        token = parser.GetToken();
                    }
                }
            }
        }

        /// <summary>
        ///     Gets the name of the IDSET (e.g. VECTOR, GPARM, PROPERTIES )
        /// </summary>
        public string Name
        {
            get { return _id; }
        }

        /// <summary>
        ///     Gets the length (number of unique columns) of the IDSET
        /// </summary>
        public int Length
        {
            // Uses integer division, so a partly filled last row is not counted.
            get { return _identifiers.Count / _types.Count; }
        }

        /// <summary>
        ///     Gets the depth of the IDSET
        /// </summary>
        public int Depth
        {
            get { return _types.Count; }
        }

        /// <summary>
        ///     Indicates if the IDSET is part of a one dimensional vector
        /// </summary>
        public bool IsVector
        {
            get { return _isVector; }
        }

        /// <summary>
        ///     Accesses an IDSET item using the indices
        /// </summary>
        /// <param name="labelIndex">The index into the labels for the set of IDLabels</param>
        /// <param name="typeIndex">The index into the types that describes the LabelIndex</param>
        /// <returns>The IDLabel defined at the (labelIndex, typeIndex) in the IDSET</returns>
        public IDLabel this[int labelIndex, int typeIndex]
        {
            get
            {
                // With a single type, typeIndex is ignored.
                if (_types.Count == 1)
                {
                    return this[labelIndex];
                }

                if (typeIndex >= _types.Count)
                {
                    throw new InvalidOperationException("Invalid Index into array.");
                }

                var length = _identifiers.Count / _types.Count;
                if (labelIndex >= length)
                {
                    throw new InvalidOperationException("Invalid Index into array.");
                }

                // Row-major position, for example label 2 at type 1 with 3 types is 2×3+1=7.
                var position = labelIndex * _types.Count + typeIndex;
                if (position >= _identifiers.Count)
                {
                    return null;
                }
                return _identifiers[position];
            }
        }

        /// <summary>
        ///     Accesses an IDSET item using the label index
        /// </summary>
        /// <param name="labelIndex">The index into the array of IDLabels</param>
        /// <returns>The IDLabel defined at the labelIndex in the IDSET</returns>
        public IDLabel this[int labelIndex]
        {
            get
            {
                if (_types.Count > 1)
                {
                    throw new InvalidOperationException("Cannot use single index when Depth > 1");
                }

                if (labelIndex >= _identifiers.Count)
                {
                    throw new InvalidOperationException("Invalid Index into array.");
                }

                return _identifiers[labelIndex];
            }
        }

        /// <summary>
        ///     Gets the property index if it exists
        /// </summary>
        public int PropertyIndex
        {
            get
            {
                return 0;
            }
        }

        private readonly string _id;
        private readonly List<string> _types;
        private readonly bool _isVector;
        private readonly List<IDLabel> _identifiers;
    } // Class
} // Namespace
