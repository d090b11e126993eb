namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
	/// <summary>
	/// Parameterless factory for a C. Since it takes no arguments, whatever the product needs must
	/// be captured by the delegate's target or closure. Its name clashes with nothing in eOperator,
	/// whose Description strings give the source symbol of each operator.
	/// </summary>
	public delegate C Creator<C>();

	/// <summary></summary>
	public enum eOperator
	{
		/// <summary>Unknown Operator</summary> 
		[System.ComponentModel.Description("@unknown")]
		Unknown,
		
		/// <summary>Multiply Operator</summary> 
		[System.ComponentModel.Description("*")]
		Multiply, 

		/// <summary>Divide Operator</summary> 
		[System.ComponentModel.Description("/")]
		Divide,

		/// <summary>Plus Operator</summary> 
		[System.ComponentModel.Description("+")]
		Plus,

		/// <summary>Minus Operator</summary> 
		[System.ComponentModel.Description("-")]
		Minus,

		/// <summary>Equal Operator</summary> 
		[System.ComponentModel.Description("==")]
		Equal,

		/// <summary>Not Equal Operator</summary>
		[System.ComponentModel.Description("!=")]
		NotEqual,
		
		/// <summary>'Not' Operator</summary>
		[System.ComponentModel.Description("!")]
		Not,

		/// <summary>'Or' Operator</summary>
		[System.ComponentModel.Description("||")]
		Or,

		/// <summary>'And' Operator</summary>
		[System.ComponentModel.Description("&&")]
		And,

		/// <summary>Greater Operator</summary>
		[System.ComponentModel.Description(">")]
		Greater,

		/// <summary>Greater or Equal Operator</summary>
		[System.ComponentModel.Description(">=")]
		GreaterOrEqual,

		/// <summary>Less Operator</summary>
		[System.ComponentModel.Description("<")]
		Less,

		/// <summary>Less or Equal Operator</summary>
		[System.ComponentModel.Description("<=")]
		LessOrEqual,
		
		/// <summary>Remind Operator</summary>
		[System.ComponentModel.Description("%")]
		Remind,
	}
}
