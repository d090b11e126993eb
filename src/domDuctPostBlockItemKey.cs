/*
 * A block item that outputs a DuctPost key. It holds the key, an optional value (a key or an
 * expression) and passes word lookups on to the key's word. Unlike the word item, it does not add
 * itself to the word's BlockItems.
 */
using Veltelio.Postprocessor.Dom.Expression;
using Veltelio.Postprocessor.Dom.Fundamental;
using Veltelio.Postprocessor.Dom.Optfile;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
  public class domDuctPostBlockItemKey : domDuctPostBlockItem, IValueHolder, IDuctPostBlockItemWithWord
  {
    public domDuctPostBlockItemKey(domKey a_key) : base(eBlockItemType.Key) { m_key = a_key; }

    private readonly domKey m_key;

    public domKey Key { get { return m_key; } }

    protected readonly domDuctPostBlockItemValue m_value = new domDuctPostBlockItemValue();

    public domDuctPostBlockItemValue Value { get { return m_value; } }


    /// <summary>
    /// Returns an empty name rather than null when the key has no word.
    /// </summary>
    public override string WordName { get { return null != m_key.Word ? m_key.Word.Name : string.Empty; } }

    public domWord Word { get { return m_key.Word; } }

    
    public override string ToString() { return string.Format("key<{0}>{1}", m_key.Name, Value.ToString()); }

    public override void Accept(IDPOptfileVisitor a_visitor) { a_visitor.VisitBlockItemKey(this); }
  } // domDuctPostBlockItemKey
}
