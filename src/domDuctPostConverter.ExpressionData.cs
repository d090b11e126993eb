/*
 * Builds the lookup tables that turn expression names from a DuctPost option file into script text
 * for the generated postprocessor. InitialiseExpressionData registers each name in
 * m_mapExpressionToScript in one of three forms: a fixed script string, a parameter reference
 * through AddPredefinedExpressionToParam, or a domExpressionHandler. In a handler, the Creator
 * adds supporting script and the Handler returns the text to emit. Indexed names starting with $,
 * specialrecord and specialrecordstring slots, negated switches and cldat minor words are
 * registered after the plain names. The method reads m_ductPostOptFile keys and flags and the
 * azimuth and elevation axes as it runs, so those must be ready before it is called. Some entries
 * copy earlier ones, so their order matters.
 */
using Veltelio.Postprocessor.Dom.DuctPostImporter.Properties;
using Veltelio.Postprocessor.Dom.Kinematics;
using Veltelio.Postprocessor.Dom.Optfile;
using Veltelio.Postprocessor.Dom.Spatial;
using System;
using System.Linq;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
  public partial class domDuctPostConverter : IDPOptfileVisitor, IExpressionVisitor
  {
    /// <summary>
    /// Every value is computed eagerly when this runs. This covers the axis keys, the hole-top
    /// flag, the axis names and GetCoordinatesCode(). Later changes to any of them are not seen by
    /// the entries already built here. Many targets are registered under several spellings,
    /// including truncated ones, so that each spelling resolves to the same script.
    /// </summary>
    public void InitialiseExpressionData() 
    {
      //Predefined expressions
      AddPredefinedExpressionToParam("argument", GetUserParamRetriever("argument", Optfile.eValueType.Distance));
      // Two overloads are used throughout. One takes a parameter display name, as here with Arc
      // Travel Angle. The other takes a retriever from GetUserParamRetriever, as the argument
      // entry before it does with a Distance value type.
      AddPredefinedExpressionToParam("angle", "Arc Travel Angle");
      // The azimuth axis key is read from the option file at this point, so a missing key fails
      // during initialisation rather than later. The template m_{0} leaves a {0} slot that
      // GetAxisHandler is given to fill from that key. azimuth and azpos pass the same key and
      // template.
      m_mapExpressionToScript.Add("azimuth", GetAxisHandler(m_ductPostOptFile.Keys["azimuth axis"], "m_{0}"));
      // Unlike azimuth, this template names a GetDifference call, and the GetDifference script
      // resource is passed with it. The handler therefore carries the helper text that the emitted
      // call depends on. elmove does the same for the elevation axis.
      m_mapExpressionToScript.Add("azmove", GetAxisHandler(m_ductPostOptFile.Keys["azimuth axis"], "GetDifference{0}()", Resources.GetDifference));
      m_mapExpressionToScript.Add("azpos", GetAxisHandler(m_ductPostOptFile.Keys["azimuth axis"], "m_{0}"));
      AddPredefinedExpressionToParam("blockmaxx", "Block Max X");
      AddPredefinedExpressionToParam("blockmaxy", "Block Max Y");
      AddPredefinedExpressionToParam("blockmaxz", "Block Max Z");
      AddPredefinedExpressionToParam("blockminx", "Block Min X");
      AddPredefinedExpressionToParam("blockminy", "Block Min Y");
      AddPredefinedExpressionToParam("blockminz", "Block Min Z");
      // blocknumber, blocknumb, blocknum and blockn all point at Block Number. Any of the
      // shortened spellings in an option file then yields the same parameter.
      AddPredefinedExpressionToParam("blocknumber", "Block Number");
      AddPredefinedExpressionToParam("blocknumb", "Block Number");
      AddPredefinedExpressionToParam("blocknum", "Block Number");
      AddPredefinedExpressionToParam("blockn", "Block Number");
      // Reads the counter variable without changing it, whereas counter increments it.
      m_mapExpressionToScript.Add("checkcounter", "m_counterValue");
      // The functional handlers pair a value type with the name of a script function. clearplane
      // and cyclestartz both use GetClearPlane, and clearplaneinc uses a separate incremental
      // function.
      m_mapExpressionToScript.Add("clearplaneinc", GetExpressionHandlerFunctional(Optfile.eValueType.Distance, "GetClearPlaneInc"));
      m_mapExpressionToScript.Add("clearplane", GetExpressionHandlerFunctional(Optfile.eValueType.Distance, "GetClearPlane"));
      AddPredefinedExpressionToParam("compensationtoollength", "Tool Compensation Length");
      AddPredefinedExpressionToParam("contactnormalx", "Contact Normal X");
      AddPredefinedExpressionToParam("contactnormaly", "Contact Normal Y");
      AddPredefinedExpressionToParam("contactnormalz", "Contact Normal Z");
      // The Creator appends a code function built for the Coolant Mode parameter to the script's
      // UI text. The Handler ignores its argument and always returns the call
      // GetCoolantModeCode(). The call name and the function the Creator builds must stay in step.
      m_mapExpressionToScript.Add("coolantcode", new domExpressionHandler 
      {
        ValueType = eValueType.Integer, 
        Creator = () => this.m_optFile.Script.AppendUiText(CreateCodeFunction("Coolant Mode")),
        Handler = e => "GetCoolantModeCode()"
      });
      // Same Creator and Handler pair as coolantcode, but built as a separate handler object
      // rather than shared.
      m_mapExpressionToScript.Add("coolant", new domExpressionHandler 
      {
        ValueType = eValueType.Integer,
        Creator = () => this.m_optFile.Script.AppendUiText(CreateCodeFunction("Coolant Mode")),
        Handler = e => "GetCoolantModeCode()"
      });
      // This script text is an assignment, so each evaluation both returns and stores the new
      // value. For example, a value of 5 with an increment of 2 yields 7 and leaves 7 in
      // m_counterValue.
      m_mapExpressionToScript.Add("counter", "m_counterValue += m_counterInc");
      m_mapExpressionToScript.Add("cuttingtimetodate", GetExpressionHandlerFunctional(Optfile.eValueType.Distance, "GetCuttingTimeToDate"));
      AddPredefinedExpressionToParam("cuttingtime", "Program Cutting Duration");
      AddPredefinedExpressionToParam("cycfed", "Drilling Feed Rate");
      m_mapExpressionToScript.Add("cycle", GetExpressionHandlerFunctional(Optfile.eValueType.Integer, "GetCycleNumber"));
      m_mapExpressionToScript.Add("cyclecodenumber", GetExpressionHandlerFunctional(Optfile.eValueType.Integer, "GetCycleCodeNumber"));
      AddPredefinedExpressionToParam("cycledwelltime", "Drilling Dwell");
      AddPredefinedExpressionToParam("cycledwell", "Drilling Dwell");
      AddPredefinedExpressionToParam("cyclesafez", "Drilling Retract 2nd Height");
      // Resolves to the same clearance-plane function as clearplane.
      m_mapExpressionToScript.Add("cyclestartz", GetExpressionHandlerFunctional(Optfile.eValueType.Distance, "GetClearPlane"));
      AddPredefinedExpressionToParam("day", "Time - Day");
      // distazi and distele are fixed at the literal 0 rather than read from any axis.
      m_mapExpressionToScript.Add("distazi", "0");
      m_mapExpressionToScript.Add("distele", "0");
      // The version is the literal text 1600. The truncated spelling dpversio maps to the same
      // value.
      m_mapExpressionToScript.Add("dpversion", "1600");
      m_mapExpressionToScript.Add("dpversio", "1600");
      // Mirrors the azimuth entries, using the elevation axis key for the current position, the
      // move difference and the stored position.
      m_mapExpressionToScript.Add("elevation", GetAxisHandler(m_ductPostOptFile.Keys["elevation axis"], "m_{0}"));
      m_mapExpressionToScript.Add("elmove", GetAxisHandler(m_ductPostOptFile.Keys["elevation axis"], "GetDifference{0}()", Resources.GetDifference));
      m_mapExpressionToScript.Add("elpos", GetAxisHandler(m_ductPostOptFile.Keys["elevation axis"], "m_{0}"));
      AddPredefinedExpressionToParam("feedrate", "Feed Rate");
      AddPredefinedExpressionToParam("frat", "Cutting Rate");
      AddPredefinedExpressionToParam("fromx", "From X");
      AddPredefinedExpressionToParam("fromy", "From Y");
      AddPredefinedExpressionToParam("fromz", "From Z");
      m_mapExpressionToScript.Add("gotcontactnormals", "m_contactNormals");
      m_mapExpressionToScript.Add("holedepth", GetExpressionHandlerFunctional(Optfile.eValueType.Distance, "GetHoleDepth"));
      m_mapExpressionToScript.Add("holedepthinc", GetExpressionHandlerFunctional(Optfile.eValueType.Distance, "GetHoleDepthIncremental"));
      AddPredefinedExpressionToParam("holediameter", "Drilling Hole Diameter");
      AddPredefinedExpressionToParam("holetop", "Drilling Hole Top");
      AddPredefinedExpressionToParam("hours", "Time - Hour");
      AddPredefinedExpressionToParam("hour", "Time - Hour");
      AddPredefinedExpressionToParam("hrs", "Time - Hour");
      // inta to intn give fourteen integer user parameters, each retrieved by its own name. rna to
      // rnf and argument use the Distance type instead.
      AddPredefinedExpressionToParam("inta", GetUserParamRetriever("inta", Optfile.eValueType.Integer));
      AddPredefinedExpressionToParam("intb", GetUserParamRetriever("intb", Optfile.eValueType.Integer));
      AddPredefinedExpressionToParam("intc", GetUserParamRetriever("intc", Optfile.eValueType.Integer));
      AddPredefinedExpressionToParam("intd", GetUserParamRetriever("intd", Optfile.eValueType.Integer));
      AddPredefinedExpressionToParam("inte", GetUserParamRetriever("inte", Optfile.eValueType.Integer));
      AddPredefinedExpressionToParam("intf", GetUserParamRetriever("intf", Optfile.eValueType.Integer));
      AddPredefinedExpressionToParam("intg", GetUserParamRetriever("intg", Optfile.eValueType.Integer));
      AddPredefinedExpressionToParam("inth", GetUserParamRetriever("inth", Optfile.eValueType.Integer));
      AddPredefinedExpressionToParam("inti", GetUserParamRetriever("inti", Optfile.eValueType.Integer));
      AddPredefinedExpressionToParam("intj", GetUserParamRetriever("intj", Optfile.eValueType.Integer));
      AddPredefinedExpressionToParam("intk", GetUserParamRetriever("intk", Optfile.eValueType.Integer));
      AddPredefinedExpressionToParam("intl", GetUserParamRetriever("intl", Optfile.eValueType.Integer));
      AddPredefinedExpressionToParam("intm", GetUserParamRetriever("intm", Optfile.eValueType.Integer));
      AddPredefinedExpressionToParam("intn", GetUserParamRetriever("intn", Optfile.eValueType.Integer));
      AddPredefinedExpressionToParam("jobname", "NC Program Name");
      // The collection is indexed with its own Count. With three tools, for example, the script
      // reads Tools(3).Number.
      m_mapExpressionToScript.Add("lasttool", "program.Tools(program.Tools.Count).Number");
      m_mapExpressionToScript.Add("loopcounter", "m_loopCounter");
      AddPredefinedExpressionToParam("maxx", "Program X Max");
      AddPredefinedExpressionToParam("maxy", "Program Y Max");
      AddPredefinedExpressionToParam("maxz", "Program Z Max");
      AddPredefinedExpressionToParam("minute", "Time - Min");
      AddPredefinedExpressionToParam("minutes", "Time - Min");
      AddPredefinedExpressionToParam("mins", "Time - Min");
      AddPredefinedExpressionToParam("minx", "Program X Min");
      AddPredefinedExpressionToParam("miny", "Program Y Min");
      AddPredefinedExpressionToParam("minz", "Program Z Min");
      // %p(...)% wraps a parameter display name inside the script text. modelx, modely, modelz and
      // workplanex, workplaney, workplanez all pass a named coordinate and 1 to GetCoordinate.
      m_mapExpressionToScript.Add("modelx", "GetCoordinate(\"%p(X)%\", 1)");
      m_mapExpressionToScript.Add("modely", "GetCoordinate(\"%p(Y)%\", 1)");
      m_mapExpressionToScript.Add("modelz", "GetCoordinate(\"%p(Z)%\", 1)");
      AddPredefinedExpressionToParam("month", "Time - Month");
      // Produces a comparison in script, so the result is a boolean. It is true only when the Axis
      // Mode parameter equals 5AXIS.
      m_mapExpressionToScript.Add("move5axis", "GetParam(\"%p(Axis Mode)%\") == \"5AXIS\"");
      m_mapExpressionToScript.Add("movetype", GetExpressionHandlerFunctional(Optfile.eValueType.Distance, "GetMoveType"));
      m_mapExpressionToScript.Add("movecomponenttype", GetExpressionHandlerFunctional(Optfile.eValueType.Distance, "GetMoveComponentType"));
      m_mapExpressionToScript.Add("moveminortype", GetExpressionHandlerFunctional(Optfile.eValueType.Distance, "GetMoveMinorType"));
      AddPredefinedExpressionToParam("multaxtoollength", "Tool Length");
      // Falls back to 0 when the next tool's Index is 0. Otherwise it yields that tool's Number.
      m_mapExpressionToScript.Add("nexttool", "((program.NextTool.Index != 0)?program.NextTool.Number:0)");
      m_mapExpressionToScript.Add("nexttoolpath", "GetToolPathIndexNext()");
      AddPredefinedExpressionToParam("numberpecks", "Drilling Number of Depths");
      m_mapExpressionToScript.Add("numbertoolpaths", "program.Toolpaths.Count");
      m_mapExpressionToScript.Add("numbertools", "program.Tools.Count");
      // oldaz and oldel build the stored-position name from the axis key with an _old suffix. The
      // linear axes use fixed m_X_old, m_Y_old and m_Z_old names.
      m_mapExpressionToScript.Add("oldaz", GetAxisHandler(m_ductPostOptFile.Keys["azimuth axis"], "m_{0}_old"));
      m_mapExpressionToScript.Add("oldel", GetAxisHandler(m_ductPostOptFile.Keys["elevation axis"], "m_{0}_old"));
      m_mapExpressionToScript.Add("oldx", "m_X_old");
      m_mapExpressionToScript.Add("oldy", "m_Y_old");
      m_mapExpressionToScript.Add("oldz", "m_Z_old");
      AddPredefinedExpressionToParam("optionfilename", "Optfile Name");
      AddPredefinedExpressionToParam("outputworkplane", "Workplane Output Name");
      AddPredefinedExpressionToParam("outputworkplanename", "Workplane Output Name");
      AddPredefinedExpressionToParam("partid", "Part Name");
      m_mapExpressionToScript.Add("peckdepth", "GetDrillingPeckDepth()");
      AddPredefinedExpressionToParam("pitch", "Drilling Thread Pitch");
      m_mapExpressionToScript.Add("plunging", "GetParam(\"%p(Feed Rate Type)%\") == \"PLUNGE\"");
      m_mapExpressionToScript.Add("pmcodebase", GetExpressionHandlerFunctional(Optfile.eValueType.Integer, "GetCamSystemCodeBase"));
      m_mapExpressionToScript.Add("pmcodebaserevision", GetExpressionHandlerFunctional(Optfile.eValueType.Integer, "GetCamSystemRevision"));
      AddPredefinedExpressionToParam("prat", "Plunge Rate");
      m_mapExpressionToScript.Add("prevtool", "program.PreviousTool.Number");
      m_mapExpressionToScript.Add("prevtoolpath", "GetToolPathIndexPrevious()");
      // The bracketed index is not used. The entry emits the same call as plain prevtoolpath.
      m_mapExpressionToScript.Add("prevtoolpath[toolcount]", "GetToolPathIndexPrevious()");
      AddPredefinedExpressionToParam("progid", "Program Number");
      AddPredefinedExpressionToParam("programmer", "Current User");
      // This handler sets no ValueType. Its Creator edits command functions instead of appending
      // UI script text.
      m_mapExpressionToScript.Add("reconfiguring", new domExpressionHandler
      {
        Creator = () =>
        {
          // The Creator appends statements to the RRS and RRE command function bodies. These raise
          // m_reconfiguring in the first and clear it in the second, which is the variable the
          // Handler returns.
          m_cmdFunctions.Get("RRS").Body.AppendLine("m_reconfiguring = true;");
          m_cmdFunctions.Get("RRE").Body.AppendLine("m_reconfiguring = false;");
        },
        Handler = e => "m_reconfiguring",
      });
      // True in script when the active and previous toolpaths use the same tool number.
      m_mapExpressionToScript.Add("repeatedloadtl", "(program.ActiveToolpath.Tool.Number == program.PreviousToolpath.Tool.Number)");
      // Reads the rapid feed rate from the script's optfile object rather than from a named
      // parameter.
      m_mapExpressionToScript.Add("rfrat", "optfile.General.FeedrateMaxRapid");
      // rna to rnf are six Distance-typed user parameters.
      AddPredefinedExpressionToParam("rna", GetUserParamRetriever("rna", Optfile.eValueType.Distance));
      AddPredefinedExpressionToParam("rnb", GetUserParamRetriever("rnb", Optfile.eValueType.Distance));
      AddPredefinedExpressionToParam("rnc", GetUserParamRetriever("rnc", Optfile.eValueType.Distance));
      AddPredefinedExpressionToParam("rnd", GetUserParamRetriever("rnd", Optfile.eValueType.Distance));
      AddPredefinedExpressionToParam("rne", GetUserParamRetriever("rne", Optfile.eValueType.Distance));
      AddPredefinedExpressionToParam("rnf", GetUserParamRetriever("rnf", Optfile.eValueType.Distance));
      // safez and safz share GetSafeZ, and startz and staz share GetStartZ.
      m_mapExpressionToScript.Add("safez", GetExpressionHandlerFunctional(Optfile.eValueType.Distance, "GetSafeZ"));
      m_mapExpressionToScript.Add("safz", GetExpressionHandlerFunctional(Optfile.eValueType.Distance, "GetSafeZ"));
      m_mapExpressionToScript.Add("startz", GetExpressionHandlerFunctional(Optfile.eValueType.Distance, "GetStartZ"));
      m_mapExpressionToScript.Add("staz", GetExpressionHandlerFunctional(Optfile.eValueType.Distance, "GetStartZ"));
      AddPredefinedExpressionToParam("second", "Time - Sec");
      AddPredefinedExpressionToParam("seconds", "Time - Sec");
      // Follows the coolant pattern: the Creator adds a code function for Spindle Mode, and the
      // Handler returns GetSpindleModeCode().
      m_mapExpressionToScript.Add("spindlecode", new domExpressionHandler
      {
        ValueType = eValueType.Integer,
        Creator = () => this.m_optFile.Script.AppendUiText(CreateCodeFunction("Spindle Mode")),
        Handler = e => "GetSpindleModeCode()"
      });
      AddPredefinedExpressionToParam("spindlespeed", "Spindle Speed");
      AddPredefinedExpressionToParam("srat", "Skim Rate");
      // Seventeen switches are registered: swa to swn, plus swx, swy and swz. Each gets a matching
      // "not" entry further down.
      m_mapExpressionToScript.Add("swa", GetSwitchParamHandler("swa"));
      m_mapExpressionToScript.Add("swb", GetSwitchParamHandler("swb"));
      m_mapExpressionToScript.Add("swc", GetSwitchParamHandler("swc"));
      m_mapExpressionToScript.Add("swd", GetSwitchParamHandler("swd"));
      m_mapExpressionToScript.Add("swe", GetSwitchParamHandler("swe"));
      m_mapExpressionToScript.Add("swf", GetSwitchParamHandler("swf"));
      m_mapExpressionToScript.Add("swg", GetSwitchParamHandler("swg"));
      m_mapExpressionToScript.Add("swh", GetSwitchParamHandler("swh"));
      m_mapExpressionToScript.Add("swi", GetSwitchParamHandler("swi"));
      m_mapExpressionToScript.Add("swj", GetSwitchParamHandler("swj"));
      m_mapExpressionToScript.Add("swk", GetSwitchParamHandler("swk"));
      m_mapExpressionToScript.Add("swl", GetSwitchParamHandler("swl"));
      m_mapExpressionToScript.Add("swm", GetSwitchParamHandler("swm"));
      m_mapExpressionToScript.Add("swn", GetSwitchParamHandler("swn"));
      m_mapExpressionToScript.Add("swx", GetSwitchParamHandler("swx"));
      m_mapExpressionToScript.Add("swy", GetSwitchParamHandler("swy"));
      m_mapExpressionToScript.Add("swz", GetSwitchParamHandler("swz"));
      // GetCoordinatesCode() is called once here, and its result is stored as the entry for
      // tapecoords.
      m_mapExpressionToScript.Add("tapecoords", GetCoordinatesCode());
      m_mapExpressionToScript.Add("tapeunits", GetExpressionHandlerFunctional(eValueType.Integer, "GetTapeUnits"));
      AddPredefinedExpressionToParam("thicknes", "Thickness");
      AddPredefinedExpressionToParam("thickness", "Thickness");
      // tipcoordinates and tipcoordinate are true in script only when Tool Output Point equals
      // TIP.
      m_mapExpressionToScript.Add("tipcoordinates", "GetParam(\"%p(Tool Output Point)%\") == \"TIP\"");
      m_mapExpressionToScript.Add("tipcoordinate", "GetParam(\"%p(Tool Output Point)%\") == \"TIP\"");
      AddPredefinedExpressionToParam("tipradius", "Tool Tip Radius");
      AddPredefinedExpressionToParam("tolerance", "NC Program Tolerance");
      AddPredefinedExpressionToParam("tol", "NC Program Tolerance");

      // Same pattern as the coolant and spindle codes, built from the Cutter Compensation Mode
      // parameter.
      m_mapExpressionToScript.Add("toolcomp", new domExpressionHandler
      {
        ValueType = eValueType.Integer,
        Creator = () => this.m_optFile.Script.AppendUiText(CreateCodeFunction("Cutter Compensation Mode")),
        Handler = e => "GetCutterCompensationModeCode()"
      });
      // Emits the same text as numbertools.
      m_mapExpressionToScript.Add("toolcount", "program.Tools.Count");
      AddPredefinedExpressionToParam("toolfeed", "Cutting Rate");
      AddPredefinedExpressionToParam("toolfeedr", "Cutting Rate");
      AddPredefinedExpressionToParam("toollength", "Tool Length");
      AddPredefinedExpressionToParam("toolleng", "Tool Length");
      AddPredefinedExpressionToParam("toollenoff", "Tool Length Offset Number");
      AddPredefinedExpressionToParam("toolname", "Tool Name");
      AddPredefinedExpressionToParam("toolnumber", "Tool Number");
      AddPredefinedExpressionToParam("toolnum", "Tool Number");
      // Each axis-mode test has its own script function. toolpath3plus is a shortened alias that
      // calls IsToolpath3Plus2.
      m_mapExpressionToScript.Add("toolpath3axis", GetExpressionHandlerFunctional(eValueType.Integer, "IsToolpath3Axis"));
      m_mapExpressionToScript.Add("toolpath3plus2", GetExpressionHandlerFunctional(eValueType.Integer, "IsToolpath3Plus2"));
      m_mapExpressionToScript.Add("toolpath3plus", GetExpressionHandlerFunctional(eValueType.Integer, "IsToolpath3Plus2"));
      m_mapExpressionToScript.Add("toolpath5axis", GetExpressionHandlerFunctional(eValueType.Integer, "IsToolpath5Axis"));
      // The plain name is the fixed literal 1. The indexed forms $toolpathfromtool and
      // toolpathfromtool[...] call functions instead.
      m_mapExpressionToScript.Add("toolpathfromtool", "1");
      AddPredefinedExpressionToParam("toolpathlength", "Toolpath Length");
      AddPredefinedExpressionToParam("toolpathmaxx", "Toolpath X Max");
      AddPredefinedExpressionToParam("toolpathmaxy", "Toolpath Y Max");
      AddPredefinedExpressionToParam("toolpathmaxz", "Toolpath Z Max");
      AddPredefinedExpressionToParam("toolpathminx", "Toolpath X Min");
      AddPredefinedExpressionToParam("toolpathminy", "Toolpath Y Min");
      AddPredefinedExpressionToParam("toolpathminz", "Toolpath Z Min");
      AddPredefinedExpressionToParam("toolpathname", "Toolpath Name");
      AddPredefinedExpressionToParam("toolpathtime", "Toolpath Cutting Duration");
      AddPredefinedExpressionToParam("toolpathworkplanea", "Workplane Euler A");
      AddPredefinedExpressionToParam("toolpathworkplaneb", "Workplane Euler B");
      AddPredefinedExpressionToParam("toolpathworkplanec", "Workplane Euler C");
      AddPredefinedExpressionToParam("toolpathworkplanename", "Workplane Toolpath Name");
      AddPredefinedExpressionToParam("toolpathworkplanex", "Workplane Origin X");
      AddPredefinedExpressionToParam("toolpathworkplaney", "Workplane Origin Y");
      AddPredefinedExpressionToParam("toolpathworkplanez", "Workplane Origin Z");
      // Halves the Tool Diameter parameter in script; a diameter of 10 gives 5. The expression
      // toolradius * 2 is mapped separately to Tool Diameter further down.
      m_mapExpressionToScript.Add("toolradius", "GetParam(\"%p(Tool Diameter)%\", false) / 2");
      AddPredefinedExpressionToParam("toolradoff", "Tool Radius Offset Number");
      m_mapExpressionToScript.Add("toolspeed", GetExpressionHandlerFunctional(Optfile.eValueType.Distance, "GetToolSpeed"));
      AddPredefinedExpressionToParam("tooltype", "Tool Type");
      AddPredefinedExpressionToParam("tooltyp", "Tool Type");
      AddPredefinedExpressionToParam("toolvectorx", "Tool Vector X");
      AddPredefinedExpressionToParam("toolvectory", "Tool Vector Y");
      AddPredefinedExpressionToParam("toolvectorz", "Tool Vector Z");
      // The flag is read and cast to bool now, so the script gets a fixed true or false. Changing
      // the flag after initialisation does not affect this entry.
      m_mapExpressionToScript.Add("usingholetop", (bool)m_ductPostOptFile.Flags["use hole top in cycles"] ? "true" : "false");
      AddPredefinedExpressionToParam("workplanea", "Workplane Euler A");
      // With no azimuth axis set, this falls back to WP Machine C. Otherwise it uses WP Machine
      // followed by the axis name. workplaneel falls back to WP Machine B in the same way.
      AddPredefinedExpressionToParam("workplaneaz", m_azimuthAxis == null ? "WP Machine C" : "WP Machine " + m_azimuthAxis.Name);
      AddPredefinedExpressionToParam("workplaneb", "Workplane Euler B");
      AddPredefinedExpressionToParam("workplanec", "Workplane Euler C");
      AddPredefinedExpressionToParam("workplaneel", m_elevationAxis == null ? "WP Machine B" : "WP Machine " + m_elevationAxis.Name);
      m_mapExpressionToScript.Add("workplanex", "GetCoordinate(\"%p(Workplane Origin X)%\", 1)");
      m_mapExpressionToScript.Add("workplaney", "GetCoordinate(\"%p(Workplane Origin Y)%\", 1)");
      m_mapExpressionToScript.Add("workplanez", "GetCoordinate(\"%p(Workplane Origin Z)%\", 1)");
      // worldfromx, worldfromy and worldfromz point at the same From parameters as fromx, fromy
      // and fromz.
      AddPredefinedExpressionToParam("worldfromx", "From X");
      AddPredefinedExpressionToParam("worldfromy", "From Y");
      AddPredefinedExpressionToParam("worldfromz", "From Z");
      AddPredefinedExpressionToParam("xcentre", "Arc Centre X");
      AddPredefinedExpressionToParam("xcoord", "X");
      AddPredefinedExpressionToParam("xcoor", "X");
      // This builds by hand the pairing that azmove gets from GetAxisHandler, with the axis letter
      // fixed. The Creator appends the GetDifference resource with X, and the Handler returns
      // GetDifferenceX(). ymove and zmove repeat this for Y and Z.
      m_mapExpressionToScript.Add("xmove", new domExpressionHandler
      {
        ValueType = eValueType.Distance,
        Creator = () => this.m_optFile.Script.AppendUiText(Resources.GetDifference, "X"),
        Handler = e => "GetDifferenceX()"
      });
      AddPredefinedExpressionToParam("ycentre", "Arc Centre Y");
      AddPredefinedExpressionToParam("ycoord", "Y");
      AddPredefinedExpressionToParam("ycoor", "Y");
      AddPredefinedExpressionToParam("year", "Time - Year");
      m_mapExpressionToScript.Add("ymove", new domExpressionHandler
      {
        ValueType = eValueType.Distance,
        Creator = () => this.m_optFile.Script.AppendUiText(Resources.GetDifference, "Y"),
        Handler = e => "GetDifferenceY()"
      });
      AddPredefinedExpressionToParam("zcentre", "Arc Centre Z");
      AddPredefinedExpressionToParam("zcoord", "Z");
      AddPredefinedExpressionToParam("zcoor", "Z");
      m_mapExpressionToScript.Add("zmove", new domExpressionHandler 
      {
        ValueType = eValueType.Distance,
        Creator = () => this.m_optFile.Script.AppendUiText(Resources.GetDifference, "Z"),
        Handler = e => "GetDifferenceZ()"
      });
      //Indexers
      m_mapExpressionToScript.Add("$character", GetIndexerHandlerFunctional(eValueType.String, "GetCharacter", CharacterValues));
      // $minorword has no Creator. It delegates all text generation to HandleMinorWord. The cldat
      // entries at the end of this method go into m_minorWordHandlers, not into this map.
      m_mapExpressionToScript.Add("$minorword", new domExpressionHandler
      {
        Handler = HandleMinorWord,
        ValueType = Optfile.eValueType.Distance,
      });
      // Each indexer handler pairs the script accessor GetToolpath with the member text to read
      // from it. That text can be a property path such as Tool.Length or a GetParameter call
      // naming a parameter.
      m_mapExpressionToScript.Add("$nexttool", GetIndexerHandler(Optfile.eValueType.Distance, "GetToolpath", "GetParameter(\"%p(Tool Number Next)%\")"));
      m_mapExpressionToScript.Add("$frat", GetIndexerHandler(Optfile.eValueType.Distance, "GetToolpath", "CuttingRate"));
      // $partid and $toolpathfromtool pass null where $character passes CharacterValues.
      m_mapExpressionToScript.Add("$partid", GetIndexerHandlerFunctional(Optfile.eValueType.String, "GetPartID", null));
      m_mapExpressionToScript.Add("$prat", GetIndexerHandler(Optfile.eValueType.Distance, "GetToolpath", "PlungeRate"));
      m_mapExpressionToScript.Add("$srat", GetIndexerHandler(Optfile.eValueType.Distance, "GetToolpath", "SkimRate"));
      m_mapExpressionToScript.Add("$tipradius", GetIndexerHandler(Optfile.eValueType.Distance, "GetToolpath", "Tool.TipRadius"));
      m_mapExpressionToScript.Add("$tolerance", GetIndexerHandler(Optfile.eValueType.Distance, "GetToolpath", "GetParameter(\"%p(CLDATA Tolerance)%\")"));
      m_mapExpressionToScript.Add("$toollength", GetIndexerHandler(Optfile.eValueType.Distance, "GetToolpath", "Tool.Length"));
      m_mapExpressionToScript.Add("$toolleng", GetIndexerHandler(Optfile.eValueType.Distance, "GetToolpath", "Tool.Length"));
      m_mapExpressionToScript.Add("$toollenoff", GetIndexerHandler(Optfile.eValueType.Distance, "GetToolpath", "Tool.LengthOffsetNumber"));
      m_mapExpressionToScript.Add("$toolnumber", GetIndexerHandler(Optfile.eValueType.Distance, "GetToolpath", "Tool.Number"));
      m_mapExpressionToScript.Add("$toolnum", GetIndexerHandler(Optfile.eValueType.Distance, "GetToolpath", "Tool.Number"));
      m_mapExpressionToScript.Add("$toolname", GetIndexerHandler(Optfile.eValueType.String, "GetToolpath", "Tool.Name"));
      m_mapExpressionToScript.Add("$tooltype", GetIndexerHandler(Optfile.eValueType.String, "GetToolpath", "Tool.GetParameter(\"%p(Tool Type)%\")"));
      // AxisMode codes are compared directly in script: 1 for 3-axis, 2 for 5-axis and 3 for 3+2.
      m_mapExpressionToScript.Add("$toolpath3axis", GetIndexerHandler(Optfile.eValueType.Distance, "GetToolpath", "AxisMode == 1"));
      m_mapExpressionToScript.Add("$toolpath5axis", GetIndexerHandler(Optfile.eValueType.Distance, "GetToolpath", "AxisMode == 2"));
      m_mapExpressionToScript.Add("$toolpath3plus2", GetIndexerHandler(eValueType.Distance, "GetToolpath", "AxisMode == 3"));
      // Maps to a function that finds the first toolpath for a tool index.
      m_mapExpressionToScript.Add("$toolpathfromtool", GetIndexerHandlerFunctional(Optfile.eValueType.Distance, "GetFirstToolpathIndexByToolIndex", null));
      m_mapExpressionToScript.Add("$toolpathname", GetIndexerHandler(Optfile.eValueType.String, "GetToolpath", "Name"));
      m_mapExpressionToScript.Add("$toolpathtime", GetIndexerHandler(Optfile.eValueType.Distance, "GetToolpath", "GetParameter(\"%p(Toolpath Cutting Duration)%\")"));
      // These $ forms point at the same parameters as the plain names, so the bracketed index has
      // no effect on them.
      AddPredefinedExpressionToParam("$fromx", "From X");
      AddPredefinedExpressionToParam("$fromy", "From Y");
      AddPredefinedExpressionToParam("$fromz", "From Z");
      AddPredefinedExpressionToParam("$toolpathworkplanea", "Workplane Euler A");
      AddPredefinedExpressionToParam("$toolpathworkplaneb", "Workplane Euler B");
      AddPredefinedExpressionToParam("$toolpathworkplanec", "Workplane Euler C");
      AddPredefinedExpressionToParam("$toolpathworkplanex", "Workplane Origin X");
      AddPredefinedExpressionToParam("$toolpathworkplaney", "Workplane Origin Y");
      AddPredefinedExpressionToParam("$toolpathworkplanez", "Workplane Origin Z");
      m_mapExpressionToScript.Add("$toolpathlength", GetIndexerHandler(Optfile.eValueType.Distance, "GetToolpath", "GetParameter(\"%p(Toolpath Length)%\")"));
      m_mapExpressionToScript.Add("$toolpathworkplanename", GetIndexerHandler(Optfile.eValueType.String, "GetToolpath", "Workplane.Name"));
      // Halves the tool diameter in script; a diameter of 8 gives 4.
      m_mapExpressionToScript.Add("$toolradius", GetIndexerHandler(Optfile.eValueType.Distance, "GetToolpath", "Tool.Diameter*0.5"));
      m_mapExpressionToScript.Add("$toolradoff", GetIndexerHandler(Optfile.eValueType.Distance, "GetToolpath", "Tool.RadiusOffsetNumber"));
      m_mapExpressionToScript.Add("$toolspeed", GetIndexerHandler(Optfile.eValueType.Distance, "GetToolpath", "GetParameter(\"%p(Spindle Speed)%\")"));
      m_mapExpressionToScript.Add("$thickness", GetIndexerHandler(Optfile.eValueType.Distance, "GetToolpath", "GetParameter(\"%p(Thickness)%\")"));
      // Reads back the entry added just above and stores the same handler object under the
      // truncated key. This line must stay after the $thickness registration, or the lookup finds
      // nothing.
      m_mapExpressionToScript.Add("$thicknes", m_mapExpressionToScript["$thickness"]);
      //SpecialRecord and SpecialRecordString
      AddPredefinedExpressionToParam("specialrecord[1]", "Tool Type");
      // specialrecord[n] and specialrecordstring[n] are keyed by the full bracketed text, so only
      // the numbers listed here are defined. Gaps such as 8 to 10 or 13 to 19 have no entry.
      AddPredefinedExpressionToParam("specialrecord[2]", "Tool Overhang");
      AddPredefinedExpressionToParam("specialrecord[3]", "Workplane Toolpath Name");
      AddPredefinedExpressionToParam("specialrecord[4]", "Tool Output Point");
      AddPredefinedExpressionToParam("specialrecord[5]", "Drilling Dwell");
      AddPredefinedExpressionToParam("specialrecord[6]", "Drilling Hole Top");
      AddPredefinedExpressionToParam("specialrecord[7]", "Drilling Hole Diameter");
      AddPredefinedExpressionToParam("specialrecord[11]", "Drilling Number of Depths");
      AddPredefinedExpressionToParam("specialrecord[12]", "Drilling Thread Pitch");
      AddPredefinedExpressionToParam("specialrecord[20]", "Workplane Output Name");
      // Emits the same call as peckdepth.
      m_mapExpressionToScript.Add("specialrecord[22]", "GetDrillingPeckDepth()");
      AddPredefinedExpressionToParam("specialrecord[23]", "Drilling Peck Decrement");
      AddPredefinedExpressionToParam("specialrecord[24]", "Drilling Minimum Peck");
      AddPredefinedExpressionToParam("specialrecord[25]", "Drilling Feed Rate Reduction Bottom Factor");
      AddPredefinedExpressionToParam("specialrecord[26]", "Drilling Reduction Relative Bottom Safety Margin");
      // Converts a retract-mode string into a number: 1 when Drilling Retract Mode equals
      // FULL_RETRACT, 0 for any other value.
      m_mapExpressionToScript.Add("specialrecord[27]", "(GetParam(\"%p(Drilling Retract Mode)%\") == \"FULL_RETRACT\"?1:0)");
      AddPredefinedExpressionToParam("specialrecord[28]", "Drilling User Parameter");
      AddPredefinedExpressionToParam("specialrecord[29]", "Drilling Draft Angle");
      AddPredefinedExpressionToParam("specialrecord[30]", "Drilling Feed Rate Reduction Top Factor");
      AddPredefinedExpressionToParam("specialrecord[31]", "Drilling Reduction Top Distance Relative");
      AddPredefinedExpressionToParam("specialrecord[32]", "Drilling Overlap Angle");
      AddPredefinedExpressionToParam("specialrecord[33]", "Drilling Retract Factor");
      AddPredefinedExpressionToParam("specialrecord[34]", "Drilling Retract Feed Factor");
      AddPredefinedExpressionToParam("specialrecord[35]", "Drilling Chamfer Diameter");
      AddPredefinedExpressionToParam("specialrecord[36]", "Drilling Sub Peck");
      // 1 when Drilling Rapid Retract equals ON, 0 otherwise.
      m_mapExpressionToScript.Add("specialrecord[37]", "(GetParam(\"%p(Drilling Rapid Retract)%\") == \"ON\"?1:0)");
      AddPredefinedExpressionToParam("specialrecord[38]", "Drilling Hole Depth");
      AddPredefinedExpressionToParam("specialrecord[39]", "Toolpath Strategy Subtype");
      AddPredefinedExpressionToParam("specialrecord[40]", "Toolpath Cutting Strategy");
      AddPredefinedExpressionToParam("specialrecord[41]", "Tool Flutes Number");
      AddPredefinedExpressionToParam("specialrecord[42]", "Tool Compensation Radius");
      AddPredefinedExpressionToParam("specialrecord[45]", "Program Number");
      AddPredefinedExpressionToParam("specialrecord[46]", "Variable Feed Rate");
      // Both specialrecord[47] and specialrecordstring[47] call GetToolpathType with a Distance
      // value type.
      m_mapExpressionToScript.Add("specialrecord[47]", GetExpressionHandlerFunctional(eValueType.Distance, "GetToolpathType"));
      AddPredefinedExpressionToParam("specialrecord[60]", "Project Name");
      AddPredefinedExpressionToParam("specialrecord[61]", "Skim Distance");
      m_mapExpressionToScript.Add("specialrecord[62]", GetExpressionHandlerFunctional(eValueType.Distance, "GetToolpathCuttingDirection"));
      AddPredefinedExpressionToParam("specialrecord[70]", "Thread Milling Allowance");
      AddPredefinedExpressionToParam("specialrecord[71]", "Thread Milling Cuts Number");
      AddPredefinedExpressionToParam("specialrecord[72]", "Thread Milling Turns Number");
      AddPredefinedExpressionToParam("specialrecord[73]", "Thread Milling Lead Angle");
      AddPredefinedExpressionToParam("specialrecord[74]", "Drilling Start Offset");
      AddPredefinedExpressionToParam("specialrecord[75]", "Drilling Retract 2nd Height");
      AddPredefinedExpressionToParam("specialrecordstring[1]", "Tool Type");
      AddPredefinedExpressionToParam("specialrecordstring[3]", "Workplane Toolpath Name");
      AddPredefinedExpressionToParam("specialrecordstring[4]", "Tool Output Point");
      AddPredefinedExpressionToParam("specialrecordstring[20]", "Workplane Toolpath Name");
      // The only string slot backed by a function rather than a parameter name.
      m_mapExpressionToScript.Add("specialrecordstring[21]", GetExpressionHandlerFunctional(eValueType.String, "GetDrillingExpandedString"));
      AddPredefinedExpressionToParam("specialrecordstring[28]", "Drilling User Parameter");
      AddPredefinedExpressionToParam("specialrecordstring[39]", "Toolpath Strategy Subtype");
      AddPredefinedExpressionToParam("specialrecordstring[40]", "Toolpath Cutting Strategy");
      m_mapExpressionToScript.Add("specialrecordstring[47]", GetExpressionHandlerFunctional(eValueType.Distance, "GetToolpathType"));
      AddPredefinedExpressionToParam("specialrecordstring[60]", "Project Name");
      // The indexed form calls a function based on the current tool, unlike plain
      // toolpathfromtool, which is the literal 1.
      m_mapExpressionToScript.Add("toolpathfromtool[toolnum]", GetExpressionHandlerFunctional(eValueType.Distance, "GetFirstToolPathIndexFromCurrentTool"));
      // Shares the handler object just registered, so this line must follow it.
      m_mapExpressionToScript.Add("toolpathfromtool[toolnumber]", m_mapExpressionToScript["toolpathfromtool[toolnum]"]);
      // The key is the whole expression text, spaces included. The doubled radius therefore maps
      // straight to Tool Diameter instead of halving and doubling.
      AddPredefinedExpressionToParam("toolradius * 2", "Tool Diameter");
      // Reads the value that the entry above placed in m_predefinedExpression. The lookup only
      // succeeds because the toolradius * 2 registration comes first.
      AddPredefinedExpressionToParam("toolradius[toolnum] * 2", m_predefinedExpression["toolradius * 2"]);
      AddPredefinedExpressionToParam("toolradius[toolnumber] * 2", m_predefinedExpression["toolradius * 2"]);
      //Negative switches
      m_mapExpressionToScript.Add("not swa", GetNegativeSwitchParamHandler("swa"));
      // Each negative form uses the same switch name as its positive entry, built through
      // GetNegativeSwitchParamHandler. The list matches the seventeen switches registered earlier.
      m_mapExpressionToScript.Add("not swb", GetNegativeSwitchParamHandler("swb"));
      m_mapExpressionToScript.Add("not swc", GetNegativeSwitchParamHandler("swc"));
      m_mapExpressionToScript.Add("not swd", GetNegativeSwitchParamHandler("swd"));
      m_mapExpressionToScript.Add("not swe", GetNegativeSwitchParamHandler("swe"));
      m_mapExpressionToScript.Add("not swf", GetNegativeSwitchParamHandler("swf"));
      m_mapExpressionToScript.Add("not swg", GetNegativeSwitchParamHandler("swg"));
      m_mapExpressionToScript.Add("not swh", GetNegativeSwitchParamHandler("swh"));
      m_mapExpressionToScript.Add("not swi", GetNegativeSwitchParamHandler("swi"));
      m_mapExpressionToScript.Add("not swj", GetNegativeSwitchParamHandler("swj"));
      m_mapExpressionToScript.Add("not swk", GetNegativeSwitchParamHandler("swk"));
      m_mapExpressionToScript.Add("not swl", GetNegativeSwitchParamHandler("swl"));
      m_mapExpressionToScript.Add("not swm", GetNegativeSwitchParamHandler("swm"));
      m_mapExpressionToScript.Add("not swn", GetNegativeSwitchParamHandler("swn"));
      m_mapExpressionToScript.Add("not swx", GetNegativeSwitchParamHandler("swx"));
      m_mapExpressionToScript.Add("not swy", GetNegativeSwitchParamHandler("swy"));
      m_mapExpressionToScript.Add("not swz", GetNegativeSwitchParamHandler("swz"));
      //Minor words and cldat numbers
      m_minorWordHandlers.Add("cldat 1007", new domRetriever<string>(new Creator<string>(() =>
      {
        // The retriever's Creator appends the cutter compensation helper to the script and returns
        // the call text. The helper is added only through this path, not when the entry is
        // registered.
        m_optFile.Script.AppendUiText(Resources.GetCutterCompensation);
        return "GetCutterCompensation()";
      })));
      // cldat 1009 and 1010 are plain parameter reads and need no supporting script. Both pass
      // false as GetParam's second argument.
      m_minorWordHandlers.Add("cldat 1009", "GetParam(\"%p(Feed Rate)%\", false)");
      m_minorWordHandlers.Add("cldat 1010", "GetParam(\"%p(Dwell)%\", false)");
      m_minorWordHandlers.Add("cldat 1030", new domRetriever<string>(new Creator<string>(() =>
      {
        // Same pattern as cldat 1007, using the coolant helper resource and its call.
        m_optFile.Script.AppendUiText(Resources.GetCoolant);
        return "GetCoolant()";
      })));
      // Reads Spindle Mode without the false argument used by the feed rate and dwell reads.
      m_minorWordHandlers.Add("cldat 1031", "GetParam(\"%p(Spindle Mode)%\")");
    }
  }
}
