/*
 * Two ISearchText implementations that return 0 when a label text matches and -1 otherwise.
 * SearchText does a culture-aware substring search, and SearchTextRegex does a regular-expression
 * match. SetSearchParameters must run before Search, because both leave their fields unset until
 * then.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace LabelCreator.Utils
{
    internal class SearchText : ISearchText
    {
        private CompareInfo compareInfo;
        private CompareOptions compareOptions;
        private string searchString;

        internal SearchText()
        {
        }

        public int Search(string text)
        {
            // IndexOf applies the culture's comparison rules, so with IgnoreCase the matching
            // follows that language's casing.
            if (this.compareInfo.IndexOf(text, this.searchString, this.compareOptions) < 0)
                return -1;
            return 0;
        }

        public void SetSearchParameters(LabelSearchParameters parameters, string searchString)
        {
            this.searchString = searchString;
            // A null or unknown Language throws here, from the CultureInfo constructor.
            this.compareInfo = (new CultureInfo(parameters.Language)).CompareInfo;
            this.compareOptions = parameters.CaseSensitive ? CompareOptions.None : CompareOptions.IgnoreCase;
        }
    }

    internal class SearchTextRegex : ISearchText
    {
        private Regex regex;

        internal SearchTextRegex()
        {
        }

        public int Search(string text)
        {
            if (!this.regex.IsMatch(text))
                return -1;
            return 0;
        }

        public void SetSearchParameters(LabelSearchParameters parameters, string searchString)
        {
            var regexOptions = RegexOptions.Compiled;
            if (!parameters.CaseSensitive)
                regexOptions |= RegexOptions.IgnoreCase;
            // With the one-second timeout, a match that runs too long throws
            // RegexMatchTimeoutException from Search. An invalid pattern throws ArgumentException
            // here.
            this.regex = new Regex(searchString, regexOptions, TimeSpan.FromSeconds(1));
        }
    }
}
