/*
 * Builds a label id by passing the `Text`, `LabelIdPattern` and `WordsCount` parameters to
 * `CamelCaseText.GetCamlCaseText`. Missing keys become an empty string or zero.
 */
using System.Collections.Generic;
using LabelCreator.Utils;

namespace LabelCreator.LabelIdGenerator
{
    [LabelIdGeneratorParameter("LabelIdGeneratorFromText")]
    public class LabelIdGeneratorFromText : ILabelIdGenerator, ILocalizedLabel
    {
        public string GenerateLabelId(IDictionary<string, object> parameters)
        {
            if (parameters == null)
                return string.Empty;

            return CamelCaseText.GetCamlCaseText(
                DictionaryUtils.GetStringValueOrEmpty(parameters, "Text"),
                DictionaryUtils.GetStringValueOrEmpty(parameters, "LabelIdPattern"),
                DictionaryUtils.GetIntValueOrZero(parameters, "WordsCount"));
        }

        public string LabelText { get; } = "Camel case";
        public string HelpText { get; } = "Generate camel case label Id";
    }
}
