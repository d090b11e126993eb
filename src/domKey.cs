/*
 * A key belongs to a word container. Its Word setter keeps the word's Keys collection consistent
 * with the key's reference. Parameter comes from the association data, and CorrespondingParameter
 * prefers the word's parameter. ValueType is derived from the parameter when there is one.
 */
using System.Collections.Generic;
using System.Linq;
using Optfile = Veltelio.Postprocessor.Dom.Optfile;
using Veltelio.Postprocessor.Dom.Fundamental;


namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    public class domKey : domWordContainer
    {
        public List<string> ActivatingBlocks = new List<string>();
        private Optfile.eValueType m_valueType;

        public domKey(string a_sName)
        {
            m_sName = a_sName;
        }

        public override domWord Word
        {
            get
            {
                return m_word;
            }
            set
            {
                if (m_word != null && m_word.Keys.Contains(this))
                {
                    m_word.Keys.Remove(this);
                }

                m_word = value;

                if (m_word != null && !m_word.Keys.Contains(this))
                {
                    m_word.Keys.Add(this);
                }
            }
        }
        public domKeyAssociationData Association;

        public Optfile.domParameterBase Parameter
        {
            get
            {
                // With no association data, Parameter is null.
                if (Association==null) { return null;}
                return Association.Parameter;
            }
        }

        public Optfile.domParameterBase CorrespondingParameter
        {
            get
            {
                // The key's own Parameter is used only when Word is unset. If Word is set but its
                // Parameter is null, the result is null.
                if (Word == null) { return Parameter; }
                return Word.Parameter;
            }
        }

        public  Optfile.eValueType ValueType
        {
            get
            {
                // With a parameter present, Integer and Float both report Float and every other
                // type reports String. For example, an Integer parameter gives Float. The stored
                // value matters only when Parameter is null.
                if (Parameter != null)
                {
                    if (Parameter.ValueType == Optfile.eValueType.Integer || 
                        Parameter.ValueType == Optfile.eValueType.Float) {
                            return Optfile.eValueType.Float;
                    }
                    return Optfile.eValueType.String;
                }

                return m_valueType;
            }
            set
            {
                m_valueType = value;
            }
        }
    }
}
