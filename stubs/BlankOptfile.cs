// Stand-in for the Veltelio PostProcessor's optfile object model: the blank optfile, with the host's standard parameters,
// formats and commands that the importer looks up (namespace Optfile).
using Veltelio.Postprocessor.Dom.Fundamental;

namespace Veltelio.Postprocessor.Dom.Optfile
{
    public class domOptfileFactory
    {
        private static readonly string[] s_realNames = {
            "Block Max X", "Block Max Y", "Block Max Z", "Block Min X", "Block Min Y", "Block Min Z", "CLDATA Tolerance",
            "Contact Normal X", "Contact Normal Y", "Contact Normal Z", "Cutting Rate", "Drilling Chamfer Diameter", "Drilling Draft Angle",
            "Drilling Feed Rate", "Drilling Feed Rate Reduction Bottom Factor", "Drilling Feed Rate Reduction Top Factor", "Drilling Hole Depth",
            "Drilling Hole Diameter", "Drilling Minimum Peck", "Drilling Overlap Angle", "Drilling Peck Decrement",
            "Drilling Reduction Relative Bottom Safety Margin", "Drilling Reduction Top Distance Relative", "Drilling Retract Factor",
            "Drilling Retract Feed Factor", "Drilling Start Offset", "Drilling Sub Peck", "Drilling Thread Pitch", "From X", "From Y", "From Z",
            "NC Program Tolerance", "Plunge Rate", "Program Cutting Duration", "Program X Max", "Program X Min", "Program Y Max", "Program Y Min",
            "Program Z Max", "Program Z Min", "Skim Distance", "Skim Rate", "Thickness", "Thread Milling Allowance", "Thread Milling Lead Angle",
            "Tool Compensation Length", "Tool Compensation Radius", "Tool Overhang", "Tool Tip Radius", "Toolpath Cutting Duration", "Toolpath Length",
            "Toolpath X Max", "Toolpath X Min", "Toolpath Y Max", "Toolpath Y Min", "Toolpath Z Max", "Toolpath Z Min", "Variable Feed Rate",
            "Workplane Euler A", "Workplane Euler B", "Workplane Euler C", "Workplane Origin X", "Workplane Origin Y", "Workplane Origin Z",
            "WP Machine A", "WP Machine B", "WP Machine C" };

        private static readonly string[] s_integerNames = {
            "Drilling Number of Depths", "Thread Milling Cuts Number", "Thread Milling Turns Number", "Time - Day", "Time - Hour", "Time - Min",
            "Time - Month", "Time - Sec", "Time - Year", "Tool Flutes Number", "Tool Length Offset Number", "Tool Number Next" };

        private static readonly string[] s_stringNames = {
            "Current User", "Drilling Rapid Retract", "Drilling Retract Mode", "Drilling User Parameter", "Feed Rate Type", "Move Type",
            "Optfile Name", "Part Name", "PPfun", "Project Name", "Tool Name", "Tool Output Point", "Tool Type", "Toolpath Cutting Strategy",
            "Toolpath Name", "Toolpath Strategy Subtype", "Workplane Output Name", "Workplane Toolpath Name" };

        private static readonly string[] s_drillingCommands = {
            "SY Cycle Start", "CS Peck Cycle", "CB Backbore Cycle", "CD Tap Cycle", "CT Bringback Cycle", "BA Bore With Dwell Cycle",
            "BB Bore And Pause Cycle", "BC Broach And Pause Cycle", "BD Broach Cycle", "BE Bore With Drag Cycle", "CA Bore Cycle",
            "CH Ream And Pause Cycle", "CG Drill Cycle", "CE Teach Cycle", "CTL Left Tap Cycle", "CAL Left Bore Cycle", "SA Cycle SA",
            "SC Cycle SC", "SD Cycle SD", "SF Cycle SF", "SG Cycle SG", "SH Cycle SH", "SI Cycle SI", "SJ Cycle SJ", "SK Cycle SK",
            "SL Cycle SL", "UCC Cycle UCC", "UCW Cycle UCW", "DCC Cycle DCC", "CY Cycle Move", "EY Cycle End" };

        private static readonly string[] s_commands = {
            "ARC Arc Move", "BR First Move", "CC Cutter Compensation", "CI Circular Move", "CO Coolant On", "CR Coolant Restore", "DWL Dwell",
            "FC Cutter Compensation Off", "FE Feed Rate Change", "FR From Move", "IC Arc Move YZ", "JC Arc Move XZ", "KC Arc Move XY",
            "LF Load Tool First", "LM Linear Move", "LT Load Tool", "MM Motion Mode Change", "MN Multiaxis Transition", "OF Spindle Off",
            "ON Spindle On", "PE Program End", "PP Postprocessor Function", "PS Program Start", "RM Rapid Move", "RRE Retract Reconfigure End",
            "RRS Retract Reconfigure Start", "SB Spline Begin", "SEG Tape Segment", "SM Spline Move", "SMV Tape Split Move", "SSE Tape Split End",
            "SSS Tape Split Start", "ST Message", "TE Toolpath End", "TPH Toolpath Header", "WSE Workplane Segment End", "WSS Workplane Segment Start" };

