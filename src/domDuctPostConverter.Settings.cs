/*
 * Translates the flags, codes and keys of the duct-post option file (m_ductPostOptFile) into
 * settings on the target option file (m_optFile). It also adds script lines through
 * Script.AppendUiText and edits the bodies of command functions held in m_cmdFunctions.
 * InitialiseSettings does the bulk transfer: spindle activation, block numbering, arcs, units,
 * drilling cycles, feedrates, multiaxis and ACC profiles, and tape splitting. GetCommand and
 * GetPPfunCommand map a block name to its target command and cache it in the block's Retriever.
 * VisitBlockListStart and VisitBlockStart are the visitor entry points; VisitBlockStart sets the
 * per-block fields that later visits read. m_blockOrder is assigned in InitialiseSettings and read
 * by VisitBlockStart and AppendWordOrder, so it holds its default until InitialiseSettings has
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Veltelio.Common;
using Veltelio.Postprocessor.Dom.Fundamental;
using Veltelio.Postprocessor.Dom.Optfile;
using Veltelio.Postprocessor.Dom.Kinematics;
using Veltelio.Postprocessor.Dom.Extension;
using Veltelio.Postprocessor.Dom.Functional;
using Veltelio.Postprocessor.Utilities;
using System.Linq.Expressions;

using Veltelio.Postprocessor.Dom.DuctPostImporter.Properties;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    public partial class domDuctPostConverter : IDPOptfileVisitor,IExpressionVisitor
    {
        /// <summary>
        /// One-way copy of settings from the duct-post option file into m_optFile. It mutates
        /// shared objects in place: activating-block lists of codes and keys, command function
        /// bodies (StringBuilders) and the accumulated script text. Running it twice would append
        /// snippets and script lines twice.
        /// </summary>
        private void InitialiseSettings()
        {
            // The "spindle output" flag is a double array. Index 0 chooses when the cldat 1030
            // block takes part in spindle output, and index 2 chooses where the spindle mode codes
            // go. Only the values 0, 1 and 3 are handled below; any other value leaves the
            // activating blocks as they were.
            double iCldat1030 = m_ductPostOptFile.Flags.GetValue<double[]>("spindle output")[0];
            double iCldat1031 = m_ductPostOptFile.Flags.GetValue<double[]>("spindle output")[2];

            // Prepends a SwitchOnSpindle() call to every move command except "FR". Both inserts go
            // at index 0, so the newline is pushed behind the call and the body ends up starting
            // with "  SwitchOnSpindle();" followed by a newline.
            foreach (string commandMove in m_commandsMoves)
            {
                if (commandMove != "FR")
                {
                    m_cmdFunctions.Get(commandMove).Body.Insert(0, System.Environment.NewLine);
                    m_cmdFunctions.Get(commandMove).Body.Insert(0, "  SwitchOnSpindle();");
                }
            }
            //spindle settings
            if (iCldat1031 == 0)//  Inline before first move only
            {
                // In this mode the spindle mode codes must not be triggered by cldat 1031 blocks.
                m_ductPostOptFile.CodeGroups["Spindle Mode"].Codes.ForEach(o=> o.ActivatingBlocks.Remove("cldat 1031"));
            }
            else if(iCldat1031 == 1)// Inline before move
            {
                // The spindle key is also tied to cldat 1031, so it is output together with the
                // mode codes before each move.
                m_ductPostOptFile.CodeGroups["Spindle Mode"].Codes.ForEach(o => o.ActivatingBlocks.Add("cldat 1031"));
                m_ductPostOptFile.Keys["spindle"].ActivatingBlocks.Add("cldat 1031");                    
            }
            else if(iCldat1031 == 3)// Tool Change
            {
                // The list is cleared first so that, in tool change mode, only the two tool change
                // blocks activate the spindle mode codes.
                m_ductPostOptFile.CodeGroups["Spindle Mode"].Codes.ForEach(o => o.ActivatingBlocks.Clear());

                m_ductPostOptFile.CodeGroups["Spindle Mode"].Codes.ForEach(o => o.ActivatingBlocks.Add("tool change first"));
                m_ductPostOptFile.CodeGroups["Spindle Mode"].Codes.ForEach(o => o.ActivatingBlocks.Add("tool change"));
            }

            if (iCldat1030 == 0) //  Do not call
            { 
                m_ductPostOptFile.CodeGroups["Spindle Mode"].Codes.ForEach(o => o.ActivatingBlocks.Remove("cldat 1031")); 
            }
            else if (iCldat1030 == 1) // Call with every spindle call
            {
                // The spindle key fires on cldat 1030 blocks. The mode codes also get cldat 1030
                // only when they are output inline before moves (the 1031 setting is 1).
                m_ductPostOptFile.Keys["spindle"].ActivatingBlocks.Add("cldat 1030");

                if (iCldat1031 == 1)
                {
                    m_ductPostOptFile.CodeGroups["Spindle Mode"].Codes.ForEach(o => o.ActivatingBlocks.Add("cldat 1030"));
                }
            }
            else if (iCldat1030 == 3) // Call during tool change only
            {
                // The spindle key is limited to the first and subsequent tool change blocks; the
                // mode codes again follow only for the 1031 inline setting.
                m_ductPostOptFile.Keys["spindle"].ActivatingBlocks.Add("tool change first");
                m_ductPostOptFile.Keys["spindle"].ActivatingBlocks.Add("tool change");

                if (iCldat1031 == 1)
                {
                    m_ductPostOptFile.CodeGroups["Spindle Mode"].Codes.ForEach(o => o.ActivatingBlocks.Add("cldat 1030"));
                }
            }

            //block numbering
            m_optFile.General.BlockNumberMin = (double)m_ductPostOptFile.Flags["block start"];
            // Block start and increment are copied directly, as doubles.
            m_optFile.General.BlockNumberIncrement = (double)m_ductPostOptFile.Flags["block increment"];
            // A maximum of 0 means no explicit limit, so 9999 is used as the ceiling.
            if( ((double)m_ductPostOptFile.Flags["maximum block number"]) != 0d)
                m_optFile.General.BlockNumberMax = (double)m_ductPostOptFile.Flags["maximum block number"];
            else
                m_optFile.General.BlockNumberMax = 9999d;
            // Kept in a field because VisitBlockStart and AppendWordOrder read it for every block.
            m_blockOrder = (bool)m_ductPostOptFile.Flags["block order"];
            //arcs output
            if (((double[])m_ductPostOptFile.Flags["circle output"])[0] == 0)
            {
                // When index 0 of "circle output" is 0, all nine arc planes are disabled: the
                // 3-axis, 3+2 workplane and 3+2 Mxs variants of XY, YZ and XZ.
                m_optFile.ArcsSplines.Enabled3AxisXY    = false;
                m_optFile.ArcsSplines.Enabled3AxisYZ    = false;
                m_optFile.ArcsSplines.Enabled3AxisXZ    = false;
                m_optFile.ArcsSplines.Enabled3plus2WpXY = false;
                m_optFile.ArcsSplines.Enabled3plus2WpYZ = false;
                m_optFile.ArcsSplines.Enabled3plus2WpXZ = false;
                m_optFile.ArcsSplines.Enabled3plus2MxsXY = false;
                m_optFile.ArcsSplines.Enabled3plus2MxsYZ = false;
                m_optFile.ArcsSplines.Enabled3plus2MxsXZ = false;
            }                                    
            else
            {
                // Otherwise each plane's suppression flag switches off the 3-axis, 3+2 Mxs and 3+2
                // workplane variants of that plane together.
                m_optFile.ArcsSplines.Enabled3AxisXY     = !(bool)m_ductPostOptFile.Flags["suppress xy arc"];
                m_optFile.ArcsSplines.Enabled3plus2MxsXY = !(bool)m_ductPostOptFile.Flags["suppress xy arc"];
                m_optFile.ArcsSplines.Enabled3plus2WpXY  = !(bool)m_ductPostOptFile.Flags["suppress xy arc"];
                m_optFile.ArcsSplines.Enabled3AxisXZ     = !(bool)m_ductPostOptFile.Flags["suppress xz arc"];
                m_optFile.ArcsSplines.Enabled3plus2MxsXZ = !(bool)m_ductPostOptFile.Flags["suppress xz arc"];
                m_optFile.ArcsSplines.Enabled3plus2WpXZ  = !(bool)m_ductPostOptFile.Flags["suppress xz arc"];
                m_optFile.ArcsSplines.Enabled3AxisYZ     = !(bool)m_ductPostOptFile.Flags["suppress yz arc"];
                m_optFile.ArcsSplines.Enabled3plus2MxsYZ = !(bool)m_ductPostOptFile.Flags["suppress yz arc"];
                m_optFile.ArcsSplines.Enabled3plus2WpYZ  = !(bool)m_ductPostOptFile.Flags["suppress yz arc"];                
            }
            // Quadrant splitting is turned off only when index 2 of "circle output" is exactly 1;
            // any other value leaves it on.
            m_optFile.ArcsSplines.QuadrantSplit = !(((double[])m_ductPostOptFile.Flags["circle output"])[2] == 1d);
            m_optFile.ArcsSplines.MinRadius = (double)m_ductPostOptFile.Flags["arc minimum radius"];
            m_optFile.ArcsSplines.MaxRadius = (double)m_ductPostOptFile.Flags["arc radius limit"];// LIMIT

            // Any units string other than "metric" or "imperial" maps to Ambivalent. The option
            // file units below follow the same rule.
            if (m_ductPostOptFile.Flags["units"].ToString().Equals("metric"))
            { m_optFile.General.UnitsLinear = eUnitsLinear.Metric; }
            else if (m_ductPostOptFile.Flags["units"].ToString().Equals("imperial"))
            { m_optFile.General.UnitsLinear = eUnitsLinear.Imperial; }
            else { m_optFile.General.UnitsLinear = eUnitsLinear.Ambivalent; }

            if (m_ductPostOptFile.Flags["option file units"].ToString().Equals("metric"))
            { m_optFile.General.OptfileUnitsLinear = eOptfileUnitsLinear.Metric; }
            else if (m_ductPostOptFile.Flags["option file units"].ToString().Equals("imperial"))
            { m_optFile.General.OptfileUnitsLinear = eOptfileUnitsLinear.Imperial; }
            else { m_optFile.General.OptfileUnitsLinear = eOptfileUnitsLinear.Ambivalent; }

            // Azimuth and elevation both write the single UnitsAngular setting. Elevation is
            // checked second, so it wins when it is "none" or "degrees"; for example, azimuth
            // "degrees" with elevation "none" gives Radians. If neither string matches,
            // UnitsAngular keeps its previous value.
            if (m_ductPostOptFile.Flags["azimuth axis units"].ToString().Equals("none"))
            { m_optFile.General.UnitsAngular = eUnitsAngular.Radians; }
            else if (m_ductPostOptFile.Flags["azimuth axis units"].ToString().Equals("degrees"))
            { m_optFile.General.UnitsAngular = eUnitsAngular.Degrees; }
            if (m_ductPostOptFile.Flags["elevation axis units"].ToString().Equals("none"))
            { m_optFile.General.UnitsAngular = eUnitsAngular.Radians; }
            else if (m_ductPostOptFile.Flags["elevation axis units"].ToString().Equals("degrees"))
            { m_optFile.General.UnitsAngular = eUnitsAngular.Degrees; }

            // The script variable takes the code value verbatim, except that "MM" is replaced by
            // 1013. A null value writes 71 instead.
            if (m_ductPostOptFile.Codes["metric data"].Value != null)
            {
                string metricDataValue = m_ductPostOptFile.Codes["metric data"].Value.ToString();
                if (metricDataValue.Equals("MM"))
                    metricDataValue = "1013";
                m_optFile.Script.AppendUiText("var m_metricData = " + metricDataValue + ";");
            }
            else
                m_optFile.Script.AppendUiText("var m_metricData = 71");
            // Mirrors the metric case: "INCH" becomes 1012, and a null value writes 70.
            if (m_ductPostOptFile.Codes["imperial data"].Value != null)
            {
                string imperialDatavalue = m_ductPostOptFile.Codes["imperial data"].Value.ToString();
                if (imperialDatavalue.Equals("INCH"))
                    imperialDatavalue = "1012";
                m_optFile.Script.AppendUiText("var m_imperialData = " + imperialDatavalue + ";" );
            }
            else
                m_optFile.Script.AppendUiText("var m_imperialData = 70");


            // Comment delimiters are copied only from assigned keys; an unassigned key leaves the
            // existing General setting in place.
            if (m_ductPostOptFile.Keys["message start"].IsAssigned)
                m_optFile.General.CommentsStart = m_ductPostOptFile.Keys["message start"].Word.Format.AddressLetter;
            if (m_ductPostOptFile.Keys["message end"].IsAssigned)
                m_optFile.General.CommentsEnd = m_ductPostOptFile.Keys["message end"].Word.Format.AddressLetter;
            
            // The four peck cycle types are marked supported only when helical drilling expansion
            // is off.
            bool allow_expansion = (!(bool)m_ductPostOptFile.Flags["expand helical drilling cycles"]);
            m_optFile.CannedCycles.Supported[eCycleType.FixPkD] = allow_expansion;
            m_optFile.CannedCycles.Supported[eCycleType.FixPkI] = allow_expansion;
            m_optFile.CannedCycles.Supported[eCycleType.VarPkD] = allow_expansion;
            m_optFile.CannedCycles.Supported[eCycleType.VarPkI] = allow_expansion;
            // Using the hole top sets both drilling parameters to an Optimised origin and forces
            // both integer script variables to 0, so flags 54 and 55 are ignored in this branch.
            if ((bool)m_ductPostOptFile.Flags["use hole top in cycles"])
            {
                m_optFile.Script.AppendUiText(Environment.NewLine + "var m_use_hole_top_in_cycles = true;" + Environment.NewLine);                
                (m_optFile.Parameters.ByName["Drilling Clear Plane"] as domParameterDrilling).Origin = eOrigin.Optimised;
                (m_optFile.Parameters.ByName["Drilling Total Depth"] as domParameterDrilling).Origin = eOrigin.Optimised;
                m_optFile.Script.AppendUiText(Environment.NewLine + "var m_integer54 = 0;" + Environment.NewLine);
                m_optFile.Script.AppendUiText(Environment.NewLine + "var m_integer55 = 0;" + Environment.NewLine);
            }
            else
            {
                m_optFile.Script.AppendUiText(Environment.NewLine + "var m_use_hole_top_in_cycles = false;" + Environment.NewLine);
                // Without hole top, integer 54 equal to 1 moves the clear plane origin to the
                // workplane, and integer 55 equal to 1 below moves the total depth origin to the
                // tool. Any other value writes 0 to the script variable and leaves the parameter
                // origin unchanged.
                if (Convert.ToInt32(m_ductPostOptFile.Flags["integer 54"]) == 1)
                {
                    m_optFile.Script.AppendUiText(Environment.NewLine + "var m_integer54 = 1;" + Environment.NewLine);
                    (m_optFile.Parameters.ByName["Drilling Clear Plane"] as domParameterDrilling).Origin = eOrigin.Workplane;
                }
                else
                    m_optFile.Script.AppendUiText(Environment.NewLine + "var m_integer54 = 0;" + Environment.NewLine);

                if (Convert.ToInt32(m_ductPostOptFile.Flags["integer 55"]) == 1)
                {
                    m_optFile.Script.AppendUiText(Environment.NewLine + "var m_integer55 = 1;" + Environment.NewLine);
                    (m_optFile.Parameters.ByName["Drilling Total Depth"] as domParameterDrilling).Origin = eOrigin.Tool;
                }
                else
                    m_optFile.Script.AppendUiText(Environment.NewLine + "var m_integer55 = 0;" + Environment.NewLine);
            }
            // Each branch writes the variable, so the script always declares
            // m_use_toolpath_safe_heights, and likewise m_use_true_safez_in_cycles below.
            if ((bool)m_ductPostOptFile.Flags["use toolpath safe heights"])
            {
                m_optFile.Script.AppendUiText(Environment.NewLine + "var m_use_toolpath_safe_heights = true;" + Environment.NewLine);
            }
            else
            {
                m_optFile.Script.AppendUiText(Environment.NewLine + "var m_use_toolpath_safe_heights = false;" + Environment.NewLine);
            }

            if ((bool)m_ductPostOptFile.Flags["use true safez in cycles"])
            {
                m_optFile.Script.AppendUiText(Environment.NewLine + "var m_use_true_safez_in_cycles = true;" + Environment.NewLine);
            }
            else
            {
                m_optFile.Script.AppendUiText(Environment.NewLine + "var m_use_true_safez_in_cycles = false;" + Environment.NewLine);
            }

            // An integer 4 value of 0 appends the peck depth zeroising snippet to the SY command
            // body.
            if (Convert.ToInt32(m_ductPostOptFile.Flags["integer 4"]) == 0)
                m_cmdFunctions.Get("SY").Body.Append(Resources.ScriptZeroizePeckDepthSnippet);

            // The clear plane correction snippet is added only when all of these hold: apparent
            // workplane angles, a machine that is not three-axis, and both safe-height flags off.
            if (m_ductPostOptFile.Flags["workplane angles"].ToString().Equals("apparent") &&
                m_optFile.Kinematics.MtdType != eMtdType.ThreeAxis && 
                !(bool)m_ductPostOptFile.Flags["use toolpath safe heights"] && 
                !(bool)m_ductPostOptFile.Flags["use true safez in cycles"])
                m_cmdFunctions.Get("SY").Body.Append(Resources.ScriptCorrectClearPlane4SinglePecking);

            if (m_optFile.Kinematics.MtdType != eMtdType.ThreeAxis)
                m_optFile.CannedCycles.MultiaxisDrilling = true;

            // The start value is pre-decremented by one increment, so that one addition of
            // m_counterInc reaches the configured start. For example, start 10 with increment 5
            // stores 5.
            m_counterStart = (double)m_ductPostOptFile.Flags["counter start"] - (double)m_ductPostOptFile.Flags["counter increment"];
            m_optFile.Script.AppendUiText("m_counterValue = " + m_counterStart.ToString() + ";");
            m_optFile.Script.AppendUiText("m_counterInc = " + ((double)m_ductPostOptFile.Flags["counter increment"]).ToString() + ";");
            
            // When part and program IDs are not taken from the project, the PS command prompts for
            // them instead.
            if (!(bool)m_ductPostOptFile.Flags["use partid"])
                m_cmdFunctions.Get("PS").Body.AppendLine("PromptParam(\"%p(Part Name)%\");");
            if (!(bool)m_ductPostOptFile.Flags["use progid"])
                m_cmdFunctions.Get("PS").Body.AppendLine("PromptParam(\"%p(Program Number)%\");");

            InitialiseParam(m_optFile.Parameters["NO"], m_ductPostOptFile.Flags["program id start"], true, eInitialisationType.Initialise);

            // A zero at index 1 of "cutter compensation" suppresses output of the TR parameter.
            if (((double[])m_ductPostOptFile.Flags["cutter compensation"])[1] == 0d)
                m_optFile.Parameters["TR"].Format.OutputToTape = eOutputToTape.Suppressed;

            // ZT is initialised to "OFF" when multiaxis tool length is used, and to "ON"
            // otherwise.
            InitialiseParam(m_optFile.Parameters["ZT"], (bool)m_ductPostOptFile.Flags["multiaxis toollength used"] ? "OFF" : "ON", true, eInitialisationType.Initialise);

            //WITHTOL
            if ((double)m_ductPostOptFile.Flags["integer 69"] == 0d)
            {
                // The feedrate scale factors are multiplied rather than assigned, so the 0.8
                // compounds with any existing factor; for example, 1.0 becomes 0.8 in both unit
                // systems.
                m_optFile.Parameters["F"].Format.Metric.ScaleFactor *= 0.8;
                m_optFile.Parameters["F"].Format.Imperial.ScaleFactor *= 0.8;
            }

            // Advanced inverse time feedrate needs both integer 71 and integer 72 to be 1.
            if ((double)m_ductPostOptFile.Flags["integer 71"] == 1d && (double)m_ductPostOptFile.Flags["integer 72"] == 1d)
                m_optFile.General.FeedrateUseAdvInverseTime = true;

            // Spline type values other than "bspline" and "polynomial" leave SplineMode unchanged.
            if (m_ductPostOptFile.Flags["spline type"].ToString().Equals("bspline"))
                m_optFile.ArcsSplines.SplineMode = eSplineMode.BSpline;
            else if (m_ductPostOptFile.Flags["spline type"].ToString().Equals("polynomial"))
                m_optFile.ArcsSplines.SplineMode = eSplineMode.Polynomial;

            m_optFile.General.FeedrateMin = (double)m_ductPostOptFile.Flags["minimum feedrate"];
            m_optFile.General.FeedrateMaxCutting = (double)m_ductPostOptFile.Flags["maximum feedrate"];
            // The rapid limit is never below the cutting limit: with a maximum of 5000 and a rapid
            // of 3000, FeedrateMaxRapid is 5000.
            m_optFile.General.FeedrateMaxRapid = Math.Max((double)m_ductPostOptFile.Flags["maximum feedrate"], (double)m_ductPostOptFile.Flags["rapid feedrate"]);

            if ((bool)m_ductPostOptFile.Flags["linearise multiaxis moves"])
                m_optFile.Multiaxis.Linearisation = eLinearisation.IfUnsupported;
            else
                m_optFile.Multiaxis.Linearisation = eLinearisation.None;

            m_optFile.Multiaxis.LineariseFirstMove = (bool)m_ductPostOptFile.Flags["linearise first move"];

            // The workplane angle mode string is substituted into a script variable through the
            // format argument.
            m_optFile.Script.AppendUiText(Environment.NewLine + "var m_wp_angles = \"{0}\";" + Environment.NewLine, (string)m_ductPostOptFile.Flags["workplane angles"]);

            // The convention flag is 1-based: a value of 1 selects element 0 of
            // s_eulerConventions. A value of 0 or one past the table size fails the lookup.
            m_optFile.Multiaxis.EulerConvention = s_eulerConventions[Convert.ToInt32(m_ductPostOptFile.Flags["workplane angle convention"]) - 1];
            // Any value other than "apparent", including "none", gives a Nominal workplane
            // definition.
            if (m_ductPostOptFile.Flags["workplane angles"].ToString().Equals("apparent"))
                m_optFile.Multiaxis.WorkplaneDefinition = eWorkplaneDefinition.Apparent;
            else
                m_optFile.Multiaxis.WorkplaneDefinition = eWorkplaneDefinition.Nominal;

            m_optFile.Multiaxis.IgnoreToolpathWorkplaneShift = !(bool)m_ductPostOptFile.Flags["workplane origin shift"];

            // ACC is configured only for machines that are neither three-axis nor one of the two
            // four-axis TA types.
            if (
                m_optFile.Kinematics.MtdType != eMtdType.ThreeAxis &&
                m_optFile.Kinematics.MtdType != eMtdType.FourAxis_TA_Head &&
                m_optFile.Kinematics.MtdType != eMtdType.FourAxis_TA_Table
            )
            {
                m_optFile.ACC.Enabled = true;
                // With no workplane angles, a 3+2 profile is chosen from the coordinate transform
                // flag. Any other angle mode selects the 5-axis profile and sets its preset type
                // from the same flag.
                if (m_ductPostOptFile.Flags["workplane angles"].ToString().Equals("none"))
                {
                    if ((bool)m_ductPostOptFile.Flags["multiaxis coordinate transform"])//Toolpath Stored
                        m_optFile.ACC.ActiveProfile = domAcc.Profiles[eAccProfileType.Preset_3plus2_ToolpathStored];
                    else//Toolpath Transformed
                        m_optFile.ACC.ActiveProfile = domAcc.Profiles[eAccProfileType.Preset_3plus2_ToolpathTransformed];

                    m_optFile.ACC.Preset3plus2axisType = eAccPresetType.XYZIJKandY;
                }
                else
                {
                    m_optFile.ACC.ActiveProfile = domAcc.Profiles[eAccProfileType.Preset_5axis];

                    if (!(bool)m_ductPostOptFile.Flags["multiaxis coordinate transform"])//Toolpath Stored
                        m_optFile.ACC.Preset5axisType = eAccPresetType.XYZIJKandXYZABC;
                    else
                        m_optFile.ACC.Preset5axisType = eAccPresetType.XYZIJKandXYZIJK;

                    m_optFile.ACC.Preset3plus2axisType = eAccPresetType.XYZIJKandTable;
                }

                // The 3-axis preset is set for every machine that reaches this block.
                m_optFile.ACC.Preset3axisType = eAccPresetType.XYZIJandXYZ;
            }

            // This runs outside the machine-type check, so it also applies to three- and four-axis
            // machines.
            if ((bool)m_ductPostOptFile.Flags["use fiveaxis always"])
                m_optFile.ACC.Mapo3AxisToolTip = false;
            // Without RTCP, the two five-axis table types attach the machine to the table.
            if (!m_optFile.ACC.Preset5axis.RTCP)
                if (m_optFile.Kinematics.MtdType == eMtdType.FiveAxis_TAandTB_Table ||
                    m_optFile.Kinematics.MtdType == eMtdType.FiveAxis_TAandTC_Table)
                    m_optFile.ACC.MachineAttachPoint = eMachineAttachPoint.Table;

            // Both flags are cast directly to string, so they must hold string values.
            m_optFile.General.DecimalSeparator = (string)m_ductPostOptFile.Flags["point"];
            m_optFile.General.BlockEnd = (string)m_ductPostOptFile.Flags["character 8"];
            
                m_optFile.General.ExponentLetter = "E";

            // Defaults describe no splitting. The checks below take the first positive limit in
            // this order: block count, tape length, segment size.
            eSplitMode mode = eSplitMode.File;
            eSplitCriterion criterion = eSplitCriterion.None;
            double threshold          = 0d;
            if (m_ductPostOptFile.Flags.GetValue<double>("maximum tape blocks") > 0)
            {
                threshold =  m_ductPostOptFile.Flags.GetValue<double>("maximum tape blocks");
                // For block-count splitting, segment type 2 switches from file splitting to
                // segment splitting.
                if (m_ductPostOptFile.Flags.GetValue<double>("segment type") == 2)
                    mode = eSplitMode.Segment;
                criterion = eSplitCriterion.BlockCount;
            }
            else if (m_ductPostOptFile.Flags.GetValue<double>("maximum tape length") > 0)
            {
                threshold = m_ductPostOptFile.Flags.GetValue<double>("maximum tape length");
                criterion = eSplitCriterion.Length;
                // Segment type 3 divides the length by 1000 and rounds down; any other type
                // multiplies by 0.12 and rounds. For example, 25000 gives 25 with type 3, and 1000
                // gives 120 otherwise.
                if (m_ductPostOptFile.Flags.GetValue<double>("segment type") == 3)//MB Metres
                    threshold = Math.Floor(threshold / 1000d);
                else
                    threshold = Math.Round(threshold * 0.12);
            }
            else if (m_ductPostOptFile.Flags.GetValue<double>("maximum segment") > 0)
            {
                threshold  = m_ductPostOptFile.Flags.GetValue<double>("maximum segment");
                mode = eSplitMode.Segment;
                // Segment types other than 0 and 3 get no criterion, so no splitting is configured
                // even though the mode was set to Segment.
                switch (Convert.ToInt32(m_ductPostOptFile.Flags.GetValue<double>("segment type")))
                {
                    case 0://MF
                        criterion = eSplitCriterion.Length;
                        threshold = Math.Round(threshold * 0.12);
                        break;
                    case 3://MB
                        criterion = eSplitCriterion.Length;
                        threshold = Math.Floor(threshold / 1000d);
                        break;
                    default://MS, MFCS, MBCS (as these aren't supported
                        criterion = eSplitCriterion.None;
                        break;

                }
            }
            // The split footer goes into the SSE body for file splits and the SEG body for segment
            // splits.
            if (criterion != eSplitCriterion.None)
            {
                StringBuilder footer = m_cmdFunctions.Get("SSE").Body;
                if (mode == eSplitMode.Segment)
                    footer = m_cmdFunctions.Get("SEG").Body;
                
                m_optFile.General.SplitMode = mode;

                m_optFile.General.SplitCriterion = criterion;
                // The threshold is clamped to at least 1; for example, a length of 400 with
                // segment type 3 floors to 0 and becomes 1.
                m_optFile.General.SplitCriterionThreshold = Math.Max(1d, threshold);
                double tape_split_off_distance = m_ductPostOptFile.Flags.GetValue<double>("tape split retract distance");
                // A zero retract distance adds no footer. A positive distance retracts to the
                // current Z plus that distance, and a negative distance uses the From Z value
                // instead.
                if (tape_split_off_distance != 0)
                {
                    footer.AppendLine(string.Format(Resources.SplitSegmentEnd, 
                            tape_split_off_distance > 0 ? 
                                "GetParam(\"%p(Z)%\", false) + " + tape_split_off_distance.ToString() :
                                "GetParam(\"%p(From Z)%\", false)"));
                }
            }
        }

        /// <summary>
        /// Returns true when either of the first two elements of the "coolant output" array equals
        /// 2.
        /// </summary>
        private bool IsCoolantCorrectionRequired()
        {
            double[] coolantOutput = m_ductPostOptFile.Flags.GetValue<double[]>("coolant output");
            return coolantOutput[0] == 2d || coolantOutput[1] == 2d;
        }

        /// <summary>
        /// For a user block with no cached retriever, creates a user command and stores it on the
        /// block. This path indexes Blocks directly, so a user block name must already exist there.
        /// Names starting with "ppfun " go through GetPPfunCommand; other known blocks return their
        /// stored Retriever, which may be null; unknown names return null.
        /// </summary>
        private domCommandBase GetCommand(string a_sName, bool a_bUser)
        {

            if (a_bUser && m_ductPostOptFile.Blocks[a_sName].Retriever == null)
            {
                m_ductPostOptFile.Blocks[a_sName].Retriever = CreateCommandUser(a_sName);
                return m_ductPostOptFile.Blocks[a_sName].Retriever;
            }
            else if (a_sName.StartsWith("ppfun "))
            {
                return GetPPfunCommand(a_sName);
            }
            else if (m_ductPostOptFile.Blocks.ContainsKey(a_sName))
            {
                return m_ductPostOptFile.Blocks[a_sName].Retriever;
            }
            return null;
        }

        /// <summary>
        /// The check is made against the target command table, not the blocks. When the name is
        /// absent, a new user command is stored on the block and recorded in m_ppFunList; when
        /// present, the block's stored retriever is returned.
        /// </summary>
        private domCommandBase GetPPfunCommand(string a_name)
        {
            if (!m_optFile.Commands.ByName.ContainsKey(a_name))
            {
                domCommandBase cmd = CreateCommandUser(a_name);
                m_ductPostOptFile.Blocks[a_name].Retriever = cmd;
                m_ppFunList.Add(cmd);
                return cmd;
            }
            return m_ductPostOptFile.Blocks[a_name].Retriever;
        }

        /// <summary>
        /// Fills a block with one word item per entry in WordOrder that names a known word, in
        /// WordOrder sequence. The blocks named below, and any block whose name contains "cldat ",
        /// are left untouched.
        /// </summary>
        protected void AppendWordOrder(domDuctPostBlock a_item)
        {
            if (a_item.Name.Equals("tool change clear") || a_item.Name.Equals("tape start") ||
                a_item.Name.Equals("tape end") || a_item.Name.Equals("cycle end") ||
                a_item.Name.Contains("cldat ") ||
                a_item.Name.Equals("multiaxis transition") ||
                a_item.Name.Equals("move from") || a_item.Name.Equals("tool change first") ||
                a_item.Name.Equals("datum shift") || a_item.Name.Equals("tool change") ||
                a_item.Name.Equals("move circle") || a_item.Name.Equals("go home xy move") || a_item.Name.Equals("go home z move"))
                return;

             foreach (string wordName in m_ductPostOptFile.WordOrder.Where(m_ductPostOptFile.Words.ContainsKey))
             {
                 domWord word = m_ductPostOptFile.Words[wordName];
                 // G6, H and words without a parameter are never added.
                 if (word.Name != "G6" && word.Name != "H" && (word.Parameter != null))
                 {
                     domDuctPostBlockItemWord referenced = new domDuctPostBlockItemWord(word);
                     // A word that is both modal (under the current block order setting) and
                     // permanent is marked for permanent output.
                     if (word.Format.GetModal(word, m_blockOrder) && word.Format.GetPermanent(word))
                         referenced.OutputToTape = eOutputToTape.Permanent;
                     a_item.Elements.AddItem(referenced, false);
                 }
             }

        }

        #region Methods - IVisitable
        #region Methods - Main process
        /// <summary>
        /// Group parameter values are initialised once, before any block is visited.
        /// </summary>
        public void VisitBlockListStart()
        {
            InitialiseGroupParamValues();
        }

        public bool VisitBlockStart(domDuctPostBlock a_item)
        {
            // Word-order sorting of block lines applies only when block order is off, and both
            // flags are reset for each block before the word-order check.
            m_bSortBlockLineByWordOrder = !m_blockOrder;
            m_bBlockIsWholeWordOrder = false;// Reset for every block
            // A block marked ready for word order already follows the whole word order, so its
            // lines are not re-sorted.
            if (a_item.IsReadyForWorldOrder)
            {
                m_bSortBlockLineByWordOrder = false;
                m_bBlockIsWholeWordOrder = true;
                AppendWordOrder(a_item);
            }
            m_currentCommand = GetCommand(a_item.Name, a_item.IsUser);
            // Returning false leaves m_sCurrentBlock and the other command fields from the
            // previous block unchanged, although the flags above have already been reset.
            if (m_currentCommand == null)
                return false;

            m_sCurrentBlock = a_item.Name;
            // The command becomes permanent and its block list becomes the target for the
            // following visits. Incrementality is reset to the default at the start of each block.
            m_currentCommand.State = eCommandState.Permanent;
            m_currentBlockList = m_currentCommand.Blocks;
            m_incrementality = m_incrementalityDefault;

            //For Snippet Header
            if (a_item.Name.Equals("tool change first") || a_item.Name.Equals("tool change"))
            {
                // The two tool change blocks also get the extra processing in
                // VisitToolChangeBlock.
                VisitToolChangeBlock(a_item);
            }
            return true;

        }

        #endregion

        
        #endregion
    }
}
