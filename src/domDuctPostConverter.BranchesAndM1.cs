/*
 * Part of the converter. It turns a DuctPost block whose if-sections test one variable into a
 * header, a footer and one block list per tested value. It also writes coolant and M1 handling
 * into blocks and into the script. All conversion goes through this visitor, which writes into the
 * shared m_currentBlockList. Callers therefore set that field before visiting elements, and it
 * stays changed afterwards. When the special M1 resolver is on, the M1 helpers rewrite parameter
 * values into script calls, and they add script functions to the optfile.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Veltelio.Postprocessor.Dom.Fundamental;
using Veltelio.Postprocessor.Dom.Optfile;
using Veltelio.Postprocessor.Dom.Kinematics;
using ppeConstants = Veltelio.Postprocessor.Dom.Optfile.ePPEProperties;
using popConstants = Veltelio.Postprocessor.Dom.Optfile.ePostProperties;

using DTVector = Veltelio.Postprocessor.Dom.Fundamental.Vector;
using DTMatrix = Veltelio.Postprocessor.Dom.Fundamental.Matrix;
using DTTransformation = Veltelio.Postprocessor.Dom.Fundamental.Transformation;


namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
  public partial class domDuctPostConverter : IDPOptfileVisitor, IExpressionVisitor
  {
    /// <summary>
    /// One branch value read from a section condition, with an optional extra condition that guards
    /// that branch's blocks.
    /// </summary>
    public struct BranchExpressionData
    {
      public string Value;
      public IExpression Additional;

      public override string ToString()
      {
        string sResult = "value=" + Value;
        if (Additional != null) sResult += ", additional=" + Additional.ToString();
        return sResult;
      } // ToString
    } // BranchExpressionData

    // Reads an if..else.. declarations where each piece looks like
    // if(Variable==Value_of_Variable then Additional_Expression)
    // e.g.
    // if(<coord type>==0) then stloc<0=1>
    // if(<coord type>==1) then stloc<0=2>
    // $Variable must always be on left hand. Value and Additional can be expressions
    private bool ReadBranch(string a_sVariable, IBlockElement a_element, domBranchedBlockData a_branchData)
    {
      // Any element that is not an if is not a branch, and the caller converts it as ordinary
      // content.
      if (eBlockElementType.If != a_element.Type) return false;
      domDuctPostBlockElementIf ifElement = a_element as domDuctPostBlockElementIf;
      bool bResult = false;
      foreach (domDuctPostBlockElementIf.Section section in ifElement.Sections)
      {
        List<BranchExpressionData> branchData = ReadBranchExpression(a_sVariable, section.Expression);
        // Sections whose condition does not test the variable are skipped. If no section matches,
        // the method returns false and the caller converts the whole if element normally.
        if (branchData.Count == 0) continue;
        // Each matching section is converted into a new list that replaces the shared current
        // list. After the method returns, the field still points at the last such list.
        m_currentBlockList = domFactory<domBlockListFactory>.Instance.CreateBlockList();
        section.Elements.Accept(this);
        bResult = true;
        foreach (BranchExpressionData data in branchData)
        {
          // Every value read from the section gets the result of Clone() on the converted list,
          // not the list itself.
          if (data.Additional == null)
            a_branchData.AddBranch(data.Value).AddRange(m_currentBlockList.Clone() as domBlockList);
          else
          {
            domBlockList list = a_branchData.AddBranch(data.Value);
            domBlock block = domFactory<domBlockListFactory>.Instance.CreateBlock();

            // With an extra condition, the branch is wrapped. It receives an if marker whose
            // Expression is the condition as rendered by this visitor, then a newly created block,
            // then the converted blocks, then an end-if marker.
            domBlockConditionMarkerIf mark = domFactory<domBlockListFactory>.Instance.CreateConditionMarkerIf(m_optFile.Parameters, m_optFile.Commands, "false") as domBlockConditionMarkerIf;
            // The shared expression buffer is cleared first, because visiting the expression
            // appends to it.
            m_sbExpression.Clear();
            data.Additional.Accept(this);
            mark.Expression = m_sbExpression.ToString();

            list.Add(mark);
            list.Add(block);

            list.AddRange(m_currentBlockList.Clone() as domBlockList);
            list.Add(domFactory<domBlockListFactory>.Instance.CreateConditionMarkerEndIf());
          }

        }
      }
      return bResult;
    }

    public domBranchedBlockData ReadBranchedBlock(string a_sVariable, domDuctPostBlock a_block)
    {
      domBranchedBlockData branchData = new domBranchedBlockData();
      m_currentBlockList = branchData.Header;
      bool bPreBranch = true;

      foreach (IBlockElement element in a_block.Elements)
      {
        if (ReadBranch(a_sVariable, element, branchData))
          bPreBranch = false;
        else
        {
          // Elements before the first branch go to the header. After any branch, every non-branch
          // element goes to the footer. Given A, if(v==0), B, if(v==1), C, the header gets A,
          // branches "0" and "1" are created, and the footer gets B and C.
          if (!bPreBranch)
            m_currentBlockList = branchData.Footer;
          element.Accept(this);
        }
      }

      return branchData;
    }

    protected void AuxExtraAddCoolantOff(domCommandBase a_cmd)
    {
      domBlock block = domFactory<domBlockListFactory>.Instance.CreateBlock();
      domBlockItemParameter itemN = null;
      if (m_ductPostOptFile.Words["N"].Parameter != null) // extra check coz SC000DCE
        itemN = domFactory<domBlockListFactory>.Instance.CreateBlockItemParameter(m_ductPostOptFile.Words["N"].Parameter);


      // Nothing is added to the command when the coolant off code has no word or its word has no
      // parameter.
      if (m_ductPostOptFile.Codes["coolant off"].Word == null || m_ductPostOptFile.Codes["coolant off"].Word.Parameter == null)
        return;
      domBlockItemParameter coolant = domFactory<domBlockListFactory>.Instance.CreateBlockItemParameter(m_ductPostOptFile.Codes["coolant off"].Word.Parameter);

      // When the coolant word's parameter is named M1 and the resolver is on, the value becomes a
      // raw-string call to OnM1CodeOutputted. The call carries the group name, the code's state
      // and the code's value.
      if (coolant.Reference.Name == "M1" && m_bUseSpecialM1Resolver)
      {
        coolant.ValueHolder =
          domFactory<domBlockListFactory>.Instance.CreateParameterValueHolder(eParameterValueHolderType.RawString,
            string.Format("OnM1CodeOutputted(\"{0}\",\"{1}\",\"{2}\")", "Coolant Mode",
            m_ductPostOptFile.Codes["coolant off"].State, m_ductPostOptFile.Codes["coolant off"].Value.ToString()));
      }
      else if (m_ductPostOptFile.Codes["coolant off"].Word.Parameter.Id != "CO")
      {
        // For a parameter other than CO, the value comes from CO's OFF state. For CO itself, the
        // holder made by CreateBlockItemParameter is kept.
        coolant.ValueHolder =
          domFactory<domBlockListFactory>.Instance.CreateParameterValueHolder(eParameterValueHolderType.GroupParameter,
          (m_optFile.Parameters["CO"].ParameterValue as domParameterValueGroup).States["OFF"].Value);
      }

      block.Add(itemN);
      domLinkList linkedParams = domFactory<domBlockListFactory>.Instance.CreateLinkList();
      linkedParams.Add(domFactory<domBlockListFactory>.Instance.CreateLink(true, m_optFile.Parameters["CO"]));
      // The space is linked to parameter CO and is not written to tape.
      domBlockItemText space = domFactory<domBlockListFactory>.Instance.CreateBlockItemText(" ", linkedParams);
      space.OutputToTape = eOutputToTape.No;
      block.Add(space);
      block.Add(coolant);
      a_cmd.Blocks.Add(block);
    } // AuxExtraAddCoolantOff

    // the word twin of the M1 code items: a coolant/spindle value of word M1 goes through the M1 resolver
    protected void AuxFixCoolantSpindleValueForBlockItemWord(domDuctPostBlockItemWord a_item, domBlockItemParameter a_param)
    {
      // Only constant values of word M1 are rewritten, and only when the resolver is on and
      // coolant correction is required. All other items keep their value.
      if (a_item.WordName != "M1" || !m_bUseSpecialM1Resolver || !IsCoolantCorrectionRequired() ||
          a_param.ValueHolder.Type != eParameterValueHolderType.CONSTANT)
        return;

      string sValue = a_param.ValueHolder.Value.ToString();
      // Looks for the first M1 code with the same value in the Coolant Mode or Spindle Mode group.
      // For value 8 with a match, the result is OnM1CodeOutputted with the group's parameter name,
      // the code's state and "8". Without a match, the result is SetM1Value("8",M1_UNDEF_MODE).
      domCode code = a_item.Word.Codes.Find(c => c.CodeGroup != null && c.Value != null && c.Value.ToString() == sValue &&
        (c.CodeGroup.Name == "Coolant Mode" || c.CodeGroup.Name == "Spindle Mode"));
      a_param.ValueHolder = domFactory<domBlockListFactory>.Instance.CreateParameterValueHolder(eParameterValueHolderType.Logic, code != null ?
        string.Format("  OnM1CodeOutputted(\"{0}\",\"{1}\",\"{2}\")", code.CodeGroup.Parameter.Name, code.State, sValue) :
        string.Format("  SetM1Value(\"{0}\",{1})", sValue, "M1_UNDEF_MODE"));
    } // AuxFixCoolantSpindleValueForBlockItemWord

    private struct FunctionData
    {
      public string Name;
      public string Body;
    }

    /// <summary>
    /// Writes a script function that returns true when its argument equals any non-null code value
    /// of the group, compared as text. The method returns how many of those codes use word M1. For
    /// example, values 7, 8 and 9 with two of them on M1 give three tests and a return value of 2.
    /// </summary>
    protected int WriteToScriptCheckingM1ValueFunction(string a_sCodeGroup, string a_sFuncName)
    {
      List<string> lstrValues = new List<string>();
      int iM1Count = 0;
      foreach (domCode code in m_ductPostOptFile.CodeGroups[a_sCodeGroup].Codes)
      {
        if (null == code.Value)
          continue;
        lstrValues.Add(code.Value.ToString());
        if (code.Word != null && code.Word.Name == "M1") iM1Count++;
      }

      m_optFile.Script.AppendUiText("function " + a_sFuncName + "(a_val){");
      foreach (string sValue in lstrValues)
      {
        m_optFile.Script.AppendUiText("  if(a_val == \"{0}\"){{", sValue);
        m_optFile.Script.AppendUiText("    return true;");
        m_optFile.Script.AppendUiText("  }");
      }
      m_optFile.Script.AppendUiText("  return false;");
      m_optFile.Script.AppendUiText("}");
      return iM1Count;

    } // WriteToScriptCheckingM1ValueFunction

    protected void WriteSetToM1IgnoreDefaultsFunction(domCodeGroup a_group, string a_sIgnored)
    {
      StringBuilder builder = new StringBuilder();
      // Spaces are removed from the group name, so 'Coolant Mode' gives
      // SetCoolantModeToM1IgnoreDefault. Doubled braces print as single braces.
      builder.AppendFormat("function Set{0}ToM1IgnoreDefault()" + Environment.NewLine + "{{" + Environment.NewLine, a_group.Name.Replace(" ", string.Empty));
      builder.AppendFormat("  switch(GetParam(\"%p({0})%\")) {{" + Environment.NewLine, a_group.Parameter.Name);
      IterateValidCodes(builder, a_group, "M1",
        "    case \"{0}\": SetM1ValueFromUpdates(\"{1}\", {2}); return true; break;" + Environment.NewLine,
        "M1_SPINDLE_MODE", a_sIgnored);
      builder.AppendLine("  }" + Environment.NewLine + "}");
      m_optFile.Script.AppendUiText(builder.ToString());
    } // WriteSetToM1IgnoreDefaultsFunction

    private static Optfile.eEulerConventions[] s_eulerConventions=
    {
      eEulerConventions.eupot, eEulerConventions.eulpot,
      eEulerConventions.eupoi, eEulerConventions.eulpoi,
      eEulerConventions.euioz, eEulerConventions.eulioz,
      eEulerConventions.eyaxz, eEulerConventions.eylaxz,
      eEulerConventions.ezay, eEulerConventions.ezlay,
      eEulerConventions.exao, eEulerConventions.exlao,
      eEulerConventions.exyx, eEulerConventions.exlyx,
      eEulerConventions.exzx, eEulerConventions.exlzx,
      eEulerConventions.eyxy, eEulerConventions.eylxy,
      eEulerConventions.eyzy, eEulerConventions.eylzy,
      eEulerConventions.ezxz, eEulerConventions.ezlxz,
      eEulerConventions.ezyz, eEulerConventions.ezlyz,
    };

  } // domDuctPostConverter
}