        public domOptfile CreateOptfile()
        {
            domOptfile optfile = new domOptfile();
            optfile.Formats.Add("0", new domFormat("0"));

            foreach (string name in s_realNames)
                AddParameter(optfile, name, name, eValueType.Float);
            foreach (string name in s_integerNames)
                AddParameter(optfile, name, name, eValueType.Integer);
            foreach (string name in s_stringNames)
                AddParameter(optfile, name, name, eValueType.String);
            foreach (string[] pair in new[] {
                new[] { "X", "X" }, new[] { "Y", "Y" }, new[] { "Z", "Z" }, new[] { "I", "Arc Centre X" }, new[] { "J", "Arc Centre Y" },
                new[] { "K", "Arc Centre Z" }, new[] { "IT", "Tool Vector X" }, new[] { "JT", "Tool Vector Y" }, new[] { "KT", "Tool Vector Z" },
                new[] { "F", "Feed Rate" }, new[] { "S", "Spindle Speed" }, new[] { "AA", "Arc Travel Angle" }, new[] { "RD", "Arc Radius" },
                new[] { "DE", "Dwell" }, new[] { "DW", "Drilling Dwell" }, new[] { "FD", "Drilling Peck Depth" }, new[] { "TL", "Tool Length" },
                new[] { "TD", "Tool Diameter" } })
                AddParameter(optfile, pair[0], pair[1], eValueType.Float);
            foreach (string[] pair in new[] {
                new[] { "N", "Block Number" }, new[] { "NO", "Program Number" }, new[] { "TN", "Tool Number" }, new[] { "TR", "Tool Radius Offset Number" } })
                AddParameter(optfile, pair[0], pair[1], eValueType.Integer);
            foreach (string[] pair in new[] {
                new[] { "ST", "Message" }, new[] { "TA", "Axis Mode" }, new[] { "NC", "NC Program Name" }, new[] { "SJ", "Spindle Direction" } })
                AddParameter(optfile, pair[0], pair[1], eValueType.String);
            foreach (string[] pair in new[] {
                new[] { "CP", "Drilling Clear Plane" }, new[] { "DT", "Drilling Total Depth" }, new[] { "Drilling Hole Top", "Drilling Hole Top" },
                new[] { "Drilling Retract 2nd Height", "Drilling Retract 2nd Height" } })
                optfile.Parameters.Add(new domParameterDrilling(pair[0], pair[1], new domParameterValueBase(eValueType.Distance, 0d), new domFormat(pair[1])));
            foreach (string axis in new[] { "A", "B", "C" })
                optfile.Parameters.Add(new domParameterAxis("MACH" + axis, "Machine " + axis, new domParameterValueBase(eValueType.Float, 0d), new domFormat("Machine " + axis)));

            AddGroup(optfile, "CO", "Coolant Mode", "OFF", "AIR", "DOUBLE", "FLOOD", "MIST", "TAPPING", "THROUGH", "ON");
            AddGroup(optfile, "CU", "Cutter Compensation Mode", "OFF", "LEFT", "RIGHT");
            AddGroup(optfile, "SE", "Spindle Mode", "OFF", "CW", "CCW", "COOL_OFF", "COOL_CW", "COOL_CCW");
            AddGroup(optfile, "PL", "Plane Mode", "XY", "XZ", "YZ");
            AddGroup(optfile, "ZT", "Tool Length Compensation Mode", "OFF", "ON");
            AddGroup(optfile, "Motion Mode", "Motion Mode", "RAP", "LIN", "CW", "CCW", "SPL");
            AddGroup(optfile, "Output Linear Units", "Output Linear Units", "MM", "INCH");
            AddGroup(optfile, "Feed Mode", "Feed Mode", "PER_MINUTE", "PER_ROTATION");
            AddGroup(optfile, "Drilling Cycle Type", "Drilling Cycle Type", "NONE", "SINGLE_PECKING", "DEEP_DRILL", "DEEP_DRILL_2", "BREAK_CHIP",
                "TAPPING", "RIGID_TAPPING", "REAM", "COUNTER_BORE", "BORE_3", "BORE_4", "BORE_5", "HELICAL", "HELICAL_RETRACT_DRILL");

            foreach (string command in s_drillingCommands)
                AddCommand(optfile, command, eCommandCategory.DP_COMMANDCATEGORY_DRILLING);
            foreach (string command in s_commands)
                AddCommand(optfile, command, 0);
            optfile.Commands["PE"].Blocks.Add(new domBlock()); // the program end's line, which the importer ends with a new line
            return optfile;
        }

        private static void AddParameter(domOptfile a_optfile, string a_id, string a_name, eValueType a_type)
        {
            a_optfile.Parameters.Add(new domParameterBase(a_id, a_name, domFactory<domParameterFactory>.Instance.CreateParameterValue(a_type), new domFormat(a_name)));
        }

        /// <summary>A group parameter; its first state is the default.</summary>
        private static void AddGroup(domOptfile a_optfile, string a_id, string a_name, params string[] a_states)
        {
            a_optfile.Parameters.Add(new domParameterBase(a_id, a_name, domFactory<domParameterFactory>.Instance.CreateParameterValueGroup(a_states, a_states[0]), new domFormat(a_name)));
        }

        /// <summary>A command from "ID Name".</summary>
        private static void AddCommand(domOptfile a_optfile, string a_command, eCommandCategory a_category)
        {
            int space = a_command.IndexOf(' ');
            a_optfile.Commands.Add(new domCommandBase(a_command.Substring(0, space), a_command.Substring(space + 1), a_category));
        }
    }
}
