/*
 * Computes the edit distance between two strings with a full (sl+1) by (tl+1) dynamic-programming
 * table, where each single-character insertion, deletion or substitution costs one.
 */
using System;

namespace LabelCreator.Utils
{
    public class LevenshteinDistance
    {
        public static int CalcLevenshteinDistance(string s, string t)
        {
            int sl = s?.Length ?? 0;
            int tl = t?.Length ?? 0;
            // A null or empty string counts as empty, so the distance is the other string's
            // length.
            if (sl == 0)
                return tl;
            if (tl == 0)
                return sl;
            var dist = new int[sl + 1, tl + 1];
            int i = 0;
            while (i <= sl)
                dist[i, 0] = i++;
            int j = 0;
            while (j <= tl)
                dist[0, j] = j++;
            for (i = 1; i <= sl; i++)
                for (j = 1; j <= tl; j++)
                {
                    int cost = t[j - 1] == s[i - 1] ? 0 : 1;
                    // Each cell takes the cheapest of a deletion, an insertion, or a match or
                    // substitution. For example, "cat" and "cut" give 1, from one substitution.
                    dist[i, j] = Math.Min(Math.Min(dist[i - 1, j] + 1, dist[i, j - 1] + 1), dist[i - 1, j - 1] + cost);
                }
            return dist[sl, tl];
        }
    }
}
