/*
 * A code belongs to a word container and keeps two-way links in step. Setting CodeGroup or Word
 * takes the code out of the previous owner's Codes collection and adds it once to the new owner's,
 * so the owner's collection and the code's reference agree. The code also carries a value object,
 * a state string, a number, the names of activating blocks and association data.
 */
using System.Collections.Generic;


namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    public class domCode : domWordContainer
    {
        public List<string> ActivatingBlocks = new List<string>();

        public domCode() { }

        public domCode(string a_name)
        {
            m_sName = a_name;
        }

        public string State
        {
            get { return m_state; }
            set { m_state = value; }
        }
        public domCodeGroup CodeGroup
        {
            get
            {
                return m_codeGroup;
            }
            // Removal from the old group is unconditional, so assigning the same group again
            // removes and re-adds the code. Assigning null only detaches it.
            set
            {
                if (m_codeGroup != null)
                {
                    m_codeGroup.Codes.Remove(this);
                }
                m_codeGroup = value;
                if (m_codeGroup!=null)
                {
                    if (!m_codeGroup.Codes.Contains(this))
                    {
                        m_codeGroup.Codes.Add(this);
                    }
                }
            }
        }
        public override domWord Word
        {
            get
            {
                return m_word;
            }
            // Unlike CodeGroup, this removes the code from the old word only if the word's Codes
            // collection contains it.
            set
            {
                if (m_word != null && m_word.Codes.Contains(this))
                {
                    m_word.Codes.Remove(this);
                }

                m_word = value;

                if (m_word != null && !m_word.Codes.Contains(this))
                {
                    m_word.Codes.Add(this);
                }
            }
        }

        public object Value
        {
            get
            {
                return m_value;
            }
            set
            {
                m_value = value;
            }
        }

        /// <summary>
        /// Value starts as an empty string, so this is true until a non-string value is assigned.
        /// </summary>
        public bool IsString
        {
            get
            {
                return (m_value is string);
            }
        }

        public int Number
        {
            get
            {
                return m_iNumber;
            }
            set
            {
                m_iNumber = value;
            }
        }

        public domCodeAssociationData Association;

        private object m_value = string.Empty;
        private string m_state;
        private int m_iNumber = 0;
        private domCodeGroup m_codeGroup;
    }
}
