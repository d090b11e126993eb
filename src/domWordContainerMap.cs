/*
 * Extends the keyword map with lookups that accept either a key or any synonym listed by a stored
 * container.
 */
using System;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    public class domWordContainerMap<V> : domKeyWordMap<V> where V : domWordContainer
    {
        public bool ContainsKeySynonyms(string a_sKey)
        {
            if (this.ContainsKey(a_sKey))
            {
                return true;
            }

            // Synonyms are searched by a linear scan over the values, in the dictionary's
            // enumeration order, and only after the direct key lookup fails.
            foreach (V value in this.Values)
            {
                if (value.Synonyms.Contains(a_sKey))
                {
                    return true;
                }
            }

            return false;
        }

        public V GetBySynonym(string a_sKey)
        {
            if (this.ContainsKey(a_sKey))
            {
                return this[a_sKey];
            }

            foreach (V value in this.Values)
            {
                if (value.Synonyms.Contains(a_sKey))
                {
                   return value;
                }
            }

            // A string that matches no key or synonym throws rather than returning null.
            throw new Exception("Unknown string: " + a_sKey);
        }
    }

}
