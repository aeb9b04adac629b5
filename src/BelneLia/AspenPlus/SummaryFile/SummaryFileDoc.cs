/*
 * Parses a whole summary file in its private constructor and keeps the result as lookup tables. It
 * first loads the built-in property-number names from an embedded XML resource and the units
 * table, then reads keywords through one FileParser. IDSET, LSET, DSET and PSET each go to a class
 * that reads its own tokens from the shared Parser property. IDSETs and LSETs are kept by name so
 * later constructs can refer to them. Data sets are stored both in a flat list and in a nested
 * dictionary tree keyed by path elements, which FindDSets walks. The first PAMB data set fixes the
 * ambient pressure that ConvertToSI uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using BelneLia.SimulationService.Extraction;
using System.Xml;
using BelneLia.AspenPlus.SummaryFile.UnitsOfMeasure;

namespace BelneLia.AspenPlus.SummaryFile
{
    [ExcludeFromCodeCoverage]
    public class SummaryFileDoc
    {
        /// <summary>
        /// LSet parsing looks names up here, so an IDSET must appear in the file before any LSET
        /// that references it.
        /// </summary>
        private readonly SortedList<string, IDSet> _idsets = new SortedList<string, IDSet>();
        private readonly SortedList<string, LSet> _lsets = new SortedList<string, LSet>();
        /// <summary>
        /// Each value is either a nested Dictionary&lt;string, object&gt; for one more path level
        /// or a DSet leaf.
        /// </summary>
        private readonly SortedList<string, object> _dsetTree = new SortedList<string, object>();
        private readonly List<DSet> _dsetList = new List<DSet>();
        /// <summary>
        /// Fallback names for property numbers missing from the built-in table; a PSET construct
        /// replaces the whole list.
        /// </summary>
        private readonly SortedList<int, PSet> _psets = new SortedList<int, PSet>();
        private readonly List<string> _messages = new List<string>();
        private readonly SortedList<int, string> _propertyTable = new SortedList<int, string>();

        private readonly string _docName;
        private readonly IPhysicalQuantities _unitsTable;
        private readonly FileParser _fileParser;

        /// <summary>
        /// NaN means that no PAMB data set has been read yet; SetAmbientPressure fills it only
        /// once.
        /// </summary>
        private double _ambientPressure = double.NaN;

        public static SummaryFileDoc ParseFile(string file)
        {
            return new SummaryFileDoc(file);
        }

        public static SummaryFileDoc ParseFile(string file, string datapath)
        {
            return new SummaryFileDoc(file);
        }

        private SummaryFileDoc(string fileName)
        {
            // Loaded before parsing starts, so PropertyName lookups made by the set classes during
            // parsing can succeed.
            LoadPropertyTable();
            _docName = fileName;
            _unitsTable = new UnitsTable();
            _fileParser = new FileParser(fileName);
            // The leading marker token is optional, but the next token must begin with MMSUMMARY
            // or parsing stops with a syntax error.
            string token = _fileParser.GetToken();                // $_SUMMARY_FILE
            if (token.StartsWith("$_SUMMARY_FILE"))
                token = _fileParser.GetToken();
            if (!token.StartsWith("MMSUMMARY"))           // Must be "MMSUMMARY"
                throw new SummaryFileSyntaxException(_fileParser.LineNumber, "File contains invalid first line: " + token);
            token = _fileParser.GetToken();
            // An empty token from the parser ends the loop; the parser is closed only after normal
            // completion.
            while (token != string.Empty)
            {
                switch (token)
                {
                    case "IDSET":
                        IDSet set = new IDSet(this);
                        // SortedList.Add throws ArgumentException if two IDSETs share a name; the
                        // same holds for LSETs below.
                        _idsets.Add(set.Name, set);
                        break;
                    case "LSET":
                        LSet list = new LSet(this);
                        _lsets.Add(list.Name, list);
                        break;
                    case "DSET":
                        DSet dset = new DSet(this);
                        IList<string> dsetIDs = dset.DSetIDs;
                        IDictionary<string, object> tree = _dsetTree;
                        // Walks or creates one dictionary level for every path element except the
                        // last, which becomes the leaf key; a path running through a stored data
                        // set is reported like a duplicate.
                        for (int i = 0; i < dsetIDs.Count - 1 && tree != null; i++)
                        {
                            string dsetID = dsetIDs[i];
                            if (!tree.ContainsKey(dsetID))
                            {
                                Dictionary<string, object> subTree = new Dictionary<string, object>();
                                tree.Add(dsetID, subTree);
                                tree = subTree;
                            }
                            else
                                tree = tree[dsetID] as Dictionary<string, object>;
                        }
                        // For the path [A, B, C], dictionaries A and A→B are created or reused,
                        // and the data set is stored under key C.
                        string name = dsetIDs[dsetIDs.Count - 1];
                        if (tree != null && !tree.ContainsKey(name))
                        {
                            tree.Add(name, dset);
                            _dsetList.Add(dset);
                        }
                        else
                            _messages.Add(string.Format("Line({0}): Duplicate DSET/LSET path: {1}", _fileParser.LineNumber, dset.DSetPath));
                        // Only the first PAMB value takes effect, because SetAmbientPressure
                        // ignores later calls.
                        if (dsetIDs[0] == "PAMB")
                            SetAmbientPressure(dset.Values[0].RealValue);
                        break;
                    case "PSET":
                        _psets = PSet.Parse(this);
                        break;

                    default:
                        throw new SummaryFileSyntaxException(_fileParser.LineNumber, "Unknown construct in file \"" + token + "\"");
                }
                token = _fileParser.GetToken();
            }
            _fileParser.Close();
        }

        private void LoadPropertyTable()
        {
            // The XML is an embedded resource of the assembly that contains AdsExtractor.
            StreamReader sr = new StreamReader(typeof(BelneLia.SimulationService.Extraction.AdsExtractor).GetTypeInfo().Assembly.GetManifestResourceStream("BelneLia.SimulationService.Extraction.Resources.ExtractRcpropnu.xml"));
            string propXmlStr = sr.ReadToEnd();
            sr.Close();
            XmlDocument propXDoc = new XmlDocument();
            propXDoc.LoadXml(propXmlStr);
            XmlNodeList propNodeList = propXDoc.SelectNodes("/Top/Propnu");
            if (propNodeList == null)
                return;
            foreach (XmlNode node in propNodeList)
            {
                int key;
                // If the Key attribute does not parse, TryParse leaves key at 0; a repeated key
                // makes Add throw.
                int.TryParse(node.Attributes["Key"].Value, out key);
                string value = node.Attributes["Value"].Value;
                _propertyTable.Add(key, value);
            }
        }

        public string DocName
        {
            get { return _docName; }
        }

        /// <summary>
        /// Looks in the built-in table first, then in the PSET list; otherwise it throws, using the
        /// parser's current line number.
        /// </summary>
        public string PropertyName(int number)
        {
            if (!_propertyTable.ContainsKey(number))
            {
                if (_psets != null && _psets.ContainsKey(number))
                    return _psets[number].PropertyName;
                else
                    throw new SummaryFileSyntaxException(_fileParser.LineNumber, "Invalid PropertyNumber in Summary File: " + number);
            }
            return _propertyTable[number];
        }

        public IList<DSet> DataSets
        {
            get { return _dsetList; }
        }

        public string UnitType(int row)
        {
            // Rows are 1-based; an out-of-range row returns a marker string here, whereas
            // UnitLabel throws.
            if (row < 1 || row > _unitsTable.Count)
                return "UNKNOWN ROW";
            return _unitsTable.GetQuantityByRow(row).Name;
        }

        public string UnitLabel(int row, int column)
        {
            if (row < 1 || row > _unitsTable.Count)
                throw new SummaryFileSyntaxException("Invalid Unit Row Specification " + row);
            IPhysicalQuantity quantity = _unitsTable.GetQuantityByRow(row);
            if (column < 1 || column > quantity.Count)
                throw new SummaryFileSyntaxException(string.Concat("Invalid Unit Column Specification ", column, " for row ", row));
            return quantity.GetUnitByColumn(column).Label;
        }

        public void SetAmbientPressure(double pressure)
        {
            if (double.IsNaN(_ambientPressure))
                _ambientPressure = pressure;
        }

        /// <summary>
        /// Applies SI = value × A + B. For example, A = 2, B = 3 and value 10 give 23. If B is
        /// replaced by the ambient pressure before any PAMB data set was read, the result is NaN.
        /// Row and column are 1-based, and out-of-range values fail in the list indexers.
        /// </summary>
        public double ConvertToSI(double value, int row, int column)
        {
            IUnitOfMeasure uom = _unitsTable.GetQuantityByRow(row).GetUnitByColumn(column);
            double coefA = uom.CoefficientA;
            double coefB = uom.CoefficientB;
            if (coefB < -99990)             // In rcunits.dat, -99990 means the equation uses PAMB instead of B
                coefB = _ambientPressure;
            return (value * coefA) + coefB;
        }

        public IList<string> Messages
        {
            get { return _messages; }
        }

        /// <summary>
        /// Splits the path on '|' and walks the tree, adding every DSet met along the way and
        /// stopping at the first missing element. If the walk ends on a dictionary, all DSets
        /// directly under it are added. For example, with A→{B: d1, C: d2}, "A" returns d1 and d2,
        /// "A|B" returns d1, and "X" returns an empty list.
        /// </summary>
        public IList<DSet> FindDSets(string path)
        {
            string[] paths = path.Split('|');
            List<DSet> matchingDSets = new List<DSet>();

            IDictionary<string, object> containerDict = _dsetTree;
            object containerObject = null;
            foreach (string pathElement in paths)
            {
                if (!containerDict.ContainsKey(pathElement))
                    break;
                containerObject = containerDict[pathElement];
                if (containerObject.GetType() == typeof(DSet))
                    matchingDSets.Add(containerObject as DSet);
                else
                    containerDict = containerObject as Dictionary<string, object>;
            }
            // any more elements in container are thus part of the path (going right), so return all DSet elements of container
            if (containerObject != null && containerObject.GetType() != typeof(DSet))
            {
                containerDict = containerObject as Dictionary<string, object>;
                foreach (object o in containerDict.Values)
                {
                    if (o.GetType() == typeof(DSet))
                        matchingDSets.Add(o as DSet);
                }
            }
            return matchingDSets;
        }

        /// <summary>
        /// Shared so that the IDSet, LSet, DSet and PSet readers all consume the same token stream
        /// in file order.
        /// </summary>
        internal FileParser Parser
        {
            get { return _fileParser; }
        }

        internal bool ContainsIDSet(string name)
        {
            return _idsets.ContainsKey(name);
        }

        internal IDSet GetIDSet(string name)
        {
            return _idsets[name];
        }

        internal bool ContainsLSet(string name)
        {
            return _lsets.ContainsKey(name);
        }

        internal LSet GetLSet(string name)
        {
            return _lsets[name];
        }
    }
}
