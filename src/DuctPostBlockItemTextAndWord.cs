/*
 * Defines two leaf items of a DuctPost block: literal text and a reference to a word. It also
 * defines the value holder that a word item carries. A word item adds itself to its word's
 * BlockItems when the word is assigned, so the word can reach the items that output it. The item's
 * Value can then take a key or an expression. Each item passes itself to its own visitor method in
 * Accept.
 */
using System;
using Veltelio.Postprocessor.Dom.Expression;
using Veltelio.Postprocessor.Dom.Fundamental;
using Veltelio.Postprocessor.Dom.Optfile;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
  public class domDuctPostBlockItemText : domDuctPostBlockItem
  {
    private string m_text = string.Empty;

    public domDuctPostBlockItemText(string a_sValue) : base(eBlockItemType.Text) { Text = a_sValue; }

    public string Text
    {
      get { return m_text; }
      // Trailing whitespace is removed, so "X  " is stored and printed as 'X'. Calling TrimEnd on
      // null would throw, so the constructor needs a non-null string.
      set { m_text = value.TrimEnd(); }
    }

    public override string ToString() { return string.Format("'{0}'", m_text); }
    public override void Accept(IDPOptfileVisitor a_visitor) { a_visitor.VisitBlockItemText(this); }
  } // domDuctPostBlockItemText

  public class domDuctPostBlockItemWord : domDuctPostBlockItem, IValueHolder, IDuctPostBlockItemWithWord
  {
    public domDuctPostBlockItemWord(domWord a_word) : base(eBlockItemType.Word) { Word = a_word; }

    private domWord m_word;

    public domWord Word
    {
      get { return m_word; }
      set
      {
        m_word = value;
        // The item is added to the word's BlockItems on every assignment, including the first one,
        // made in the constructor.
        m_word.BlockItems.Add(this);
      }
    }

    protected readonly domDuctPostBlockItemValue m_value = new domDuctPostBlockItemValue();

    public domDuctPostBlockItemValue Value { get { return m_value; } }


    public override string WordName { get { return m_word.Name; } }

    public override string ToString() { return string.Format("word<{0}>{1}", WordName, Value.ToString()); }

    public override void Accept(IDPOptfileVisitor a_visitor) { a_visitor.VisitBlockItemWord(this); }
  } // domDuctPostBlockItemWord

  public class domDuctPostBlockItemValue
  {
    private IExpression m_expression;

    public IExpression Expression
    {
      get { return m_expression; }
      set { m_expression = value; }
    }

    private domKey m_key;

    public domKey Key
    {
      get { return m_key; }
      set { m_key = value; }
    }

    /// <summary>
    /// A value with neither a key nor an expression counts as empty, and ToString then returns an
    /// empty string.
    /// </summary>
    public bool IsEmpty { get { return m_key == null && m_expression == null; } }

    public override string ToString()
    {
      // A key takes precedence over an expression when both are set.
      if (m_key != null) return string.Format("=key<{0}>", m_key.Name);
      if (Expression != null) return string.Format("=({0})", m_expression.ToString());
      return string.Empty;
    } // ToString
  } // domDuctPostBlockItemValue
}
