namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
	using Veltelio.Fundamental.Localization.LocaleSupport.Data;

	/// <summary></summary>
	public interface IExpressionVisitor
	{
		/// <summary></summary>
		void VisitExpressionVariable(domExpressionVariable a_acceptor);
		/// <summary></summary>
		void VisitExpressionValue(domExpressionValue a_acceptor);
		/// <summary></summary>
		void VisitExpressionUnary(domExpressionUnary a_acceptor);
		/// <summary></summary>
		void VisitExpressionBinary(domExpressionBinary a_acceptor);
		/// <summary></summary>
		void VisitExpressionIndexer(domExpressionIndexer a_acceptor);
		/// <summary></summary>
		void VisitExpressionMapper(domExpressionMapper a_acceptor);
		/// <summary></summary>
		void Append(object a_value);
	}
}
