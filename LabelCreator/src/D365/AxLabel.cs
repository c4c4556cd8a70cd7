using System;
using System.Linq;

namespace LabelCreator.D365
{
    /// <summary>
    /// One label entry of a label file: an id, its text after '=', and an optional description line
    /// below it.
    /// </summary>
    public class AxLabel
    {
        public string LabelId { get; set; } = string.Empty;

        public string Text { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Characters outside this class are not allowed in a label id.
        /// </summary>
        private const string LabelIdPattern = "[^a-zA-Z0-9_]";

        public const char LabelDelimiter = '=';

        public const char LabelNameDelimiter = ':';

        /// <summary>
        /// Descriptions are written back with a leading space before the semicolon, e.g. " ;Used on
        /// the sales form".
        /// </summary>
        public const string LabelDescriptionPrefix = " ;";

        public const char LabelDescriptionSemicolon = ';';

        public const char LabelDescriptionSharp = '#';

        /// <summary>
        /// Set by ParseLabelNoThrow when the id starts with '@'; it is never cleared by a later
        /// parse.
        /// </summary>
        public bool IsAtPrefix { get; set; }

        #region Constructors
        public AxLabel()
        { }

        public AxLabel(string source)
        {
            ParseLabel(source);
        }
        #endregion


        /// <summary>
        /// Parse label
        /// </summary>
        /// <param name="source">Line with label</param>
        public void ParseLabel(string source)
        {
            if (!ParseLabelNoThrow(source))
            {
                throw new WrongLabelException(source);
            }
        }

        /// <summary>
        /// Parse label, return true if all parsed successffuly
        /// </summary>
        /// <param name="source">Line with label</param>
        public bool ParseLabelNoThrow(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return false;
            }

            int indexLabelDelimiter = source.IndexOf(LabelDelimiter);
            // Zero means '=' is the first character, so there is no id at all.
            if (indexLabelDelimiter < 1)
            {
                return false;
            }

            // Skip white spaces before label id
            int index = SkipWhitespace(source, indexLabelDelimiter, 0);
            // A line made only of spaces before '=' has no id.
            if (index >= indexLabelDelimiter)
            {
                return false;
            }

            int iBegLabelId = index;

            // First symbol - letter or '@' prefix
            char c = source[index++];
            if (!char.IsLetter(c))
            {
                if (c != '@')
                {
                    return false;
                }

                IsAtPrefix = true;
            }

            // Rest symbols of label id
            for (; index < indexLabelDelimiter; index++)
            {
                c = source[index];

                // The id ends at the first character outside [a-zA-Z0-9_]; what follows must be
                // spaces up to '='.
                if ((c < 'a' || c > 'z') && (c < 'A' || c > 'Z') && (c < '0' || c > '9') && c != '_')
                {
                    break;
                }
            }

            int iEndLabelId = index;

            // Only white spaces are allowed between label id and delimiter
            index = SkipWhitespace(source, indexLabelDelimiter, index);
            // Rejects ids such as "Ab-c=x", where a non-space, non-id character sits before '='.
            if (index > indexLabelDelimiter || source[index] != LabelDelimiter)
            {
                return false;
            }

            LabelId = source.Substring(iBegLabelId, iEndLabelId - iBegLabelId);
            // Text keeps everything after '=' unchanged, including leading spaces and an empty
            // text.
            Text = source.Substring(indexLabelDelimiter + 1, source.Length - indexLabelDelimiter - 1);

            return true;
        }

        public static bool IsLabelIdAtPrefix(string labelId)
        {
            if(string.IsNullOrEmpty(labelId))
            {
                return false;
            }

            return labelId.Length > 0 && labelId[0] == '@';
        }

        /// <summary>
        /// Parse label description
        /// </summary>
        /// <param name="source">Line from label file with description</param>
        public void ParseDescription(string source)
        {
            if(!ParseDescriptionNoThrow(source))
            {
                throw new WrongLabelDescription(source);
            }
        }

        /// <summary>
        /// Only spaces are skipped, not tabs; the description is the rest of the line after the ';'
        /// or '#' marker.
        /// </summary>
        public bool ParseDescriptionNoThrow(string source)
        {
            // Label description characters ';' and '#' can be only at the beginning of the line

            if (string.IsNullOrEmpty(source))
            {
                return false;
            }

            int indexDescription = 0;

            indexDescription = SkipWhitespace(source, source.Length, indexDescription);

            if (indexDescription >= source.Length || (source[indexDescription] != LabelDescriptionSemicolon && source[indexDescription] != LabelDescriptionSharp))
            {
                return false;
            }

            Description = source.Substring(indexDescription + 1);
            return true;
        }

        /// <summary>
        /// Check labelId
        /// </summary>
        public bool Validate()
        {
            return Validate(false);
        }

        /// <summary>
        /// Check labelId
        /// If noThrows is set then function will return false on error
        /// </summary>
        public bool Validate(bool noThrow)
        {
            if(!IsLabelId(LabelId))
            {
                if(noThrow)
                {
                    return false;
                }

                throw new WrongLabelIdException(LabelId);
            }

            if(string.IsNullOrWhiteSpace(Text))
            {
                if (noThrow)
                {
                    return false;
                }

                throw new EmptyLabelTextException();
            }

            return true;
        }

        /// <summary>
        /// Return string which represent label in format Id=Text(second line)
        /// </summary>
        public string GetLabelLine()
        {
            return LabelId + LabelDelimiter + Text;
        }

