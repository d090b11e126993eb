/*
 * Abstract base of block items. It holds an item type fixed at construction, an output-to-tape
 * flag that starts Unknown, a semicolon flag that starts true and an overridable word name that is
 * empty by default. By default its visitor hook does nothing and ToString returns an empty string.
 */
using System;
using Optfile=Veltelio.Postprocessor.Dom.Optfile;
using Fundamental = Veltelio.Postprocessor.Dom.Fundamental;


namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    public abstract class domDuctPostBlockItem
    {
        private Optfile.eOutputToTape m_outputToTape  = Optfile.eOutputToTape.Unknown;
        /// <summary>
        /// EndsWithSemicolon on a line reads this flag through ContainsSemicolon on the line's last
        /// item.
        /// </summary>
        protected bool m_bContainsSemicolon = true;
        private eBlockItemType m_type = eBlockItemType.Unknown;

        public domDuctPostBlockItem(eBlockItemType a_type) {
            m_type = a_type;
        }

        public override string ToString()
        {
            return "";
        }

        /// <summary>
        /// Once the flag is No, later assignments are ignored. From Unknown or Yes, any value can
        /// be set.
        /// </summary>
        public Veltelio.Postprocessor.Dom.Optfile.eOutputToTape OutputToTape
        {
            get { return m_outputToTape; }
            set
            {
                if (m_outputToTape != Optfile.eOutputToTape.No)
                {
                    m_outputToTape = value;
                }
            }
        }

        public eBlockItemType Type { get { return m_type; } }

        /// <summary>
        /// The base returns an empty string, which SortByWordOrder never treats as a duplicate to
        /// merge.
        /// </summary>
        public virtual string WordName
        {
            get { return string.Empty; }
        }

        public virtual void Accept(IDPOptfileVisitor a_visitor)
        {
        }

        #region Public Properties

        public virtual bool ContainsSemicolon
        {
            get { return m_bContainsSemicolon; }
            set { m_bContainsSemicolon = value; }
        }

        #endregion
    }
}
