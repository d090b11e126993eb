namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{

	/// <summary></summary>
	public interface IValueHolder
	{
		#region <IValueHolder Properties>
		/// <summary></summary>
		domDuctPostBlockItemValue Value { get; }
		#endregion
	}
}
