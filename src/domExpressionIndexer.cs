/*
 * This node renders a name indexed by a sub-expression as Name[index]. The Index setter points the
 * child's Parent at this node, so a binary index is not parenthesised.
 */
using System;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    public class domExpressionIndexer : IExpression
    {
        #region Non Public Fields

        private IExpression m_Parent;
        private IExpression m_Index;

        #endregion

        #region Public Fields

        public string Name;

        #endregion

        #region Public Properties

        public IExpression Index
        {
            get
            {
                return m_Index;
            }
            // Assigning null throws NullReferenceException, because Parent is set on the value.
            set
            {
                m_Index = value;
                m_Index.Parent = this;
            }
        }

        public eExpressionType Type { get { return eExpressionType.Indexer; } }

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

        #endregion

        /// <summary>
        /// Index must be set, or this throws.
        /// </summary>
        public override string ToString()
        {
            return Name + "[" + Index.ToString() + "]";
        }

        public void Accept(IExpressionVisitor a_visitor)
        {
            a_visitor.VisitExpressionIndexer(this);
        }
    }
}
