/*
 * Collects, for each parameter id, script lines that set the parameter's initial value and its
 * updated flag. Each addition is reported as a translation notice. WriteToScript later appends all
 * the collected scripts to the optfile script. A later Add for the same id replaces the earlier
 * script.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Veltelio.Postprocessor.Dom.Expression;
using Veltelio.Postprocessor.Dom.Fundamental;
using Veltelio.Postprocessor.Dom.Internal.Fundamental;
using Veltelio.Postprocessor.Dom.Optfile;
using Veltelio.Postprocessor.Dom.Chron;

using ppeConstants = Veltelio.Postprocessor.Dom.Optfile.ePPEProperties;
using popConstants = Veltelio.Postprocessor.Dom.Optfile.ePostProperties;
using Veltelio.Postprocessor.Dom.Kinematics;
using DTVector = Veltelio.Postprocessor.Dom.Fundamental.Vector;
using DTMatrix = Veltelio.Postprocessor.Dom.Fundamental.Matrix;
using DTTransformation = Veltelio.Postprocessor.Dom.Fundamental.Transformation;
using ppSpindleMode = Veltelio.Postprocessor.Dom.Optfile.ePProgramProperties;
using ppSpindle = Veltelio.Postprocessor.Dom.Optfile.ePProgramProperties;
using ppMACH = Veltelio.Postprocessor.Dom.Optfile.ePProgramProperties;
using ppRotateAxis = Veltelio.Postprocessor.Dom.Optfile.ePProgramProperties;
using Veltelio.Postprocessor.Dom.DuctPostImporter;
using Veltelio.Postprocessor.Dom.Common;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
  /// <summary>
  /// Parameters whose initial value the optfile cannot hold (read-only ones): the script initialises them.
  /// </summary>
  public class domParamFixInitInScript
  {
    public class Item
    {
      public string sScript;
      public bool bIsFirstOutputOnInit;
    } // Item

    private readonly domOptfile m_optFile;
    private readonly domNotificationManager m_notificationManager;
    private readonly Dictionary<string, Item> m_strings = new Dictionary<string, Item>();

    public domParamFixInitInScript(domOptfile a_optFile, domNotificationManager a_notificationManager)
    {
      m_optFile = a_optFile;
      m_notificationManager = a_notificationManager;
    }

    // script of each parameter, by parameter id
    public Dictionary<string, Item> Strings { get { return m_strings; } }

    public void Add(domParameterBase a_param, object a_value, bool a_bFirstOutput)
    {
      // SetUpdatedProperty false: not yet output, so output at first use
      string value = a_value is string ? "\"" + a_value + "\"" : Convert.ToString(a_value, CultureInfo.InvariantCulture);
      // String values are quoted. Other values are formatted with the invariant culture, so 0.5
      // stays '0.5' on any system. For example, a parameter named S with value 1200 and
      // a_bFirstOutput true gives SetParam("%p(S)%", 1200); and then SetUpdatedProperty("%p(S)%",
      // false);.
      m_strings[a_param.Id] = new Item
      {
        sScript = string.Format("SetParam(\"%p({0})%\", {1});" + Environment.NewLine + "SetUpdatedProperty(\"%p({0})%\", {2});",
          a_param.Name, value, a_bFirstOutput ? "false" : "true"),
        bIsFirstOutputOnInit = a_bFirstOutput
      };
      // A notice is sent on every call, even when the call replaces an earlier entry.
      m_notificationManager.Notify(domNotifier.CreateNotification(eContext.Translation, eAction.TranslationFormat,
        string.Format("initial value of '{0}' is set by the script", a_param.Name)));
    } // Add

    public void WriteToScript()
    {
      // Appends one script per parameter id, in the dictionary's enumeration order.
      foreach (Item item in m_strings.Values) m_optFile.Script.AppendUiText(item.sScript);
    } // WriteToScript
  } // domParamFixInitInScript
}
