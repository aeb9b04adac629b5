using System;
using System.Collections.Generic;

namespace BelneLia.SimulationService.Extraction
{
    // This class is used as a helper for a set of related CustomExtractPaths. It decomposes them
    // into a tree of roots and branches, facilitating the process of checking if a given root exists
    // or expanding a root. The root / branch concept is as follows:
    #region IGNORE THIS TEXT
    /// <summary>
    /// Let's assume that we have a flowsheet named DistColumn that contains two streams, D3 and D97.
    /// Here is an expected Custom Extract List:
    /// {
    ///   "DistColumn.D3.Mass_Flow",
    ///   "DistColumn.D3.Mass_Fraction",
    ///   "DistColumn.D97.Mass_Flow",
    ///   "DistColumn.D97.Mass_Fraction"
    /// }
    /// 
    /// In the list ahead, this class will be used to keep track of the Root (the single string that does not contain a '.')
    /// and the branches (the strings containing '.' where the sub-root given by what precedes the first '.', connects with the root) 
    /// This class operates in reference to a given root: it enables testing whether the given root exists in this set or expanding the 
    /// root into the list of branches that stem from it. After a root has been expanded, it can no longer receive further expand or testing requests,
    /// in order to make the code more readable.
    /// 
    /// The roots and branches of the example given above are highlighted ahead:
    /// 
    /// {
    ///   "DistColumn.D3.Mass_Flow",               Here the root is "DistColumn", in the first level of the tree of paths. "D3" is a connection between
    ///   "DistColumn.D3.Mass_Fraction",           this root and the branch "Mass_Flow", in the second level.
    ///   "DistColumn.D97.Mass_Flow",
    ///   "DistColumn.D97.Mass_Fraction"
    /// }
    /// 
    /// AFTER "DistColumn" has been expanded, the tree is as follows:
    /// 
    /// {                     DistColumn
    ///   "D3" : {
    ///     "Mass_Flow",      D3              D97
    ///     "Mass_Fraction",
    ///   },
    ///   "D97" : {           Mass_Flow       Mass_Flow
    ///     "Mass_Flow",
    ///     "Mass_Fraction"
    ///   }
    /// }
    /// 
    /// </summary>
    #endregion
    internal class CustomExtractPathNavigator
    {
        // Each key of the RootsDictionary contains the root to be considered. Its value is the list of branches connecting this root
        // to elements in the next level of the tree.
        private Dictionary<string, List<string>> RootsDictionary { get; set; }

        /// <summary>
        /// CustomExtractPathNavigator
        /// </summary>
        /// <param name="customExtractPaths">The initial CustomExtractPaths should be provided as a list of strings.</param>
        public CustomExtractPathNavigator(IEnumerable<string> customExtractPaths)
        {
            // Building the dictionary in the constructor means every public member can assume
            // RootsDictionary is non-null, even when the input is empty.
            InitializeRootsDictionary(customExtractPaths);
        }

