using System;
using System.Collections.Generic;
using System.Linq;
using Veltelio.Postprocessor.Dom.Expression;
using Veltelio.Postprocessor.Dom.Common;
using Veltelio.Postprocessor.Dom.Fundamental;
using Veltelio.Postprocessor.Dom.Optfile;
using HyperMath.Veltelio.Postprocessor.DuctPostImporter;
using Veltelio.Postprocessor.Dom.Kinematics;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
  /// <summary>
  /// Since c# doesn't have default parameters, we have to use this wrapper, in order to pass null value as function parameter
  /// without need to look up for full list of parameters
  /// </summary>
  public class domExpressionHandler
  {
    public Func<IExpression, string> Handler;

    public Action<IExpression, IExpressionVisitor> FullHandler;

    public domExpressionHandler() { }

    public Action Creator;

    private bool m_bFirstTime = true;

    public void Handle(IExpression a_expr, IExpressionVisitor a_visitor)
    {
      // Creator runs at most once, before the first handling. The flag is cleared even when no
      // Creator is set, so a Creator assigned after the first call never runs.
      if (m_bFirstTime && null != Creator)
        Creator();
      m_bFirstTime = false;

      // FullHandler takes precedence. Otherwise Handler's text is appended, and a missing Handler
      // throws.
      if (null != FullHandler)
        FullHandler(a_expr, a_visitor);
      else
        a_visitor.Append(Handler(a_expr));
    } // Handle

    /// <summary>
    /// Lets a plain string stand for a handler that always emits that text, ignoring the
    /// expression.
    /// </summary>
    public static implicit operator domExpressionHandler(string a_string)
    {
      return new domExpressionHandler()
      {
        Handler = (e) => a_string,
      };
    }

    public eValueType ValueType;
  } // domExpressionHandler

  public class domBranchedBlockData
  {
    public domBlockList AddBranch(string a_sValue)
    {
      // Asking again for an existing value returns the same list. Branches stay sorted by key with
      // the default string comparer, and a null key throws.
      if (!Branches.ContainsKey(a_sValue)) Branches.Add(a_sValue, domFactory<domBlockListFactory>.Instance.CreateBlockList());
      return Branches[a_sValue];
    } // AddBranch

    public readonly domBlockList Header = domFactory<domBlockListFactory>.Instance.CreateBlockList();
    public readonly domBlockList Footer = domFactory<domBlockListFactory>.Instance.CreateBlockList();
    public readonly SortedList<string, domBlockList> Branches = new SortedList<string, domBlockList>();
  } // domBranchedBlockData
}
