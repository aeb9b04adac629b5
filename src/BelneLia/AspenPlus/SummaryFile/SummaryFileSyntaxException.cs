using System;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace BelneLia.AspenPlus.SummaryFile
{
    /// <summary>
    /// Messages built with a line number are prefixed "Syntax Error at line N".
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class SummaryFileSyntaxException : Exception
    {
        public SummaryFileSyntaxException() : base() { }
        public SummaryFileSyntaxException(string message) : base(message) { }
        public SummaryFileSyntaxException(string message, Exception innerException) : base(message, innerException) { }
        public SummaryFileSyntaxException(int lineNumber) : base("Syntax Error at line " + lineNumber) { }
        public SummaryFileSyntaxException(int lineNumber, string message) : base("Syntax Error at line " + lineNumber + ": " + message) { }
        public SummaryFileSyntaxException(int lineNumber, string message, Exception innerException) : base("Syntax Error at line " + lineNumber + ": " + message, innerException) { }
        protected SummaryFileSyntaxException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
