using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LabelCreator.Utils
{
    /// <summary>
    /// Replacement table read from text files: ReplaceChars replaces every occurrence of a key,
    /// ReplaceWords replaces whole words ignoring case. An ignored word is replaced by nothing.
    /// </summary>
    public class TextReplaceTable
    {
        private readonly Dictionary<string, string> table = new Dictionary<string, string>();
        private readonly Dictionary<string, string> words = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Loads lines "key value"; lines without a value are skipped.
        /// </summary>
        public void LoadFromFile(string fileName)
        {
            foreach (string line in ReadLines(fileName))
            {
                KeyValueLineParser parser = KeyValueLineParser.ParseLine(line);
                if (parser.IsValid)
                {
                    this.Add(parser.Key, parser.Value);
                }
            }
        }

        /// <summary>
        /// Loads one word a line; each word is removed from the text.
        /// </summary>
        public void LoadIgnoredFromFile(string fileName)
        {
            foreach (string line in ReadLines(fileName))
            {
                string word = line.Trim();
                if (word.Length > 0)
                {
                    this.Add(word, string.Empty);
                }
            }
        }

        public void Clear()
        {
            this.table.Clear();
            this.words.Clear();
        }

        public string ReplaceChars(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            foreach (KeyValuePair<string, string> item in this.table)
            {
                text = text.Replace(item.Key, item.Value);
            }

            return text;
        }

        public string ReplaceWords(string text)
        {
            if (string.IsNullOrEmpty(text) || this.words.Count == 0)
            {
                return text;
            }

            StringBuilder result = new StringBuilder();
            int position = 0;
            foreach (WordStartEnd word in new WordsParser(text).GetAllWords())
            {
                string value;
                if (this.words.TryGetValue(text.Substring(word.Start, word.End - word.Start + 1), out value))
                {
                    result.Append(text, position, word.Start - position);
                    result.Append(value);
                    position = word.End + 1;
                }
            }

            result.Append(text, position, text.Length - position);
            return result.ToString();
        }

        private void Add(string key, string value)
        {
            this.table[key] = value;
            this.words[key] = value;
        }

        /// <summary>
        /// A relative name is taken from the folder that holds this library (its CodeBase, which a
        /// shadow copy does not move); a missing file throws FileNotFoundException.
        /// </summary>
        private static string[] ReadLines(string fileName)
        {
            string path = Path.Combine(Path.GetDirectoryName(new Uri(typeof(TextReplaceTable).Assembly.CodeBase).LocalPath), fileName);
            return File.ReadAllLines(path);
        }
    }
}
