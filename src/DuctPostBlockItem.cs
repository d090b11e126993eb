using System;
using Optfile=Veltelio.Postprocessor.Dom.Optfile;
using Fundamental = Veltelio.Postprocessor.Dom.Fundamental;


namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    public abstract class domDuctPostBlockItem
    {
        private Optfile.eOutputToTape m_outputAlways  = Optfile.eOutputToTape.Unknown;
        protected bool m_bContainsSemicolon = true;
        private eBlockItemType m_type = eBlockItemType.Unknown;

        public domDuctPostBlockItem(eBlockItemType a_type) {
            m_type = a_type;
        }

        public override string ToString()
        {
            return "";
        }

        public Veltelio.Postprocessor.Dom.Optfile.eOutputToTape OutputToTape
        {
            get { return m_outputAlways; }
            set
            {
                if (m_outputAlways != Optfile.eOutputToTape.No)
                {
                    m_outputAlways = value;
                }
            }
        }

        public eBlockItemType Type { get { return m_type; } }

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
