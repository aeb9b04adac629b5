using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using BelneLia.SimulationService.Extraction;

namespace BelneLia.AspenPlus.SummaryFile
{
    /// <summary>
    ///     This provides data for a variable or set of variables.
    /// </summary>
    /// <remarks>
    ///     This is essentially a table of data. The columns of the table describe the identifiers (e.g. Stream "CRUDE"). The
    ///     rows of the table are the Keyword "PROPERTIES" and the units. Each of the cells contain the actual value.
    /// </remarks>
    [ExcludeFromCodeCoverage]
    public class DSet
    {
        /// <summary>
        /// The owning document supplies the token parser, the LSET lookup and the unit tables used
        /// while parsing.
        /// </summary>
        private readonly SummaryFileDoc _parentFile;
        /// <summary>
        /// Holds the parent identifiers in file order, then the raw "@" LSET token as the last
        /// entry; DSetPath skips that entry.
        /// </summary>
        private readonly IList<string> _ids;
        private string _lsetID;
        private bool _isSpecial;
        private string _specialString;
        private int _specialInteger;
        private bool _isVector;
        private int _vectorLength;
        /// <summary>
        /// Only set for vector DSETs; it stays null otherwise, so VectorValues is null unless
        /// IsVector is true.
        /// </summary>
        private List<string> _vector;
        /// <summary>
        /// Stays null for special DSETs, so Values, FindValue and WriteToStream fail on them; check
        /// IsSpecial first.
        /// </summary>
        private List<DsetValue> _values;

        /// <summary>
        ///     This is a list of sections that contain special values
        /// </summary>
        private static string[] _specialDSets = { "CURRENCY", "COMPSTAT", "SYNCSTAT", "SPSTAT", "MIXOIL" };

        /// <summary>
        ///     This is a list of paths that indicate special LSETs
        /// </summary>
        private static string[] _specialPaths = { "PROPERTIES|REGRESSION|PCES|FRED", "COMP-LIST|*" };

        /// <summary>
        /// Only set while WriteToStream runs; when it is null, WriteLine falls back to the console.
        /// </summary>
        private StreamWriter _writer;

        /// <summary>
        ///     Writes the dset to a stream.
        /// </summary>
        /// <remarks>
        ///     This is for debugging purposes
        /// </remarks>
        public void WriteToStream(StreamWriter writer)
        {
            _writer = writer;
            WriteLine("--> DSET {0}", DSetPath);

            if (_isSpecial)
            {
                if (_specialString != null)
                {
                    WriteLine("  --- Special DSET value = {0}", _specialString);
                }
                else
                {
                    WriteLine("  --- Special DSET value = {0}", _specialInteger);
                }
            }
            else if (_isVector)
            {
                for (var i = 0; i < _vectorLength; i++)
                {
                    WriteLine("  Value[{0}] = {1}", i, _vector[i]);
                }
            }
            else
            {
                foreach (var dv in _values)
                {
                    dv.WriteToStream(_writer);
                }
            }
            _writer = null;
        }

        /// <summary>
        ///     Indicates if this is a special dset.
        /// </summary>
        /// <remarks>
        ///     Special DSETs are like CURRENCY, COMPSTAT, etc.
        /// </remarks>
        public bool IsSpecial
        {
            get { return _isSpecial; }
        }

        /// <summary>
        ///     Gets the special value for the DSET.
        /// </summary>
        public object SpecialValue
        {
            get
            {
                if (_specialString == null)
                {
                    return _specialInteger;
                }
                return _specialString;
            }
        }

        /// <summary>
        ///     Indicates if the DSET is a vector DSET.
        /// </summary>
        /// <remarks>
        ///     Vector DSETs are variables like VECTOR, GPARM, etc.
        /// </remarks>
        public bool IsVector
        {
            get { return _isVector; }
        }

        /// <summary>
        ///     Gets the length of the vector.
        /// </summary>
        public int VectorLength
        {
            get { return _vectorLength; }
        }

        /// <summary>
        ///     Gets the values of a vector DSET
        /// </summary>
        public IList<string> VectorValues
        {
            get { return _vector; }
        }

        /// <summary>
        ///     Gets the list of values for the variable.
        /// </summary>
        public IList<DsetValue> Values
        {
            get { return _values; }
        } // IList<DsetValue>

