namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{

	/// <summary></summary>
	public enum eFormatUnits
	{
		/// <summary></summary>
		Imperial = 0,
		/// <summary></summary>
		Metric = 1,
		/// <summary></summary>
		Both = 2,
	}

	/// <summary></summary>
	public enum eComplexityCriterion
	{
		/// <summary></summary>
		ScriptLength = 0,
		/// <summary></summary>
		AmountOfUserParameters = 1,
		/// <summary></summary>
		AmountOfBlocksEveryWhere = 2,
		/// <summary></summary>
		AmountOfBlocksInLinearMove = 3,
		/// <summary></summary>
		AmountOfConditionsEveryWhere = 4,
		/// <summary></summary>
		AmountOfConditionsInLinearMove = 5,
	}
}
