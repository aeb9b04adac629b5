/*
 * Exception for input data that can't be read or matched; the two-string constructor appends the
 * file path, so message "Bad value" and path "a.inp" give "Bad value. File: a.inp".
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace BelneLia.SimulationService.Extraction.Input
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    [SuppressMessage("Design", "CA1032:Implement standard exception constructors",
        Justification = "This class has a different constructor with different (double) optional parameters")]
    public class InputFileException : Exception
    {
        public InputFileException()
        {
        }

        public InputFileException(string message) : base(message)
        {
        }

        public InputFileException(string message, string filePath) : base(message + ". File: " + filePath)
        {
        }

        public InputFileException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor used by the runtime when deserializing this Serializable type.
        /// </summary>
        protected InputFileException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