        /// <summary>
        ///     Finds the values that match the constraints of the desired values.
        /// </summary>
        /// <param name="dv">The DSet value to search for.</param>
        /// <returns>The list of available matches in the data table.</returns>
        public IList<DsetValue> FindValue(DsetValue dv)
        {
            // Narrows by property first and then by each non-property label in turn, so the result
            // holds only rows that match every label.
            var values = Filter(_values, "PROPERTIES", dv.PropertyName);
            foreach (var label in dv.Labels.Labels)
            {
                if (label.IsProperty)
                {
                    continue;
                }
                values = Filter(values, label.LabelType, label.Label);
                // Stops early once nothing is left, because further filtering cannot add rows
                // back.
                if (values.Count == 0)
                {
                    break;
                }
            }
            if (values.Count > 0)
            {
                // Property returns null when the label set has no PROPERTIES label, so this
                // requires the label set to carry one.
                var prop = dv.Labels.Property;
                var possible = new List<DsetValue>();

                // If we are looking for dimension value we may just have a list of possibilities, choose one where the units match
                foreach (var dsetValue in values)
                {
                    // Keeps only rows whose unit row equals the requested property's unit type, so
                    // a unit mismatch yields an empty list even when the labels match.
                    if (dsetValue.UnitRow == prop.Units)
                    {
                        possible.Add(dsetValue);
                    }
                }
                values = possible;
            }
            return values;
        }

        /// <summary>
        ///     Finds the values that match the constraints of the desired values.
        /// </summary>
        /// <param name="propertyName">The name of the desired property to search for.</param>
        /// <param name="labels">The set of labels that need to match.</param>
        /// <returns>The list of available matches in the data table.</returns>
        public IList<DsetValue> FindValue(string propertyName, IDLabelSet labels)
        {
            var values = Filter(_values, "PROPERTIES", propertyName);
            foreach (var label in labels.Labels)
            {
                if (label.IsProperty)
                {
                    continue;
                }
                values = Filter(values, label.LabelType, label.Label);
                if (values.Count == 0)
                {
                    break;
                }
            }
            if (values.Count > 0)
            {
                // The same null rule applies here: labels must contain a PROPERTIES label.
                var prop = labels.Property;
                var possible = new List<DsetValue>();

                // If we are looking for dimension value we may just have a list of possibilities, choose one where the units match
                foreach (var dsetValue in values)
                {
                    if (dsetValue.UnitRow == prop.Units)
                    {
                        possible.Add(dsetValue);
                    }
                }
                values = possible;
            }
            return values;
        }

        /// <summary>
        ///     Filters the values in the list for a specific label
        /// </summary>
        /// <param name="inList">The initial list</param>
        /// <param name="label">The label to look for</param>
        /// <param name="key">The key for the label.</param>
        /// <returns>The values from the list that have the specified key.</returns>
        private IList<DsetValue> Filter(IList<DsetValue> inList, string label, string key)
        {
            var outValues = new List<DsetValue>();
            foreach (var dv in inList)
            {
                // A row is added once for each matching label of the given type, so a row carrying
                // two labels of the same type can appear twice.
                foreach (var id in dv.Labels.Labels)
                {
                    if (id.LabelType != label)
                    {
                        continue;
                    }
                    // Property labels match on PropertyName, while every other label matches on
                    // Label.
                    if (id.IsProperty)
                    {
                        if (id.PropertyName == key)
                        {
                            outValues.Add(dv);
                        }
                    }
                    else if (id.Label == key)
                    {
                        outValues.Add(dv);
                    }
                }
            }
            return outValues;
        }

        private void WriteLine(string format, params object[] array)
        {
            if (_writer == null)
            {
                // ReSharper disable once LocalizableElement
                Console.WriteLine(format, array);
            }
            else
            {
                _writer.WriteLine(format, array);
            }
        }

