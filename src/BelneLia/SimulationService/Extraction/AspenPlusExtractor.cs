/*
 * Builds a SimulationCase for an Aspen Plus run from three sources, and reads selected variable
 * values back from run output. The input file's flowsheet gives the objects, whose input variables
 * are resolved through a CXS case; summary data sets and an ADS file add result objects and
 * variables. Two embedded XML model lists are loaded once, on first use, into static fields shared
 * by all instances. The RC list maps models to input variables and the VA list maps summary data
 * set and property pairs to variable names. Summary and ADS values that carry a physical type are
 * converted to the unit the input file defines for that type, through the ATUOM conversion
 * library, and written in invariant culture.
 */
using BelneLia.AspenCxs;
using BelneLia.ATUOM;
using BelneLia.ATUOM.Models;
using BelneLia.AspenPlus.SummaryFile;
using BelneLia.SimulationService.Entities;
using BelneLia.SimulationService.Extraction.Input;
using AspenPlusExtraction.InputParsing.InputData;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace BelneLia.SimulationService.Extraction
{
    [ExcludeFromCodeCoverage]
    public class AspenPlusExtractor
    {
        /// <summary>
        /// Static caches behind VaModelList and RcModelList; they stay null until the first read
        /// and are then reused by every instance.
        /// </summary>
        private static XmlNodeList _vaModelList { get; set; }
        private static XmlNodeList _rcModelList { get; set; }

        /// <summary>
        /// Loads the embedded ExtractVaFiles.xml resource on first read and keeps its /Models/Model
        /// nodes; GetVAVariableName reads each model's name attribute and its children's dsetname,
        /// propname and varname attributes.
        /// </summary>
        private static XmlNodeList VaModelList
        {
            get
            {
                if (_vaModelList == null)
                {
                    XmlDocument doc = new XmlDocument();
                    using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("BelneLia.SimulationService.Extraction.Resources.ExtractVaFiles.xml"))
                    {
                        doc.Load(stream);
                    }
                    _vaModelList = doc.SelectNodes("/Models/Model");
                }
                return _vaModelList;
            }
        }

        /// <summary>
        /// Loads the embedded ExtractRCFiles.xml resource the same way; ExtractRCModelVariables
        /// reads each model's name and its children's id1..idN, mmname, tkwname, unitrow, upper,
        /// lower, default and specialGen attributes.
        /// </summary>
        private static XmlNodeList RcModelList
        {
            get
            {
                if (_rcModelList == null)
                {
                    XmlDocument doc = new XmlDocument();
                    using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("BelneLia.SimulationService.Extraction.Resources.ExtractRCFiles.xml"))
                    {
                        doc.Load(stream);
                    }
                    _rcModelList = doc.SelectNodes("/Models/Model");
                }
                return _rcModelList;
            }
        }

        /// <summary>
        /// Supplies the main flowsheet, the defined unit for each physical type and the physical
        /// type for a CXS unit row; ConvertToDefinedUnit depends on it for every conversion.
        /// </summary>
        private InputFile InputFile { get; set; }

        public AspenPlusExtractor(InputFile inputFile)
        {
            InputFile = inputFile;
        }

        /// <summary>
        /// Input objects come first, then summary objects, then ADS objects, each appended through
        /// AddSimulationObjects. Summary values are already converted inside
        /// ExtractDataFromSummary, so only the ADS definitions need the in-place conversion pass
        /// before merging.
        /// </summary>
        public SimulationCase ExtractBaseSimulationCase(AspenPlusCxsCase cxsCase, string summaryFilePath, string adsFilePath)
        {
            InputHierarchy inputFlowsheet = InputFile.MainFlowsheet;

            var simulationCase = new SimulationCase()
            {
                CaseType = "Aspen Plus",
                CaseName = cxsCase.RunId,
                SimulationObjects = GetSimObjectsFromInput(inputFlowsheet, cxsCase)
            };

            var summarySimCase = ExtractSimulationCaseFromSummary(summaryFilePath);
            var adsSimCase = ExtractSimulationCaseFromAds(adsFilePath);

            // ConvertToDefinedUnit leaves both ref values untouched when it returns false, so
            // writing them back is harmless for variables without a physical type or with a
            // non-numeric value.
            IterateThroughVariableDefinitions(adsSimCase, varDef =>
            {
                var value = varDef.BaseValue;
                var unit = varDef.Unit;
                ConvertToDefinedUnit(ref value, ref unit, varDef.PhysicalType);
                varDef.BaseValue = value;
                varDef.Unit = unit;
            });

            simulationCase.AddSimulationObjects(summarySimCase);
            simulationCase.AddSimulationObjects(adsSimCase);

            return simulationCase;
        }

        /// <summary>
        /// Data set paths are split on '|': index 1 is the model type and index 2 the object name.
        /// For example, "BLOCK|RADFRAC|B1|PROFILE" gives type RADFRAC and object B1 in the main
        /// flowsheet. Objects are looked up by name and parent flowsheet, so several data sets for
        /// the same block add variables to one object.
        /// </summary>
        private SimulationCase ExtractSimulationCaseFromSummary(string summaryFilePath)
        {
            SummaryFileDoc summaryFileDoc = SummaryFileDoc.ParseFile(summaryFilePath);

            var simulationCase = new SimulationCase()
            {
                CaseType = "Aspen Plus",
                CaseName = Path.GetFileNameWithoutExtension(summaryFilePath)
            };

            IteratethroughSimulationObjects(summaryFileDoc, dataSet =>
            {
                string[] dsetPathSplit = dataSet.DSetPath.Split('|');
                // Data sets whose model segment is CONNECT produce no object.
                if (dsetPathSplit[1].Equals("CONNECT"))
                    return;

                string objName = ParseObjectName(dsetPathSplit[2], out string parentFlowsheet);
                var simObject = simulationCase.FindSimulationObject(objName, parentFlowsheet);

                if (simObject == null)
                {
                    simObject = new SimulationObject
                    {
                        Type = dsetPathSplit[1],
                        Name = objName,
                        ParentFlowsheet = parentFlowsheet
                    };
                    simulationCase.AddSimulationObject(simObject);
                }
                // Each variable's full name is prefixed with the object's FullName, and
                // CreateVarDefinition builds it after unit conversion.
                simObject.AddVariablesResults(ExtractDataFromSummary(dataSet, simObject.FullName(), CreateVarDefinition));
            });
            return simulationCase;
        }

        private SimulationCase ExtractSimulationCaseFromAds(string adsFilePath)
        {
            var adsExtractor = new AdsExtractor(adsFilePath);
            return adsExtractor.GetAsSimulationCase;
        }
        /// <summary>
        /// Unquoted names belong to the main flowsheet. A quoted name is split at its last dot:
        /// "\"H1.SUB.B2\"" has its last dot at index 7, so the hierarchy is Substring(1, 6) =
        /// "H1.SUB" and the model is Substring(8, 2) = "B2", with both quotes dropped.
        /// </summary>
        private string ParseObjectName(string fullName, out string hierarchyName)
        {
            hierarchyName = AspenPlusConstants.MAIN_FLOWSHEET;
            string modelName = fullName;
            if (modelName.StartsWith("\"") && modelName.EndsWith("\""))
            {
                int lastIndexOfDot = modelName.LastIndexOf('.');
                hierarchyName = modelName.Substring(1, lastIndexOfDot - 1);
                modelName = modelName.Substring(lastIndexOfDot + 1, modelName.Length - lastIndexOfDot - 2);
            }
            return modelName;
        }

        /// <summary>
        /// Factory handed to ExtractDataFromSummary. A null unit becomes empty and a missing
        /// physical type becomes UNITLESS. IsDependent is true here, while input variables from
        /// ExtractRCModelVariables are marked false.
        /// </summary>
        private VariableDefinition CreateVarDefinition(string fullName, string name, string unit, string physicalType, string value)
        {
            return new VariableDefinition
            {
                FullName = fullName,
                Name = name,
                Unit = unit ?? String.Empty,
                PhysicalType = String.IsNullOrEmpty(physicalType) ? AspenPlusConstants.UNITLESS : physicalType ,
                BaseValue = value,
                IsDependent = true
            };
        }

        /// <summary>
        /// Recursive walk that returns one flat list: a flowsheet's unit ops first, then each
        /// hierarchy object followed by everything beneath it. Children of a hierarchy get its
        /// FullName as parent flowsheet and a reference to it as Parent.
        /// </summary>
        private ICollection<SimulationObject> GetSimObjectsFromInput(InputHierarchy inputFlowsheet, 
            AspenPlusCxsCase cxsCase, SimulationObject currentHier = null)
        {
            // Computed once per level, because every unit op in this flowsheet shares the same CXS
            // prefix.
            string baseCxsPath = CreateBaseCxsPath(currentHier);
            var simulationObjects = new List<SimulationObject>();

            foreach (InputUnitOp unitOp in inputFlowsheet.GetAllUnitOps())
            {
                bool isStreamType = unitOp.Type.Equals("STREAM"); 
                var simObject = new SimulationObject
                {
                    Name = unitOp.Name,
                    Type = isStreamType ? $"{unitOp.Model} STREAM" : unitOp.Model,
                    ParentFlowsheet = currentHier != null ? currentHier.FullName() : AspenPlusConstants.MAIN_FLOWSHEET,
                    Parent = currentHier
                };
                simulationObjects.Add(simObject);

                // Blocks always get input variables; a stream gets them only when its Input is
                // null. Short-circuiting means the InputStream cast is evaluated only for STREAM
                // types.
                if(!isStreamType || (unitOp as InputStream).Input == null)
                { 
                    simObject.AddVariablesResults(ExtractRCModelVariables(unitOp, cxsCase, baseCxsPath));
                }
            }
            foreach (InputHierarchy hierarchy in inputFlowsheet.Hierarchies)
            {
                var hierObject = new SimulationObject
                {
                    Name = hierarchy.Name,
                    Type = "Hierarchy",
                    ParentFlowsheet = currentHier != null ? currentHier.FullName() : AspenPlusConstants.MAIN_FLOWSHEET,
                    Parent = currentHier
                };
                simulationObjects.Add(hierObject);
                // The hierarchy object becomes currentHier, which extends both the parent
                // flowsheet name and the CXS base path for its contents.
                simulationObjects.AddRange(GetSimObjectsFromInput(hierarchy, cxsCase, hierObject));
            }

            return simulationObjects;
        }

        /// <summary>
        /// Matches the unit op's model against RC list names, ignoring case. For each variable
        /// node, it builds the id list, gets CXS paths from the unit op or by expanding through the
        /// CXS case, and creates one VariableDefinition per path. Limits come from the CXS
        /// upper_limit and lower_limit, with the XML upper and lower values as fallback.
        /// </summary>
        private ICollection<VariableDefinition> ExtractRCModelVariables(InputUnitOp unitOp, AspenPlusCxsCase cxsCase, string baseCxsPath)
        {
            string modelType = unitOp.Model;
            List<VariableDefinition> result = new List<VariableDefinition>();

            foreach (XmlNode block in RcModelList)
            {
                string modelName = GetXmlValue(block, "name");

                if (string.IsNullOrEmpty(modelName) || !modelName.ToUpper().Equals(modelType.ToUpper()))
                    continue;

                XmlNodeList variableNodeList = block.ChildNodes;
                // A matching model with no variable nodes ends the scan of all models, giving an
                // empty result.
                if (variableNodeList == null || variableNodeList.Count == 0)
                    break;

                var inputFile = unitOp.ParentFlowsheet.InputFile;

                // With base "Top.appModel" and block B1, this gives
                // "Top.appModel.Blocks.B1.Input"; the format string below becomes
                // "Top.appModel.Blocks.B1.Input.{0}", because doubled braces escape to literal
                // ones.
                string contextCxsPath = unitOp.Type == "BLOCK"
                    ? $"{baseCxsPath}.Blocks.{unitOp.Name}.Input"
                    : $"{baseCxsPath}.Streams.{unitOp.Name}.Input";

                string cxsPathFormat = $"{contextCxsPath}.{{0}}";

                foreach (XmlNode variableNode in variableNodeList)
                {
                    List<string> idList = new List<string>();
                    int i = 1;
                    string id;
                    // The post-increment reads id1, id2 and so on, and stops at the first missing
                    // or empty attribute, so ids after a gap are ignored.
                    while (!string.IsNullOrEmpty(id = GetXmlValue(variableNode, $"id{i++}")))
                    {
                        idList.Add(id);
                    }
                    string variableIndex = GetXmlValue(variableNode, "mmname").Replace('-', '_');

                    // When the unit op can't give final paths, whatever paths it returned are
                    // expanded through CXS child_ids instead.
                    if (!unitOp.TryGetVariableCxsPaths(idList, variableIndex, out ICollection<string> variables))
                    {
                        variables = ExpandCxsPathsThroughCxs(cxsCase, cxsPathFormat, variables);
                    }

                    foreach (string variableIdentifier in variables)
                    {
                        // The identifier is the complete CXS path, and the CXS limit and value
                        // lookups use it.
                        string formattedVariableIdentifier = string.Format(cxsPathFormat, variableIdentifier);
                        string varCxsMax = cxsCase.CxsGetAsInvariantCulture(formattedVariableIdentifier, "upper_limit");
                        string varCxsMin = cxsCase.CxsGetAsInvariantCulture(formattedVariableIdentifier, "lower_limit");
                        var variableDefinition = new VariableDefinition
                        {
                            Name = variableIdentifier,
                            MaxValue = !string.IsNullOrWhiteSpace(varCxsMax) ? varCxsMax : ParseScientificNotationNumber(GetXmlValue(variableNode, "upper")),
                            MinValue = !string.IsNullOrWhiteSpace(varCxsMin) ? varCxsMin : ParseScientificNotationNumber(GetXmlValue(variableNode, "lower")),
                            Identifier = formattedVariableIdentifier,
                            IsDependent = false
                        };
                        // A specialGen attribute, a tkwname starting with "-", or more than one
                        // path sends the variable to live CXS reads of unit_row, uom and value. A
                        // missing tkwname reads as empty and so isn't special.
                        bool isSpecialGeneralCand = !string.IsNullOrEmpty(GetXmlValue(variableNode, "specialGen"));
                        bool isSpecial = GetXmlValue(variableNode, "tkwname").StartsWith("-");
                        bool hasIndexIteration = variables.Count > 1;
                        if (isSpecialGeneralCand || hasIndexIteration || isSpecial)
                        {
                            object unitRows = cxsCase.CxsGet(variableDefinition.Identifier, "unit_row");
                            // No unit_row object means the variable is skipped entirely: continue
                            // bypasses result.Add.
                            if (unitRows == null)
                                continue;
                            string unitRow = unitRows.ToString();
                            if (string.IsNullOrEmpty(unitRow))
                            {
                                FillUnitAndPhysicalType(variableNode, variableDefinition, inputFile);
                            }
                            else{
                                variableDefinition.PhysicalType = InputFile.GetPhysycalTypeFromRow(unitRow);
                                variableDefinition.Unit = cxsCase.CxsGet(variableDefinition.Identifier, "uom").ToString();
                            }
                            variableDefinition.BaseValue = cxsCase.CxsGetAsInvariantCulture(variableDefinition.Identifier, "value");
                        }
                        else
                        {
                            // Otherwise the unit comes from the XML, and the value from the input
                            // file keyword named by tkwname, or the XML default when the keyword
                            // is absent. A non-empty unit on the input value replaces the defined
                            // unit.
                            FillUnitAndPhysicalType(variableNode, variableDefinition, inputFile);
                            string tkwName = GetXmlValue(variableNode, "tkwname");
                            if (unitOp.TryGetInputValue(tkwName, out InputValue inputVal))
                            {
                                variableDefinition.BaseValue = ParseScientificNotationNumber(inputVal.Value);
                                if (!string.IsNullOrEmpty(inputVal.Unit))
                                {
                                    variableDefinition.Unit = inputVal.Unit;
                                }
                            }
                            else
                            {
                                variableDefinition.BaseValue = ParseScientificNotationNumber(GetXmlValue(variableNode, "default"));
                            }
                        }
                        result.Add(variableDefinition);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Depth-first expansion. A path whose child_ids is null is dropped, and a path with blank
        /// child_ids is kept as a leaf. Otherwise each newline-separated child is appended with a
        /// dot and expanded again. For example, "FEED" with child_ids "1\n2", both leaves, yields
        /// "FEED.1" and "FEED.2".
        /// </summary>
        private ICollection<string> ExpandCxsPathsThroughCxs(AspenPlusCxsCase cxsCase, string baseCxs, ICollection<string> cxsVariablePaths)
        {
            List<string> expandedPaths = new List<string>();

            foreach (string cxsPath in cxsVariablePaths)
            {
                string formatedCxsPath = string.Format(baseCxs, cxsPath);
                object childIds = cxsCase.CxsGet(formatedCxsPath, "child_ids");

                if (childIds != null)
                {
                    string childIdsString = childIds.ToString();
                    if (string.IsNullOrWhiteSpace(childIdsString))
                    {
                        expandedPaths.Add(cxsPath);
                    }
                    else
                    {
                        string[] childIdsSplit = childIdsString.Split('\n');
                        List<string> expandedChildCxsPaths = new List<string>();
                        foreach (string childId in childIdsSplit)
                        {
                            expandedChildCxsPaths.Add($"{cxsPath}.{childId}");
                        }
                        expandedPaths.AddRange(ExpandCxsPathsThroughCxs(cxsCase, baseCxs, expandedChildCxsPaths));
                    }
                }
            }
            return expandedPaths;
        }

        /// <summary>
        /// A D exponent is turned into E before parsing: "1.5D+03" becomes "1.5e+03", then 1500,
        /// returned as "1500". Parsing goes through float, so results keep about seven significant
        /// digits. Values above 9.999999E+33 or below its negative are clamped to ±1.0E+35, and an
        /// empty or unparsable string gives "0".
        /// </summary>
        private string ParseScientificNotationNumber(string number)
        {
            number = number.ToLower().Replace('d', 'e');
            if (float.TryParse(number, NumberStyles.Any, CultureInfo.InvariantCulture, out float val))
            {
                if (val > 9.999999E+33)
                {
                    val = 1.0E+35f;
                }
                else if (val < -9.999999E+33)
                {
                    val = -1.0E+35f;
                }

                return val.ToString(CultureInfo.InvariantCulture);
            }
            return "0";
        }         

        /// <summary>
        /// A hierarchy full name "H1.H2" yields "Top.appModel.Blocks.H1.Data.Blocks.H2.Data"; empty
        /// segments from stray dots are dropped.
        /// </summary>
        private string CreateBaseCxsPath(SimulationObject currentHier)
        {
            var builder = new StringBuilder("Top.appModel");
            if(currentHier != null)
            {
                var idArray = currentHier.FullName().Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                foreach(var id in idArray)
                {
                    builder.Append($".Blocks.{id}.Data");
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// An empty or "DIMENSIONLES" unit row marks the variable unitless. Any other row is used
        /// as the physical type, and the input file supplies its unit.
        /// </summary>
        private void FillUnitAndPhysicalType(XmlNode node, VariableDefinition variableDefinition, InputFile inputFile)
        {
            string unitRow = GetXmlValue(node, "unitrow");
            if (string.IsNullOrEmpty(unitRow) || unitRow.Equals("DIMENSIONLES"))
            {
                variableDefinition.PhysicalType = AspenPlusConstants.UNITLESS;
                variableDefinition.Unit = "Unitless";
                return;
            }

            variableDefinition.PhysicalType = unitRow;
            variableDefinition.Unit = inputFile.GetDefinedUnitForPhysicalType(unitRow);
        }

        /// <summary>
        /// Finds the STATUS data set at path RUN-STATUS|STATUS. The run counts as converged only if
        /// that data set exists and its first value's integer isn't 9.
        /// </summary>
        public bool IsConverged(SummaryFileDoc summary)
        {
            DSet runStatus = summary.DataSets.FirstOrDefault(d => d.LSetID == "STATUS" && d.DSetPath == "RUN-STATUS|STATUS");
            return runStatus != null && runStatus.Values[0].IntegerValue != 9;
        }

        /// <summary>
        /// The same sorted list instance goes to both sources. Summary extraction removes each name
        /// it matches, so the ADS extractor receives only the names still unmatched. A null or
        /// empty request passes null to both, meaning no filter.
        /// </summary>
        public ICollection<VariableValue> ExtractVariablesValues(SummaryFileDoc summary, string adsFilePath, ICollection<VariableDefinition> customExtractVariables)
        {
            List<string> variablesToExtractPaths = GetVariablesToExtractPaths(customExtractVariables);
            List<VariableValue> variablesValues = ExtractVariablesValuesFromSummaryFile(summary, variablesToExtractPaths);

            if (!String.IsNullOrWhiteSpace(adsFilePath))
            {
                List<VariableValue> variablesValuesFromAds = ExtractVariablesValuesFromAds(adsFilePath, variablesToExtractPaths);
                variablesValues.AddRange(variablesValuesFromAds);
            }

            return variablesValues;
        }

        /// <summary>
        /// Returns null rather than an empty list when nothing is requested; downstream filters
        /// treat null as "take everything".
        /// </summary>
        private List<string> GetVariablesToExtractPaths(ICollection<VariableDefinition> customExtractVariables)
        {
            List<string> variablesToExtractPaths = null;
            if (customExtractVariables != null && customExtractVariables.Count > 0)
            {
                variablesToExtractPaths = new List<string>();
                foreach (var variable in customExtractVariables)
                {
                    variablesToExtractPaths.Add(variable.FullName);
                }
                variablesToExtractPaths.Sort();
            }
            return variablesToExtractPaths;
        }

        /// <summary>
        /// Values are converted to the defined unit, but the unit itself is dropped, because
        /// VariableValue holds only the value and full name.
        /// </summary>
        private List<VariableValue> ExtractVariablesValuesFromAds(string adsFilePath, List<string> customExtractVariables)
        {
            var adsExtractor = new AdsExtractor(adsFilePath);
            var variablesValues = new List<VariableValue>();
            SimulationCase customExtractedAdsVariables = adsExtractor.CustomExtractSimulationCase(customExtractVariables);
            if(customExtractedAdsVariables != null)
            {
                IterateThroughVariableDefinitions(customExtractedAdsVariables, varDef =>
                {
                    var value = varDef.BaseValue;
                    var unit = varDef.Unit;
                    ConvertToDefinedUnit(ref value, ref unit, varDef.PhysicalType);
                    VariableValue variableValue = new VariableValue
                    {
                        Value = value,
                        FullName = varDef.FullName
                    };
                    variablesValues.Add(variableValue);
                });
            }
            return variablesValues;
        }

        private List<VariableValue> ExtractVariablesValuesFromSummaryFile(SummaryFileDoc summary, List<string> customExtractVariables)
        {
            var variablesValues = new List<VariableValue>();
            IteratethroughSimulationObjects(summary, (dataSet) =>
            {
                // Stripping the quotes keeps a hierarchical name's whole dotted path, for example
                // "\"H1.B2\"" becomes "H1.B2", instead of splitting it as ParseObjectName does.
                string objName = dataSet.DSetPath.Split('|')[2].Replace("\"", String.Empty);
                var variables = ExtractDataFromSummary(dataSet, objName, 
                    CreateVariableValue, customExtractVariables);
                variablesValues.AddRange(variables);
            });
            return variablesValues;
        }

        private VariableValue CreateVariableValue(string fullName, string name, string unit, string physicalType, string value)
        {
            return new VariableValue
            {
                Value = value,
                FullName = fullName
            };
        }

        #region Data Extraction
        /// <summary>
        /// Returns false with both refs unchanged when there is no physical type or the value isn't
        /// numeric. For an infinite or NaN number the text is kept, but the unit is still
        /// relabelled. A non-empty unit that differs from the defined one, ignoring case, is
        /// converted. For example, "5" in unit A with defined unit B becomes ConvertValue(A, B,
        /// type, 5), written in invariant culture, with the unit set to B. An empty source unit
        /// keeps the number and just takes the defined unit.
        /// </summary>
        private bool ConvertToDefinedUnit(ref string value, ref string unit, string physicalType)
        {
            if (String.IsNullOrEmpty(physicalType))
                return false;

            // The current culture is tried first, without group separators, and the invariant
            // culture second, so a value already written by this class still parses under a
            // comma-decimal culture whose group separator is ".".
            if (!Double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out double numericVal) &&
               !Double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out numericVal))
                return false;

            var newUnit = InputFile.GetDefinedUnitForPhysicalType(physicalType);
            if (!double.IsInfinity(numericVal) && !double.IsNaN(numericVal))
            {
                if (!String.IsNullOrEmpty(unit) && !unit.Equals(newUnit, StringComparison.InvariantCultureIgnoreCase))
                {
                    numericVal = ConvertValue(unit, newUnit, physicalType, numericVal);
                }
                value = numericVal.ToString(CultureInfo.InvariantCulture);
            }

            unit = newUnit;
            return true;
        }

        /// <summary>
        /// Each call builds a fresh UnitGroup that reads names as Aspen Plus units. A library error
        /// message becomes an ArgumentException with the message in its inner exception, and
        /// nothing in this class catches it, so it ends the extraction.
        /// </summary>
        private double ConvertValue(string ATUOM_NameOfUnitsInSource, string ATUOM_NameOfUnitsInDestination,
            string ATUOM_NameOfPhysicalTypeInModel, double inValue)
        {
            var unitGroup = new UnitGroup { CurrentUOMSource = UOMSource.AspenPlus };
            var ATUOM_FromUnit = FindUnit(unitGroup, ATUOM_NameOfPhysicalTypeInModel, ATUOM_NameOfUnitsInSource);
            var ATUOM_ToUnit = FindUnit(unitGroup, ATUOM_NameOfPhysicalTypeInModel, ATUOM_NameOfUnitsInDestination);
            double outValue;
            var unitConversion = new UnitConversion(unitGroup);
            string error = unitConversion.Convert(ATUOM_FromUnit, ATUOM_ToUnit, inValue, out outValue);
            if (!String.IsNullOrEmpty(error))
            {
                throw new ArgumentException("Error from ATUOM", new Exception(error));
            }

            return outValue;
        }

        /// <summary>
        /// Both names are trimmed and compared ignoring case, and the unit name may match any of
        /// the unit's names. The first match wins, and no match throws.
        /// </summary>
        private Unit FindUnit(UnitGroup unitGroup, string physicalType, string unitName)
        {
            physicalType = physicalType.Trim();
            unitName = unitName.Trim();

            string err = unitGroup.Where(unit => string.Equals(unit.PhysicalType, physicalType, StringComparison.InvariantCultureIgnoreCase)
                            && unit.AllNames.Contains(unitName, StringComparer.InvariantCultureIgnoreCase), out var matchingUnits);
            if (!string.IsNullOrEmpty(err))
            {
                throw new ArgumentException("Error from ATUOM", new Exception(err));
            }

            var unitFound = matchingUnits.FirstOrDefault();
            if (unitFound == null)
            {
                throw new ArgumentException("A+ Simulator Unit Name " + unitName + " not found for this Physical Type " + physicalType);
            }

            return unitFound;
        }
        #endregion

        #region Translation Auxiliars

        /// <summary>
        /// Visits every variable definition of every object in the case, in order.
        /// </summary>
        private void IterateThroughVariableDefinitions(SimulationCase simulationCase, Action<VariableDefinition> action)
        {
            foreach (var simulationObject in simulationCase.SimulationObjects)
            {
                foreach (VariableDefinition variable in simulationObject.VariableDefinitions)
                {
                    action.Invoke(variable);
                }
            }
        }

        /// <summary>
        /// Passes on only data sets whose path begins with "BLOCK"; all other sections of the
        /// summary are ignored.
        /// </summary>
        private void IteratethroughSimulationObjects(SummaryFileDoc summary, Action<DSet> action)
        {
            foreach (var dSet in summary.DataSets)
            {
                if (dSet.DSetPath.StartsWith("BLOCK"))
                {
                    action.Invoke(dSet);
                }
            }
        }

        /// <summary>
        /// Generic, so the same walk builds VariableDefinition or VariableValue through the
        /// factory. The model is path segment 1 and the data set name is the last segment.
        /// </summary>
        private List<T> ExtractDataFromSummary<T>(DSet dataSet, string objectName, 
            Func<string, string, string, string, string, T> func, List<string> variablesToExtractPaths = null)
        {
            List<T> variables = new List<T>();
            string[] dsetPathSplit = dataSet.DSetPath.Split('|');
            int splitSize = dsetPathSplit.Length;
            string modelName = dsetPathSplit[1];
            string dsetName = dsetPathSplit[splitSize - 1];

            IterateThroughDsetValues(dataSet, (dv) =>
            {
                // Mounting cxs path for variable
                StringBuilder cxsPath = new StringBuilder(GetVAVariableName(modelName, dsetName, dv.PropertyName));
                // Each non-property label adds ".{type}.{label}". For example, VA name "TEMP" with
                // one label of type STAGE and value 3 gives "TEMP.STAGE.3", and full name
                // "B1.TEMP.STAGE.3".
                foreach (IDLabel label in dv.Labels.Labels)
                {
                    if(!label.IsProperty)
                    { 
                        cxsPath.Append($".{label.LabelType}.{label.Label}");
                    }
                }

                string fullName = $"{objectName}.{cxsPath}";
                if (variablesToExtractPaths != null && !variablesToExtractPaths.Contains(fullName))
                    return;

                // Removing a matched name means a second data value with the same name is skipped,
                // and the caller's list keeps only unmatched names.
                if (variablesToExtractPaths != null)
                    variablesToExtractPaths.Remove(fullName);

                // Extracting value
                string value;
                switch (dv.DataType)
                {
                    case SummaryDataType.Integer:
                        value = dv.IntegerValue.ToString(CultureInfo.InvariantCulture);
                        break;
                    case SummaryDataType.Real:
                        value = dv.RealValue.ToString(CultureInfo.InvariantCulture);
                        break;
                    // Non-numeric types keep their string value, which ConvertToDefinedUnit then
                    // fails to parse and leaves unchanged.
                    default:
                        value = dv.StringValue;
                        break;
                }

                // Extracting unit and converting
                string unit = dv.UnitLabel;
                ConvertToDefinedUnit(ref value, ref unit, dv.UnitType);

                // Creating variable using base func delegate
                var variable = func(fullName, cxsPath.ToString(), unit, dv.UnitType, value);
                variables.Add(variable);
            });

            return variables;
        }

        /// <summary>
        /// Skips special data sets, data sets with no values, missing values and BLKSTAT or
        /// PROPSTAT status properties.
        /// </summary>
        private void IterateThroughDsetValues(DSet dataSet, Action<DsetValue> action)
        {
            if (!dataSet.IsSpecial && dataSet.Values != null)
            {
                foreach (var dv in dataSet.Values)
                {
                    string propName = dv.PropertyName;
                    if (!dv.IsMissing && !propName.StartsWith("BLKSTAT")
                        && !propName.StartsWith("PROPSTAT"))
                    {
                        action.Invoke(dv);
                    }
                }
            }
        }

        /// <summary>
        /// The model name is cut to six characters before the case-insensitive comparison, so
        /// "RADFRAC" is compared as "RADFRA". The first child whose dsetname and propname both
        /// match gives the varname; otherwise the property name itself is returned.
        /// </summary>
        private string GetVAVariableName(string modelName, string dsetName, string propName)
        {
            string varName = propName;
            if (modelName.Length > 6)
            {
                modelName = modelName.Substring(0, 6);
            }
            
            foreach (XmlNode block in VaModelList)
            {
                string value = GetXmlValue(block, "name");
                if (string.IsNullOrEmpty(value) || value.ToUpper() != modelName.ToUpper())
                    continue;

                XmlNodeList xmlNodeList = block.ChildNodes;
                if (xmlNodeList != null)
                {
                    foreach (XmlNode variableNode in xmlNodeList)
                    {
                        var dsetValue = GetXmlValue(variableNode, "dsetname");
                        var propValue = GetXmlValue(variableNode, "propname");
                        if (dsetValue.ToUpper() == dsetName.ToUpper() 
                            && propValue.ToUpper() == propName.ToUpper())
                        {
                            varName = GetXmlValue(variableNode, "varname");
                            return varName;
                        }
                    }
                }
            }
            return varName;
        }

        /// <summary>
        /// Returns an empty string for a missing attribute, so callers can call ToUpper, Replace or
        /// StartsWith without null checks.
        /// </summary>
        private string GetXmlValue(XmlNode xmlNode, string key)
        {
            if (xmlNode.Attributes[key] != null)
            {
                return xmlNode.Attributes[key].Value;
            }
            return string.Empty;
        }
        #endregion
    }
}
