namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
	using Veltelio.Fundamental.Localization.LocaleSupport.Data;

	/// <summary></summary>
	public interface IDuctPostBlockItemWithWord
	{
		#region <IDuctPostBlockItemWithWord Properties>
		/// <summary></summary>
		domWord Word { get; }
		#endregion
	}
}
