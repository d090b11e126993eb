/*
 * A leaf expression rendered as word{Name}. It has no children, and its Parent is set by the
 * enclosing node's setter. Accept calls VisitExpressionMapper.
 */
using System;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    public class domExpressionMapper : IExpression
    {
        #region Non Public Fields

        private IExpression m_Parent;

        #endregion

        #region Public Fields

        public string Name;

        #endregion

        #region Public Properties

        public IExpression Parent
        {
            get
            {
                return m_Parent;
            }

            set
            {
                m_Parent = value;
            }
        }

        public eExpressionType Type { get { return eExpressionType.Mapper; } }

        #endregion

        public override string ToString()
        {
            // A null Name gives "word{}", because string concatenation treats null as empty.
            return "word{" + Name + "}";
        }

        public void Accept(IExpressionVisitor a_visitor)
        {
            a_visitor.VisitExpressionMapper(this);
        }
    }
}
