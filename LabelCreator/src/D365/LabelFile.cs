using LabelCreator.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace LabelCreator.D365
{
    /// <summary>
    /// In-memory copy of one label file. Label ids are matched without regard to case, and a set of
    /// normalized texts supports duplicate-text checks.
    /// </summary>
    public class LabelFile
    {
        public Dictionary<string, AxLabel> Labels { get; set; } = new Dictionary<string, AxLabel>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds GetTextKey forms of every text that was added; LoadLabels starts it again with
        /// Labels.
        /// </summary>
        private HashSet<string> LabelTextKeys { get; set; } = new HashSet<string>();

        private const int NumberOfRetries = 3;
        private const int DelayOnRetry = 1000;
        public string LabelFilename { get; set; }
        public string LabelName { get; set; }

        /// <summary>
        /// Cached answer for IsLastLabelSerial; set back to null whenever a label is added.
        /// </summary>
        private bool? isLastLabelSerial;
        public bool IsLastLabelSerial => GetIsLastLabelSerial();

        /// <summary>
        /// Highest number seen for each serial prefix, e.g. "ABC12" and "ABC7" give ABC -&gt; 12.
        /// It stays null until first needed.
        /// </summary>
        private Dictionary<string, int> LastLabelIdNum; 

        public string LabelFileId { get; set; }
        public string Language { get; set; }
        public AxModel AxModel { get; set; }

        #region Public methods
        /// <summary>
        /// Load labels from label file
        /// </summary>
        /// <param name="filename">Label file name</param>
        public void LoadLabels(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentNullException(nameof(filename));
            }

            LabelFilename = filename;

            if (!File.Exists(LabelFilename))
            {
                throw new FileNotFoundException(LabelFilename);
            }

            // Use isolated IO to read label file.
            for (int i = NumberOfRetries; i >= 0; i--)
            {
                try
                {
                    // Retry logic
                    var f = new FileInfo(LabelFilename);
                    using (FileStream readFs = f.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        LoadLabels(readFs);
                    }
                }
                catch (WrongLabelFormatException e)
                {
                    throw new WrongLabelFileFormatException(filename, e.LineIndex, e.Line);
                }
                catch (IOException) when (i > 0)
                {
                    Thread.Sleep(DelayOnRetry / i);
                    continue;
                }

                break;
            }
        }

        /// <summary>
        /// Load labels (replace labels in AxLabel labels)
        /// </summary>
        /// <param name="stream">Stream to read from labels(can be file stream or memory stream)</param>
        public void LoadLabels(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            Labels = new Dictionary<string, AxLabel>(StringComparer.OrdinalIgnoreCase);
            LabelTextKeys.Clear();
            LastLabelIdNum = null;
            using (var streamReader = new StreamReader(stream))
            {
                ReadLabels(streamReader);
            }
        }

        /// <summary>
        /// Read labels and their descriptions from text of label files and save it in Labelsobject field
        /// </summary>
        /// <param name="streamReader"></param>
        private void ReadLabels(StreamReader streamReader)
        {
            AxLabel lastLabel = null;

            int currentLine = 1;

            while (!streamReader.EndOfStream)
            {
                string labelLine = streamReader.ReadLine();

                var labelFromLine = AxLabel.CreateFromString(labelLine);

                if (labelFromLine != null)
                {
                    // Parsed label line
                    lastLabel = labelFromLine;

                    AddLabelInternal(lastLabel);
                }
                else if (lastLabel != null && lastLabel.ParseDescriptionNoThrow(labelLine))
                {
                    // Parsed description for the last label
                    lastLabel = null;
                }
                else
                {
                    throw new WrongLabelFormatException(currentLine, labelLine);
                }

                currentLine++;
            }
        }

        /// <summary>
        /// Add new label if its label id does not exist yet.
        /// </summary>
        /// <param name="label">Label to add</param>
        private void AddLabelInternal(AxLabel label)
        {
            // Duplicate ids are silently ignored: the first label read or added wins.
            if (Labels.ContainsKey(label.LabelId))
            {
                return;
            }

            Labels.Add(label.LabelId, label);
            isLastLabelSerial = null;

            var labelTextKey = GetTextKey(label.Text);
            // Adds label text to the hash table if does not exist

            if(!LabelTextKeys.Contains(labelTextKey))
            {
                LabelTextKeys.Add(labelTextKey);
            }

            // Reset seial label ids, if only load / import labels in to collection
            if (LastLabelIdNum == null)
            {
                ParseSerialLabelIds();
                return;
            }

            ParseSerialLabelId(label.LabelId);
        }

        /// <summary>
        /// Removes unnecessary spaces in the label text and convert it to uppercase to capture unique labels
        /// </summary>
        private string GetTextKey(string text)
        {
            return text.Replace(" ", string.Empty).ToUpper();
        }

        /// <summary>
        /// Checks that label text exists in the file
        /// </summary>
        /// <param name="labelText">Text of label file</param>
        /// <returns>Returns true if the label text exists</returns>
        public bool IsLabelTextExist(string labelText)
        {
           return LabelTextKeys.Contains(GetTextKey(labelText));
        }

        /// <summary>
        /// Checks that the label id exists in the file
        /// </summary>
        public bool IsLabelIdExist(string labelId)
        {           
            return Labels.ContainsKey(labelId);
        }

        /// <summary>
        /// Find label by label id
        /// </summary>
        public AxLabel FindLabel(string labelId)
        {
            return Labels.GetValueOrDefault(labelId);
        }

        /// <summary>
        /// ValidateLabel
        /// </summary>
        public bool ValidateLabel(AxLabel label)
        {
            return label.Validate(true);
        }

        /// <summary>
        /// Add label to file
        /// </summary>
        public void AddLabel(string labelId, string labelText)
        {
            AddLabel(labelId, labelText, null);
        }

        /// <summary>
        /// Add label to file
        /// </summary>
        public void AddLabel(string labelId, string labelText, string description)
        {
            AddLabel(new AxLabel
            {
                LabelId = labelId,
                Text = labelText,
                Description = description
            });
        }

        /// <summary>
        /// Add label to file
        /// </summary>
        public void AddLabel(AxLabel label)
        {
            // An id already in the file is left as it is, in memory and on disk.
            if (!ValidateLabel(label) || IsLabelIdExist(label.LabelId))
            {
                return;
            }
            AddLabelInternal(label);

            if(!string.IsNullOrEmpty(LabelFilename))
            {
                AddLabelToLabelFile(label);
            }
        }

        /// <summary>
        /// If found, the stored object is edited in place and keyed again under its new LabelId,
        /// replacing any other label with that id, and the whole file is rewritten.
        /// </summary>
        public void UpdateLabel(string origLabelId, AxLabel label)
        {            
            if (Labels.TryGetValue(origLabelId, out AxLabel originalLabel))
            {
                // Update label and rewrite label file
                originalLabel.LabelId = label.LabelId;
                originalLabel.Text = label.Text;
                originalLabel.Description = label.Description;
                Labels.Remove(origLabelId);
                Labels.Remove(label.LabelId);
                AddLabelInternal(originalLabel);
                if (!String.IsNullOrEmpty(LabelFilename))
                {
                    SaveAllLabelsToLabelFile();
                }
            }
            else
            {
                AddLabelInternal(label);
                if(!string.IsNullOrEmpty(LabelFilename))
                {
                    AddLabelToLabelFile(label);
                }
            }
        }

        /// <summary>
        /// Save all label do label file
        /// </summary>
        public void SaveAllLabelsToLabelFile()
        {
            if(string.IsNullOrEmpty(LabelFilename))
            {
                throw new LabelFileWasNotSpecifiedException();
            }
            // Overwrites the file in the dictionary's enumeration order, with one label line, plus
            // an optional description line, per entry.
            using (StreamWriter streamWriter = new StreamWriter(LabelFilename, false))
            {
                foreach (var label in Labels.Values)
                {
                    streamWriter.WriteLine(label.GetLabelString());
                }
            }
        }

        /// <summary>
        /// Add current label string to label file
        /// </summary>
        private void AddLabelToLabelFile(AxLabel label)
        {
            if (label == null)
            {
                throw new ArgumentNullException(nameof(label));
            }

            if (string.IsNullOrEmpty(LabelFilename))
            {
                throw new LabelFileWasNotSpecifiedException();
            }

            bool fileEndsOnNewLine;
            // Add label string to file
            if (File.Exists(LabelFilename))
            {
                fileEndsOnNewLine = IsFileEndsOnNewLine();

            }
            else
            {
                File.Create(LabelFilename).Close();
                fileEndsOnNewLine = true;
            }

            // Adds a newline first when the file lacks one at the end, so the new label always
            // starts on its own line.
            File.AppendAllText(LabelFilename, (fileEndsOnNewLine ? label.GetLabelString() : Environment.NewLine + label.GetLabelString()) + Environment.NewLine);

        }

        /// <summary>
        /// True when the last byte is a line feed, which ends both "\n" and "\r\n" lines. On an
        /// IOException it waits 1 s and tries up to 3 times, then returns false.
        /// </summary>
        private bool IsFileEndsOnNewLine()
        {
            if (new FileInfo(LabelFilename).Length == 0)
            {
                return true;
            }

            for (int i = 1; i <= NumberOfRetries; i++)
            {
                try
                {
                    // Retry logic
                    using (var fileStream = File.Open(LabelFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        fileStream.Position = fileStream.Length - 1;

                        if (Convert.ToChar(fileStream.ReadByte()) == '\n')
                        {
                            return true;
                        }
                    }
                }
                catch (IOException) when (i <= NumberOfRetries)
                {
                    Thread.Sleep(DelayOnRetry);
                    continue;
                }

                break;
            }

            return false;
        }

        /// <summary>
        /// Returns 0 when no id with this prefix has a number, so the next id can use last + 1.
        /// </summary>
        public int GetLastLabelIdNum(string prefix)
        {
            if (LastLabelIdNum == null)
            {
                ParseSerialLabelIds();
            }
            if (!LastLabelIdNum.TryGetValue(prefix, out int lastIndex))
            {
                lastIndex = 0;
            }
            return lastIndex;
        }

        private void ParseSerialLabelIds()
        {
            LastLabelIdNum = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var labelId in Labels.Keys)
            {
                ParseSerialLabelId(labelId);
            }
        }

        private void ParseSerialLabelId(string labelId)
        {
            var labelPrefixId = SerialLabelPrefixId.ParseFromString(labelId);
            if (labelPrefixId == null)
            {
                return;
            }

            // Keeps the larger number per prefix; prefixes are compared without regard to case.
            if (LastLabelIdNum.TryGetValue(labelPrefixId.Prefix, out int lastIndex) && labelPrefixId.Index < lastIndex)
            {
                return;
            }

            LastLabelIdNum[labelPrefixId.Prefix] = labelPrefixId.Index;
        }

        /// <summary>
        /// True only when the last id in dictionary order parses as prefix plus number and its
        /// prefix equals LabelFileId, ignoring case.
        /// </summary>
        private bool GetIsLastLabelSerial()
        {
            if (!isLastLabelSerial.HasValue)
            {
                isLastLabelSerial = SerialLabelPrefixIdParser.IsLabelIdSerial(Labels.Any() ? Labels.Values.LastOrDefault()?.LabelId : string.Empty, LabelFileId);
            }

            return isLastLabelSerial.Value;
        }

        #endregion
    }

    /// <summary>
    /// Prefix and number taken from an id such as "ABC12", giving Prefix "ABC" and Index 12.
    /// </summary>
    public class SerialLabelPrefixId
    {
        public string Prefix { get; private set; }
        public int Index { get; private set; }

        public static SerialLabelPrefixId ParseFromString(string labelId)
        {
            var idParser = SerialLabelPrefixIdParser.ParseLabelId(labelId);
            if (!idParser.IsValidLabel)
            {
                return null;
            }

            return new SerialLabelPrefixId { Prefix = idParser.Prefix, Index = idParser.Index };
        }
    }

    /// <summary>
    /// Splits an id into leading letters and trailing digits, with an optional '@' first.
    /// </summary>
    public class SerialLabelPrefixIdParser
    {
        public const int EmptyIndex = -1;

        public int ParseCharIndex { get; private set; }
        public string Prefix { get; private set; }
        public string IndexString { get; private set; }
        public int Index { get; private set; }
        public string LabelId { get; set; }
        public bool IsValidLabel { get; private set; }
        public bool IsAtPrefix { get; private set; }

        void Reset()
        {
            Prefix = string.Empty;
            IndexString = string.Empty;
            ParseCharIndex = 0;
            IsValidLabel = false;
            Index = EmptyIndex;
            IsAtPrefix = false;
        }

        /// <summary>
        /// Letters after a digit, or any other character, make the id invalid. "AB12" is valid;
        /// "AB12C", "12" and "AB" are not. Numbers too large for int fail TryParse.
        /// </summary>
        public bool Parse()
        {
            Reset();

            if (string.IsNullOrEmpty(LabelId))
            {
                return false;
            }

            bool isPrefix = true;
            StringBuilder prefixBuilder = new StringBuilder(3);
            StringBuilder indexBuilder = new StringBuilder(5);

            foreach (var c in LabelId)
            {
                if (char.IsLetter(c))
                {
                    if (isPrefix)
                    {
                        prefixBuilder.Append(c);
                    }
                    else
                    {
                        SetBuilders(prefixBuilder, indexBuilder);
                        return false;
                    }
                }
                else if (char.IsDigit(c))
                {
                    if (isPrefix)
                    {
                        isPrefix = false;
                    }

                    indexBuilder.Append(c);
                }
                else if(c == '@' && ParseCharIndex == 0)
                {
                    IsAtPrefix = true;
                }
                else
                {
                    SetBuilders(prefixBuilder, indexBuilder);
                    return false;
                }

                ParseCharIndex++;
            }

            SetBuilders(prefixBuilder, indexBuilder);

            var resultIndex = EmptyIndex;

            IsValidLabel = !string.IsNullOrEmpty(Prefix) && !string.IsNullOrEmpty(IndexString) &&
                           int.TryParse(IndexString, out resultIndex) && resultIndex >= 0;

            Index = resultIndex;

            return IsValidLabel;
        }

        void SetBuilders(StringBuilder prefixBuilder, StringBuilder indexBuilder)
        {
            Prefix = prefixBuilder.ToString();
            IndexString = indexBuilder.ToString();
        }

        public static SerialLabelPrefixIdParser ParseLabelId(string labelId)
        {
            var idParser = new SerialLabelPrefixIdParser { LabelId = labelId };

            idParser.Parse();

            return idParser;
        }

        /// <summary>
        /// Returns false when either argument is null or empty.
        /// </summary>
        public static bool IsLabelIdSerial(string labelId, string prefix)
        {
            if(string.IsNullOrEmpty(labelId) || string.IsNullOrEmpty(prefix))
            {
                return false;
            }

            var idParser = ParseLabelId(labelId);
            return idParser.IsValidLabel && String.Equals(idParser.Prefix, prefix, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
