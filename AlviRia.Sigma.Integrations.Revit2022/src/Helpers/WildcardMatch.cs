/*
 * Implements wildcard string matching as string extension methods, where '?' stands for exactly
 * one character and '*' for any run of characters. The pattern is first classified by which
 * wildcards it contains. Without '*', the text must have the same length and is compared position
 * by position. With '*', the literal prefix before the first '*' and the suffix after the last '*'
 * are checked directly. The pieces between stars are then searched for, in order, in the remaining
 * middle of the text, which is processed reversed. The three-argument overload lowercases both
 * strings first and turns any exception into a false result.
 */
using System;
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2022.Helpers
{
    public static class WildcardMatch
    {
        public static bool EqualsWildcard(this string text,
            string wildcardString)
        {
            bool isMatching = true;
            // Bit flags: 1 when the pattern contains any '?' and 2 when it contains any '*'. The
            // value is therefore 0 for neither, 1 for only '?', 2 for only '*' and 3 for both.
            byte wildCardType = 0;

            char[] tempText;
            char[] tempWildcardString;

            int fragmentStart = 0;
            int frontIndex = 0;
            int backIndex = 0;
            int fragmentIndex = 0;

            List<char[]> fragments = new List<char[]>();

            // A null text or null pattern never matches.
            if (text == null || wildcardString == null)
            {
                return false;
            }

            tempText = text.ToCharArray();
            tempWildcardString = wildcardString.ToCharArray();

            for (int i = 0; i < tempWildcardString.Length; i++)
            {
                if (tempWildcardString[i] == '?')
                {
                    wildCardType += 1;
                    break;
                }
            }

            for (int i = 0; i < tempWildcardString.Length; i++)
            {
                if (tempWildcardString[i] == '*')
                {
                    wildCardType += 2;
                    break;
                }
            }


            // Without '*', a match needs equal lengths, so "a?c" fails against "abcd".
            if ((wildCardType == 0 || wildCardType == 1) && tempText.Length != tempWildcardString.Length)
            {
                return false;
            }

            switch (wildCardType)
            {
                case 0:
                    isMatching = text == wildcardString;

                    break;
                case 1:
                    // Each position must be equal or '?', so "a?c" matches "abc". A mismatch only
                    // clears the flag, and the loop still runs to the end.
                    for (int i = 0; i < text.Length; i++)
                    {
                        if (tempText[i] != tempWildcardString[i] && tempWildcardString[i] != '?')
                            isMatching = false;
                    }

                    break;
                case 2:
                    // Literal prefix: the pattern characters before the first '*' must equal the
                    // text's characters, and frontIndex ends as the prefix length.
                    for (int i = 0; i < tempWildcardString.Length; i++)
                    {
                        if (tempWildcardString[i] != '*')
                        {
                            if (i >= tempText.Length || tempWildcardString[i] != tempText[i])
                            {
                                return false;
                            }
                        }
                        else
                        {
                            frontIndex = i;
                            break;
                        }
                    }

                    // Literal suffix, compared from the end; backIndex ends as the number of
                    // characters after the last '*'. A pattern of just "*" gives 0 and 0 and
                    // matches any text.
                    for (int i = 0; i < tempWildcardString.Length; i++)
                    {
                        if (tempWildcardString[tempWildcardString.Length - 1 - i] != '*')
                        {
                            if (tempWildcardString[tempWildcardString.Length - 1 - i] !=
                                tempText[tempText.Length - 1 - i])
                            {
                                return false;
                            }
                        }
                        else
                        {
                            backIndex = i;
                            break;
                        }
                    }

                    // The text must be long enough to hold both the prefix and the suffix without
                    // overlapping.
                    if (tempText.Length < frontIndex + backIndex)
                    {
                        return false;
                    }

                    // Both middles are copied in reverse. For the text, this is the part between
                    // prefix and suffix; for the pattern, it runs from the last '*' back to the
                    // first, so the copy begins and ends with '*'.
                    char[] reverseText = new char[tempText.Length - frontIndex - backIndex];
                    char[] reverseFiltertext = new char[tempWildcardString.Length - frontIndex - backIndex];

                    for (int i = 0; i < reverseText.Length; i++)
                    {
                        reverseText[i] = tempText[tempText.Length - (i + 1) - backIndex];
                    }

                    for (int i = 0; i < reverseFiltertext.Length; i++)
                    {
                        reverseFiltertext[i] = tempWildcardString[tempWildcardString.Length - (i + 1) - backIndex];
                    }

                    // Splits the reversed pattern middle at each '*', keeping only non-empty
                    // pieces; adjacent stars produce no fragment.
                    for (int i = 0; i < reverseFiltertext.Length; i++)
                    {
                        if (reverseFiltertext[i] == '*')
                        {
                            if (i - fragmentStart > 0)
                            {
                                char[] fragment = new char[i - fragmentStart];

                                for (int ii = 0; ii < fragment.Length; ii++)
                                {
                                    fragment[ii] = reverseFiltertext[ii + fragmentStart];
                                }

                                fragments.Add(fragment);
                            }

                            fragmentStart = i + 1;
                        }
                    }


                    // Greedy search: each fragment is tried at fragmentIndex. On a mismatch,
                    // fragmentIndex moves one step and the fragment restarts (ii = -1 becomes 0);
                    // a full match moves fragmentIndex past it, so later fragments search further
                    // on. Worked example: "abXcdYef" against "ab*cd*ef" gives prefix 2, suffix 2,
                    // reversed middle "YdcX" and fragment "dc", which is found at index 1, so the
                    // result is true.
                    for (int i = 0; i < fragments.Count; i++)
                    {
                        for (int ii = 0; ii < fragments[i].Length; ii++)
                        {
                            // Checked at each fragment start, this fails once the fragment would
                            // run past the end of the reversed middle text.
                            if (fragments[i].Length - 1 - ii > reverseText.Length - 1 - fragmentIndex)
                            {
                                return false;
                            }

                            if (fragments[i][ii] != reverseText[fragmentIndex + ii])
                            {
                                fragmentIndex += 1;
                                ii = -1;
                            }
                            else
                            {
                                if (ii == fragments[i].Length - 1)
                                {
                                    fragmentIndex += fragments[i].Length;
                                }
                            }
                        }
                    }

                    break;
                case 3:
                    // Same steps as case 2, except that a '?' in the prefix, the suffix or a
                    // fragment accepts any character.
                    for (int i = 0; i < tempWildcardString.Length; i++)
                    {
                        if (tempWildcardString[i] != '*')
                        {
                            if (i >= tempText.Length || tempWildcardString[i] != tempText[i] && tempWildcardString[i] != '?')
                            {
                                return false;
                            }
                        }
                        else
                        {
                            frontIndex = i;
                            break;
                        }
                    }

                    for (int i = 0; i < tempWildcardString.Length; i++)
                    {
                        if (tempWildcardString[tempWildcardString.Length - 1 - i] != '*')
                        {
                            if (tempWildcardString[tempWildcardString.Length - 1 - i] !=
                                tempText[tempText.Length - 1 - i] &&
                                tempWildcardString[tempWildcardString.Length - 1 - i] != '?')
                            {
                                return false;
                            }
                        }
                        else
                        {
                            backIndex = i;
                            break;
                        }
                    }

                    if (tempText.Length < frontIndex + backIndex)
                    {
                        return false;
                    }

                    reverseText = new char[tempText.Length - frontIndex - backIndex];
                    reverseFiltertext = new char[tempWildcardString.Length - frontIndex - backIndex];

                    for (int i = 0; i < reverseText.Length; i++)
                    {
                        reverseText[i] = tempText[tempText.Length - (i + 1) - backIndex];
                    }

                    for (int i = 0; i < reverseFiltertext.Length; i++)
                    {
                        reverseFiltertext[i] = tempWildcardString[tempWildcardString.Length - (i + 1) - backIndex];
                    }

                    for (int i = 0; i < reverseFiltertext.Length; i++)
                    {
                        if (reverseFiltertext[i] == '*')
                        {
                            if (i - fragmentStart > 0)
                            {
                                char[] fragment = new char[i - fragmentStart];

                                for (int ii = 0; ii < fragment.Length; ii++)
                                {
                                    fragment[ii] = reverseFiltertext[ii + fragmentStart];
                                }

                                fragments.Add(fragment);
                            }

                            fragmentStart = i + 1;
                        }
                    }


                    for (int i = 0; i < fragments.Count; i++)
                    {
                        for (int ii = 0; ii < fragments[i].Length; ii++)
                        {
                            if (fragments[i].Length - 1 - ii > reverseText.Length - 1 - fragmentIndex)
                            {
                                return false;
                            }

                            if (fragments[i][ii] != '?' && fragments[i][ii] != reverseText[fragmentIndex + ii])
                            {
                                fragmentIndex += 1;
                                ii = -1;
                            }
                            else
                            {
                                if (ii == fragments[i].Length - 1)
                                {
                                    fragmentIndex += fragments[i].Length;
                                }
                            }
                        }
                    }

                    break;
            }

            return isMatching;
        }

        public static bool EqualsWildcard(this string text, string wildcardString, bool ignoreCase)
        {
            try
            {
                // ToLower uses the current culture, and any exception, including one caused by a
                // null argument, yields false.
                return ignoreCase ? EqualsWildcard(text.ToLower(), wildcardString.ToLower()) : EqualsWildcard(text, wildcardString);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