        internal DSet(SummaryFileDoc file)
        {
            _parentFile = file;

            var parser = _parentFile.Parser;
            // The header is read as a run of identifiers ended by the first token that starts with
            // "@", which names the LSET.
            var token = parser.GetToken();

            _ids = new List<string>();

            // Read in the parent identifiers.
            while (!token.StartsWith("@"))
            {
                _ids.Add(token);
                token = parser.GetToken();
            }

            // The DSET's own ID is the last identifier before the "@" token, so a header with no
            // identifiers throws here.
            var dsetID = _ids[_ids.Count - 1];

            _lsetID = token.Substring(1);
            var clipped = false;
            // A token like "@12(" carries the opening parenthesis of the value list, so it is
            // trimmed off and the list is treated as already opened.
            if (_lsetID.EndsWith("("))
            {
                // The LSET is directly attached to the "@" character without any
                // double whitespace separating the last value/column and the LSET ID
                _lsetID = token.Substring(1, token.Length - 2);
                clipped = true;
            }

            _ids.Add(token); // Need to do this so we can examine it if there is an error

            // Special names are checked before special paths, and both are checked before the LSET
            // lookup, because these DSETs do not reference a real LSET.
            if (_specialDSets.Contains(dsetID))
            {
                ProcessSpecial(parser);
            }
            else if (IsSpecialPath() != -1)
            {
                // The result is the index into _specialPaths, so 0 is the FRED path and 1 is the
                // component list; reordering that array changes the dispatch.
                var spec = IsSpecialPath();
                if (spec == 0)
                {
                    // This is a FRED DSET. It is weird.
                    ProcessFred(parser);
                }
                else if (spec == 1)
                {
                    // This is a Component List DSET. Again, it is weird.
                    ProcessCompList(parser);
                }
            }
            else if (!_parentFile.ContainsLSet(_lsetID))
            {
                throw new SummaryFileSyntaxException(parser.LineNumber, "DSET definition references invalid LSET \"" + _lsetID + "\"");
            }
            else
            {
                var lset = _parentFile.GetLSet(_lsetID);

                if (lset.IsVector)
                {
                    ProcessVector(parser);
                }
                else
                {
                    if (clipped)
                    {
                        // The "(" was already consumed with the LSET token, so the next token is
                        // the first value.
                        token = parser.GetToken();
                    }
                    else
                    {
                        token = parser.GetToken();
                        if (token.StartsWith("("))
                        {
                            token = token.Substring(1);
                        }
                        else
                        {
                            throw new SummaryFileSyntaxException(parser.LineNumber, "DSET definition does not contain valid values list.");
                        }
                        // A bare "(" leaves nothing after stripping, so the first value is the
                        // following token.
                        if (token.Length == 0)
                        {
                            token = parser.GetToken();
                        }
                    }

                    _values = new List<DsetValue>();
                    var foundEnd = false;
                    // Walks the LSET's label sets in order; the tokens must appear in the same
                    // order, because each one is paired with the label set at the same position.
                    for (var i = 0; i < lset.Labels.Count; i++)
                    {
                        var idSet = lset.Labels[i];
                        var dv = new DsetValue();
                        var unitColumn = 0;
                        var property = idSet.Property;
                        dv.DataType = property.DataType;
                        dv.PropertyName = property.PropertyName;
                        dv.Labels = idSet;

                        // A lone ")" ends the list early; the remaining label sets get no value,
                        // which is reported after the loop.
                        if (token == ")")
                        {
                            break;
                        }

                        var tokenToProcess = token;
                        // The trailing ")" is kept for long strings because it may belong to the
                        // text itself.
                        if (tokenToProcess.EndsWith(")") && (property.DataType != SummaryDataType.LongString))
                        {
                            tokenToProcess = tokenToProcess.Substring(0, tokenToProcess.Length - 1);
                        }

                        // "*" marks a missing value; the row is still added and still gets unit
                        // handling below.
                        if (tokenToProcess != "*")
                        {
                            dv.IsMissing = false;
                            if (property.DataType == SummaryDataType.LongString)
                            {
                                dv.StringValue = tokenToProcess;
                            }
                            if (property.DataType == SummaryDataType.String)
                            {
                                dv.StringValue = tokenToProcess;
                            }
                            if (property.DataType == SummaryDataType.Integer)
                            {
                                int valueToSet;
                                if (!int.TryParse(tokenToProcess, out valueToSet))
                                {
                                    throw new SummaryFileSyntaxException(parser.LineNumber, "Unable to parse \"" + tokenToProcess + "\" as an Integer");
                                }
                                dv.IntegerValue = valueToSet;
                            }
                            if (property.DataType == SummaryDataType.Real)
                            {
                                double valueToSet;
                                if (!ParseReal(tokenToProcess, out valueToSet))
                                {
                                    throw new SummaryFileSyntaxException(parser.LineNumber, "Unable to parse \"" + tokenToProcess + "\" as an Real");
                                }
                                dv.RealValue = valueToSet;
                                // Row 0 means dimensionless; it is replaced below when the
                                // property has a unit type.
                                dv.UnitRow = 0; // Dimensionless unit row.
                                dv.UnitType = "";
                            }
                        }
                        else
                        {
                            dv.IsMissing = true;
                        }

                        // This tests the raw token, so the last value ends the list before any
                        // unit token is read.
                        if (token.EndsWith(")"))
                        {
                            // If we are at the end there is nothing else in the line to process. Add
                            // the data we have parsed and move on.
                            _values.Add(dv);
                            break;
                        }

                        //  If the label refers to a quantity then the next value will contain unit information.
                        var wentOver = false;
                        // A dimensional real value is followed by a token such as "<3>", which
                        // gives the unit column for the unit row.
                        if ((property.DataType == SummaryDataType.Real) && (property.Units != 0))
                        {
                            dv.UnitRow = property.Units;
                            dv.UnitType = _parentFile.UnitType(property.Units);
                            token = parser.GetToken();
                            var unitToken = token;
                            if (unitToken.EndsWith(")"))
                            {
                                unitToken = token.Substring(0, unitToken.Length - 1);
                                // A unit token ending in ")" means the list has already closed, so
                                // no further token is read.
                                foundEnd = true;
                            }
                            if (unitToken.StartsWith("<") && unitToken.EndsWith(">"))
                            {
                                var unitClose = unitToken.IndexOf('>');
                                unitColumn = int.Parse(unitToken.Substring(1, unitClose - 1));
                                // Unit row 22 with column 0 is treated as column 2.
                                if ((unitColumn == 0) && (dv.UnitRow == 22))
                                {
                                    // Looks like in some special cases we may have
                                    // a mass flow list without the SI column specified.
                                    // This only happens in RPLOAD, not GPARM section
                                    unitColumn = 2;
                                }
                                dv.UnitColumn = unitColumn;
                                try
                                {
                                    dv.UnitLabel = _parentFile.UnitLabel(dv.UnitRow, unitColumn);
                                }
                                catch (SummaryFileSyntaxException ex)
                                {
                                    // A unit lookup failure is tolerated only for missing values,
                                    // which fall back to column 1; for present values it is
                                    // rethrown.
                                    if (dv.IsMissing)
                                    {
                                        // If the value was missing we probably don't have this
                                        // information. Default to SI and use one of the known
                                        // units.
                                        dv.UnitColumn = 1;
                                        dv.UnitLabel = _parentFile.UnitLabel(dv.UnitRow, 1);
                                    }
                                    else
                                    {
                                        throw ex;
                                    }
                                }
                                // Missing values are converted too, starting from a RealValue of
                                // 0.
                                dv.SIValue = _parentFile.ConvertToSI(dv.RealValue, dv.UnitRow, dv.UnitColumn);
                            }
                            else if (tokenToProcess == "*")
                            {
                                _parentFile.Messages.Add("Line(" + parser.LineNumber + "): Missing value found without required unit information");
                                // Column -1 marks a missing value that has no unit information.
                                dv.UnitColumn = -1;
                                dv.UnitLabel = "";
                                wentOver = true;
                            }
                            else
                            {
                                _parentFile.Messages.Add("Line(" + parser.LineNumber + "): Dimensional value in DSET does not have unit definition. Defaulting to SI.");
                                // Column 1 is used as the SI default; the token that was read
                                // ahead is kept as the next value.
                                dv.UnitColumn = 1;
                                dv.UnitLabel = _parentFile.UnitLabel(dv.UnitRow, 1);
                                wentOver = true;
                            }
                        }
                        if (!foundEnd)
                        {
                            if (token.EndsWith(")") || !wentOver)
                            {
                                // If we've already looked ahead to find the unit column we don't want to
                                // progress to the next token unless this value needs to continue past the
                                // end of the line.
                                token = parser.GetToken();
                            }
                        }

                        // A unit token after a dimensionless value is dropped so it is not taken
                        // as the next value.
                        if ((property.DataType == SummaryDataType.Real) && (property.Units == 0) && token.StartsWith("<") && token.EndsWith(">"))
                        {
                            _parentFile.Messages.Add(string.Format("Line({0}): Extra unit column information for dimensionless value.", parser.LineNumber));

                            // This is a dimensionless value but there is some unit
                            // information found. We can just throw this away.
                            token = parser.GetToken();
                        }
                        _values.Add(dv);
                        if (foundEnd)
                            break;
                    }
                    if (!token.EndsWith(")"))
                    {
                        _parentFile.Messages.Add(string.Format("DSet {0}: contains extra values", DSetPath));
                        // Skips past any values beyond the label sets so the parser stays in step
                        // with the next statement.
                        while (!token.EndsWith(")"))
                        {
                            token = parser.GetToken();
                        }
                    }
                    // Fewer values than the LSET length is reported rather than treated as an
                    // error.
                    if (_values.Count < lset.Length)
                    {
                        _parentFile.Messages.Add(string.Format("DSet {0}: contains fewer values {1} than referenced LSet {2} defines {3}", DSetPath, _values.Count, _lsetID, lset.Length));
                    }
                }
            }
        }

