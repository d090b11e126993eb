/*
 * Holds generated text for command functions, split into start, body and end parts. Each part is a
 * StringBuilder created on first use, so callers can append through Start, Body or End without
 * setting anything up. The collection below is keyed by id and creates a representation the first
 * time an id is requested.
 */
using System.Collections.Generic;
using System.Text;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    class domCommandFunctionRepresentaion
    {
        public enum eSbType
        {
            Start = 0,
            Body = 1,
            End = 2
        };

        string m_id;
        Dictionary<eSbType, StringBuilder> m_function;

        public domCommandFunctionRepresentaion(string a_id)
        {
            m_id = a_id;
            m_function = new Dictionary<eSbType, StringBuilder>();
        }

        /// <summary>
        /// Returns true both when no builder exists for the part and when one exists but holds no
        /// text; unlike the properties, it never creates a builder.
        /// </summary>
        public bool IsEmpty(eSbType a_type)
        {
            if (!m_function.ContainsKey(a_type))
                return true;
            if (m_function[a_type].Length > 0)
                return false;
            return true;
        }

        public StringBuilder Start
        {
            get
            {
                return GetStringBuilder(eSbType.Start);
            }
        }

        public StringBuilder Body
        {
            get
            {
                return GetStringBuilder(eSbType.Body);
            }
        }

        public StringBuilder End
        {
            get
            {
                return GetStringBuilder(eSbType.End);
            }
        }

        private StringBuilder GetStringBuilder(eSbType a_type)
        {
            if (!m_function.ContainsKey(a_type))
                m_function.Add(a_type, new StringBuilder());
            return m_function[a_type];
        }
    }

    // COLLECTION //////////////////////////////////////////////////////////////

    class domCommandFunctionRepresentations : Dictionary<string, domCommandFunctionRepresentaion>
    {
        public domCommandFunctionRepresentations()
        {
        }

        /// <summary>
        /// Creates and stores a representation under a_id on the first request, so repeated calls
        /// with the same id return the same instance.
        /// </summary>
        public domCommandFunctionRepresentaion Get(string a_id)
        {
            if (false == ContainsKey(a_id))
                Add(a_id, new domCommandFunctionRepresentaion(a_id));
            return this[a_id];
        }
    }
}
