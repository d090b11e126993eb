namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{

	/// <summary></summary>
	public enum eExpressionType
	{
		/// <summary></summary>
		Binary,
		/// <summary></summary>
		Unary,
		/// <summary></summary>
		Value,
		/// <summary></summary>
		Variable,
		/// <summary></summary>
		Indexer,
		/// <summary></summary>
		Mapper,
	}

	/// <summary></summary>
	public interface IExpression
	{
		#region <IExpression Methods>
		/// <summary></summary>
		void Accept(IExpressionVisitor a_visitor);
		#endregion

		/// <summary></summary>
		IExpression Parent { get; set; }
		/// <summary></summary>
		eExpressionType Type { get; }
	}
}
