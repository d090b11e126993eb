/*
 * A binary node in an expression tree. The First and Second setters point each child's Parent back
 * at this node, and a binary child later uses that link to decide on parentheses. ToString writes
 * the first operand, the operator text from domHelper and the second operand, wrapping the result
 * when IsGroupingRequired says so. Accept only dispatches to the visitor's binary method.
 */
using System;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    public class domExpressionBinary : IExpression
    {
        #region Non Public Fields

        private IExpression m_First;
        private IExpression m_Parent;
        private IExpression m_Second;

        #endregion

        #region Public Fields

        public eOperator Operator;

        #endregion

        #region Public Properties

        public IExpression First
        {
            get
            {
                return m_First;
            }
            // The child's Parent is set through the new value, so assigning null throws
            // NullReferenceException.
            set
            {
                m_First = value;
                m_First.Parent = this;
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

        public IExpression Second
        {
            get
            {
                return m_Second;
            }
            set
            {
                m_Second = value;
                m_Second.Parent = this;
            }
        }

        public eExpressionType Type { get { return eExpressionType.Binary; } }

        #endregion

        public override string ToString()
        {
            // Both operands must be set, or ToString throws.
            string sRet = First.ToString() + " " + domHelper.OperatorToString(Operator) + " " + Second.ToString();
            if (IsGroupingRequired()) {
                return "(" + sRet + ")";
            }
            return sRet;
        }

        /// <summary>
        /// A node at the root or directly under an indexer gets no parentheses, and a node under a
        /// unary always gets them. Otherwise only the listed additive, Or and comparison operators
        /// are wrapped, and any other operator never is. The parent's own operator is not
        /// consulted, so in "a + b" under another binary node, the inner part still renders as "(a
        /// + b)".
        /// </summary>
        public bool IsGroupingRequired()
        {
            if (m_Parent==null) { return false; }
            if (m_Parent.Type == eExpressionType.Indexer) { return false; }

            if (m_Parent.Type == eExpressionType.Unary) {
                return true;
            }

            if (Operator == eOperator.Or || 
                Operator == eOperator.Plus || 
                Operator == eOperator.Minus ||
                Operator == eOperator.Greater ||
                Operator == eOperator.GreaterOrEqual ||
                Operator == eOperator.Equal ||
                Operator == eOperator.NotEqual ||
                Operator == eOperator.Less ||
                Operator == eOperator.LessOrEqual
                ) {
                return true;
            }
            return false;
        }


        public void Accept(IExpressionVisitor a_visitor)
        {
            a_visitor.VisitExpressionBinary(this);
        }
    }
}