        /// <summary>
        ///     This section handles the "COMP-LIST" section. Currently this is not implemented.
        /// </summary>
        /// <param name="parser">The FileParser object to retrieve the values</param>
        private void ProcessCompList(FileParser parser)
        {
            // This is a hack. I'm going to just ignore the comp-list definition.
            _lsetID = "";
            _values = new List<DsetValue>();
            var token = parser.GetToken();
            while (!token.EndsWith(")"))
            {
                token = parser.GetToken();
            }
        }

        /// <summary>
        ///     This section handles the "FRED" Path. Currently this is not implemented.
        /// </summary>
        /// <param name="parser">The FileParser object to retrieve the values</param>
        private void ProcessFred(FileParser parser)
        {
            _values = new List<DsetValue>();
            _lsetID = "";

            // Replaces the "@" entry in _ids with the first token and then adds the next one, so
            // both become part of DSetPath.
            var numIDs = _ids.Count;
            var firstID = parser.GetToken();
            if (firstID.StartsWith("("))
            {
                firstID = firstID.Substring(1);
            }
            _ids[numIDs - 1] = firstID;
            var id = parser.GetToken();
            _ids.Add(id);
            var idSet = new IDLabelSet();
            // Every value shares a single label set that contains only the property "Value".
            idSet.AddLabel(new IDLabel("Value"));
            do
            {
                id = parser.GetToken();
                var dv = new DsetValue { DataType = SummaryDataType.Real, PropertyName = "Value" };
                double result;
                // Any ")" is removed before parsing; tokens that fail to parse become missing
                // values instead of raising an error.
                if (ParseReal(id.Replace(")", ""), out result))
                {
                    dv.RealValue = result;
                }
                else
                {
                    dv.IsMissing = true;
                }
                dv.Labels = idSet;
                _values.Add(dv);
            }
            while (!id.EndsWith(")"));
        }

