/*
 * Holds the other simple DuctPost block items: an error message, a counter reset, a block call and
 * a code. It also holds the two compound elements, repeat and if, which contain nested element
 * lists. A compound element visits in a fixed order: first a start call, then the children, then
 * an end call. If the start call returns false, the children are skipped. The if element keeps its
 * conditional sections in order and has one else list. Its Items view joins all of their item
 * lists through a list merger.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Veltelio.Postprocessor.Dom.Expression;
using Veltelio.Postprocessor.Dom.Fundamental;
using Veltelio.Postprocessor.Dom.Optfile;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
  public class domDuctPostBlockItemError : domDuctPostBlockItem
  {
    private string m_sMessage;

    public domDuctPostBlockItemError(string a_sMessage) : base(eBlockItemType.Error) { m_sMessage = a_sMessage; }

    // valid syntax is error<message>
    public string Message { get { return m_sMessage; } set { m_sMessage = value; } }

    public override string ToString() { return string.Format("error<{0}>", m_sMessage); }
    public override void Accept(IDPOptfileVisitor a_visitor) { a_visitor.VisitBlockItemError(this); }
  } // domDuctPostBlockItemError

  public class domDuctPostBlockItemResetCounter : domDuctPostBlockItem
  {
    public domDuctPostBlockItemResetCounter() : base(eBlockItemType.ResetCounter) { }
    public override string ToString() { return "reset<counter>"; }
    public override void Accept(IDPOptfileVisitor a_visitor) { a_visitor.VisitBlockItemResetCounter(this); }
  } // domDuctPostBlockItemResetCounter

  public class domDuctPostBlockItemCallBlock : domDuctPostBlockItem
  {
    private readonly string m_sBlock;

    public domDuctPostBlockItemCallBlock(string a_sBlock)
      : base(eBlockItemType.CallBlock)
    {
      // Every plus sign is removed from the block name, so 'tool+change' is stored and printed as
      // 'toolchange'.
      m_sBlock = a_sBlock.Replace("+", string.Empty);
    }

    public string Block { get { return m_sBlock; } }

    public override string ToString() { return string.Format("block<{0}>", m_sBlock); }

    public override void Accept(IDPOptfileVisitor a_visitor) { a_visitor.VisitBlockItemCallBlock(this); }
  } // domDuctPostBlockItemCallBlock

  public class domDuctPostBlockItemCode : domDuctPostBlockItem, IDuctPostBlockItemWithWord
  {
    private readonly domCode m_code;

    public domDuctPostBlockItemCode(domCode a_code) : base(eBlockItemType.Code) { m_code = a_code; }

    public domCode Code { get { return m_code; } }

    /// <summary>
    /// Returns an empty name rather than null when the code has no word.
    /// </summary>
    public override string WordName { get { return null != m_code.Word ? m_code.Word.Name : string.Empty; } }

    public domWord Word { get { return m_code.Word; } }


    public override string ToString() { return string.Format("code<{0}>", m_code.Name); }
    public override void Accept(IDPOptfileVisitor a_visitor) { a_visitor.VisitBlockItemCode(this); }
  } // domDuctPostBlockItemCode

  public class domDuctPostBlockElementRepeat : IBlockElement
  {
    public domDuctPostBlockElementRepeat(IExpression a_expression)
    {
      m_expression = a_expression;
    }

    private IExpression m_expression;

    public IExpression Expression { get { return m_expression; } set { m_expression = value; } }

    private readonly domDuctPostBlockElementList m_elements = new domDuctPostBlockElementList();

    public domDuctPostBlockElementList Elements { get { return m_elements; } }

    public eBlockElementType Type { get { return eBlockElementType.Repeat; } }

    /// <summary>
    /// Gives the items of the nested list directly, so callers see the repeat body as a single item
    /// list.
    /// </summary>
    public IList<domDuctPostBlockItem> Items { get { return m_elements.Items; } }


    public override string ToString()
    {
      return "repeat(" + m_expression.ToString() + ")" + Environment.NewLine +
        m_elements.ToString() + Environment.NewLine +
        "end repeat" + Environment.NewLine;
    }


    public void Accept(IDPOptfileVisitor a_visitor)
    {
      // When the start call returns false, both the body and the end call are skipped.
      if (a_visitor.VisitBlockElementRepeatStart(this))
      {
        Elements.Accept(a_visitor);
        a_visitor.VisitBlockElementRepeatEnd(this);
      }
    } // Accept

  } // domDuctPostBlockElementRepeat

  public class domDuctPostBlockElementIf : IBlockElement
  {
    private List<Section> m_sections = new List<Section>();

    /// <summary>
    /// Section is a struct, so each Section read from Sections or from a foreach is a copy.
    /// Assigning its fields there does not change the stored section.
    /// </summary>
    public struct Section
    {
      public IExpression Expression;
      public domDuctPostBlockElementList Elements;
      public bool First;

      public void Accept(IDPOptfileVisitor a_visitor)
      {
        if (a_visitor.VisitBlockElementIfSectionStart(this))
        {
          Elements.Accept(a_visitor);
          a_visitor.VisitBlockElementIfSectionEnd(this);
        }
      } // Accept
    } // Section

    public List<Section> Sections
    {
      get { return m_sections; }
    }

    public domDuctPostBlockElementList CreateSection(IExpression a_expression)
    {
      // First is true only for the section created while the list is still empty, which is the
      // opening if. Later sections become else-if branches.
      Section section = new Section() { Expression = a_expression, Elements = new domDuctPostBlockElementList(), First = m_sections.Count == 0 };
      m_sections.Add(section);
      return section.Elements;
    } // CreateSection

    private domDuctPostBlockElementList m_elseElements = new domDuctPostBlockElementList();

    public domDuctPostBlockElementList ElseElements { get { return m_elseElements; } }

    public eBlockElementType Type { get { return eBlockElementType.If; } }

    private IEnumerable<IList<domDuctPostBlockItem>> GetItemLists()
    {
      foreach (Section section in m_sections) yield return section.Elements.Items;
      // The else list is always yielded last, even when it is empty, so the merged Items list
      // covers every branch.
      yield return ElseElements.Items;
    } // GetItemLists

    public IList<domDuctPostBlockItem> Items
    {
      // A new merger is built on every read, over the sections that exist at that moment.
      get { return new domListMerger<domDuctPostBlockItem>(GetItemLists()); }
    }

    public override string ToString()
    {
      StringBuilder builder = new StringBuilder();
      string sPrefix = string.Empty;

      foreach (Section section in m_sections)
      {
        // The prefix is empty for the first section and 'else ' after it. Conditions a and b
        // therefore print as 'if(a)' and then 'else if(b)'.
        builder.AppendLine(string.Format(sPrefix + "if({0})", section.Expression.ToString()));
        builder.AppendLine(section.Elements.ToString());
        sPrefix = "else ";
      }
      // The else part is printed only when it has elements, although Accept visits the else list
      // whatever its count.
      if (ElseElements.Count > 0)
      {
        builder.AppendLine("else");
        builder.AppendLine(ElseElements.ToString());
      }
      builder.AppendLine("end if");
      return builder.ToString();
    } // ToString

    public void Accept(IDPOptfileVisitor a_visitor)
    {
      // When the start call returns false, the sections, the else list and the end call are all
      // skipped.
      if (!a_visitor.VisitBlockElementIfStart(this))
        return;

      foreach (Section section in m_sections)
      {
        section.Accept(a_visitor);
      }

      // The else list has its own start and end pair, and those calls receive the list rather than
      // the if element.
      if (a_visitor.VisitBlockElementIfElseListStart(m_elseElements))
      {
        m_elseElements.Accept(a_visitor);
        a_visitor.VisitBlockElementIfElseListEnd(m_elseElements);
      }

      a_visitor.VisitBlockElementIfEnd(this);
    } // Accept

  } // domDuctPostBlockElementIf

}
