/*
 * Matches a string against a pattern in which '?' stands for any one character and '*' for any run
 * of characters, including none. The pattern is first classified by which wildcards it holds.
 * Without '*', text and pattern must have equal length and are compared position by position. With
 * '*', the part before the first star and the part after the last star must match the text's start
 * and end. The pieces between stars are then searched for in the rest of the text, working from
 * its end toward its start. A second overload lowercases both strings first and turns any
 * exception into false.
 */
using System;
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2023.Helpers
{
    public static class WildcardMatch
    {
        /// <summary>
        /// Returns whether the whole text matches the pattern; a null text or pattern gives false.
        /// </summary>
        public static bool EqualsWildcard(this String text, String wildcardString)
        {
            bool path = true;
            char[] aim;
            char[] originalAim;
            char[] wildcard;
            char[] originalWildcard;

            // j marks where the current piece starts while the pattern is split at stars, and i is
            // the current search position in aim.
            int j = 0;
            int i = 0;
            int startIndex = 0;
            int endIndex = 0;
            byte type = 0; // 0 = Plain equals /   1 = Only "?" wildcards   /   2 = Only "*" wildcards   /   3 = Both "?" and "*" wildcards
            List<char[]> wildcards = new List<char[]>();

            // Some checks
            if (text == null || wildcardString == null)
            {
                return false;
            }

            originalAim = text.ToCharArray();
            originalWildcard = wildcardString.ToCharArray();

            // Single character wildcard
            for (int a = 0; a < originalWildcard.Length; a++)
            {
                if (originalWildcard[a] == '?')
                {
                    // Each loop stops at the first hit, so '?' adds 1 and '*' adds 2 however many
                    // of them the pattern has, leaving type between 0 and 3.
                    type ++;
                    break; // Later on, we will check other conditions depending on there is another wildcard (*) also or not
                }
            }

            // Type 2 Wildcard
            for (int a = 0; a < originalWildcard.Length; a++)
            {
                if (originalWildcard[a] == '*')
                {
                    type+=2;
                    break; // Later on, we will check other conditions depending on there is another wildcard (*) also or not
                }
            }

            // Type 1 Equal
            // It should have the same length if it is not matching *
            if (type == 0 || type == 1)
            {
                // Without '*' every pattern character stands for exactly one text character, so a
                // length difference already decides the result.
                if (originalAim.Length != originalWildcard.Length)
                {
                    return false;
                }
            }

            switch(type)
            {
                case (0):
                    path = text == wildcardString; // Just one call
                    break;
                case (1):
                    // Every position must hold the same character or '?' in the pattern. "c?t"
                    // matches "cat", while "cart" already failed the length check.
                    for (int a = 0; a < text.Length; a++)
                    {
                        if (originalAim[a] != originalWildcard[a] && originalWildcard[a] != '?') // Normal equals or using wildcard from another type
                        {
                            path = false;
                        }
                    }
                    break;
                // Prefix check: pattern characters up to the first '*' must equal the text's
                // start, and startIndex records that star's position, which is the prefix length.
                case (2):
                    // Check if the start matches, if not, return false
                    for (int a = 0; a < originalWildcard.Length; a++)
                    {
                        if (originalWildcard[a] != '*')
                        {
                            if (a >= originalAim.Length || originalWildcard[a] != originalAim[a])
                            {
                                return false;
                            }
                        }
                        else
                        {
                            startIndex = a;
                            break;
                        }
                    }

                    // Check if the end matches, if not, return false
                    for(int a = 0; a < originalWildcard.Length; a++)
                    {
                        // Suffix check from the end: endIndex becomes the number of pattern
                        // characters after the last '*'.
                        if (originalWildcard[originalWildcard.Length - 1 - a] != '*')
                        {
                            if (a >= originalAim.Length || originalWildcard[originalWildcard.Length - 1 - a] != originalAim[originalAim.Length - 1 - a])
                            {
                                return false;
                            }
                        }
                        else
                        {
                            endIndex = a;
                            break;
                        }
                    }

                    // A prefix and suffix longer together than the text cannot both fit. For
                    // example, "ab*ba" against "aba" gives 2 + 2 > 3.
                    if (startIndex + endIndex > originalAim.Length)
                    {
                        return false;
                    }

                    // Now, divide all wildcards
                    aim = new char[originalAim.Length - startIndex - endIndex];
                    wildcard = new char[originalWildcard.Length - startIndex - endIndex];

                    // aim is the text between prefix and suffix, stored reversed, and wildcard is
                    // the pattern from the first to the last star, also reversed. For pattern
                    // "ab*cd*ef" and text "abXcdYef", startIndex and endIndex are 2 and aim is
                    // "YdcX". The single piece is "dc", which fails at i = 0 and matches at i = 1,
                    // so the result is true.
                    for (int a = 0; a < aim.Length; a++)
                    {
                        aim[a] = originalAim[originalAim.Length - (a+1) - endIndex];
                    }
                    for (int a = 0; a < wildcard.Length; a++)
                    {
                        wildcard[a] = originalWildcard[originalWildcard.Length - (a + 1) - endIndex];
                    }

                    // Now, search for all wildcards * items
                    for(int a = 0; a < wildcard.Length; a++)
                    {
                        // Collects the literal pieces between consecutive stars. The reversed
                        // slice starts and ends with '*', so the last piece is closed by the final
                        // star, and the empty pieces from "**" are skipped.
                        if (wildcard[a] == '*')
                        {
                            if (a - j > 0)
                            {
                                char[] wildcardAux = new char[a - j];
                                for (int b = 0; b < wildcardAux.Length; b++)
                                {
                                    wildcardAux[b] = wildcard[j+b];
                                }

                                wildcards.Add(wildcardAux);
                            }
                            j = a + 1;
                        }
                    }

                    // Now, search for matches of wildcards
                    for(int a = 0; a < wildcards.Count; a++)
                    {
                        // Naive search of each piece in aim starting at i. A mismatch moves the
                        // start one place and restarts the piece; b = -1 becomes 0 after the
                        // loop's increment. A full match moves i past the piece, so the next piece
                        // is only searched after it. The first test returns false once the piece
                        // no longer fits in what is left of aim.
                        for(int b = 0; b < wildcards[a].Length; b++)
                        {
                            if (wildcards[a].Length-1-b > aim.Length-1-i)
                            {
                                return false;
                            }
                            if (wildcards[a][b] != aim[i+b])
                            {
                                i++;
                                b = -1;
                            }
                            else
                            {
                                if (b == wildcards[a].Length - 1)
                                {
                                    i += wildcards[a].Length;
                                }
                            }
                        }
                    }
                    break;
                // Same steps as case 2, except that a '?' in the prefix, the suffix or a piece
                // matches any single character.
                case (3):
                    // Check if the start matches, if not, return false, by using wildcard ?
                        for (int a = 0; a < originalWildcard.Length; a++)
                        { 
                            if (originalWildcard[a] != '*')
                            {
                                if (a >= originalAim.Length || (originalWildcard[a] != originalAim[a] && originalWildcard[a] != '?'))
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                startIndex = a;
                                break;
                            }
                        }

                        // Check if the end matches, if not, return false
                        for(int a = 0; a < originalWildcard.Length; a++)
                        {
                            if (originalWildcard[originalWildcard.Length - 1 - a] != '*')
                            {
                                if (a >= originalAim.Length || (originalWildcard[originalWildcard.Length - 1 - a] != originalAim[originalAim.Length - 1 - a]
                                    && originalWildcard[originalWildcard.Length - 1 - a] != '?'))
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                endIndex = a;
                                break;
                            }
                        }

                        // Now, divide all wildcards
                        if (startIndex + endIndex > originalAim.Length)
                        {
                            return false;
                        }
                        aim = new char[originalAim.Length - startIndex - endIndex];
                        wildcard = new char[originalWildcard.Length - startIndex - endIndex];

                        for (int a = 0; a < aim.Length; a++)
                        {
                            aim[a] = originalAim[originalAim.Length - (a+1) - endIndex];
                        }
                        for (int a = 0; a < wildcard.Length; a++)
                        {
                            wildcard[a] = originalWildcard[originalWildcard.Length - (a + 1) - endIndex];
                        }

                        // Now, search for all wildcards * items
                        for(int a = 0; a < wildcard.Length; a++)
                        {
                            if (wildcard[a] == '*')
                            {
                                if (a - j > 0)
                                {
                                    char[] wildcardAux = new char[a - j];
                                    for (int b = 0; b < wildcardAux.Length; b++)
                                    {
                                        wildcardAux[b] = wildcard[j+b];
                                    }

                                    wildcards.Add(wildcardAux);
                                }
                                j = a + 1;
                            }
                        }

                        // Now, search for matches
                        for(int a = 0; a < wildcards.Count; a++)
                        {
                            for(int b = 0; b < wildcards[a].Length; b++)
                            {
                                if (wildcards[a].Length-1-b > aim.Length-1-i)
                                {
                                    return false;
                                }
                                if (wildcards[a][b] != '?' && wildcards[a][b] != aim[i+b]) // Check if we must advance
                                {
                                    i++;
                                    b = -1;
                                }
                                else
                                {
                                    if (b == wildcards[a].Length - 1)
                                    {
                                        i += wildcards[a].Length;
                                    }
                                }
                            }
                        }
                    break;
            }

            // Cases 2 and 3 reach here only after every check passed, and path is only changed in
            // cases 0 and 1, so it is true for them.
            return path;
        }

        // More complete: Also, provide option to ignore case
        public static bool EqualsWildcard(this String text, String wildcardString, bool ignoreCase)
        {
            // ToLower follows the current culture. A null text or pattern throws inside the try,
            // so, like any other exception, it ends in false.
            try
            {
                if (ignoreCase == true)
                {
                    return text.ToLower().EqualsWildcard(wildcardString.ToLower());
                }
                else
                {
                    return text.EqualsWildcard(wildcardString);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
