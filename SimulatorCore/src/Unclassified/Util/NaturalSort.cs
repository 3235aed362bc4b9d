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
            // Equal strings, both null included, give 0; null sorts before any string.
            if (s1 == s2)
                return 0;
            if (s1 == null)
                return -1;
            if (s2 == null)
                return 1;

            int a1 = 0, a2 = 0;
            char c, d;
            int li = s1.Length, lo = s2.Length;

            if ((li == 0) && (lo == 0))
                return 0;
            // An empty string sorts before any non-empty one.
            if (li == 0)
                return -1;
            if (lo == 0)
                return 1;

            // A string counts as negative only when index 0 is a minus directly followed by a
            // digit, so "-5" counts but "-a" and "- 5" do not.
            bool isnegative1 = ((li > 1) && (s1[0] == '-') && (Char.IsDigit(s1[1])));
            bool isnegative2 = ((lo > 1) && (s2[0] == '-') && (Char.IsDigit(s2[1])));

            int temp = 0;
            do
            {
                #region Handle leading/trailing whitespace
                int d1 = 0, d2 = 0;
                // Skips spaces and quotes but always stops on the last character, so the index
                // read below stays in range.
                while (" '\"".IndexOf(s1[a1 + d1]) != -1 && (a1 + d1 < li - 1))
                {
                    d1++;
                }
                while (" '\"".IndexOf(s2[a2 + d2]) != -1 && (a2 + d2 < lo - 1))
                {
                    d2++;
                }

                // Only the first difference in skipped counts is kept; it decides only when
                // everything else is equal.
                if (temp == 0)
                    temp = d1 - d2;

                if ((temp == 0) && (d1 == d2))
                {
                    for(int i = 0; i < d1; i++)
                    {
                        int oo = (s1[a1 + i].CompareTo(s2[a2 + i]));
                        if (oo != 0)
                        {
                            temp = oo;
                            break;
                        }
                    }
                }

                a1 += d1;
                a2 += d2;
                #endregion

                c = s1[a1];
                d = s2[a2];

                // A leading minus at index 0 counts as the start of a number.
                bool ch1 = Char.IsDigit(c) || (a1 == 0 && isnegative1);
                bool ch2 = Char.IsDigit(d) || (a2 == 0 && isnegative2);

                if (!ch1 || !ch2)
                {
                    #region Normal handling of characters when not at a number start
                    // no number found, do case insensitive compare of the characters
                    if (a1 == 0 && isnegative1)
                        c = '0';
                    if (a2 == 0 && isnegative2)
                        d = '0';

                    int ie = Char.ToLower(c).CompareTo(Char.ToLower(d));
                    if (ie != 0)
                        return ie;

                    #endregion
                }
                else
                {
                    #region Number range detection and comparison
                    // Each end index lands on the last digit of the run.
                    int numEnd1 = a1 + 1;
                    while ((numEnd1 < li) && (Char.IsDigit(s1[numEnd1]))) numEnd1++;
                    numEnd1--;

                    int numEnd2 = a2 + 1;
                    while ((numEnd2 < lo) && (Char.IsDigit(s2[numEnd2]))) numEnd2++;
                    numEnd2--;

                    int ia = numEnd1, ib = numEnd2;
                    int cToZeroLeading = 0;
                    int cToZeroTrailing = 0;
                    int numLength = 0;
                    // Digit differences are reversed only for a number at the start of s1 when
                    // either side is negative.
                    int numOrder = (a1 == 0 && (isnegative1 || isnegative2)) ? -1 : 1;

                    do
                    {
                        // Walks from the right, padding the shorter number with '0'; later, more
                        // significant differences overwrite earlier ones. For 12 vs 9 the ones
                        // give 2<9, then the tens give 1>0, so the result is 1.
                        c = ia >= 0 ? s1[ia] : '0';
                        d = ib >= 0 ? s2[ib] : '0';

                        // The minus sign and positions before the number start read as '0'.
                        if ((ia < a1) || (c == '-'))
                        {
                            c = '0';
                        }
                        if ((ib < a2) || (d == '-'))
                        {
                            d = '0';
                        }

                        int t1 = c.CompareTo(d);
                        if (t1 != 0)
                        {
                            numLength = t1;
                            numLength *= numOrder;
                        }
                        // These count runs of '0' ending at the most significant position and only
                        // break a tie when the digits are equal.
                        if (c == '0')
                            cToZeroLeading++;
                        else
                            cToZeroLeading = 0;
                        if (d == '0')
                            cToZeroTrailing++;
                        else
                            cToZeroTrailing = 0;

                        ia--; ib--;
                    } while (ia >= a1 || ib >= a2);

                    if (numOrder == -1)
                    {
                        // With mixed signs the negative side comes first, whatever the digits.
                        if (isnegative1 ^ isnegative2)
                        {
                            if (isnegative1)
                                return -1;
                         
                            return 1;
                        }
                    }

                    if (numLength != 0)
                        return numLength;

                    if (temp == 0 && cToZeroLeading > cToZeroTrailing)
                        temp = -1;
                    if (temp == 0 && cToZeroLeading < cToZeroTrailing)
                        temp = 1;

                    // Resumes after the number; the increment below moves past its last digit.
                    a1 = numEnd1; a2 = numEnd2;
                    #endregion
                }
                a1++; a2++;
            } while ((a1 < li) && (a2 < lo));

            // When one string runs out first, the longer one sorts after.
            if (a1 < li)
                return 1;

            if (a2 < lo)
                return -1;

            return temp;
        }
    }
}
