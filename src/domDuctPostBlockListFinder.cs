/*
 * Walks a parsed post-processor block list as a visitor and records whether the word name of any
 * word, code or key item satisfies a caller-supplied predicate. The caller sets FindWordPredicate
 * before the walk and reads IsFoundItem afterwards. Every other visit method is empty or just
 * returns true, so only those three item kinds can change the result.
 */
using System;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    /// <summary>
    /// Used to determine if a document contains a specific keyword.
    /// </summary>
    public class domDuctPostBlockListFinder : IDPOptfileVisitor
    {
        /// <summary>
        /// Only ever goes from false to true; nothing in the class resets it, so reusing one
        /// instance for a second search keeps any earlier hit.
        /// </summary>
        protected bool m_bFound = false;
        /// <summary>
        /// The default predicate rejects every name, so a finder whose predicate was never set
        /// always reports nothing found.
        /// </summary>
        public Predicate<String> m_pWordPredicate = new Predicate<String>(
            delegate (String a_sWordName) { return false; }
        );

        public Predicate<String> FindWordPredicate
        {
            get { return m_pWordPredicate; }
            set { m_pWordPredicate = value; }
        }

        public bool IsFoundItem
        {
            get { return m_bFound; }
        }

        // visitor-methods for block list

        public void VisitBlockListStart()
        {

        }

        public bool VisitBlockStart(domDuctPostBlock a_item)
        {
            return true;
        }

        public void VisitBlockEnd(domDuctPostBlock a_item)
        {

        }

        public bool VisitBlockElementLineStart(domDuctPostBlockElementLine a_item)
        {
            return true;
        }

        public void VisitBlockElementLineEnd(domDuctPostBlockElementLine a_item)
        {

        }

        public bool VisitBlockElementIfStart(domDuctPostBlockElementIf a_item)
        {
            return true;
        }

        public void VisitBlockElementIfEnd(domDuctPostBlockElementIf a_item)
        {

        }

        public bool VisitBlockElementIfElseListStart(domDuctPostBlockElementList a_item)
        {
            return true;
        }

        public void VisitBlockElementIfElseListEnd(domDuctPostBlockElementList a_item)
        {

        }

        public bool VisitBlockElementIfSectionStart(domDuctPostBlockElementIf.Section a_item)
        {
            return true;
        }

        public void VisitBlockElementIfSectionEnd(domDuctPostBlockElementIf.Section a_item)
        {

        }

        public bool VisitBlockElementRepeatStart(domDuctPostBlockElementRepeat a_item)
        {
            return true;
        }

        public void VisitBlockElementRepeatEnd(domDuctPostBlockElementRepeat a_item)
        {

        }

        // block items

        public void VisitBlockItemText(domDuctPostBlockItemText a_item)
        {

        }

        /// <summary>
        /// The predicate is called with each word name; a true result sets the flag, while a false
        /// one leaves an earlier hit in place, so the result is an OR over all checked items.
        /// </summary>
        public void VisitBlockItemWord(domDuctPostBlockItemWord a_item)
        {
            if (m_pWordPredicate(a_item.WordName)) m_bFound = true;
        }

        public void VisitBlockItemEdit(domDuctPostBlockItemEdit a_item)
        {

        }

        public void VisitBlockItemSet(domDuctPostBlockItemSet a_item)
        {

        }

        public void VisitBlockItemError(domDuctPostBlockItemError a_item)
        {

        }

        public void VisitBlockItemCallBlock(domDuctPostBlockItemCallBlock a_item)
        {

        }

        public void VisitBlockItemResetCounter(domDuctPostBlockItemResetCounter a_item)
        {

        }

        /// <summary>
        /// Code items are matched by their word name in the same way as word items.
        /// </summary>
        public void VisitBlockItemCode(domDuctPostBlockItemCode a_item)
        {
            if (m_pWordPredicate(a_item.WordName)) m_bFound = true;
        }

        public void VisitBlockItemKey(domDuctPostBlockItemKey a_item)
        {
            if (m_pWordPredicate(a_item.WordName)) m_bFound = true;
        }

        // visitor-methods for the operation script

        public void VisitWord(domWord a_item)
        {

        }

        public void VisitOptfileEnd(domDuctPostOptFile a_item)
        {

        }

        /// <summary>
        /// Starting a file does not clear the found flag.
        /// </summary>
        public bool VisitOptfileStart(domDuctPostOptFile a_item)
        {
            return true;
        }
    }

}
