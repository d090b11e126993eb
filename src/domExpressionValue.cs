/*
 * A leaf constant that holds any object and renders it as text. Accept calls VisitExpressionValue.
 */
using System;
using System.Globalization;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    public class domExpressionValue : IExpression
    {
        #region Non Public Fields

        private IExpression m_Parent;

        #endregion

        #region Public Fields

        public object Value;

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

        public eExpressionType Type { get { return eExpressionType.Value; } }

        #endregion

        public override string ToString()
        {
            // Doubles use the invariant culture, so 1.5 renders as "1.5" even under a culture that
            // uses a decimal comma. Other types use their own ToString, and a null Value throws.
            if (Value is double)
            {
                return ((double)Value).ToString(CultureInfo.InvariantCulture);
            }
            return Value.ToString();
        }

        public void Accept(IExpressionVisitor a_visitor)
        {
            a_visitor.VisitExpressionValue(this);
        }
    }
}
