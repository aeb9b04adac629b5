/*
 * Reads one LSET construct from the parent document's shared token stream and turns its
 * parenthesised list of IDSET references into a LabelSet. The caller has already consumed the LSET
 * keyword, so the constructor reads the set name and hands the first list token to ParseList.
 * ParseList recurses for nested lists and can push a ")" back into the parser so the enclosing
 * call sees its own close. Every referenced IDSET must already be registered in the parent
 * document, so IDSETs have to come before the LSETs that use them. After parsing, the constructor
 * checks the finished label set against the vector and PROPERTIES rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.SimulationService.Extraction;
using System.Diagnostics.CodeAnalysis;

namespace BelneLia.AspenPlus.SummaryFile
{
    [ExcludeFromCodeCoverage]
    internal class LSet
    {
        private readonly string _id;
        private readonly SummaryFileDoc _parentFile;
        private readonly LabelSet _labels;
        /// <summary>
        /// Set as a side effect of ParseList whenever any referenced IDSET is a vector, so it can
        /// only be read after parsing has finished.
        /// </summary>
        private bool _isVector;
        /// <summary>
        /// LSET names listed here skip the check that every label carries a property.
        /// </summary>
        private static string[] specialLSets = new string[] { "BLKIN", "BLKOUT", "TYPIN", "TYPOUT", "SPSTAT" };

        internal LSet(SummaryFileDoc file)
        {
            _parentFile = file;
            _isVector = false;
            _id = _parentFile.Parser.GetToken();
            // Captured before the list is parsed, so a later PROPERTIES error points at the line
            // where the set began rather than where its list ended.
            int setLineNum = _parentFile.Parser.LineNumber;
            string firstToken = _parentFile.Parser.GetToken();

            _labels = this.ParseList(_parentFile.Parser, firstToken);
            // A vector reference makes the whole set vector, and it is accepted only when the set
            // has a single label entry.
            if (_isVector)
            {
                if (_labels.Labels.Count > 1)
                    throw new SummaryFileSyntaxException("LSET \"" + _id + "\" combines a vector IDSET with other IDSETS");
            }
            else
            {
                if (!specialLSets.Contains(_id))
                    if (_labels.Labels.Any(l=>l.Property == null))
                        throw new SummaryFileSyntaxException(setLineNum, "LSET \"" + _id + "\" does not contain a PROPERTIES label for each value");
            }
        }

        /// <summary>
        /// Walks tokens until one ends with ")". Each %name becomes a LabelSet entry, "&amp;"
        /// merges the next item into the current entry, and "(" recurses into a nested list. For
        /// example, "(%A &amp; %B %C)" gives two entries: A merged with B, then C. The token "%C)"
        /// loses its ")" and ends the loop, the A+B entry is flushed when C starts, and C is
        /// appended as the last item.
        /// </summary>
        private LabelSet ParseList(FileParser parser, string firstToken)
        {
            string token = firstToken;
            if (!token.StartsWith("("))
                throw new SummaryFileSyntaxException(parser.LineNumber, "LSET does not contain valid List.");
            // The opening parenthesis may stand alone or be attached to the first reference, as in
            // "(%A".
            if (token == "(")
                token = parser.GetToken();
            else
                token = token.Substring(1);
            bool moreTokens = true;
            bool combineNext = false;
            LabelSet theLabels = new LabelSet();
            LabelSet currentList = null;
            while (moreTokens)
            {
                if (token.EndsWith(")"))       // last token for this (nested) label set
                {
                    moreTokens = false;
                    if (token.Length == 1)      // token is ")" - done
                    {
                        // A lone ")" has no item of its own, so only the pending entry is flushed;
                        // continue re-tests the loop condition, which is now false.
                        theLabels.Append(currentList);
                        continue;
                    }
                    // A token ending in "))" closes this list and an outer one, so a ")" is pushed
                    // back for the caller's loop; an IDSET reference before it is handled below.
                    if (token[token.Length - 2] == ')' && !token.StartsWith("%"))  // token is "..)" - done, back up
                    {
                        theLabels.Append(currentList);
                        parser.InsertToken(")");
                        continue;
                    }
                    // Stripping one ")" turns the token into an ordinary last item; moreTokens is
                    // already false, so the item is appended at the bottom of the loop.
                    token = token.Substring(0, token.Length - 1);
                }
                if (token.StartsWith("("))           // sub-list of properties
                {
                    if (!combineNext)
                    {
                        // A nested list that does not follow "&" starts a new entry, so the
                        // previous entry is flushed first.
                        if (currentList != null)
                            theLabels.Append(currentList);
                        currentList = ParseList(parser, token);
                    }
                    else
                    {
                        LabelSet subList = ParseList(parser, token);
                        if (currentList != null)
                            currentList.Combine(subList);
                        combineNext = false;
                    }
                    // The recursive call consumed everything up to its own close, so the next
                    // token belongs to this list.
                    token = parser.GetToken();
                    continue;
                }
                if (token.Contains("&"))       // next property must be grouped with this one
                {
                    token = parser.GetToken();
                    combineNext = true;
                    continue;
                }
                if (!token.StartsWith("%"))    // ERROR LSET contains something other than IDSET reference
                    throw new SummaryFileSyntaxException(parser.LineNumber, "LSET contains invalid IDSET reference");
                string idsetRef;
                // Reached only for a token such as "%C))", which the strip above reduced to "%C)";
                // the remaining ")" is pushed back for the enclosing list.
                if (token.EndsWith(")"))
                {
                    idsetRef = token.Substring(1, token.Length - 2);
                    parser.InsertToken(")");
                }
                else
                    idsetRef = token.Substring(1);
                if (!_parentFile.ContainsIDSet(idsetRef))    // ERROR We don't have the referenced IDSET
                    throw new SummaryFileSyntaxException(parser.LineNumber, "LSET contains invalid IDSET reference \"" + idsetRef + "\"");
                // When "&" is pending, the reference joins the current entry instead of closing
                // it.
                if (currentList != null && !combineNext)
                    theLabels.Append(currentList);
                if (_parentFile.GetIDSet(idsetRef).IsVector)
                    _isVector = true;
                if (combineNext)
                {
                    currentList.Combine(new LabelSet(_parentFile.GetIDSet(idsetRef)));
                    combineNext = false;
                }
                else
                    currentList = new LabelSet(_parentFile.GetIDSet(idsetRef));
                // For the final item, moreTokens is already false, so the entry is appended here
                // instead of reading past the list.
                if (moreTokens)
                    token = parser.GetToken();
                else  // last token, append labels to theLabels
                    theLabels.Append(currentList);
            }
            return theLabels;
        }

        public string Name
        {
            get { return _id; }
        }

        /// <summary>
        /// Counts label entries, not individual values; merged references count as one.
        /// </summary>
        public int Length
        {
            get { return _labels.Labels.Count; }
        }

        public IList<IDLabelSet> Labels
        {
            get { return _labels.Labels; }
        }

        public bool IsVector
        {
            get { return _isVector; }
        }

    }
}
