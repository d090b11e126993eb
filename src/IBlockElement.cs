namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
	using System.Collections.Generic;

	/// <summary>Represents block element type</summary>
	public enum eBlockElementType
	{
		/// <summary>If prototype</summary>
		If,
		/// <summary>Repeat prototype</summary>
		Repeat,
		/// <summary>Line prototype</summary>
		Line,
		/// <summary>Comment prototype</summary>
		Comment,
	}

	/// <summary>Represents block element interface which is any element contained by block like If,Repeat and Line</summary>
	public interface IBlockElement
	{
		/// <summary>Gets BlockElement type</summary>
		eBlockElementType Type
		{
			// Fixed per implementing class; a line always reports Line.
			get;
		}
		/// <summary>Gets list of BlockElement children</summary>
		IList<domDuctPostBlockItem> Items
		{
			// For a line this is the element itself, so edits reach the element.
			get;
		}
		/// <summary>Accepts IDPOptfileVisitor acceptor.</summary>
		/// <param name="a_visitor"></param>
		void Accept(IDPOptfileVisitor a_visitor);
	}
}