        /// <summary>
        ///     The IDs for the Parent DSETs.
        /// </summary>
        internal IList<string> DSetIDs
        {
            get { return _ids; }
        }

        /// <summary>
        ///     Gets the hierarchical name of the DSET.
        /// </summary>
        /// <remarks>
        ///     DSETs can be nested, i.e. PROPERTIES RESULTS CRUDE ASSAY-DATA AMBIENT. In this case the
        ///     DSET is named PROPERTIES|RESULTS|CRUDE|ASSAY-DATA|AMBIENT.
        /// </remarks>
        public string DSetPath
        {
            get
            {
                var value = new System.Text.StringBuilder();
                foreach (var id in _ids)
                {
                    if (!id.StartsWith("@"))
                    {
                        value.Append(id + "|");
                    }
                }
                // Removes the trailing "|"; if every ID starts with "@", the builder is empty and
                // Remove throws.
                return value.Remove(value.Length - 1, 1).ToString();
            }
        } // string

        /// <summary>
        ///     Gets the LSET ID that this DSET references.
        /// </summary>
        public string LSetID
        {
            get { return _lsetID; }
        } // string

        private void ProcessSpecial(FileParser parser)
        {
            string token;
            _isSpecial = true;
            /*
			 * We need to handle some special cases. In summary files written with newer
			 * versions of Aspen Plus (notably this was detected with v8.0) the file can
			 * contain statements like:
			 * 
			 * @CERR 
				(.20399E-02
				.32870E-01)
				@REPUN(D)   16
				(LB       SCF       SCF       LB)
				
			 * The numerical values are written with increased accuracy. This is what I
			 * refer to as the "special" case.
			 */

            // Get the first token
            token = parser.GetToken();
            // A value wrapped in parentheses in a single token, such as "(5)", is handled here
            // first.
            if (token.Contains("(") && token.Contains(")"))
            {
                string value = token.Replace("(", "").Replace(")", "");
                // A value that parses as an integer is stored in _specialInteger; anything else
                // becomes _specialString, which then takes priority in SpecialValue.
                if ((value.Length > 0) && !int.TryParse(value, out _specialInteger))
                {
                    // This better be a string...
                    if (value.StartsWith("\""))
                    {
                        // Strip off the leading and trailing quote...
                        _specialString = value.Substring(1, value.Length - 2);
                    }
                    else
                    {
                        _specialString = value;
                    }
                }
            }

            // Every token up to and including the closing ")" is scanned, so the last value that
            // is not an integer wins.
            while (true)
            {
                string value = token.Replace("(", "").Replace(")", "");
                if ((value.Length > 0) && !int.TryParse(value, out _specialInteger))
                {
                    if (value.StartsWith("\""))
                    {
                        // Strip off the leading and trailing quote...
                        _specialString = value.Substring(1, value.Length - 2);
                    }
                    else
                    {
                        _specialString = value;
                    }
                }

                if (token.EndsWith(")"))
                    break;
                // Get the next token...
                token = parser.GetToken();
            }
        }

