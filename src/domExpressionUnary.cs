/*
 * A unary node wraps one sub-expression. The Subexpression setter points the child's Parent at
 * this node, and the node renders as the operator followed by the child. Accept calls
 * VisitExpressionUnary.
 */
using System;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    public class domExpressionUnary : IExpression
    {
        #region Non Public Fields

        private IExpression m_Subexpression;
        private IExpression m_Parent;

        #endregion

        #region Public Fields

        public eOperator Operator;

        #endregion

        #region Public Properties

        public IExpression Subexpression
        {
            get
            {
                return m_Subexpression;
            }
            // Assigning null throws NullReferenceException, because Parent is set on the value.
            set
            {
                m_Subexpression = value;
                m_Subexpression.Parent = this;
            }
        }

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

        public eExpressionType Type { get { return eExpressionType.Unary; } }

        #endregion

        public override string ToString()
        {
            // This writes the enum member name, not the description text that binary nodes get
            // from domHelper. A binary subexpression is always parenthesised here, because its
            // parent is unary.
            return this.Operator.ToString() + " " + m_Subexpression.ToString();
        }

        public void Accept(IExpressionVisitor a_visitor)
        {
            a_visitor.VisitExpressionUnary(this);
        }
    }
}
