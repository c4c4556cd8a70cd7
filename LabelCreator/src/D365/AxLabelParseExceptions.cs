using System;
using System.IO;

namespace LabelCreator.D365
{
    /// <summary>
    /// Thrown while parsing a stream; the line index counts from 1.
    /// </summary>
    [Serializable]
    public class WrongLabelFormatException : Exception
    {
        /// <summary>
        /// Exception to process when parsing the label
        /// </summary>
        /// <param name="lineIndex">Line number</param>
        /// <param name="line">Current line of text</param>
        public WrongLabelFormatException(int lineIndex, string line)
            : base($"Wrong label format at line {lineIndex} '{line}'")
        {
            this.LineIndex = lineIndex;
            this.Line = line;
        }

        public int LineIndex { get; protected set; }
        public string Line { get; protected set; }

        /// <summary>
        /// Lets subclasses build their own message and then set LineIndex and Line themselves.
        /// </summary>
        protected WrongLabelFormatException(string message)
            : base(message)
        { }
    }

    /// <summary>
    /// Adds the file name to the error; the message shows only the file's short name, while
    /// FileName keeps the full path passed in.
    /// </summary>
    [Serializable]
    public class WrongLabelFileFormatException : WrongLabelFormatException
    {
        /// <summary>
        /// Exception to process when parsing the label file
        /// </summary>
        /// <param name="filename">Label file name</param>
        /// <param name="lineIndex">Line number</param>
        /// <param name="line">Current line of text</param>
        public WrongLabelFileFormatException(string filename, int lineIndex, string line) :
            base($"File '{Path.GetFileName(filename)}': wrong label format at line {lineIndex} '{line}'")
        {
            FileName = filename;
            LineIndex = lineIndex;
            Line = line;
        }

        public string FileName { get; protected set; }
    }

    /// <summary>
    /// Thrown when saving or appending with no LabelFilename set.
    /// </summary>
    [Serializable]
    public class LabelFileWasNotSpecifiedException : Exception
    {
        public LabelFileWasNotSpecifiedException()
            : base("Label file name was not specified")
        { }
    }
}