        /// <summary>
        /// Return string which represent label description in label file in format ' ; description string'
        /// </summary>
        public string GetlabelDescriptionLine()
        {
            if (string.IsNullOrEmpty(Description))
            {
                return string.Empty;
            }
            return LabelDescriptionPrefix + Description;
        }

        /// <summary>
        /// return true if object has information in Description
        /// </summary>
        /// <returns></returns>
        public bool HasDescription()
        {
            return !string.IsNullOrEmpty(Description);
        }

        /// <summary>
        /// return string which represent label and label description as it must be saved in label file
        /// </summary>
        public string GetLabelString()
        {
            string result = GetLabelLine();
            if (!string.IsNullOrEmpty(Description))
            {
                result = result + Environment.NewLine + GetlabelDescriptionLine();
            }

            return result;
        }

        /// <summary>
        /// One-entry cache shared by all threads; these static pairs are read and written without
        /// any lock.
        /// </summary>
        static string lastLabelString;
        static bool lastIsLabelString;

        /// <summary>
        /// Check if label string is correct label
        /// </summary>
        /// <param name="labelString"></param>
        /// <returns></returns>
        public static bool IsLabelString(string labelString)
        {
            // Optimization - cache value
            if (lastLabelString != labelString)
            {
                lastLabelString = labelString;
                lastIsLabelString = IsLabelStringInternal(labelString);
            }

            return lastIsLabelString;
        }

        /// <summary>
        /// Checks only the part before the first '='; the text after it is not looked at.
        /// </summary>
        static bool IsLabelStringInternal(string labelString)
        {
            if (string.IsNullOrEmpty(labelString))
                return false;

            int indexLabelDelimiter = labelString.IndexOf(LabelDelimiter);
            if (indexLabelDelimiter <= 0)
                return false;

            return IsLabelIdInternal(labelString, indexLabelDelimiter);
        }

        static string lastLabelId;
        static bool lastIsLabelId;

        /// <summary>
        /// Check LabelId is correct part of label
        /// </summary>
        /// <param name="labelId"></param>
        /// <returns></returns>
        public static bool IsLabelId(string labelId)
        {
            // Optimization - cache value
            if (lastLabelId != labelId)
            {
                lastLabelId = labelId;
                lastIsLabelId = IsLabelIdInternal(lastLabelId);
            }

            return lastIsLabelId;
        }

        static bool IsLabelIdInternal(string labelId)
        {
            if (labelId == null)
                return false;

            return IsLabelIdInternal(labelId, labelId.Length);
        }

        /// <summary>
        /// Checks the first labelIdLength characters: optional leading spaces, a letter or '@', id
        /// characters, then only trailing spaces. E.g. " Ab1 " is accepted and "Ab 1" is not.
        /// </summary>
        static bool IsLabelIdInternal(string labelString, int labelIdLength)
        {
            if (labelString == null || labelIdLength <= 0)
                return false;

            int index = 0;

            index = SkipWhitespace(labelString, labelIdLength, index);

            if (index >= labelIdLength)
                return false;

            // fist letter - atfrefix
            char c = labelString[index++];
            if (c != '@' && !char.IsLetter(c))
                return false;

            // Rest letters
            for (; index < labelIdLength; index++)
            {
                c = labelString[index];

                if ((c < 'a' || c > 'z') && (c < 'A' || c > 'Z') && (c < '0' || c > '9') && c != '_')
                {
                    break;
                }
            }

            // Rest must be only whitespaces
            return SkipWhitespace(labelString, labelIdLength, index) == labelIdLength;
        }

        /// <summary>
        /// Skips only the ' ' character and stops at labelIdLength, returning the first index that
        /// is not a space.
        /// </summary>
        static int SkipWhitespace(string labelString, int labelIdLength, int idx)
        {
            for (; idx < labelIdLength && labelString[idx] == ' '; idx++)
            { }
            return idx;
        }

        /// <summary>
        /// Check if string is label description in label files (;... or #... or " ;...")
        /// </summary>
        /// <param name="labelString"></param>
        /// <returns></returns>
        public static bool IsLabelDescription(string labelString)
        {
            if (string.IsNullOrEmpty(labelString))
            {
                return false;
            }

            // Check label description prefix " ;"
            if (labelString.Length >= LabelDescriptionPrefix.Length &&  labelString.Substring(0, LabelDescriptionPrefix.Length).Equals(LabelDescriptionPrefix))
            {
                return true;
            }

            // Workaround. Dynamics bug - semicolon must be after space if there are white spaces at the beginning of string
            string trimStart = labelString.TrimStart();
            if (trimStart.Length == 0)
                return false;

            return trimStart[0] == LabelDescriptionSemicolon || trimStart[0] == LabelDescriptionSharp;
        }

        public static string ParseLabelIdFromName(string labelName)
        {
            if (string.IsNullOrWhiteSpace(labelName))
            {
                return null;
            }

            int indexToken = labelName.IndexOf(LabelNameDelimiter);

            string labelId = null;

            if (indexToken >= 0)
            {
                labelId = labelName.Substring(indexToken + 1, labelName.Length - indexToken - 1);
            }
            else if (labelName[0] == '@')
            {
                labelId = labelName.Substring(1, labelName.Length - 1);
            }
            else
            {
                return null;
            }

            if (!IsLabelId(labelId))
            {
                return null;
            }

            return labelId;
        }

        /// <summary>
        /// Create AxLabel object from string
        /// </summary>
        /// <returns>Created object</returns>
        public static AxLabel CreateFromString(string source)
        {
            var label = new AxLabel();
            if(!label.ParseLabelNoThrow(source))
            {
                return null;
            }

            return label;
        }
    }
}
