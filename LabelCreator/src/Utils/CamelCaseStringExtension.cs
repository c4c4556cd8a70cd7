/*
 * Builds one PascalCase-style token from free text. Characters that match the pattern become
 * spaces, the text is split into words, and each kept word gets an upper-case first letter and a
 * lower-case rest.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace LabelCreator.Utils
{
    public static class CamelCaseStringExtension
    {
        private const string DefaultPattern = @"[^a-zA-Z0-9 ]";
        public static string ToCamelCase(this string text, string pattern, int wordsCount)
        {
            if (String.IsNullOrEmpty(text)) return String.Empty;
            string result = String.Empty;
            var regex = new Regex(pattern ?? DefaultPattern);
            var words = regex.Replace(text, " ").Split(' ').Where(s => !String.IsNullOrEmpty(s));
            // A wordsCount of zero or less keeps every word. For example, "hello, big world" with
            // the default pattern and wordsCount 2 gives "HelloBig".
            foreach (string word in words.Take((wordsCount > 0) ? wordsCount : Int32.MaxValue))
                result += Char.ToUpper(word.First()) + word.Substring(1).ToLower();
            return result;
        }
    }
}
