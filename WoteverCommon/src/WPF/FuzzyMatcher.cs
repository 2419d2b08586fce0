namespace WoteverCommon.WPF
{
    /// <summary>
    /// Matches a pattern whose characters all appear in order in the text, case-insensitively
    /// ("fh" matches "Forza Horizon"). The score rewards consecutive matches and matches at the start
    /// of a word, and lowers for unmatched leading and other letters.
    /// </summary>
    public static class FuzzyMatcher
    {
        public static bool FuzzyMatch(string text, string pattern, out int score)
        {
            score = 0;
            if (text == null || pattern == null)
                return false;
            int p = 0, lead = -1;
            bool previousMatched = false;
            for (int i = 0; i < text.Length; i++)
            {
                if (p < pattern.Length && char.ToLowerInvariant(text[i]) == char.ToLowerInvariant(pattern[p]))
                {
                    if (lead < 0) lead = i;
                    score += 1;
                    if (previousMatched) score += 5;
                    if (i == 0 || !char.IsLetterOrDigit(text[i - 1]) || (char.IsUpper(text[i]) && char.IsLower(text[i - 1]))) score += 10;
                    p++;
                    previousMatched = true;
                }
                else
                {
                    score -= 1;
                    previousMatched = false;
                }
            }

            if (lead > 0) score -= 3 * System.Math.Min(lead, 3);
            return p == pattern.Length;
        }
    }
}
