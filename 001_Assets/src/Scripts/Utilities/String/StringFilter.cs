using System;

namespace EVRAFEN.Utilities
{
    /// <summary>
    /// Search-box matching: a query matches a text that holds it, or else that holds its characters in the
    /// same order (case and the query's white space aside). A bulk query lists several queries, split by
    /// commas, semicolons or new lines.
    /// </summary>
    public static class StringFilter
    {
        private static readonly char[] BulkSeparators = { ',', ';', '\n', '\r' };

        public static bool FuzzyMatch(string text, string query)
        {
            return FuzzyMatch(text, query, out _);
        }

        /// <summary>
        /// Whether the text matches the query; matchIndices marks the matched characters of the text.
        /// An empty query matches every text and marks nothing.
        /// </summary>
        public static bool FuzzyMatch(string text, string query, out bool[] matchIndices)
        {
            text ??= string.Empty;
            matchIndices = new bool[text.Length];
            query = query?.Trim() ?? string.Empty;
            if (query.Length == 0)
            {
                return true;
            }

            int start = text.IndexOf(query, StringComparison.OrdinalIgnoreCase);
            if (start >= 0)
            {
                for (int i = start; i < start + query.Length; i++)
                {
                    matchIndices[i] = true;
                }

                return true;
            }

            int q = 0;
            for (int i = 0; i < text.Length && q < query.Length; i++)
            {
                while (q < query.Length && char.IsWhiteSpace(query[q]))
                {
                    q++;
                }

                if (q < query.Length && char.ToUpperInvariant(text[i]) == char.ToUpperInvariant(query[q]))
                {
                    matchIndices[i] = true;
                    q++;
                }
            }

            if (q < query.Length)
            {
                Array.Clear(matchIndices, 0, matchIndices.Length);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Whether the query lists more than one query.
        /// </summary>
        public static bool IsBulkQuery(string query)
        {
            return SplitQueries(query).Length > 1;
        }

        /// <summary>
        /// Whether the text matches one of the queries that the query lists (a single query is a list of one);
        /// matchIndices marks the characters that the matching queries matched.
        /// </summary>
        public static bool FuzzyMatchBulkQueries(string text, string query, out bool[] matchIndices)
        {
            text ??= string.Empty;
            matchIndices = new bool[text.Length];
            bool isMatch = false;
            foreach (string subQuery in SplitQueries(query))
            {
                if (FuzzyMatch(text, subQuery, out bool[] subIndices))
                {
                    isMatch = true;
                    for (int i = 0; i < subIndices.Length; i++)
                    {
                        matchIndices[i] |= subIndices[i];
                    }
                }
            }

            return isMatch;
        }

        private static string[] SplitQueries(string query)
        {
            return (query ?? string.Empty).Split(BulkSeparators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }
    }
}