        /// <summary>
        ///     Processes a DSET that contains a vector
        /// </summary>
        /// <param name="parser"></param>
        private void ProcessVector(FileParser parser)
        {
            _isVector = true;
            var value = parser.GetToken();

            // Clear out the first "(" character.
            value = value.Replace("(", "");
            if (value.Length == 0)
            {
                value = parser.GetToken();
            }
            // The first token is the element count, which throws FormatException if it is not an
            // integer.
            _vectorLength = int.Parse(value);
            _vector = new List<string>(_vectorLength);
            var foundEnd = false;
            for (var i = 0; i < _vectorLength; i++)
            {
                value = parser.GetToken();
                if (value.EndsWith(")"))
                {
                    _vector.Add(value.Replace(")", ""));
                    foundEnd = true;
                }
                else
                {
                    _vector.Add(value);
                    // If the last element arrives without ")", one extra token is read here; when
                    // it is not the ")", the foundEnd check below keeps reading until it finds ")".
                    if (i == (_vectorLength - 1))
                    {
                        // We really shouldn't get in this condition, but if we do we
                        // need to just get the next token so we are in sync
                        foundEnd = parser.GetToken().EndsWith(")");
                    }
                }
            }
            // Keeps consuming tokens until ")" so the parser ends at the close of the list.
            if (!foundEnd)
            {
                value = parser.GetToken();
                while (!value.EndsWith(")"))
                {
                    value = parser.GetToken();
                }
            }
        }

        /// <summary>
        ///     Parse a real value and return it as a double
        /// </summary>
        private bool ParseReal(string value, out double dValue)
        {
            // First, try to parse it as a straightforward double
            if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out dValue))
            {
                return true;
            }

            // Otherwise, may be in FORTRAN D format (not supported in c#)
            if (double.TryParse(value.Replace("D", "e"), NumberStyles.Any, CultureInfo.InvariantCulture, out dValue))
            {
                return true;
            }

            // Otherwise, we may have something like "1.234+3"
            if (value.Contains("+"))
            {
                // Handles a missing exponent letter, for example "1.234+3" becomes "1.234e+3",
                // which is 1234.
                if (double.TryParse(value.Replace("+", "e+"), NumberStyles.Any, CultureInfo.InvariantCulture, out dValue))
                {
                    return true;
                }
            }

            // Otherwise, we may have something like "1.234-3"
            if ((value.Length > 1) && (value.IndexOf('-', 1) > 1))
            {
                if (double.TryParse(value.Substring(0, 1) + value.Substring(1).Replace("-", "e-"), NumberStyles.Any, CultureInfo.InvariantCulture, out dValue))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///     Detects if a DSET is a special DSET that we do not interpret.
        /// </summary>
        /// <returns></returns>
        private int IsSpecialPath()
        {
            // Paths are matched as prefixes of _ids, and the first match wins, so their order
            // matters.
            for (var i = 0; i < _specialPaths.Count(); i++)
            {
                var path = _specialPaths[i].Split('|');
                var isMatch = true;
                var idIndex = 0;
                foreach (var idPart in path)
                {
                    // "*" matches any remaining IDs, including none.
                    if (idPart == "*")
                    {
                        // Always wins...
                        return i;
                    }
                    // A path longer than _ids would index past the end here; this relies on the
                    // "@" entry and prefix mismatches ending the match earlier.
                    if (idPart != _ids[idIndex])
                    {
                        isMatch = false;
                        break;
                    }
                    idIndex++;
                }
                if (isMatch)
                {
                    return i;
                }
            }
            return -1;
        }
    } // DSet
} // namespace
