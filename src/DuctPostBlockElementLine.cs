/*
 * One line of a block is a list of items that also acts as a block element. ToString joins
 * non-null items with semicolons, and Accept hands each item to the visitor between start and end
 * calls. SortByWordOrder reorders the items by where their word name stands in a given order list,
 * then prunes the sorted result. It collapses runs of comments, drops items whose word or
 * parameter is missing and marks unlisted words as not output. It also merges neighbours with the
 * same word name, using MergeDuplicatedWords to choose the survivor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Veltelio.Postprocessor.Dom.Optfile;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    public class domDuctPostBlockElementLine : List<domDuctPostBlockItem>, IBlockElement
    {
        public eBlockElementType Type { get { return eBlockElementType.Line; } }

        public IList<domDuctPostBlockItem> Items { get { return this; } }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in this)
            {
                if (item == null) { continue; }
                sb.Append(item.ToString() + ";");
            }
            // Trim drops the trailing separator, for example "A;B;" becomes "A;B", but it also
            // strips any semicolons at the outer ends of the first or last item's own text.
            return sb.ToString().Trim(';');
        }

        public void Accept(IDPOptfileVisitor a_visitor)
        {
            if(!a_visitor.VisitBlockElementLineStart(this)) { return; }
            foreach (var blockItem in this)
            {
                blockItem.Accept(a_visitor);
            }
            a_visitor.VisitBlockElementLineEnd(this);
        }

        /// <summary>
        /// The rank is the word's index in a_wordOrder. Comments rank as "msg", and items with no
        /// valid or no listed word get -1000, so they sort first. Example: with order ["G","X"],
        /// the items X, unknown, G sort to unknown, G, X. List.Sort is not stable, so items of
        /// equal rank may change their relative order.
        /// </summary>
        public void SortByWordOrder(List<string> a_wordOrder)
        {
            Comparison<domDuctPostBlockItem> comparison = new Comparison<domDuctPostBlockItem>(
                (a_bi1, a_bi2) =>
                {
                    int val1 = GetRankOfBlockItem(a_bi1, a_wordOrder);
                    int val2 = GetRankOfBlockItem(a_bi2, a_wordOrder);
                    return val1 - val2;
                });

            this.Sort(comparison);

            // After each removal i is decremented, so the item that slid into position i is
            // examined next.
            for (int i = 0; i < this.Count; i++)
            {
                // Item sets skip every pruning step below.
                if (this[i] is domDuctPostBlockItemSet) continue;

                if (this[i].Type == eBlockItemType.Comment)
                {
                    // A comment followed by another comment is removed, so only the last comment
                    // of each run survives.
                    if (i < this.Count - 1 && this[i + 1].Type == eBlockItemType.Comment)
                    {
                        this.RemoveAt(i);
                        i--;
                    }
                    continue;
                }

                if (this[i] is IDuctPostBlockItemWithWord)
                {
                    IDuctPostBlockItemWithWord withWord = this[i] as IDuctPostBlockItemWithWord;
                    // This is the same test GetRankOfBlockItem applies, so these dropped items had
                    // rank -1000.
                    if (!IsWordValid(withWord.Word))
                    {
                        this.RemoveAt(i);
                        i--;
                        continue;
                    }
                }

                // The OutputToTape setter ignores later writes once the value is No, so this
                // marking is final.
                if (!a_wordOrder.Contains(this[i].WordName))
                {
                    this[i].OutputToTape = eOutputToTape.No;
                }
                // Items with empty word names never merge. When MergeDuplicatedWords returns true
                // the second item is removed, otherwise the first. Because i is then decremented
                // and the loop continues, the survivor is compared again, so a run of three
                // same-name items collapses to one.
                if (i < this.Count - 1 && this[i].WordName != string.Empty && this[i].WordName == this[i + 1].WordName)
                {
                    if (MergeDuplicatedWords(this[i], this[i + 1]))
                    {
                        this.RemoveAt(i + 1);
                    }
                    else
                    {
                        this.RemoveAt(i);
                    }
                    i--;
                    continue;
                }
            } // for (int i = 0; i < this.Count; i++)
        }

        /// <summary>
        /// Returns true to keep the first item and false to keep the second. The output flags are
        /// reconciled first: if either flag is Yes and neither is No, both become Yes. A word item
        /// with no expression loses to a following code item or to a word item that has an
        /// expression. In every other case the first item wins.
        /// </summary>
        protected bool MergeDuplicatedWords(domDuctPostBlockItem a_item1, domDuctPostBlockItem a_item2)
        {
            if (a_item1.OutputToTape == eOutputToTape.Yes || a_item2.OutputToTape == eOutputToTape.Yes)
            {
                if (a_item1.OutputToTape != eOutputToTape.No && a_item2.OutputToTape != eOutputToTape.No)
                {
                    a_item1.OutputToTape = eOutputToTape.Yes;
                    a_item2.OutputToTape = eOutputToTape.Yes;
                }
            }

            if (a_item1 is domDuctPostBlockItemCode)
            {
                return true;
            }

            if (a_item1 is domDuctPostBlockItemWord && (a_item1 as domDuctPostBlockItemWord).Value.Expression == null)
            {
                if (a_item2 is domDuctPostBlockItemCode)
                {
                    return false;
                }

                if (a_item2 is domDuctPostBlockItemWord && (a_item2 as domDuctPostBlockItemWord).Value.Expression != null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Comments take the position of "msg" in the order list. An item carrying a word needs
        /// both the word and its parameter, otherwise it falls through to -1000.
        /// </summary>
        protected int GetRankOfBlockItem(domDuctPostBlockItem a_item, List<string> a_wordOrder)
        {
            if (a_item.Type == eBlockItemType.Comment)
            {
                return GetIndexOfWord("msg", a_wordOrder);
            }

            if (a_item is IDuctPostBlockItemWithWord)
            {
                IDuctPostBlockItemWithWord withWord = a_item as IDuctPostBlockItemWithWord;
                if (IsWordValid(withWord.Word))
                {
                    return GetIndexOfWord(withWord.Word.Name, a_wordOrder);
                }
            }

            return -1000;
        }

        protected bool IsWordValid(domWord a_item)
        {
            if (a_item == null) { return false; }
            if (a_item.Parameter == null) { return false; }
            return true;
        }


        /// <summary>
        /// A name that is not in the list gets -1000, which places it before every listed word.
        /// </summary>
        protected int GetIndexOfWord(string a_name, List<string> a_wordOrder)
        {
            if (a_wordOrder.Contains(a_name))
            {
                return a_wordOrder.IndexOf(a_name);
            }
            return -1000;
        }


        /// <summary>
        /// On an empty line this throws ArgumentOutOfRangeException, because it indexes Count - 1.
        /// </summary>
        public bool EndsWithSemicolon()
        {
            return this[Count - 1].ContainsSemicolon;
        }
    }
}
