/*
 * This is the ordered element list of a block. GetLastLine and AddItem append items to the
 * trailing line, starting a new line when asked or when the last element is not a line. Items
 * exposes the item lists of all elements through one domListMerger. ToString writes each element
 * on its own line, and Accept forwards the visitor to each element in order.
 */
using System.Collections.Generic;
using System.Text;
using Optfile = Veltelio.Postprocessor.Dom.Optfile;
using Veltelio.Postprocessor.Dom.Fundamental;


namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    public class domDuctPostBlockElementList : List<IBlockElement>
    {
        #region Public Methods

        /// <summary>
        /// A new line is always appended when the list is empty or a_bAddNew is true. Otherwise the
        /// last element is reused if it is a line, and a new line is appended if it is not.
        /// </summary>
        public domDuctPostBlockElementLine GetLastLine(bool a_bAddNew)
        {
            domDuctPostBlockElementLine line;
            if (Count == 0 || a_bAddNew)
            {
                line = new domDuctPostBlockElementLine();
                Add(line);
                return line;
            }

            line = this[Count - 1] as domDuctPostBlockElementLine;
            if (line == null)
            {
                line = new domDuctPostBlockElementLine();
                Add(line);
            }

            return line;
        }

        /// <summary>
        /// The default is true, so a call without the second argument puts the item on a fresh
        /// line. Pass false to append it to the current last line.
        /// </summary>
        public void AddItem(domDuctPostBlockItem a_item, bool a_bAddNewLine=true)
        {
            domDuctPostBlockElementLine line = GetLastLine(a_bAddNewLine);
            line.Add(a_item);
        }

        #endregion

        #region Public Properties


        public IList<domDuctPostBlockItem> Items
        {
            // Each get builds a new domListMerger over the item lists that GetElementLists yields
            // for the elements.
            get { return new domListMerger<domDuctPostBlockItem>(GetElementLists()); }
        }

        #endregion

        #region Non Public Methods

        /// <summary>
        /// Yields each element's Items lazily in list order. As with any List enumerator, changing
        /// this list during enumeration makes MoveNext throw.
        /// </summary>
        private IEnumerable<IList<domDuctPostBlockItem>> GetElementLists()
        {
            using (var it = GetEnumerator())
            {
                while (it.MoveNext())
                {
                    var element = it.Current;
                    yield return element.Items;
                }
            }
        }

        #endregion


        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in this) { sb.AppendLine(item.ToString()); }
            return sb.ToString();
        }

        public void Accept(IDPOptfileVisitor a_visitor)
        {
            foreach (var element in this)
            {
                element.Accept(a_visitor);
            }
        }
    }
}
