/*
 * A named block keeps an ordered list of elements, and the line elements in it carry the block
 * items. Items flattens only the line elements into one item sequence. Accept walks a visitor
 * through a start call, the elements and an end call. IsReadyForWorldOrder combines element
 * emptiness, the user flag and a settable flag that starts true.
 */
using System.Collections;
using System.Collections.Generic;
using Optfile = Veltelio.Postprocessor.Dom.Optfile;
using Veltelio.Postprocessor.Dom.Fundamental;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    public class domDuctPostBlock
    {
        #region Non Public Fields

        private domDuctPostBlockElementList m_elements = new domDuctPostBlockElementList();
        private string m_sName = string.Empty;
        private readonly bool m_bUser;
        protected bool m_bIsEmptyAndNotChanged = true;

        #endregion

        public domRetriever<Optfile.domCommandBase> Retriever;

        #region Public Properties

        /// <summary>
        /// The sequence is lazy, so each enumeration walks the current Elements again. Elements
        /// that are not lines are skipped, so a block holding only non-line elements yields
        /// nothing.
        /// </summary>
        public IEnumerable<domDuctPostBlockItem> Items
        {
            get
            {
                foreach (var elem in Elements)
                {
                    if (!(elem is domDuctPostBlockElementLine)) {continue;}

                    var line = elem as domDuctPostBlockElementLine;
                    foreach (domDuctPostBlockItem item in line) { yield return item; }
                }
            }
        }

        public bool IsUser { get { return m_bUser; } }

        public string Name { get { return m_sName; } }
        public domDuctPostBlockElementList Elements { get { return m_elements; } }

        #endregion

        #region Public Constructors

        public domDuctPostBlock(string a_id = "", bool a_bUser = false)
        {
            m_sName = a_id;
            m_bUser = a_bUser;
        }
        #endregion

        public void Accept(IDPOptfileVisitor a_visitor)
        {
            // When VisitBlockStart returns false, neither the elements nor VisitBlockEnd are
            // visited.
            if(!a_visitor.VisitBlockStart(this)) { return; }
            m_elements.Accept(a_visitor);
            a_visitor.VisitBlockEnd(this);
        }

        public bool IsEmpty {
            get { return m_elements.Count == 0; }
        }

        /// <summary>
        /// Set-only. The value is read only through IsReadyForWorldOrder.
        /// </summary>
        public bool IsEmptyAndNotChanged
        {
            set { m_bIsEmptyAndNotChanged = value; }
        }

        /// <summary>
        /// IsEmpty counts elements, not items, so a block holding one empty line is not ready.
        /// </summary>
        public bool IsReadyForWorldOrder
        {
            get { return IsEmpty && !IsUser && m_bIsEmptyAndNotChanged; }
        }
    }
}
