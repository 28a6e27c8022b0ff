/*
 * Adds a string extension that tests text against a pattern in which '?' stands for any one
 * character and '*' for any run of characters. The first overload records which wildcard kinds
 * occur. Patterns without '*' are compared position by position. For patterns with '*', it checks
 * the fixed prefix and suffix, then searches for the remaining segments in order within the middle
 * of the text. The second overload can lowercase both strings before delegating, and it turns any
 * exception into a false result.
 */
#region Namespace Declarations

using System;
using System.Collections.Generic;

#endregion

namespace AlviRia.Sigma.Integrations.Revit2025.Helpers
{
	/// <summary>
	/// Extensions of the string class for wildcard matching.
	/// </summary>
	public static class WildcardMatch
	{
		/// <summary>
		/// Returns if the string matches with a wildcard (?,*) string.
		/// </summary>
		/// <param name="wildcardString">String of wildcards (?,*).</param>
		/// <returns>True if string text matches with wildcardString</returns>
		public static bool EqualsWildcard(this string text, string wildcardString)
		{
			bool match = true;
			// Bit flags: 1 when the pattern has a '?' and 2 when it has a '*', giving a value from
			// 0 to 3 that picks the branch of the switch below.
			byte wildcards = 0;
			char[] strString;
			char[] wildString;
			char[] strMiddle;
			char[] wildMiddle;
			int tmpInt = 0;
			int wordsCounter = 0;
			int lenghtDifferential = 0;
			int wordsMatched = 0;

			List<char[]> ListStrings = new List<char[]>();

			if (text == null || wildcardString == null)
				return false;

			strString = text.ToCharArray();
			wildString = wildcardString.ToCharArray();

			for (int x = 0; x < wildString.Length; x++)
			{
				if (wildString[x] == '?')
				{
					wildcards = (byte)(wildcards + 1);
					break;
				}
			}

			for (int x = 0; x < wildString.Length; x++)
			{
				if (wildString[x] == '*')
				{
					wildcards = (byte)(wildcards + 2);
					break;
				}
			}

			// Without '*', each pattern character covers exactly one text character, so any
			// difference in length means no match.
			if (wildcards == 0 || wildcards == 1)
			{
				if (strString.Length != wildString.Length)
				{
					return false;
				}
			}

			switch (wildcards)
			{
				case 0:
					match = (text == wildcardString);
					break;
				case 1:
					// Each position must be equal or hold '?': with "a?c", the texts "abc" and
					// "axc" match but "abd" does not.
					for (int x = 0; x < text.Length; x++)
					{
						if (strString[x] != wildString[x] && wildString[x] != '?')
						{
							match = false;
						}
					}
					break;
				// The characters before the first '*' must equal the start of the text;
				// lenghtDifferential ends as the length of that prefix.
				case 2:
					for (int x = 0; x < wildString.Length; x++)
					{
						if (wildString[x] != '*')
						{
							if (x >= strString.Length || wildString[x] != strString[x])
							{
								return false;
							}
						}
						else
						{
							lenghtDifferential = x;
							break;
						}
					}

					// The same check runs backward from the end up to the last '*'; tmpInt ends as
					// the length of that suffix.
					for (int x = 0; x < wildString.Length; x++)
					{
						if (wildString[wildString.Length - 1 - x] != '*')
						{
							if (x >= strString.Length || wildString[wildString.Length - 1 - x] != strString[strString.Length - 1 - x])
							{
								return false;
							}
						}
						else
						{
							tmpInt = x;
							break;
						}
					}

					// In a text shorter than the prefix and suffix together, the two would
					// overlap, e.g. "ab*ba" against "aba".
					if (strString.Length < lenghtDifferential + tmpInt)
						return false;
					// Both middles are filled back to front. strMiddle is the reversed text
					// between prefix and suffix, and wildMiddle is the reversed pattern from the
					// first '*' to the last '*' inclusive.
					strMiddle = new char[strString.Length - lenghtDifferential - tmpInt];
					wildMiddle = new char[wildString.Length - lenghtDifferential - tmpInt];

					for (int x = 0; x < strMiddle.Length; x++)
					{
						strMiddle[x] = strString[strString.Length - (x + 1) - tmpInt];
					}

					for (int x = 0; x < wildMiddle.Length; x++)
					{
						wildMiddle[x] = wildString[wildString.Length - (x + 1) - tmpInt];
					}

					// Splits wildMiddle at each '*' into its non-empty segments, skipping the
					// empty ones between adjacent stars; because wildMiddle ends with '*', the
					// last segment is collected too.
					for (int x = 0; x < wildMiddle.Length; x++)
					{
						if (wildMiddle[x] == '*')
						{
							if (x - wordsCounter > 0)
							{
								char[] ws = new char[(x - wordsCounter)];
								for (int y = 0; y < ws.Length; y++)
								{
									ws[y] = wildMiddle[wordsCounter + y];
								}
								ListStrings.Add(ws);
							}
							wordsCounter = x + 1;
						}
					}
					// Each segment is searched for from position wordsMatched onward. On a
					// mismatch the start moves one place right and y restarts at 0 (-1 plus the
					// loop increment); on a full match the start jumps past the segment. Trace:
					// "abXcdY" against "ab*cd*Y" gives prefix 2 and suffix 1, so strMiddle is
					// "dcX" and the segment is "dc"; it matches at 0, so the result is true.
					for (int x = 0; x < ListStrings.Count; x++)
					{
						for (int y = 0; y < ListStrings[x].Length; y++)
						{
							// Fails once the rest of the segment no longer fits into the remaining
							// middle text.
							if (ListStrings[x].Length - 1 - y > strMiddle.Length - 1 - wordsMatched)
							{
								return false;
							}
							if (ListStrings[x][y] != strMiddle[wordsMatched + y])
							{
								wordsMatched = wordsMatched + 1;
								y = -1;
							}
							else if (y == ListStrings[x].Length - 1)
							{
								wordsMatched = wordsMatched + ListStrings[x].Length;
							}
						}
					}
					break;
				// Follows the same steps as case 2, except that '?' in the prefix, the suffix or a
				// segment accepts any character.
				case 3:
					for (int x = 0; x < wildString.Length; x++)
					{
						if (wildString[x] != '*')
						{
							if (wildString[x] != strString[x] && wildString[x] != '?')
							{
								return false;
							}
						}
						else
						{
							lenghtDifferential = x;
							break;
						}
					}

					for (int x = 0; x < wildString.Length; x++)
					{
						if (wildString[wildString.Length - 1 - x] != '*')
						{
							if (wildString[wildString.Length - 1 - x] != strString[strString.Length - 1 - x])
							{
								if(wildString[wildString.Length - 1 - x] != '?')
								{
									return false;
								}
							}
						}
						else
						{
							tmpInt = x;
							break;
						}
					}

					strMiddle = new char[strString.Length - lenghtDifferential - tmpInt];
					wildMiddle = new char[wildString.Length - lenghtDifferential - tmpInt];

					for (int x = 0; x < strMiddle.Length; x++)
					{
						strMiddle[x] = strString[strString.Length - (x + 1) - tmpInt];
					}

					for (int x = 0; x < wildMiddle.Length; x++)
					{
						wildMiddle[x] = wildString[wildString.Length - (x + 1) - tmpInt];
					}

					for (int x = 0; x < wildMiddle.Length; x++)
					{
						if (wildMiddle[x] == '*')
						{
							if (x - wordsCounter > 0)
							{
								char[] ws = new char[(x - wordsCounter)];
								for (int y = 0; y < ws.Length; y++)
								{
									ws[y] = wildMiddle[wordsCounter + y];
								}
								ListStrings.Add(ws);
							}
							wordsCounter = x + 1;
						}
					}

					for (int x = 0; x < ListStrings.Count; x++)
					{
						for (int y = 0; y < ListStrings[x].Length; y++)
						{
							if (ListStrings[x].Length - 1 - y > strMiddle.Length - 1 - wordsMatched)
							{
								return false;
							}
							if (ListStrings[x][y] != '?' && ListStrings[x][y] != strMiddle[wordsMatched + y])
							{
								wordsMatched = wordsMatched + 1;
								y = -1;
							}
							else if (y == ListStrings[x].Length - 1)
							{
								wordsMatched = wordsMatched + ListStrings[x].Length;
							}
						}
					}
					break;
			}
			return match;
		}

		/// <summary>
		/// Returns if the string matches with a wildcard (?,*) string.
		/// </summary>
		/// <param name="wildcardString">String of wildcards (?,*).</param>
		/// <param name="ignoreCase">Ignore the case.</param>
		/// <returns>True if string text matches with wildcardString</returns>
		public static bool EqualsWildcard(this string text, string wildcardString, bool ignoreCase)
		{
			// ToLower on a null argument throws; the catch turns that, and any other exception,
			// into false.
			try
			{
				if (ignoreCase)
				{
					return EqualsWildcard(text.ToLower(), wildcardString.ToLower());
				}
				else
				{
					return EqualsWildcard(text, wildcardString);
				}
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
