/*
 * Holds label search options and converts them to and from a string dictionary. PopulateDictionary
 * writes each option under its property name. InitializeFromDictionary reads them back and keeps
 * the current value for any key that is missing and for any flag text that bool.TryParse rejects.
 */
using System.Collections.Generic;

namespace LabelCreator.Utils
{
    public class LabelSearchParameters
    {
        public string Language { get; set; }
        public bool CaseSensitive { get; set; }
        public bool DoNotSearchLabelId { get; set; }
        public bool MatchWholeWord { get; set; }
        public bool UseRegexp { get; set; }

        public void PopulateDictionary(IDictionary<string, string> values)
        {
            // SearchText.SetSearchParameters builds a CultureInfo from this name, so the stored
            // value must be a valid culture name by then.
            values["Language"] = Language;
            // bool.ToString writes "True" or "False", which ParseBool reads back.
            values["CaseSensitive"] = CaseSensitive.ToString();
            values["DoNotSearchLabelId"] = DoNotSearchLabelId.ToString();
            values["MatchWholeWord"] = MatchWholeWord.ToString();
            values["UseRegexp"] = UseRegexp.ToString();
        }

        public void InitializeFromDictionary(IDictionary<string, string> values)
        {
            // Each property's current value is passed as the default, so an absent key leaves it
            // unchanged. A present key holding null sets Language to null.
            Language = GetStringParameterFromDictionary(values, "Language", Language);
            CaseSensitive = GetBoolParameterFromDictionary(values, "CaseSensitive", CaseSensitive);
            DoNotSearchLabelId = GetBoolParameterFromDictionary(values, "DoNotSearchLabelId", DoNotSearchLabelId);
            MatchWholeWord = GetBoolParameterFromDictionary(values, "MatchWholeWord", MatchWholeWord);
            UseRegexp = GetBoolParameterFromDictionary(values, "UseRegexp", UseRegexp);
        }

        private string GetStringParameterFromDictionary(IDictionary<string, string> values, string name, string defaultValue)
        {
            string value;
            if (!values.TryGetValue(name, out value))
                return defaultValue;
            return value;
        }

        private bool GetBoolParameterFromDictionary(IDictionary<string, string> values, string name, bool defaultValue)
        {
            string value;
            if (!values.TryGetValue(name, out value))
                return defaultValue;
            return ParseBool(value, defaultValue);
        }

        private bool ParseBool(string value, bool defaultValue)
        {
            bool result;
            // TryParse ignores case and surrounding whitespace, so "true" and " False " are
            // accepted. Any other text, such as "yes", keeps the default.
            if (bool.TryParse(value, out result))
                return result;
            return defaultValue;
        }
    }
}
