using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BelneLia.SimulationService.Extraction.Input
{
    /// <summary>
    /// Holds the data of an input paragraph
    /// </summary>
    public class InputParagraph
    {
        /// <summary>
        /// The class of this paragraph
        /// </summary>
        public string Class { get; private set; }

        /// <summary>
        /// The id of this paragraph
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// The full class and id of this paragraph separated by a space
        /// </summary>
        public string CompleteName => Class + " " + Id;

        /// <summary>
        /// Gets the line number information
        /// </summary>
        public string HierarchyInfo { get; private set; }

        /// <summary>
        /// Content of the paragraph
        /// </summary>
        public string Content { get; private set; }

        /// <summary>
        /// When the paragraph content is spreaded over multiple lines, this holds the raw format
        /// </summary>
        public string RawContent { get; private set; }

        /// <summary>
        /// Contains the start and end indexes for this paragraph in the file
        /// </summary>
        public FragmentBounds Bounds { get; private set; }

        public InputParagraph(IEnumerable<string> lines, int startIndex, int endIndex, string hierarchyInfo)
        {
            // Bounds and HierarchyInfo are set before parsing, so they hold even if parsing throws
            // on an empty paragraph.
            Bounds = new FragmentBounds(startIndex, endIndex);
            HierarchyInfo = hierarchyInfo;
            // Continued lines are joined first, so a logical line that spans several physical
            // lines counts as one parsed line.
            var parsedLines = PrepareLinesForParsing(lines);
            ParseContent(parsedLines);
        }

        /// <summary>
        /// Identifies the class, id and content of a paragraph
        /// </summary>
        /// <param name="parsedLines">The lines that should contain the content of paragraph</param>
        private void ParseContent(List<string> parsedLines)
        {
            // A single-line paragraph never sets Id; the text after the first space becomes
            // Content.
            if (parsedLines.Count == 1)
            {
                // If lines is empty or holds only continued lines, parsedLines is empty and First
                // throws.
                var line = parsedLines.First();
                var result = SplitFirstLine(line);
                Class = result.classId;
                Content = result.remaining;
                return;
            }

            var builder = new StringBuilder();
            var firstLine = true;
            foreach (var parsedLine in parsedLines)
            {
                // Every line after the first is content, one per line in the builder's line
                // endings.
                if (!firstLine)
                {
                    builder.AppendLine(parsedLine);
                    continue;
                }

                var (classId, remaining) = SplitFirstLine(parsedLine);
                Class = classId;
                // A first line whose remainder starts with a quote is content, not an id, and
                // leaves Id null.
                if (remaining.StartsWith("\""))
                {
                    builder.AppendLine(remaining);
                }
                else
                {
                    Id = remaining;
                }

                firstLine = false;
            }
            // Content keeps a trailing line break from AppendLine, for example "a\r\nb\r\n" on
            // Windows.
            Content = builder.ToString();
        }

        /// <summary>
        /// If the content of a paragraph is belonging to multiple lines, then these lines will be joined according to Aspen Plus rules.
        /// This method also preserves raw format so that the lines are not lost in the case that the paragraph is deleted or modified.
        /// </summary>
        /// <param name="lines">Enumerable of all lines</param>
        private List<string> PrepareLinesForParsing(IEnumerable<string> lines)
        {
            var parsedLines = new List<string>();
            var builder = new StringBuilder();
            var rawFormatBuilder = new StringBuilder();
            foreach (var line in lines)
            {
                // RawContent records every line untouched, including continuation markers, before
                // any trimming.
                rawFormatBuilder.AppendLine(line);
                var trimmedLine = line.Trim();
                if (trimmedLine.EndsWith("&"))
                {
                    // This drops only the ampersand, so "A B &" becomes "A B " and the next line
                    // stays a separate token.
                    builder.Append(trimmedLine.Substring(0, trimmedLine.Length - 1));
                    continue;
                }

                // A pending continuation that never ends stays in the builder and is left out of
                // parsedLines.
                builder.Append(trimmedLine);
                parsedLines.Add(builder.ToString());
                builder.Clear();
            }

            RawContent = rawFormatBuilder.ToString();
            return parsedLines;
        }

        private (string classId, string remaining) SplitFirstLine(string line)
        {
            string classId;
            var remaining = string.Empty;
            // Only the first space splits the line; the rest of the text stays whole in remaining.
            var index = line.IndexOf(' ');
            if (index != -1)
            {
                classId = line.Substring(0, index);
                // When the space is the last character, remaining stays empty rather than being
                // the empty substring.
                if (line.Length > index + 1)
                {
                    remaining = line.Substring(index + 1);
                }
            }
            else
            {
                classId = line;
            }

            return (classId, remaining);
        }
    }
}
