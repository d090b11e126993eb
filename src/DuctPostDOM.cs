/*
 * Provides helper types for building the DuctPost model. A retriever produces its object from a
 * creator on the first conversion and keeps it. Association records tie a key or a code to a
 * parameter and to command names. Code groups collect codes under a name and a parameter. A base
 * class names word containers such as keys and codes. Two block items assign a number or a boolean
 * to a named variable, print their DuctPost form and call their own visitor method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Veltelio.Postprocessor.Dom.Chron;
using Veltelio.Postprocessor.Dom.Expression;
using Veltelio.Postprocessor.Dom.Fundamental;
using Veltelio.Postprocessor.Dom.Kinematics;
using Veltelio.Postprocessor.Dom.Optfile;

using ppeConstants = Veltelio.Postprocessor.Dom.Optfile.ePPEProperties;

using ppSpindleMode = Veltelio.Postprocessor.Dom.Optfile.ePProgramProperties;
using ppSpindle = Veltelio.Postprocessor.Dom.Optfile.ePProgramProperties;
using ppMACH = Veltelio.Postprocessor.Dom.Optfile.ePProgramProperties;
using ppRotateAxis = Veltelio.Postprocessor.Dom.Optfile.ePProgramProperties;

using DTVector = Veltelio.Postprocessor.Dom.Fundamental.Vector;
using DTMatrix = Veltelio.Postprocessor.Dom.Fundamental.Matrix;
using DTTransformation = Veltelio.Postprocessor.Dom.Fundamental.Transformation;
using Veltelio.Postprocessor.Dom.Common;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
  #region Auxiliary structures to find/create domainobjects
  /// <summary>
  /// Lightweight retriever. Retrieves value from storage, create it on demand.
  /// </summary>
  /// <typeparam name="C">Type of element</typeparam>
  public class domRetriever<C> where C : class
  {
    /// <summary>
    /// Cached object. Once set, by the constructor or by the first conversion, the creator is not
    /// called again.
    /// </summary>
    private C m_element;
    private Creator<C> m_creator;

    public domRetriever(C a_element) { m_element = a_element; }
    public domRetriever(Creator<C> a_creator) { m_creator = a_creator; }

    /// <summary>
    /// Lazy creation happens here. A null retriever converts to null. Otherwise the creator runs
    /// only while no element is cached, and its result is kept for later conversions.
    /// </summary>
    public static implicit operator C(domRetriever<C> a_retriever)
    {
      if (null == a_retriever) return null;
      if (null == a_retriever.m_element) a_retriever.m_element = a_retriever.m_creator();
      return a_retriever.m_element;
    }

    /// <summary>
    /// These two conversions let a caller pass either a ready object or a creator wherever a
    /// retriever is expected.
    /// </summary>
    public static implicit operator domRetriever<C>(C a_object) { return new domRetriever<C> (a_object); }
    public static implicit operator domRetriever<C>(Creator<C> a_creator) { return new domRetriever<C>(a_creator); }

    public Creator<C> Creator
    {
      set { m_creator = value; }
      get { return m_creator; }
    }
  }
  #endregion Auxiliary structures to find/create domainobjects

  // object wrapping association data
  public class domKeyAssociationData
  {
    public domParameterBase Parameter;
    public string[] Commands;
    public Action<domKey, domWord> ConflictSolver;
    public bool Conflicted;
  } // domKeyAssociationData

  // object wrapping association data
  public class domCodeAssociationData
  {
    public domParameterBase Parameter;
    public string[] Commands;
    public Action<domCode, domWord> ConflictSolver;
    public bool Conflicted;
  } // domCodeAssociationData

  public class domCodeGroup
  {
    public domCodeGroup(string a_name) { m_name = a_name; }

    private string m_name;

    public string Name { get { return m_name; } set { m_name = value; } }

    private domParameterBase m_parameter;

    public domParameterBase Parameter { get { return m_parameter; } set { m_parameter = value; } }

    private List<domCode> m_codes = new List<domCode>();

    public List<domCode> Codes { get { return m_codes; } }

    public override string ToString() { return m_name; }
  } // domCodeGroup

  public abstract class domWordContainer
  {
    protected string m_sName;

    public string Name { get { return m_sName; } set { m_sName = value; } }

    public string[] AssociatedCommands { get { return m_associatedCommands; } set { m_associatedCommands = value; } }

    protected domWord m_word;

    public string ParameterName 
    { 
      get 
      { 
        // Returns an empty string, not null, when no word is assigned or when the word has no
        // parameter.
        return (m_word == null || m_word.Parameter == null)? string.Empty: m_word.Parameter.Name;
      }
    }

    public abstract domWord Word { get; set; }

    public override string ToString() { return m_sName; }

    public bool IsAssigned { get { return null != m_word; } }

    public List<string> Synonyms { get { return m_synonyms; } }

    /// <summary>
    /// Starts as an empty array, so AssociatedCommands can be enumerated at once until someone
    /// assigns another value.
    /// </summary>
    private string[] m_associatedCommands = new string[0];
    protected List<string> m_synonyms = new List<string>();
  } // domWordContainer

  // valid syntax for ductpost is 
  // stloc<number=expression> with prefix=COORDTYPE use prelabel and prefix
  // preload<number=expression> with prefix=COORDTYPE use preload
  // LCL_<NUMBER> and QUICKVAR_<number> 

  // edit<abssca>=0.5 no context
  #region Blocks
  public class domDuctPostBlockItemEdit : domDuctPostBlockItem
  {
    private string m_sVariable;
    private double m_dValue;

    public domDuctPostBlockItemEdit(string a_sVariable, double a_dValue)
      : base(eBlockItemType.Edit)
    {
      m_sVariable = a_sVariable;
      m_dValue = a_dValue;
    }

    // $Variable is found in $Edit
    public string Variable { get { return m_sVariable; } set { m_sVariable = value; } }

    public double Value { get { return m_dValue; } set { m_dValue = value; } }


    public override string ToString()
    {
      // Prints, for example, edit<abssca>=0.5. The double is formatted with the current culture,
      // because string.Format is called without a format provider.
      return string.Format("edit<{0}>={1}", m_sVariable, m_dValue);
    }
    public override void Accept(IDPOptfileVisitor a_visitor) { a_visitor.VisitBlockItemEdit(this); }
  } // domDuctPostBlockItemEdit

  public class domDuctPostBlockItemSet : domDuctPostBlockItem
  {
    public domDuctPostBlockItemSet(string a_sVariable, bool a_bValue)
      : base(eBlockItemType.Set)
    {
      m_sVariable = a_sVariable;
      m_bValue = a_bValue;
    }

    private string m_sVariable;

    // $Variable is found in $Set
    public string Variable { get { return m_sVariable; } set { m_sVariable = value; } }

    private bool m_bValue;

    public bool Value { get { return m_bValue; } set { m_bValue = value; } }


    public override string ToString()
    {
      // Prints set<name>=True or set<name>=False, using the boolean's default text.
      return string.Format("set<{0}>={1}", m_sVariable, m_bValue);
    }
    public override void Accept(IDPOptfileVisitor a_visitor) { a_visitor.VisitBlockItemSet(this); }
  } // domDuctPostBlockItemSet

  #endregion Blocks
}
