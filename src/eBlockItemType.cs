namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
	/// <summary></summary>
	public enum eBlockItemType
	{
		/// <summary></summary>
		Unknown = -1,
		/// <summary></summary>
		Text,
		/// <summary></summary>
		Word,
		/// <summary></summary>
		Edit,
		/// <summary></summary>
		Set,
		/// <summary></summary>
		Error,
		/// <summary></summary>
		CallBlock,
		/// <summary></summary>
		ResetCounter,
		/// <summary></summary>
		Code,
		/// <summary></summary>
		Key,
		/// <summary></summary>
		Comment,
	}
}
