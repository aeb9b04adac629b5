using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

namespace BelneLia.SimulationService.Extraction
{
    [ExcludeFromCodeCoverage]
    class FileParser
    {
        /// <summary>
        /// Single reader shared by all methods; every token, peek and line call advances or
        /// inspects this same position, so calls must not interleave between two parsers on one
        /// file.
        /// </summary>
        private readonly StreamReader sr;
        private char[] lineArray;
        private int curLineNumber, curCharNumber, numChars;
        private string dummyToken;
        private readonly StringBuilder tokenBuilder;

        internal FileParser(string fileName)
        {
            if (!File.Exists(fileName)) throw new FileNotFoundException("Cannot open specified file", fileName);
            sr = new StreamReader(fileName);
            curLineNumber = 0;
            curCharNumber = 0;
            tokenBuilder = new StringBuilder();

            // ReadLine already skips blank lines, so a false here means the file held no non-blank
            // line at all.
            if (!ReadLine())
            {
                sr.Close();
                throw new FileNotFoundException("Specified file is empty", fileName);
            }
        }

        internal void Close()
        {
            sr.Close();
        }

        public int LineNumber => curLineNumber;

        //data is read into the char array using the following semantics:
        //Tokens are delimited by the space character.
        //Tokens enclosed in double quotes (") are returned as a whole
        //A double quote within a token enclosed in double quotes is denoted by two sequential double quotes
        public string GetToken()
        {
            //if there is no current line, the end of file has been reached
            if (!string.IsNullOrEmpty(dummyToken)) { string aux = dummyToken; dummyToken = string.Empty; return aux; }

            // Reaching the end of the current line pulls in the next non-blank one; an empty
            // string is returned only at end of file.
            if (curCharNumber == numChars && !ReadLine()) return string.Empty;

            tokenBuilder.Clear();
            if (lineArray[curCharNumber] == '"')
                return GetQuotedToken();  // grab a quoted token
            else
            {
                // The second condition lets a token that has not started yet continue onto the
                // next line, but a token already holding characters ends at the line break.
                while ((curCharNumber < numChars) || (tokenBuilder.Length <= 0 && ReadLine()))
                {
                    if (lineArray[curCharNumber] != ' ' && lineArray[curCharNumber] != '"') //it is a normal character
                        tokenBuilder.Append(lineArray[curCharNumber++]);
                    else //it is a whitespace character (space, double quote)
                    {
                        while (curCharNumber < numChars && lineArray[curCharNumber] == ' ') curCharNumber++;  //skip to next non blank character
                        // A double quote also ends an unquoted token without being consumed, so
                        // the next call returns it as the start of a quoted token.
                        break; //terminate token
                    }
                }
            }
            return tokenBuilder.ToString();
        }

        /// <summary>
        /// Reads the same token GetToken would return but leaves curCharNumber unchanged; a quoted
        /// token is reported only as a single double quote.
        /// </summary>
        public string PeekToken()
        {
            // if there is no current line, the end of file has been reached
            if (curCharNumber == numChars && !ReadLine()) return string.Empty;

            tokenBuilder.Clear();
            if (lineArray[curCharNumber] == '"')
            {
                tokenBuilder.Append('"');
                return tokenBuilder.ToString();
            }
            else
            {
                // Scans only the current line, so unlike GetToken a peek never crosses into the
                // next line.
                for (int i = curCharNumber; i < numChars; i++)
                {
                    if (lineArray[i] != ' ' && lineArray[i] != '"') //it is a normal character
                        tokenBuilder.Append(lineArray[i]);
                    else //it is a whitespace character (space, double quote)
                    {
                        // Advancing i here has no lasting effect because the loop breaks right
                        // after; the peek position is never stored.
                        for (int j = i; j < numChars && lineArray[j] == ' '; j++)
                            i++;
                        //terminate token
                        break;
                    }
                }
            }
            return tokenBuilder.ToString();
        }

