using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace BelneLia.AspenPlus.SummaryFile
{
    /// <summary>
    ///     This is a list of all the label sets that need to be iterated for a DSET value.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class LabelSet
    {
        /// <summary>
        ///     Initializes an instance of the LabelSet class.
        /// </summary>
        public LabelSet()
        {
            _sets = new List<IDLabelSet>();
        }

        /// <summary>
        /// Builds one label set per IDSET column, taking its labels in type order, for example
        /// Length 3 and Depth 2 give 3 sets of 2 labels.
        /// </summary>
        public LabelSet(IDSet idset)
        {
            _sets = new List<IDLabelSet>();
            for (var label = 0; label < idset.Length; label++)
            {
                var labels = new IDLabelSet();
                for (var type = 0; type < idset.Depth; type++)
                {
                    var id = idset[label, type];
                    labels.AddLabel(id);
                }
                _sets.Add(labels);
            }
        }

        /// <summary>
        ///     Adds all the label sets from another list to this one.
        /// </summary>
        /// <param name="list">The list with the label sets to add.</param>
        internal void Append(LabelSet list)
        {
            foreach (var set in list.Labels)
            {
                _sets.Add(set);
            }
        }

        /// <summary>
        ///     Combines the label sets in a list with ones in the current list.
        /// </summary>
        /// <remarks>
        ///     For example, imagine an LSET have two IDSETS. The first one needs to be combined with the second one:
        ///     {CRUDE, VAPOR, LIQUIDS}
        ///     and
        ///     {TBP, API, SULFUR}
        ///     The final result is:
        ///     { [CRUDE, TBP], [CRUDE, API], [CRUDE, SULFUR], [VAPOR, TBP], [VAPOR, API], [VAPOR, SULFUR], [LIQUIDS, TBP],
        ///     [LIQUIDS, API], [LIQUIDS, SULFUR] }
        /// </remarks>
        internal void Combine(LabelSet list)
        {
            // The incoming list forms the outer loop, so the result is ordered by the incoming
            // sets, and each new set holds the incoming labels first, then the existing ones.
            var newSets = new List<IDLabelSet>();
            foreach (var toAdd in list.Labels)
            {
                foreach (var set in _sets)
                {
                    var newSet = new IDLabelSet();
                    foreach (var labelToAdd in toAdd.Labels)
                    {
                        // AddLabel throws if both sides already carry a PROPERTIES label.
                        newSet.AddLabel(labelToAdd);
                    }
                    foreach (var existingLabel in set.Labels)
                    {
                        newSet.AddLabel(existingLabel);
                    }
                    newSets.Add(newSet);
                }
            }
            _sets = newSets;
        }

        /// <summary>
        ///     Combines the label sets in a list with ones in the current list.
        /// </summary>
        /// <remarks>
        ///     For example, imagine an LSET have two IDSETS. The first one needs to be combined with the second one:
        ///     {CRUDE, VAPOR, LIQUIDS}
        ///     and
        ///     {TBP, API, SULFUR}
        ///     The final result is:
        ///     { [CRUDE, TBP], [CRUDE, API], [CRUDE, SULFUR], [VAPOR, TBP], [VAPOR, API], [VAPOR, SULFUR], [LIQUIDS, TBP],
        ///     [LIQUIDS, API], [LIQUIDS, SULFUR] }
        /// </remarks>
        internal void Combine2(LabelSet list)
        {
            var newSets = new List<IDLabelSet>();
            foreach (var toAdd in list.Labels)
            {
                foreach (var set in _sets)
                {
                    var newSet = new IDLabelSet();
                    foreach (var labelToAdd in toAdd.Labels)
                    {
                        newSet.AddLabel(labelToAdd);
                    }
                    foreach (var existingLabel in set.Labels)
                    {
                        newSet.AddLabel(existingLabel);
                    }
                    newSets.Add(newSet);
                }
            }
            _sets = newSets;
        }

        /// <summary>
        ///     Gets the list of label sets.
        /// </summary>
        public IList<IDLabelSet> Labels
        {
            get { return _sets; }
        }

        private List<IDLabelSet> _sets;
    }
}
