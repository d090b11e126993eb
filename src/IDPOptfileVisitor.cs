/*
 * Declares the callbacks for walking a parsed opt-file tree of blocks, block elements, block items
 * and words. Container nodes get a Start method that returns bool and an End method that takes the
 * same node, so an implementation sees entry and exit in pairs. Leaf items get a single method
 * each.
 */
namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
	using Veltelio.Fundamental.Localization.LocaleSupport.Data;

	#region <IDPOptfileVisitor Interface>

	public interface IDPOptfileVisitor
	{
		/// <summary>
		/// Takes no node and has no matching end callback, unlike the other Start methods.
		/// </summary>
		void VisitBlockListStart();
		bool VisitBlockStart(domDuctPostBlock a_item);
		void VisitBlockEnd(domDuctPostBlock a_item);
		

		bool VisitBlockElementLineStart(domDuctPostBlockElementLine a_item);
		void VisitBlockElementLineEnd(domDuctPostBlockElementLine a_item);

		bool VisitBlockElementIfStart(domDuctPostBlockElementIf a_item);
		void VisitBlockElementIfEnd(domDuctPostBlockElementIf a_item);
		bool VisitBlockElementIfElseListStart(domDuctPostBlockElementList a_item);
		void VisitBlockElementIfElseListEnd(domDuctPostBlockElementList a_item);
		/// <summary>
		/// Sections are a type nested in the if element, so each section is bracketed separately
		/// from the if as a whole.
		/// </summary>
		bool VisitBlockElementIfSectionStart(domDuctPostBlockElementIf.Section a_item);
		void VisitBlockElementIfSectionEnd(domDuctPostBlockElementIf.Section a_item);

		bool VisitBlockElementRepeatStart(domDuctPostBlockElementRepeat a_item);
		void VisitBlockElementRepeatEnd(domDuctPostBlockElementRepeat a_item);
		

		
		void VisitBlockItemText(domDuctPostBlockItemText a_item);
		void VisitBlockItemWord(domDuctPostBlockItemWord a_item);
		void VisitBlockItemEdit(domDuctPostBlockItemEdit a_item);
		void VisitBlockItemSet(domDuctPostBlockItemSet a_item);
		void VisitBlockItemError(domDuctPostBlockItemError a_item);
		void VisitBlockItemCallBlock(domDuctPostBlockItemCallBlock a_item);
		void VisitBlockItemResetCounter(domDuctPostBlockItemResetCounter a_item);
		void VisitBlockItemCode(domDuctPostBlockItemCode a_item);
		void VisitBlockItemKey(domDuctPostBlockItemKey a_item);

		void VisitWord(domWord a_item);

		/// <summary>
		/// End is declared before Start here; declaration order does not fix the order of calls.
		/// </summary>
		void VisitOptfileEnd(domDuctPostOptFile a_item);
		bool VisitOptfileStart(domDuctPostOptFile a_item);
	}
	#endregion
}
