/*
 * Implements a natural string comparison as a single method. Two cursors walk both strings
 * together, one step at a time. At each step, runs of spaces and quotes are skipped and their
 * differences are remembered only as a tie-breaker. Non-digits are then compared without regard to
 * case, while digit runs are compared as whole numbers. The first decisive difference is returned.
 * If no step decides, the string with characters left over sorts after the other one, and
 * otherwise the remembered tie-breaker is the result.
 */
using System;

namespace Unclassified.Util
{
    /// <summary>
    /// Provides a natural sort of strings and a comparer instance.
    /// </summary>
    public static class NaturalSort
    {
        /// <summary>
        /// Compares two strings in natural order: letters are compared ignoring case,
        /// digit sequences are compared by their numeric value, equal numbers with more
        /// leading zeros sort first, and a leading minus sign marks a negative number.
        /// Space and quote characters are skipped and only used to decide otherwise
        /// equal strings.
        /// </summary>
        public static int NatCompare(string s1, string s2)
        {
            // Reference or value equality, including both null, returns 0 before any walking.
            if (s1 == s2)
                return 0;
            if (s1 == null)
                return -1;
            if (s2 == null)
                return 1;

            int a1 = 0, a2 = 0;
            char c, d;
            int len1 = s1.Length, len2 = s2.Length;

            if ((len1 == 0) && (len2 == 0))
                return 0;
            if (len1 == 0)
                return -1;
            if (len2 == 0)
                return 1;

            // A string counts as negative only when a '-' at index 0 is directly followed by a
            // digit.
            bool isnegative1 = ((len1 > 1) && (s1[0] == '-') && (Char.IsDigit(s1[1])));
            bool isnegative2 = ((len2 > 1) && (s2[0] == '-') && (Char.IsDigit(s2[1])));

            // Holds the first secondary difference found (skipped characters, then zero counts)
            // and is returned only when nothing else decides.
            int tieBreak = 0;
            do
            {
                #region Handle leading/trailing whitespace
                int d1 = 0, d2 = 0;
                // The last character is never skipped, so the cursor always lands on a valid
                // index.
                while (" '\"".IndexOf(s1[a1 + d1]) != -1 && (a1 + d1 < len1 - 1))
                {
                    d1++;
                }
                while (" '\"".IndexOf(s2[a2 + d2]) != -1 && (a2 + d2 < len2 - 1))
                {
                    d2++;
                }

                // Differing skip lengths set the tie-breaker first; with equal lengths, the first
                // differing skipped character sets it.
                if (tieBreak == 0)
                    tieBreak = d1 - d2;

                if ((tieBreak == 0) && (d1 == d2))
                {
                    for(int i = 0; i < d1; i++)
                    {
                        int skipDiff = (s1[a1 + i].CompareTo(s2[a2 + i]));
                        if (skipDiff != 0)
                        {
                            tieBreak = skipDiff;
                            break;
                        }
                    }
                }

                a1 += d1;
                a2 += d2;
                #endregion

                c = s1[a1];
                d = s2[a2];

                // The '-' at index 0 of a negative string also starts a number, so its digits are
                // read together with the sign.
                bool atNum1 = Char.IsDigit(c) || (a1 == 0 && isnegative1);
                bool atNum2 = Char.IsDigit(d) || (a2 == 0 && isnegative2);

                // When only one side is at a number, a leading minus is compared as '0', so "-x"
                // sorts with digits rather than as a hyphen.
                if (!atNum1 || !atNum2)
                {
                    #region Normal handling of characters when not at a number start
                    // no number found, do case insensitive compare of the characters
                    if (a1 == 0 && isnegative1)
                        c = '0';
                    if (a2 == 0 && isnegative2)
                        d = '0';

                    int charDiff = Char.ToLower(c).CompareTo(Char.ToLower(d));
                    if (charDiff != 0)
                        return charDiff;

                    #endregion
                }
                else
                {
                    #region Number range detection and comparison
                    // Each scan stops on the last digit of the run, which becomes the next cursor
                    // position.
                    int numEnd1 = a1 + 1;
                    while ((numEnd1 < len1) && (Char.IsDigit(s1[numEnd1]))) numEnd1++;
                    numEnd1--;

                    int numEnd2 = a2 + 1;
                    while ((numEnd2 < len2) && (Char.IsDigit(s2[numEnd2]))) numEnd2++;
                    numEnd2--;

                    // Digits are read from right to left, padding the shorter run with '0' and
                    // reading '-' as '0'; the last difference seen is the leftmost one, so it
                    // wins. For example, "12" vs "9" first gives 2<9, then 1>pad 0, so "12" is
                    // greater.
                    int ia = numEnd1, ib = numEnd2;
                    int zeros1 = 0;
                    int zeros2 = 0;
                    int numDiff = 0;
                    // For numbers starting at index 0 with a minus on either side, digit
                    // differences are inverted: "-5" vs "-12" ends on 0<1 at the tens place, which
                    // flips to positive, so "-5" sorts after "-12".
                    int numOrder = (a1 == 0 && (isnegative1 || isnegative2)) ? -1 : 1;

                    do
                    {
                        c = ia >= 0 ? s1[ia] : '0';
                        d = ib >= 0 ? s2[ib] : '0';

                        if ((ia < a1) || (c == '-'))
                        {
                            c = '0';
                        }
                        if ((ib < a2) || (d == '-'))
                        {
                            d = '0';
                        }

                        int digitDiff = c.CompareTo(d);
                        if (digitDiff != 0)
                        {
                            numDiff = digitDiff;
                            numDiff *= numOrder;
                        }
                        // The zero counters track the run of '0', padding included, at the left
                        // end of the walk.
                        if (c == '0')
                            zeros1++;
                        else
                            zeros1 = 0;
                        if (d == '0')
                            zeros2++;
                        else
                            zeros2 = 0;

                        ia--; ib--;
                    } while (ia >= a1 || ib >= a2);

                    if (numOrder == -1)
                    {
                        // With exactly one negative side, the sign alone decides and the negative
                        // string sorts first.
                        if (isnegative1 ^ isnegative2)
                        {
                            if (isnegative1)
                                return -1;
                         
                            return 1;
                        }
                    }

                    if (numDiff != 0)
                        return numDiff;

                    // Zero counts only fill a tie-breaker that is still unset and never override a
                    // numeric difference.
                    if (tieBreak == 0 && zeros1 > zeros2)
                        tieBreak = -1;
                    if (tieBreak == 0 && zeros1 < zeros2)
                        tieBreak = 1;

                    // The cursors jump to the last digit; the increment below then moves them past
                    // the number.
                    a1 = numEnd1; a2 = numEnd2;
                    #endregion
                }
                a1++; a2++;
            } while ((a1 < len1) && (a2 < len2));

            // When one string runs out first and no step has decided, the one with characters left
            // sorts after.
            if (a1 < len1)
                return 1;

            if (a2 < len2)
                return -1;

            return tieBreak;
        }
    }
}