        /// <summary>
        /// HasRoot
        /// </summary>
        /// <param name="root">The name of root to test in the current tree of CustomExtractPaths</param>
        /// <returns>True if the root exists, false otherwise.</returns>
        public bool HasRoot(string root)
        {
            // The lookup is case-sensitive and exact, so "distcolumn" does not match a root
            // "DistColumn".
            if (RootsDictionary.ContainsKey(root))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// ConsumeRoot
        /// </summary>
        /// <param name="root">The root that should have its branches removed from the set of CustomExtractPaths</param>
        /// <returns>
        ///     True if other roots remain in the set of CustomExtractPaths, otherwise False.
        /// </returns>
        public bool ConsumeRoot(string root)
        {
            // A Root can be consumed by removing it from the RootsDictionary
            RootsDictionary.Remove(root);

            // We then return true if more root keys have been found
            return RootsDictionary.Count > 0;
            
        }

        /// <summary>
        /// ExpandRoot
        /// </summary>
        /// <param name="root">The root that should have its respective CustomExtractPaths expanded, revelaing a new level
        /// of roots and the respective available branches</param>
        /// <returns>
        ///     A new CustomExtractPathNavigator that will navigate the possibilities that the root had provided. After expanding
        ///     a root using this method, the root is removed from the current navigator.
        /// </returns>
        public CustomExtractPathNavigator ExpandRoot(string root)
        {
            // Expanding a given root consists of creating a new navigator with the branches where this root connects,
            // and removing the root from the current navigator.
            List<string> remainingPaths = RootsDictionary[root];
            // The root is removed before the child navigator is built, so a second ExpandRoot or
            // HasRoot call for the same root finds nothing. ExpandRoot on a missing root throws
            // KeyNotFoundException.
            RootsDictionary.Remove(root);
            // The child is built from the branch strings alone, so "D3.Mass_Flow" under root
            // "DistColumn" becomes root "D3" with branch "Mass_Flow" one level down.
            return new CustomExtractPathNavigator(remainingPaths);
        }

        /// <summary>
        /// InitializeRootsDictionary
        /// </summary>
        /// <param name="paths">The initial set of CustomExtractPaths</param>
        private void InitializeRootsDictionary(IEnumerable<string> paths)
        {
            RootsDictionary = new Dictionary<string, List<string>>();

            ExpandPathsInDictionary(paths);
        }

        /// <summary>
        /// ExpandPathsInDictionary
        /// </summary>
        /// <param name="paths">The set of CustomExtractPath to be seperated in roots and branches</param>
        private void ExpandPathsInDictionary(IEnumerable<string> paths)
        {
            // Duplicate paths are not merged, so the same branch can appear twice in a root's
            // list.
            foreach (string path in paths)
            {
                // Each path contains both a root and a branch. We separate these two into safer local variables at first
                var (root, branch) = SeparateRootBranch(path);

                // The logic consists of obtaining the root and inserting into the dictionary, with the branch
                // consisting of the remaining string after the character '.'
                if (RootsDictionary.ContainsKey(root))
                {
                    // Branches keep the order in which their paths were supplied.
                    RootsDictionary[root].Add(branch);
                }
                else
                {
                    // A path with no '.' still creates an entry, holding an empty branch.
                    // Expanding that root then yields a child whose only root is the empty string.
                    RootsDictionary.Add(root, new List<string>() { branch });
                }
            }
        }

        /// <summary>
        /// SeparateRootBranch
        /// </summary>
        /// <param name="path">A path containing a root at the beginning and a set of branches that follow, separated
        /// by special characters.</param>
        /// <returns>
        ///     A tuple where the first value is the root at the very beginning of the path, and the
        ///     second value is the set of branches that stem from it.
        /// </returns>
        private (string root, string branch) SeparateRootBranch(string path)
        {
            // Find the next index of the character '.' - where the first root exists
            int currentPathRootEndIndex = path.IndexOf('.'); 
            // Without this adjustment, Substring(0, -1) would throw for a single-segment path.
            if (currentPathRootEndIndex == -1)
            {
                // The '.' character does not exist, which means that this path actually only contains a single root.
                currentPathRootEndIndex = path.Length;
            }

            // First part of the resulting tuple is the root
            string pathRoot = path.Substring(0, currentPathRootEndIndex); // Not including the '.'

            string pathRemainder;
            // A trailing dot gives an empty branch, not a missing one. For example "A." splits
            // into ("A", "").
            if (currentPathRootEndIndex < path.Length)
            {
                // There is a remainder to this path - the branch
                pathRemainder = path.Substring(currentPathRootEndIndex + 1); // Excluding the '.' character
            }
            else
            {
                // There is no remainder: there is only a root.
                pathRemainder = string.Empty;
            }
            
            // Build the tuple
            var returnValue = (pathRoot, pathRemainder);

            // For example "DistColumn.D3.Mass_Flow" splits into ("DistColumn", "D3.Mass_Flow").
            // Only the first '.' is used.
            return returnValue;
        }

    }
}
