using System;
using System.Collections.Generic;
using BelneLia.SimulationService.Extraction;
using System.Diagnostics.CodeAnalysis;

namespace BelneLia.AspenPlus.SummaryFile
{
    [ExcludeFromCodeCoverage]
    internal class PSet
    {
        public int PropertyNumber;
        public string PropertyName;
        public string Units;

        /// <summary>
        /// Reads "(count" followed by count triples of number, name and units. The closing
        /// parenthesis is then consumed, unless it came attached to the last units.
        /// </summary>
        internal static SortedList<int, PSet> Parse(SummaryFileDoc parentFile)
        {
            FileParser parser = parentFile.Parser;
            SortedList<int, PSet> theList = new SortedList<int, PSet>();
            string token = parser.GetToken();
            // The count may be glued to the opening parenthesis or stand as its own token.
            if (token.StartsWith("("))
                token = token.Substring(1);
            if (token.Length == 0)
                token = parser.GetToken();
            int count = int.Parse(token);
            bool foundEnd = false;
            for (int i = 0; i < count; i++)
            {
                token = parser.GetToken();
                int number = int.Parse(token);
                string name = parser.GetToken();
                string units = parser.GetToken();
                // A closing parenthesis attached to the last units token ends the list here, so
                // none is read after the loop.
                if (units.EndsWith(")"))
                {
                    foundEnd = true;
                    units = units.Substring(0, units.Length - 1);
                }
                PSet newPS = new PSet(number, name, units);
                // For a duplicate number, the last entry wins rather than throwing.
                if (theList.ContainsKey(number))     // should never be true
                    theList[number] = newPS;
                else
                    theList.Add(number, newPS);
            }
            if (!foundEnd)
                parser.GetToken();
            return theList;
        }

        private PSet(int number, string name, string units)
        {
            PropertyNumber = number;
            PropertyName = name;
            Units = units;
        }
    }
}
