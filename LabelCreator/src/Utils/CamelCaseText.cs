/*
 * Keeps both the source text and its ToCamelCase form. A null source throws, while an empty one
 * gives an empty Text.
 */
using System;

namespace LabelCreator.Utils
{
    public class CamelCaseText
    {
        public string Text { get; private set; }
        public string SourceText { get; private set; }

        public CamelCaseText(string sourceText, string pattern, int wordsCount)
        {
            this.SourceText = sourceText ?? throw new ArgumentNullException(nameof(sourceText));
            this.Text = sourceText.ToCamelCase(pattern, wordsCount);
        }

        /// <summary>
        /// A shortcut for callers that need only the converted string and not the source.
        /// </summary>
        public static string GetCamlCaseText(string sourceText, string pattern, int wordsCount)
        {
            return new CamelCaseText(sourceText, pattern, wordsCount).Text;
        }
    }
}
