using System.Collections.Generic;
using System.Linq;

namespace LabelCreator.Utils
{
    /// <summary>
    /// Whole-word search. The level is the smallest sum of Levenshtein distances between the
    /// search words and a run of as many consecutive words of the text: 0 is an exact match, and
    /// a level above the number of search words is no match (-1).
    /// </summary>
    internal class SearchTextWords : ISearchText
    {
        private bool caseSensitive;
        private string[] searchWords;

        public int Search(string text)
        {
            if (this.searchWords.Length == 0)
            {
                return -1;
            }

            string[] words = this.GetWords(text);
            int best = -1;
            for (int start = 0; start + this.searchWords.Length <= words.Length; start++)
            {
                int level = 0;
                for (int i = 0; i < this.searchWords.Length; i++)
                {
                    level += LevenshteinDistance.CalcLevenshteinDistance(this.searchWords[i], words[start + i]);
                }

                if (best < 0 || level < best)
                {
                    best = level;
                }
            }

            return best > this.searchWords.Length ? -1 : best;
        }

        public void SetSearchParameters(LabelSearchParameters parameters, string searchString)
        {
            this.caseSensitive = parameters.CaseSensitive;
            this.searchWords = this.GetWords(searchString);
        }

        private string[] GetWords(string text)
        {
            IEnumerable<string> words = new WordsParser(text).GetAllWords().Select(n => text.Substring(n.Start, n.End - n.Start + 1));
            return (this.caseSensitive ? words : words.Select(n => n.ToLowerInvariant())).ToArray();
        }
    }
}
