/*
 * Decides whether a string matches a wildcard pattern. The pattern is first scanned for '?' and
 * '*' to pick one of four cases, and a length check rejects texts that cannot fit. Each case then
 * compares characters. When a '*' is present, the fixed characters before the first star and after
 * the last star are checked against the ends of the text. The pieces between stars are then found
 * in order by searching the reversed middle from the end of the text towards the start. The
 * three-argument overload lowers both strings for a case-insensitive match and turns any exception
 * into false.
 */
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2026.Helpers
{
    /// <summary>
    /// Matches text against a pattern where '?' stands for one character and '*' for any run,
    /// including an empty one.
    /// </summary>
    public static class WildcardMatch
    {
        /// <summary>
        ///  ワイルドカード（*と?）を使った文字列比較を行います。
        /// </summary>
        /// <param name="text">比較元の文字列です。</param>
        /// <param name="wildcardString">比較対象の文字列です。ワイルドカード（*と?）可</param>
        public static bool EqualsWildcard(this string text, string wildcardString)
        {
            // Only the two cases without '*' assign this. The star cases return false on any
            // failure and otherwise fall through with true.
            bool isCorrect = true;
            // Bit flags: 1 means the pattern holds '?', 2 means it holds '*', so 3 means both.
            byte useWild = 0;
            char[] textString, pattern, reversedTextMiddle, reversedPatternMiddle;
            // Index of the first '*' in the pattern, e.g. 2 for "ab*c".
            int posS = 0;
            // Number of pattern characters after the last '*', e.g. 1 for "ab*c". Together with
            // posS it trims the fixed ends off both the text and the pattern.
            int posE = 0;
            // Start, in the reversed pattern middle, of the run being collected.
            int posSOK = 0;
            // Offset into the reversed text middle where the next search begins. It only grows,
            // which keeps the runs in order and stops them from overlapping.
            int posEOK = 0;
            // Holds each run reversed, listed from the end of the pattern towards its start.
            List<char[]> patternRuns = new List<char[]>();

            // A null on either side is a non-match, checked before any array work.
            if (text == null || wildcardString == null)
            {
                return false;
            }

            textString = text.ToCharArray();
            pattern = wildcardString.ToCharArray();

            // The break counts '?' once, however many there are, so this adds at most 1.
            for (int i = 0; i < pattern.Length; i++)
            {
                if (pattern[i] == '?')
                {
                    useWild += 1;
                    break;
                }
            }


            // The break counts '*' once, so useWild ends as 0, 1, 2 or 3.
            for (int i = 0; i < pattern.Length; i++)
            {
                if (pattern[i] == '*')
                {
                    useWild += 2;
                    break;
                }
            }


            // Without '*' the lengths must match exactly, e.g. "a?c" accepts only three-character
            // text.
            if (useWild == 0 || useWild == 1)
            {
                if (textString.Length != pattern.Length)
                {
                    return false;
                }
            }
            else
            {
                // With '*', the text must be at least as long as the non-star characters, e.g.
                // "a*bc" needs three or more.
                int literalCount = 0;
                for (int i = 0; i < pattern.Length; i++)
                {
                    if (pattern[i] != '*')
                    {
                        literalCount += 1;
                    }
                }

                if (textString.Length < literalCount)
                {
                    return false;
                }
            }
            switch (useWild)
            {
                case 0:
                    // With no wildcards this is plain ordinal string equality.
                    isCorrect = text == wildcardString;

                    break;
                case 1:
                    // The lengths are already equal, so indexing the pattern by text position
                    // stays in range. After a mismatch the loop keeps going, but the result stays
                    // false.
                    for (int i = 0; i < text.Length; i++)
                    {
                        if (textString[i] != pattern[i] && pattern[i] != '?')
                        {
                            isCorrect = false;
                        }
                    }
                    break;
                case 2:
                    // Compares the characters before the first '*' with the start of the text,
                    // recording where the star begins.
                    for (int i = 0; i < pattern.Length; i++)
                    {
                        if (pattern[i] != '*')
                        {
                            // Index i stays inside the text because every character before the
                            // first star is a non-star, and the length check guaranteed at least
                            // that many text characters.
                            if (pattern[i] != textString[i])
                            {
                                return false;
                            }
                        }
                        else
                        {
                            posS = i;
                            break;
                        }
                    }

                    // Compares the characters after the last '*' with the end of the text, walking
                    // backwards.
                    for (int i = 0; i < pattern.Length; i++)
                    {
                        if (pattern[pattern.Length - 1 - i] != '*')
                        {
                            // Because the text holds at least as many characters as the pattern's
                            // non-stars, the checked prefix and suffix never overlap in the text.
                            if (pattern[pattern.Length - 1 - i] != textString[textString.Length - 1 - i])
                            {
                                return false;
                            }
                        }
                        else
                        {
                            posE = i;
                            break;
                        }
                    }

                    // The middle parts between the outer stars are copied reversed, so the segment
                    // search below runs from the end of the text towards the start.
                    reversedTextMiddle = new char[textString.Length - posS - posE];
                    reversedPatternMiddle = new char[pattern.Length - posS - posE];

                    for (int i = 0; i < reversedTextMiddle.Length; i++)
                    {
                        // i = 0 takes the last text character before the suffix, so index 0 is the
                        // middle's right end.
                        reversedTextMiddle[i] = textString[textString.Length - (i + 1) - posE];
                    }
                    for (int i = 0; i < reversedPatternMiddle.Length; i++)
                    {
                        reversedPatternMiddle[i] = pattern[pattern.Length - (i + 1) - posE];
                    }

                    // Splits the reversed middle into the literal runs found between stars; empty
                    // runs from adjacent stars are skipped.
                    for (int i = 0; i < reversedPatternMiddle.Length; i++)
                    {
                        if (reversedPatternMiddle[i] == '*')
                        {
                            // Adjacent stars, as in "**", give a zero-length run, which is not
                            // stored.
                            if (i - posSOK > 0)
                            {
                                char[] _tmp = new char[i - posSOK];
                                for (int j = 0; j < _tmp.Length; j++)
                                {
                                    _tmp[j] = reversedPatternMiddle[posSOK + j];
                                }

                                patternRuns.Add(_tmp);
                            }

                            // The next run starts just after this star. Because the reversed
                            // middle always ends with the first '*', the last run is still
                            // collected.
                            posSOK = i + 1;
                        }
                    }


                    // Each run is searched at increasing offsets, and the next run starts after
                    // the previous match, so runs must appear in order.
                    for (int i = 0; i < patternRuns.Count; i++)
                    {
                        for (int j = 0; j < patternRuns[i].Length; j++)
                        {
                            // Fails once the run's remaining characters cannot fit in the text
                            // that is left. For "ab", posEOK 2 and a middle of length 3 gives 1 >
                            // 0, so it returns false.
                            if (patternRuns[i].Length - 1 - j > reversedTextMiddle.Length - 1 - posEOK)
                            {
                                return false;
                            }

                            // Tracing "b" against "ybx": at posEOK 0, 'y' differs, so the window
                            // moves to 1. There 'b' matches as the run's last character, so posEOK
                            // becomes 2 and the match succeeds.
                            if (patternRuns[i][j] != reversedTextMiddle[posEOK + j])
                            {

                                // On a mismatch the search window moves one character and the run
                                // is retried from its first character.
                                posEOK += 1;
                                // Setting j to -1 lets the loop's increment restart the run at its
                                // first character.
                                j = -1;
                            }
                            else if (j == patternRuns[i].Length - 1)
                            {

                                // Skipping past the matched characters makes the next run search
                                // only to the left of this one in the original text.
                                posEOK += patternRuns[i].Length;
                            }
                        }
                    }

                    break;
                case 3:
                    // Repeats the star-only prefix check, but a '?' accepts any text character.
                    for (int i = 0; i < pattern.Length; i++)
                    {
                        if (pattern[i] != '*')
                        {
                            if (pattern[i] != textString[i] && pattern[i] != '?')
                            {
                                return false;
                            }
                        }
                        else
                        {
                            posS = i;
                            break;
                        }
                    }

                    // Suffix check, walking backwards, with '?' accepted as in the prefix.
                    for (int i = 0; i < pattern.Length; i++)
                    {
                        if (pattern[pattern.Length - 1 - i] != '*')
                        {
                            if (pattern[pattern.Length - 1 - i] != textString[textString.Length - 1 - i] && pattern[pattern.Length - 1 - i] != '?')
                            {
                                return false;
                            }
                        }
                        else
                        {
                            posE = i;
                            break;
                        }
                    }

                    // Same reversal of the middles as in the star-only case.
                    reversedTextMiddle = new char[textString.Length - posS - posE];
                    reversedPatternMiddle = new char[pattern.Length - posS - posE];

                    for (int i = 0; i < reversedTextMiddle.Length; i++)
                    {
                        reversedTextMiddle[i] = textString[textString.Length - (i + 1) - posE];
                    }
                    for (int i = 0; i < reversedPatternMiddle.Length; i++)
                    {
                        reversedPatternMiddle[i] = pattern[pattern.Length - (i + 1) - posE];
                    }

                    // The run split is unchanged, and any '?' stays inside a run as a character to
                    // be matched loosely below.
                    for (int i = 0; i < reversedPatternMiddle.Length; i++)
                    {
                        if (reversedPatternMiddle[i] == '*')
                        {
                            if (i - posSOK > 0)
                            {
                                char[] _tmp = new char[i - posSOK];
                                for (int j = 0; j < _tmp.Length; j++)
                                {
                                    _tmp[j] = reversedPatternMiddle[posSOK + j];
                                }

                                patternRuns.Add(_tmp);
                            }

                            posSOK = i + 1;
                        }
                    }


                    for (int i = 0; i < patternRuns.Count; i++)
                    {
                        for (int j = 0; j < patternRuns[i].Length; j++)
                        {
                            // Same fit check as the star-only case. A run with '?' still needs one
                            // text character for each of its characters.
                            if (patternRuns[i].Length - 1 - j > reversedTextMiddle.Length - 1 - posEOK)
                            {
                                return false;
                            }

                            // Same search as the star-only case, except that '?' in a run matches
                            // any character.
                            if (patternRuns[i][j] != '?' && patternRuns[i][j] != reversedTextMiddle[posEOK + j])
                            {

                                // On a mismatch the window shifts by one, exactly as in the
                                // star-only search.
                                posEOK += 1;
                                j = -1;
                            }
                            else if (j == patternRuns[i].Length - 1)
                            {

                                posEOK += patternRuns[i].Length;
                            }
                        }
                    }
                    break;
            }
            // For the star cases this is reached only after every run was found in order.
            return isCorrect;
        }

        /// <summary>
        ///  ワイルドカード（*と?）を使った文字列比較を行います。
        /// </summary>
        /// <param name="text">比較元の文字列です。</param>
        /// <param name="wildcardString">比較対象の文字列です。ワイルドカード（*と?）可</param>
        /// <param name="ignoreCase">大文字と小文字を区別するかどうかを示す値です</param>
        /// <returns>true:マッチした false:マッチしない</returns>
        public static bool EqualsWildcard(this string text, string wildcardString, bool ignoreCase)
        {
            // Calling ToLower on a null argument throws, and the catch turns that into false, the
            // same result the two-argument overload gives for null.
            try
            {
                if (ignoreCase)
                {
                    // ToLower follows the current culture's casing rules, so the text and the
                    // pattern are lowered alike before the match.
                    return EqualsWildcard(text.ToLower(), wildcardString.ToLower());
                }
                else
                {
                    return EqualsWildcard(text, wildcardString);
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
