/*
 * Reads a simulation input file in three passes and keeps what each finds for later lookups. A
 * token pass over the definition paragraphs collects the unit set, custom units, stream class and
 * component lists; a second parser, opened from the top, builds the main flowsheet hierarchy; and
 * a line pass splits the raw text into paragraphs with character bounds and hierarchy paths. Unit
 * queries prefer custom units, then the shared units table.
 */
using AspenPlusExtraction.InputParsing.InputData;
using BelneLia.AspenPlus.SummaryFile.UnitsOfMeasure;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BelneLia.SimulationService.Extraction.Input
{
    [ExcludeFromCodeCoverage]
    public class InputFile
    {
        private readonly FileParser Parser;

        internal static List<string> NamelessInputParagraphs = new List<string>() { "DYNAMICS", "IN-UNITS", "DEF-STREAMS", "SIM-OPTIONS", "MODEL-OPTION", "DESCRIPTION", "DATABANKS", "PROP-SOURCES", "COMPONENTS", "SOLVE", "INIT-VAR-ATT", "SPECGROUPS", "CONNECTIONS", "EO-OPTIONS", "PROPERTIES" };


        /// <summary>
        /// Stays null until the first IN-UNITS paragraph is parsed; it maps a physical type to its
        /// unit label with quotes removed, and later IN-UNITS paragraphs are ignored once it
        /// exists.
        /// </summary>
        private Dictionary<string, string> CustomUnits;

        /// <summary>
        /// Maps each stream class to its substreams, always starting with MIXED;
        /// GetSubstreamsFromStreamClass hands out these arrays themselves.
        /// </summary>
        private static Dictionary<string, string[]> SubstreamsDict = new Dictionary<string, string[]>() {
            { "CONVEN", new string[]{ "MIXED" } },
            { "MIXNC", new string[]{ "MIXED", "NC" } },
            { "MIXCISLD", new string[]{ "MIXED", "CISOLID" } },
            { "MIXNCPSD", new string[]{ "MIXED", "NCPSD" } },
            { "MIXCIPSD", new string[]{ "MIXED", "CIPSD" } },
            { "MIXCINC", new string[]{ "MIXED", "CISOLID", "NC" } },
            { "MCINCPSD", new string[]{ "MIXED", "CIPSD", "NCPSD" } } };

        private static UnitsTable UnitsTable
        {
            get; set;
        } = new UnitsTable();

        public string FilePath
        {
            get; private set;
        }
        public string RawFileContents
        {
            get; private set;
        }
        public bool IsEdit
        {
            get; private set;
        }
        public InputHierarchy MainFlowsheet
        {
            get; private set;
        }
        public string StreamClass { get; private set; } = string.Empty;
        public List<InputParagraph> Paragraphs { get; private set; }

        private Dictionary<string, string> Components { get; set; } = new Dictionary<string, string>();

        private Dictionary<string, List<string>> ComponentsPerSubstream = new Dictionary<string, List<string>>();

        /// <summary>
        /// Left at Default (0) when no IN-UNITS paragraph exists or its unit set is not SI, ENG or
        /// MET.
        /// </summary>
        private UnitColumn DefaultUnitColumn
        {
            get; set;
        }


        /// <summary>
        /// The definitions pass reads to the end of the file, so a fresh parser is opened to parse
        /// the flowsheet from the top; that second parser stays open until Close. A missing or
        /// empty file makes FileParser throw FileNotFoundException.
        /// </summary>
        public InputFile(string filePath)
        {
            FilePath = filePath;
            Parser = new FileParser(filePath);
            ParseInputDefinitions();
            Parser.Close();
            Parser = new FileParser(filePath);
            ParseSimulationStructure();
            ReadInputFile();
        }

        public enum UnitColumn
        {
            Default = 0,
            SI,
            ENG,
            MET
        }

        public void Close()
        {
            Parser.Close();
        }

        /// <summary>
        /// Custom IN-UNITS entries win: with TEMPERATURE='F' declared, TEMPERATURE returns F.
        /// Otherwise an unknown type gives an empty string, a single-unit quantity reads the SI
        /// column, and the rest read the declared unit set's column.
        /// </summary>
        public string GetDefinedUnitForPhysicalType(string physicalType)
        {
            if (CustomUnits != null && CustomUnits.ContainsKey(physicalType))
            {
                return CustomUnits[physicalType];
            }

            IPhysicalQuantity quantity = UnitsTable.GetQuantityByName(physicalType);

            if (quantity == null)
                return string.Empty;
            else if (quantity.Count == 1) // This indicates that it is the unitless quantity.
                return quantity.GetUnitByColumn((int)UnitColumn.SI).Label;
            return quantity.GetUnitByColumn((int)DefaultUnitColumn).Label;
        }

        public string GetDefaultUnitForPhysicalType(string physicalType, UnitColumn unitColumn = UnitColumn.Default)
        {
            IPhysicalQuantity quantity = UnitsTable.GetQuantityByName(physicalType);

            if (quantity == null)
                return string.Empty;

            unitColumn = unitColumn != UnitColumn.Default ? unitColumn : DefaultUnitColumn;

            return quantity.GetUnitByColumn((int)unitColumn).Label;
        }

        /// <summary>
        /// Returns a new list each call. MIXED lists every component from COMPONENTS; NC and NCPSD
        /// share the NC list, CISOLID and CIPSD the CISOLID list, other names give an empty list.
        /// If the matching paragraph was never parsed, the lookup throws KeyNotFoundException.
        /// </summary>
        public ICollection<string> GetComponentsBySubstream(string substream)
        {
            List<string> list;
            switch (substream)
            {

                case "MIXED":
                    list = new List<string>(Components.Keys);
                    break;
                case "NC":
                case "NCPSD":
                    list = new List<string>(ComponentsPerSubstream["NC"]);
                    break;
                case "CISOLID":
                case "CIPSD":
                    list = new List<string>(ComponentsPerSubstream["CISOLID"]);
                    break;
                default:
                    list = new List<string>();
                    break;
            }

            return list;
        }

        public static ICollection<string> GetSubstreamsFromStreamClass(string streamClass)
        {
            if (SubstreamsDict.ContainsKey(streamClass))
                return SubstreamsDict[streamClass];
            else
                throw new InputFileException($"The provided Stream Class \"{streamClass}\" is not recognized.");
        }
        /// <summary>
        /// Returns the first paragraph whose End is past the index, so it depends on Paragraphs
        /// being in file order: with paragraphs ending at 40 and 90, index 50 gives the second and
        /// index 95 gives null.
        /// </summary>
        internal InputParagraph GetParagraphFromContentIndex(int index)
        {
            foreach (InputParagraph paragraph in Paragraphs)
            {
                if (paragraph.Bounds.End > index)
                    return paragraph;
            }
            return null;
        }

        // Used when input paragraphs gets out of order (such as when adding new parameters).
        private void OrderParagraphs()
        {
            Paragraphs.Sort((o, t) => o.Bounds.Beginning - t.Bounds.Beginning);
        }
        /// <summary>
        /// Every line, comments and the EDIT line included, is appended to the contents so the
        /// bounds are offsets into RawFileContents; only non-comment lines after a paragraph starts
        /// go into its line list, empty ones included.
        /// </summary>
        private void ReadInputFile()
        {
            Paragraphs = new List<InputParagraph>();
            StringBuilder fileContents = new StringBuilder();
            StringBuilder hierarchyInfo = new StringBuilder();
            List<string> paragraphLines = new List<string>();
            bool paragraphStarted = false;
            int emptyLineCount = 0;
            int paragraphBeginning = 0, paragraphEnd = 0;
            foreach (string line in File.ReadLines(FilePath))
            {
                fileContents.AppendLine(line);
                if (!line.StartsWith(";"))
                {
                    if (line.Trim().Equals("EDIT"))
                    {
                        IsEdit = true;
                        continue;
                    }
                    if (string.IsNullOrEmpty(line.Trim()))
                    {
                        emptyLineCount++;
                    }
                    else
                    {
                        // A non-indented line after empty lines starts a new paragraph.
                        if (emptyLineCount > 0 && paragraphStarted && !char.IsWhiteSpace(line.First()))
                        {
                            paragraphStarted = false;
                            // Empty lines between paragraphs were already added to the finished
                            // paragraph, so they are trimmed from its end first.
                            RemoveEmptyLinesAtTheEnd();
                            FinishParagraph();
                        }
                        // Bounds are taken where the lines are read, so the same text elsewhere in
                        // the file can't move them.
                        if (!paragraphStarted)
                            paragraphBeginning = fileContents.Length - Environment.NewLine.Length - line.Length;
                        paragraphStarted = true;
                        // Worked through: from empty contents, the line DYNAMICS plus a
                        // two-character newline gives length 10, so Beginning is 10 - 2 - 8 = 0
                        // and End is 8, the newline after the paragraph's latest non-empty line.
                        paragraphEnd = fileContents.Length - Environment.NewLine.Length;
                        emptyLineCount = 0;
                    }

                    if (paragraphStarted)
                        paragraphLines.Add(line);
                }
            }
            FinishParagraph();

            RawFileContents = fileContents.ToString();

            // Each paragraph receives the path built before it: after HIERARCHY A the path is .A,
            // so the HIERARCHY paragraph keeps the outer path and the matching ENDHIERARCHY A
            // still carries .A.
            void FinishParagraph()
            {
                if (paragraphLines.Count > 0)
                {
                    InputParagraph newParagraph = new InputParagraph(paragraphLines, paragraphBeginning, paragraphEnd, hierarchyInfo.ToString());
                    Paragraphs.Add(newParagraph);


                    // Add or remove a new hierarchy layer.
                    if (newParagraph.Class == "HIERARCHY")
                    {
                        hierarchyInfo.Append("." + newParagraph.Content);
                    }
                    else if (newParagraph.Class == "ENDHIERARCHY")
                    {
                        // Removing the last ".name" assumes each closing name matches the innermost
                        // layer appended by an earlier HIERARCHY.
                        string layer = "." + newParagraph.Content;
                        hierarchyInfo.Remove(hierarchyInfo.ToString().LastIndexOf(layer), layer.Length); // Should always succeed by definition.
                    }
                    paragraphLines.Clear();
                }
            }
            void RemoveEmptyLinesAtTheEnd()
            {
                while (string.IsNullOrEmpty(paragraphLines.Last().Trim()))
                {
                    paragraphLines.RemoveAt(paragraphLines.Count - 1);
                }
            }
        }

        private void ParseSimulationStructure()
        {
            MainFlowsheet = new InputHierarchy(this) { Name = AspenPlusConstants.MAIN_FLOWSHEET };
            // The current line is tested first because MoveToNextBlock reads a line before
            // testing, so it would skip a FLOWSHEET on the line the parser is on.
            if (Parser.PeekLine().StartsWith("FLOWSHEET") || Parser.MoveToNextBlock("FLOWSHEET"))
                MainFlowsheet.ParseFlowsheet(Parser);
            else
                throw new InputFileException("Couldn't find any flowsheet declaration in the provided input file", FilePath);
        }

        /// <summary>
        /// Each pass reads one token; a recognised keyword consumes its data and leaves the parser
        /// where that data ends, while any other token moves to the next non-indented line. Only
        /// the default case updates isThereMoreLines, so the loop ends when the end-of-file empty
        /// token reaches it.
        /// </summary>
        private void ParseInputDefinitions()
        {
            string currentToken;
            bool isThereMoreLines = true;
            do
            {
                currentToken = Parser.GetToken();

                switch (currentToken)
                {
                    case "IN-UNITS":
                        // A repeated IN-UNITS is ignored: continue jumps to the loop test and the
                        // rest of its line then reaches the default case.
                        if (CustomUnits != null) continue;
                        CustomUnits = new Dictionary<string, string>();
                        // GetLine takes the whole trimmed line, keyword included, so index 1 is
                        // the unit set and later words are KEY=VALUE pairs; for IN-UNITS MET
                        // PRESSURE=bar, PRESSURE maps to bar.
                        string[] inUnitsLine = Parser.GetLine(concatenateIfTruncated: true).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        switch (inUnitsLine[1])
                        {
                            case "SI":
                                DefaultUnitColumn = UnitColumn.SI;
                                break;
                            case "ENG":
                                DefaultUnitColumn = UnitColumn.ENG;
                                break;
                            case "MET":
                                DefaultUnitColumn = UnitColumn.MET;
                                break;
                        }

                        for (int i = 2; i < inUnitsLine.Length; i++)
                        {
                            string[] keyValuePair = inUnitsLine[i].Split(new[] { '=' });
                            CustomUnits.Add(keyValuePair[0], keyValuePair[1].Replace("'", string.Empty));
                        }
                        break;
                    case "DEF-STREAMS":
                        // For DEF-STREAMS MIXNC ALL the stream class becomes MIXNC; a line not
                        // ending in ALL leaves StreamClass empty.
                        string streamsDefinition = Parser.GetLine(concatenateIfTruncated: true); // Gets the entire line
                        if (streamsDefinition.EndsWith("ALL"))
                        {
                            var lineTokens = streamsDefinition.Split(new[] { ' ' });
                            StreamClass = lineTokens[1];
                        }
                        break;
                    case "COMPONENTS":
                        // The line and its indented continuations are joined with no separator and
                        // the keyword is cut off; pieces split on / give an ID then an optional
                        // name, so WATER H2O / ETHANOL maps WATER to H2O and ETHANOL to an empty
                        // name.
                        string[] componentsTokens = Parser.ReadUntilNextBlock().Remove(0, "COMPONENTS".Length).Split(new[] { '/' });
                        for (int i = 0; i < componentsTokens.Length; i++)
                        {
                            var componentWord = componentsTokens[i].Trim().Split(new[] { ' ' });
                            if (componentWord.Length > 1)
                                Components.Add(componentWord[0], componentWord[1]);
                            else
                                Components.Add(componentWord[0], string.Empty);
                        }
                        break;
                    case "NC-COMPS":
                        string ncComp = Parser.GetToken();
                        if (ComponentsPerSubstream.ContainsKey("NC"))
                            ComponentsPerSubstream["NC"].Add(ncComp);
                        else
                            ComponentsPerSubstream.Add("NC", new List<string>() { ncComp });
                        break;
                    case "CISOLID-COMPS":
                        // Takes every word after the keyword, following & continuations; a second
                        // CISOLID-COMPS paragraph would make Add throw on the existing key.
                        string[] ciComponents = Parser.GetLine(concatenateIfTruncated: true).Remove(0, "CISOLID-COMPS".Length).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        ComponentsPerSubstream.Add("CISOLID", new List<string>(ciComponents));
                        break;
                    default:
                        isThereMoreLines = Parser.MoveToNextBlock();
                        break;
                }
            } while (isThereMoreLines);
        }

        public static string GetPhysycalTypeFromRow(string row)
        {
            if (int.TryParse(row, out int value)) //if the string is a row number (pressure = 1, temperature = 2, etc.)
                return GetPhysycalTypeFromRow(value);
            else
                return string.Empty; //physicalUnitType
        }
        public static string GetPhysycalTypeFromRow(int row)
        {
            return UnitsTable.GetQuantityByRow(row).Name;
        }
        /// <summary>
        /// Values longer than 12 characters are reparsed as float and written in E6 form:
        /// 0.123456789012 (14 characters) becomes 1.234568E-001; shorter strings pass through
        /// unchanged and unchecked.
        /// </summary>
        public static string FormatNumberForInputFile(string value)
        {
            string inputString;
            if (value.Length > 12)
                inputString = float.Parse(value, CultureInfo.InvariantCulture).ToString("E6", CultureInfo.InvariantCulture);
            else
                inputString = value;

            return inputString;
        }
    }
}
