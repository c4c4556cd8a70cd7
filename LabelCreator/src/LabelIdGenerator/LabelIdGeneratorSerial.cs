/*
 * Builds a serial label id as "@" followed by the `LabelPrefix` parameter and the `CurrentIndex`
 * parameter plus one.
 */
using System.Collections.Generic;
using LabelCreator.Utils;

namespace LabelCreator.LabelIdGenerator
{
    [LabelIdGeneratorParameter("LabelIdGeneratorSerial")]
    public class LabelIdGeneratorSerial : ILabelIdGenerator, ILocalizedLabel
    {
        public const int CurrentIndex = 0;

        public string GenerateLabelId(IDictionary<string, object> parameters)
        {
            if (parameters == null)
                return string.Empty;

            // For example, prefix "Foo" with index 4 gives "@Foo5", and with both keys missing the
            // result is "@1".
            return $"@{GetLabelPrefix(parameters)}{GetCurrentIndex(parameters) + 1}";

        }

        private string GetLabelPrefix(IDictionary<string, object> parameters)
        {
            return DictionaryUtils.GetStringValueOrEmpty(parameters, "LabelPrefix");
        }

        private int GetCurrentIndex(IDictionary<string, object> parameters)
        {
            return DictionaryUtils.GetIntValueOrZero(parameters, "CurrentIndex");
        }

        public string LabelText { get; } = "Serial";
        public string HelpText { get; } = "Generate serial label Id";
    }
}