        /// <summary>
        /// Moves by raw characters, not tokens; callers pass a length such as that of a peeked
        /// token. Reaching the line end loads the next line.
        /// </summary>
        public void MoveToken(int number)
        {
            curCharNumber += number;
            if (curCharNumber >= numChars)
                ReadLine();
        }
        
        public bool SkipLine()
        {
            // Any token pushed back with InsertToken is discarded together with the rest of the
            // line.
            dummyToken = string.Empty;
            return ReadLine();
        }

        /// <summary>
        /// A block starts on a line whose first character is not a space; indented lines are
        /// continuations of the current block and are skipped.
        /// </summary>
        public bool MoveToNextBlock()
        {
            bool isThereMoreLines;

            do
            {
                isThereMoreLines = ReadLine();
            } while (isThereMoreLines && lineArray[0] == ' ');

            return isThereMoreLines;
        }

        /// <summary>
        /// Stops on the first following block whose leading token equals the argument; the current
        /// block itself is never tested.
        /// </summary>
        public bool MoveToNextBlock(string blockStartingToken)
        {
            while (MoveToNextBlock())
                if (PeekToken().Equals(blockStartingToken))
                    return true;

            return false;
        }

        public string ReadUntilNextBlock()
        {
            StringBuilder content = new StringBuilder();
            bool isThereMoreLines = true;

            do
            {
                // Lines are appended without separators, so continuation lines are joined
                // directly; callers split on other characters such as '/'.
                content.Append(lineArray);
                isThereMoreLines = ReadLine();
            } while (isThereMoreLines && lineArray[0] == ' ');

            return content.ToString();
        }

        /// <summary>
        /// Returns the token with both enclosing quotes kept, for example "A B" comes back with its
        /// quotes. The text may span lines, which are joined without a separator.
        /// </summary>
        public string GetQuotedToken()
        {
            bool isThereMoreLines = true;
            curCharNumber++; //skip first double quote delimiter
            tokenBuilder.Append('"');
            do
            {
                if (curCharNumber == numChars)
                    isThereMoreLines = ReadLine();
                if (!isThereMoreLines)
                    break;
                // A doubled quote inside quoted text is kept as one character; any other quote ends
                // the token.
                if (lineArray[curCharNumber] == '"' && curCharNumber + 1 < numChars && lineArray[curCharNumber + 1] == '"')
                    curCharNumber++;
                else if (lineArray[curCharNumber] == '"')
                {
                    tokenBuilder.Append('"');
                    curCharNumber++; //skip the second one
                    while (curCharNumber < numChars && lineArray[curCharNumber] == ' ') curCharNumber++;  //skip to next non blank character
                    break; //token terminated
                }
                tokenBuilder.Append(lineArray[curCharNumber++]);
            } while (curCharNumber < numChars || isThereMoreLines);

            return tokenBuilder.ToString();
        }

        public void InsertToken(string token)
        {
            dummyToken = token;
        }

        public string PeekLine()
        {
            return (new string(lineArray)).Trim();
        }

        public string GetLine(bool concatenateIfTruncated = false)
        {
            var result = new StringBuilder(PeekLine());
            bool isThereMoreLines = ReadLine();
            // A trailing '&' marks a line continued on the next one; it is removed and the next
            // trimmed line is appended directly, unless the file ends there.
            while (concatenateIfTruncated && result[result.Length - 1] == '&')
            {
                result.Remove(result.Length - 1, 1);
                if (!isThereMoreLines) break;
                result.Append(PeekLine());
                isThereMoreLines = ReadLine();
            }
            return result.ToString();
        }

        /// <summary>
        /// Loads the next line, positions at its first non-blank character and recurses past blank
        /// lines; returns false only when no non-blank line remains.
        /// </summary>
        private bool ReadLine()
        {
            if (sr.EndOfStream) return false;
            string aux = sr.ReadLine();
            curLineNumber++;
            lineArray = aux.ToCharArray();
            curCharNumber = 0;
            numChars = lineArray.Length;

            while (curCharNumber < numChars && lineArray[curCharNumber] == ' ')
                curCharNumber++;  //skip to next non blank character

            return !(curCharNumber == numChars && !ReadLine());
        }
    }
}
