/*
 * Splits one line into a key, which is the first run of non-delimiter characters, and a value,
 * which is everything after it with every delimiter removed. ParseLine creates the parser and
 * parses in a single step, so parsing always uses the default space delimiter. IsValid is true
 * only when both parts are non-empty.
 */
using System;
using System.Linq;
using System.Text;

namespace LabelCreator.Utils
{
    public class KeyValueLineParser
    {
        public const char DefaultDelimiter = ' ';

        public string Key { get; private set; }
        public string Value { get; private set; }

        public bool IsValid { get { return !String.IsNullOrEmpty(Key) && !String.IsNullOrEmpty(Value); } }

        /// <summary>
        /// For example, "  key some value" gives Key "key" and Value "somevalue". A line with
        /// nothing after the key gives an empty Value, so IsValid is false.
        /// </summary>
        private void parse(string line)
        {
            Key = String.Empty;
            Value = String.Empty;
            if (String.IsNullOrEmpty(line))
                return;
            bool isValue = false;
            bool copying = false;
            var keyBuilder = new StringBuilder();
            var valueBuilder = new StringBuilder();
            foreach (char c in line)
            {
                if (c == Delimiter)
                {
                    if (copying && !isValue)
                    {
                        copying = false;
                        isValue = true;
                    }
                    continue;
                }
                if (!copying && !isValue)
                    copying = true;
                if (copying)
                    keyBuilder.Append(c);
                if (isValue)
                    valueBuilder.Append(c);
            }
            Key = keyBuilder.ToString();
            Value = valueBuilder.ToString();
        }

        public static KeyValueLineParser ParseLine(string line)
        {
            var parser = new KeyValueLineParser();
            parser.parse(line);
            return parser;
        }

        /// <summary>
        /// parse reads this on every character, but changing it after ParseLine does not parse the
        /// line again.
        /// </summary>
        public char Delimiter { get; set; } = DefaultDelimiter;
    }
}
