/*
 * Opens a simulation data file through the Adb library, keeps a browser tree rooted at its top
 * record, and converts that tree into a SimulationCase. ListBranches collects the block and stream
 * array nodes under the top record and its flowsheets. GetObjectsResultsFromBranch turns each
 * supported block or stream into a SimulationObject and recurses into subflowsheets with dotted
 * names. GetVariableResults walks each object's children down to a depth limit and turns them into
 * VariableDefinitions. The walkers call OnExpand before reading a node's Children. An optional
 * CustomExtractPathNavigator limits the walk to requested paths and is narrowed one level at each
 * step down.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Collections;
using System.Linq;

using BelneLia.Adb.Interfaces;
using BelneLia.Adb.CsLayer;
using BelneLia.SimulationService.Entities;
using AdbBrowser;
using System.Diagnostics.CodeAnalysis;

namespace BelneLia.SimulationService.Extraction
{
    [ExcludeFromCodeCoverage]
    public class AdsExtractor
    {
        #region Fields

        IAdbTop iAdbTop;
        /// <summary>
        /// Set only when the file opened and had a top record; it becomes the case name.
        /// </summary>
        string fileName;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Cleared on each import and given at most one node, the top record; conversion starts
        /// from Root[0].
        /// </summary>
        ObservableCollection<AdbBrowserNode> Root { get; set; }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Open failures are thrown to the caller, here and from ImportADSFile.
        /// </summary>
        public AdsExtractor(string path)
        {
            Root = new ObservableCollection<AdbBrowserNode>();
            ImportADSFile(path);
        }

        /// <summary>
        /// Each read walks the whole tree again, without a path filter.
        /// </summary>
        public SimulationCase GetAsSimulationCase { get { return ConvertImportedToSimResults(); } }

        /// <summary>
        /// A null list means full extraction and an empty list returns null; otherwise the given
        /// paths restrict the walk.
        /// </summary>
        public SimulationCase CustomExtractSimulationCase(IEnumerable<string> customExtractVariables)
        {
            CustomExtractPathNavigator pathNavigator = null;
            if (customExtractVariables != null)
            {
                if (customExtractVariables.Any())
                {
                    pathNavigator = new CustomExtractPathNavigator(customExtractVariables);
                }
                else
                    return null;
            }

            return ConvertImportedToSimResults(pathNavigator);
        }

        public void ImportADSFile(string path)
        {
            Root.Clear();

            iAdbTop = AdbTop.OpenCreate(path, false, true);

            if (iAdbTop != null)
            {
                IAdbRecord TopRecord = iAdbTop.TopRecord();

                if (TopRecord != null)
                {
                    Root.Add(new AdbBrowserRecordNode((AdbBaseRecord)TopRecord, "Top", null));
                    // fileName is left unchanged when no top record is found, so a failed import
                    // keeps the previous name.
                    fileName = path;
                }
            }
        }

        #endregion Public Methods

        #region Private Methods

        private SimulationCase ConvertImportedToSimResults(CustomExtractPathNavigator pathNavigator = null)
        {
            SimulationCase res = new SimulationCase()
            {
                CaseType = "Aspen Plus",
                CaseName = fileName,
            };
            // The top level is reported under the main-flowsheet name; nested flowsheets get
            // dotted names derived from it.
            IEnumerable<SimulationObject> simulationObjects = GetSimulationObjectsResults(Root[0], AspenPlusConstants.MAIN_FLOWSHEET, pathNavigator);

            res.AddSimulationObjects(simulationObjects);
            return res;
        }

        private IEnumerable<SimulationObject> GetSimulationObjectsResults(AdbBrowserNode rootNode, string flowsheetName, CustomExtractPathNavigator pathNavigator)
        {
            List<AdbBrowserNode> branches = ListBranches(rootNode);

            List<SimulationObject> results = new List<SimulationObject>();

            foreach (var branch in branches)
            {
                IEnumerable<SimulationObject> objects = GetObjectsResultsFromBranch(branch, flowsheetName, pathNavigator);
                results.AddRange(objects);
            }

            return results;
        }

        /// <summary>
        /// Children of other types are ignored. A hierarchy continues the walk inside its
        /// subflowsheet array, so a hierarchy named H1 inside H0 yields the flowsheet "H0.H1",
        /// while under the main flowsheet it yields just "H1". A type such as AdbAPRadFrac is
        /// reported as "RadFrac", with the prefix removed.
        /// </summary>
        private IEnumerable<SimulationObject> GetObjectsResultsFromBranch(AdbBrowserNode branchNode, string flowsheetName, CustomExtractPathNavigator pathNavigator)
        {
            List<SimulationObject> results = new List<SimulationObject>();

            branchNode.OnExpand();

            foreach (AdbBrowserNode node in branchNode.Children)
            {
                CustomExtractPathNavigator subtreeNavigator = null;
                if (pathNavigator != null)
                {
                    // Children the navigator does not list are skipped; ExpandRoot supplies a
                    // navigator for the rest of that child's path.
                    if (!pathNavigator.HasRoot(node.NodeName))
                        continue;
                    else
                        subtreeNavigator = pathNavigator.ExpandRoot(node.NodeName);
                }

                if (node.MyType.Equals("AdbHierarchy"))   // subflowsheet(s)
                {
                    AdbBrowserNode subflowsheets = FindSubflowsheets(node);
                    if (subflowsheets != null)
                    {
                        string newFlowsheetName = null;
                        if (flowsheetName != AspenPlusConstants.MAIN_FLOWSHEET)
                            newFlowsheetName = String.Format("{0}.{1}", flowsheetName, node.NodeName);
                        else
                            newFlowsheetName = node.NodeName;
                        IEnumerable<SimulationObject> innerObjects = GetSimulationObjectsResults(subflowsheets, newFlowsheetName, subtreeNavigator);
                        results.AddRange(innerObjects);
                    }
                }
                else if (node.MyType.Equals("AdbAPRadFrac") || node.MyType.Equals("AdbAPBatchOp") || node.MyType.Equals("AdbAPBatchSep") || node.MyType.EndsWith("Stream"))
                {
                    string objectTypeName = node.MyType.Replace("AdbAP", "");
                    SimulationObject newObject = new SimulationObject()
                    {
                        Name = node.NodeName,
                        Type = objectTypeName,
                        ParentFlowsheet = flowsheetName,
                    };

                    IEnumerable<VariableDefinition> variables = GetVariableResults(node, 5, subtreeNavigator); // we expand maximum 5 levels deep
                    newObject.AddVariablesResults(variables);

                    results.Add(newObject);
                }
            }

            branchNode.OnCollapse();

            return results;
        }

        /// <summary>
        /// Leaves become variables named by their dotted path from the object. For a child A with a
        /// leaf B, parentPath becomes "A." and the variable name becomes "A.B". Branches recurse
        /// while desiredDepth &gt; 0; a call made at depth 0 still adds its leaves. Starting from
        /// 5, leaves are therefore read at up to six levels below the object.
        /// </summary>
        private IEnumerable<VariableDefinition> GetVariableResults(AdbBrowserNode objectNode, int desiredDepth, CustomExtractPathNavigator pathNavigator, string parentPath = "")
        {
            List<VariableDefinition> results = new List<VariableDefinition>();

            objectNode.OnExpand();                      // gets children

            foreach (AdbBrowserNode node in objectNode.Children)
            {
                node.OnExpand();                        // gets children

                if (node.Value != null && node.Value.Equals("null"))
                    continue;

                bool hasChildren = node.Children != null && node.Children.Count > 0;

                if ((node.MyType == null || node.MyType.Equals("null")) && (node.Value == null || node.Value.Equals("null")) && !hasChildren)
                    continue;

                // Skips empty arrays, links that lead back up the tree (connections, flowsheets,
                // nodes named Parent), and childless values whose type name mentions neither
                // double nor int.
                bool hasEmptyArray = node.Name.Contains("Array of") && !hasChildren;
                bool isCircularReference = node.MyType != null && (node.MyType.Equals("AdbConnection") || node.MyType.Equals("AdbFlowsheet")) || node.NodeName.Equals("Parent");
                bool isOpaque = node.MyType != null && !(node.MyType.Contains("double") || node.MyType.Contains("int")) && !hasChildren; // ignoring strings
                if (hasEmptyArray || isCircularReference || isOpaque)
                    continue;

                if (!hasChildren)
                {
                    bool consumedNodeName = true;
                    if (pathNavigator != null)
                    {
                        if (!pathNavigator.HasRoot(node.NodeName))
                            continue;
                        // When ConsumeRoot returns false, the loop stops after adding this
                        // variable, so the object's later children are not read.
                        consumedNodeName = pathNavigator.ConsumeRoot(node.NodeName);
                    }
                    String fullPath = parentPath + node.NodeName;
                    VariableDefinition variable = GetVariableResultFromNode(node, fullPath);
                    results.Add(variable);
                    if (!consumedNodeName)
                        break;
                }
                else
                {
                    if (desiredDepth > 0)
                    {
                        CustomExtractPathNavigator subtreeNavigator = null;
                        if (pathNavigator != null)
                        {
                            if (!pathNavigator.HasRoot(node.NodeName))
                                continue;
                            else
                                subtreeNavigator = pathNavigator.ExpandRoot(node.NodeName);
                        }

                        String newParentPath;
                        if (String.IsNullOrEmpty(parentPath))
                            newParentPath = String.Format("{0}.", node.NodeName);
                        else
                            newParentPath = String.Format("{0}{1}.", parentPath, node.NodeName);

                        results.AddRange(GetVariableResults(node, desiredDepth - 1, subtreeNavigator, newParentPath));
                    }
                }

                node.OnCollapse();
            }
            objectNode.OnCollapse();

            return results;
        }

        /// <summary>
        /// A missing unit row becomes −2, which gives an empty unit and the unitless type.
        /// Otherwise the row indexes the browser's global units table, and that row's first column
        /// supplies the unit name.
        /// </summary>
        private VariableDefinition GetVariableResultFromNode(AdbBrowserNode variableNode, string varName)
        {
            int unitRow = -2;
            if (variableNode.UnitRow.HasValue)
                unitRow = variableNode.UnitRow.Value;

            string unit = string.Empty;
            string physicalType = string.Empty;
            if (unitRow >= 0)
            {
                unit = AdbBrowser.UnitsTable.Rows[unitRow].Columns[0].Name;
                physicalType = AdbBrowser.UnitsTable.Rows[unitRow].Name;
            }
            return new VariableDefinition()
            {
                Name = varName,
                PhysicalType = string.IsNullOrEmpty(physicalType) ? AspenPlusConstants.UNITLESS : physicalType,
                BaseValue = variableNode.Value,
                Unit = unit,
                IsDependent = true,
            };
        }

        /// <summary>
        /// Recurses into top-record and flowsheet children, except those named Parent, which point
        /// back up. It collects the nodes whose display name ends in the block-array or
        /// stream-array suffix.
        /// </summary>
        private List<AdbBrowserNode> ListBranches(AdbBrowserNode rootNode)
        {
            List<AdbBrowserNode> results = new List<AdbBrowserNode>();

            rootNode.OnExpand();

            foreach (AdbBrowserNode node in rootNode.Children)
            {
                node.OnExpand();

                if (node.MyType.Equals("AdbTopRecord") || node.MyType.Equals("AdbFlowsheet"))
                {
                    // includes main flowsheet
                    if (!node.NodeName.Equals("Parent")) // avoid circular references going up
                        results.AddRange(ListBranches(node));
                }

                if (node.Name.EndsWith("(Array of AdbBlock)") || node.Name.EndsWith("(Array of AdbStream)"))
                {
                    results.Add(node);
                }

                node.OnCollapse();
            }

            rootNode.OnCollapse();

            return results;
        }

        /// <summary>
        /// Returns the first child with the exact subflowsheet array name, or null. The hierarchy
        /// node is collapsed before returning, so the caller expands the result again when it walks
        /// it.
        /// </summary>
        private AdbBrowserNode FindSubflowsheets(AdbBrowserNode hierNode)
        {
            AdbBrowserNode result = null;

            hierNode.OnExpand();

            foreach (var child in hierNode.Children)
            {
                if (child.Name.Equals("SubFlowsheets (Array of AdbFlowsheet)"))
                {
                    result = child;
                    break;
                }
            }

            hierNode.OnCollapse();

            return result;
        }

        #endregion Private Methods
    }
}
