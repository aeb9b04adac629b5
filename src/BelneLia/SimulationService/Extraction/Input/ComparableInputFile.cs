using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BelneLia.SimulationService.Extraction.Input
{
    internal class ComparableInputFile
    {
        /// <summary>
        /// Fragments are runs of characters between these delimiters, such as a value after '='.
        /// </summary>
        private static List<char> ValueDelimiters = new List<char>() { '=', ' ', '\n', '\r' }; // This is all of the characters that might delineate the start or end of a fragment.
        /// <summary>
        /// Continuation markers are skipped so they never start a fragment.
        /// </summary>
        private static List<char> IgnoredChars = new List<char>() { '&' };
        public string FileContents
        {
            get;
            private set;
        }
        public string FilePath
        {
            get;
            private set;
        }

        // Points to the character being analyzed.
        private int CurrentPos
        {
            get; set;
        }

        public ComparableInputFile(string filePath)
        {
            FilePath = filePath;
            CurrentPos = 0;
            FileContents = ReadFile(filePath);
        }
        private FragmentBounds GetCurrentFragmentBounds()
        {
            //We'll set both the beginning and the end indexes to the current pos (indicating an empty fragment) and then move them.
            int begIndex = FindDelimiterExclusive(CurrentPos, -1);
            int endIndex = FindDelimiterExclusive(CurrentPos, 1);
            return new FragmentBounds(begIndex, endIndex);
        }
        /// <summary>
        /// Returns the next fragment after skipping delimiters and ignored characters, then moves
        /// past it; bounds are inclusive indexes into FileContents.
        /// </summary>
        public bool TryGetNextFragment(out string fragment, out FragmentBounds bounds)
        {
            if (TryGetNextChar(out _))
            {
                bounds = GetCurrentFragmentBounds();
                fragment = FileContents.Substring(bounds.Beginning, bounds.End - bounds.Beginning + 1);
                CurrentPos = bounds.End + 1;
                return true;
            }
            fragment = string.Empty;
            bounds = null;
            return false;
        }
        private bool TryGetNextChar(out char nextChar)
        {
            char? currChar = null;
            while (CurrentPos < FileContents.Length)
            {
                var testChar = FileContents[CurrentPos];
                if (!IgnoredChars.Contains(testChar) && !ValueDelimiters.Contains(testChar))
                {
                    currChar = testChar;
                    break;
                }
                CurrentPos++;
            }
            if (currChar == null)
            {
                nextChar = '\0';
                return false;
            }
            nextChar = currChar.Value;
            return true;
        }
        /// <summary>
        /// Returns the last non-delimiter index in the given direction, or the file edge when no
        /// delimiter comes before it.
        /// </summary>
        private int FindDelimiterExclusive(int startingIndex, int direction)
        {
            int currentIndex = startingIndex;
            while (!ValueDelimiters.Contains(FileContents[currentIndex]) && currentIndex + direction >= 0 && currentIndex + direction < FileContents.Length)
            {
                currentIndex += direction;
            }
            return ValueDelimiters.Contains(FileContents[currentIndex]) ? currentIndex - direction : currentIndex;
        }
        private string ReadFile(string filePath)
        {
            StringBuilder output = new StringBuilder();
            bool paramsStarted = false;
            foreach (string line in File.ReadLines(filePath))
            {
                // Comment and EDIT lines are dropped so exported and edit files line up fragment
                // for fragment.
                if (!line.StartsWith(";") && !line.StartsWith("EDIT")) // Comments and "EDIT" line are irrelevant.
                    if (paramsStarted || !string.IsNullOrEmpty(line.Trim())) // Remove empty lines before input header.
                    {
                        paramsStarted = true;
                        output.Append(line).Append("\r\n");
                    }

            }
            return output.ToString();
        }
    }
}
