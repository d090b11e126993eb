/*
 * A sorted list whose string keys are ordered and matched by KeyWordComparer instead of plain
 * equality. Keys that the comparer judges equal act as the same key, so lookups can succeed with
 * different spellings. CorrectKey returns the spelling that is actually stored, and GetValue casts
 * the stored value to a derived type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Optfile=Veltelio.Postprocessor.Dom.Optfile;
using Veltelio.Postprocessor.Dom.Fundamental;


namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    public class domKeyWordMap<V> : SortedList<string, V>
    {
        public class KeyWordComparer : IComparer<string>
        {
            /// <summary>
            /// Null or empty strings sort last. Keys with fewer space-separated words sort first,
            /// and single-word keys compare with string.CompareTo. For multi-word keys each word
            /// pair is checked in turn: two differing all-digit words decide by CompareTo. A word
            /// of x that begins with the matching word of y counts as equal, so the test is not
            /// symmetric. Repeated spaces are ignored, because empty entries are removed.
            /// </summary>
            public int Compare(string x, string y)
            {
                if (string.IsNullOrEmpty(x))
                {
                    return string.IsNullOrEmpty(y) ? 0 : 1;
                }
                if (string.IsNullOrEmpty(y))
                {
                    return -1;
                }

                string[] csaX = x.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string[] csaY = y.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (csaX.Length != csaY.Length)
                {
                    return csaX.Length - csaY.Length;
                }

                if (csaX.Length==1)
                {
                    return csaX[0].CompareTo(csaY[0]);
                }

                for (int i = 0; i < csaX.Length; i++)
                {
                        if (csaY[i].All(c => char.IsDigit(c)))
                        {
                            if (csaX[i].All(c => char.IsDigit(c)))
                            {
                                if (csaY[i]!=csaX[i])
                                {
                                    return (csaX[i].CompareTo(csaY[i]));
                                }
                            }
                        }
                        if (!csaX[i].StartsWith(csaY[i])) {
                            return csaX[i].CompareTo(csaY[i]);
                        }
                }
                return 0;
            }
        }

        #region Public Constructors

        public domKeyWordMap()
            : base(new KeyWordComparer())
        {
        }

        #endregion

        #region Public Methods

        public string CorrectKey(string a_sKey)
        {
            // Example: if "G  1" is stored, a lookup of "G 1" compares equal and returns the
            // stored "G  1". With no match the result is null.
            int index = IndexOfKey(a_sKey);
            if (index < 0) { return null; }

            return Keys[index];
        }

        public C GetValue<C>(string a_key) where C : V
        {
            // The indexer throws KeyNotFoundException when no key compares equal. The cast throws
            // InvalidCastException when the stored value is not a C.
            return (C)this[a_key];
        }

        #endregion
    }
}
