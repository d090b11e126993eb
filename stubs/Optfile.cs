// Stand-in for the Veltelio PostProcessor's optfile object model: the optfile, its commands, script and settings (namespace Optfile).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Veltelio.Postprocessor.Dom.Fundamental;
using Veltelio.Postprocessor.Dom.Kinematics;

namespace Veltelio.Postprocessor.Dom.Optfile
{
    public class domParameterList : domMapListOfNamed<domParameterBase>, IParameterListRO { }

    public class domCommandList : domMapListOfNamed<domCommandBase>, IOptfileElementMapListRO { }

    public class domCommandBase : domIdentified<IChild>, ICommandGenericRO
    {
        private static readonly HashSet<string> s_cycleSetups = new HashSet<string> {
            "CS", "CD", "CE", "CB", "CT", "CA", "CTL", "CAL", "CH", "CG", "BA", "BB", "BC", "BD", "BE",
            "SA", "SC", "SD", "SF", "SG", "SH", "SI", "SJ", "SK", "SL", "UCC", "UCW", "DCC" };

        private domBlockList m_blocks;
        private eCommandState m_state;

        public domCommandBase(string a_id, string a_name, eCommandCategory a_category) : base(a_id, a_name)
        {
            Category = a_category;
            Blocks = new domBlockList();
        }

        /// <summary>Whether the command sets up a drilling cycle.</summary>
        public static bool IsCycleSetup(string a_id) { return s_cycleSetups.Contains(a_id); }

        /// <summary>The script function that answers the command.</summary>
        public string Advanced { get; set; }
        public eCommandCategory Category { get; private set; }
        public string DisallowedMessage { get; set; }

        /// <summary>A command that the machine does not support stays so.</summary>
        public eCommandState State
        {
            get { return m_state; }
            set { if (m_state != eCommandState.Unsupported) m_state = value; }
        }

        public domBlockList Blocks
        {
            get { return m_blocks; }
            set
            {
                m_blocks = value;
                m_blocks.Parent = this;
            }
        }
    }

    public class domCommandUser : domCommandBase, ICommandUserRO
    {
        public domCommandUser(string a_id, string a_name) : base(a_id, a_name, 0) { }
    }

    public class domCommandFactory
    {
        public domCommandUser CreateCommandUser(domGuid a_guid, string a_name) { return new domCommandUser(a_guid.ToString(), a_name); }
    }

    public class domScript : IScriptRO
    {
        private readonly StringBuilder m_text = new StringBuilder();

        public domScript() { Functions = new domScriptFunctions(this); }

        public string Text { get { return m_text.ToString(); } }
        public domScriptFunctions Functions { get; private set; }

        /// <summary>Appends a line: the text itself, or the text formatted with the arguments.</summary>
        public void AppendUiText(string a_text, params object[] a_args)
        {
            m_text.AppendLine(a_args.Length == 0 ? a_text : string.Format(a_text, a_args));
        }
    }

    public class domScriptFunctions
    {
        private readonly domScript m_script;

        public domScriptFunctions(domScript a_script) { m_script = a_script; }

        /// <summary>The name, numbered if the script already defines a function of that name.</summary>
        public string CorrectName(string a_name, bool a_bCaseSensitive)
        {
            string name = a_name;
            for (int i = 1; Regex.IsMatch(m_script.Text, @"\bfunction\s+" + Regex.Escape(name) + @"\s*\(", a_bCaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase); i++)
                name = a_name + i;
            return name;
        }
    }

    public class domGeneral
    {
        public string BlockEnd { get; set; }
        public double BlockNumberIncrement { get; set; }
        public double BlockNumberMax { get; set; }
        public double BlockNumberMin { get; set; }
        public string CommentsEnd { get; set; }
        public string CommentsStart { get; set; }
        public string DecimalSeparator { get; set; }
        public string EOFString { get; set; }
        public string ExponentLetter { get; set; }
        public double FeedrateMaxCutting { get; set; }
        public double FeedrateMaxRapid { get; set; }
        public double FeedrateMin { get; set; }
        public bool FeedrateUseAdvInverseTime { get; set; }
        public eOptfileUnitsLinear OptfileUnitsLinear { get; set; }
        public eSplitCriterion SplitCriterion { get; set; }
        public double SplitCriterionThreshold { get; set; }
        public eSplitMode SplitMode { get; set; }
        public bool TrimLeadingSpaces { get; set; }
        public eUnitsAngular UnitsAngular { get; set; }
        public eUnitsLinear UnitsLinear { get; set; }
    }

    public class domArcsSplines
    {
        public double ArcPlanarTolerance { get; set; }
        public bool Enabled3AxisXY { get; set; }
        public bool Enabled3AxisXZ { get; set; }
        public bool Enabled3AxisYZ { get; set; }
        public bool Enabled3plus2MxsXY { get; set; }
        public bool Enabled3plus2MxsXZ { get; set; }
        public bool Enabled3plus2MxsYZ { get; set; }
        public bool Enabled3plus2WpXY { get; set; }
        public bool Enabled3plus2WpXZ { get; set; }
        public bool Enabled3plus2WpYZ { get; set; }
        public double MaxRadius { get; set; }
        public double MinHeight { get; set; }
        public double MinRadius { get; set; }
        public bool QuadrantSplit { get; set; }
        public eSplineMode SplineMode { get; set; }
    }

    public class domCannedCycles
    {
        public bool MultiaxisDrilling { get; set; }
        public IDictionary<eCycleType, bool> Supported { get; } = new Dictionary<eCycleType, bool>();

        public void EnableAll(bool a_bEnable)
        {
            foreach (eCycleType type in Enum.GetValues(typeof(eCycleType)))
                Supported[type] = a_bEnable;
        }
    }

    public class domMultiaxis
    {
        public eEulerConventions EulerConvention { get; set; }
        public bool IgnoreToolpathWorkplaneShift { get; set; }
        public eLinearisation Linearisation { get; set; }
        public bool LineariseFirstMove { get; set; }
        public bool LineariseJoinUpMoves { get; set; }
        public double MaximumMachinesAngleChange { get; set; }
        public bool UseRotaryAxesForPositioning { get; set; }
        public eWorkplaneDefinition WorkplaneDefinition { get; set; }
        public bool WorkplaneEulerAnglesBasedOnItv { get; set; }
    }

    public class domRetractReconfigure
    {
        public eAngularLimitAction AngularLimitAction { get; set; }
        public bool LineariseRetractReconfigureMoves { get; set; }
        public bool MinRotation { get; set; }
        public double PlungeDistance { get; set; }
        public double RetractFeedrateSpecific { get; set; }
        public int RotationsLimit { get; set; }
        public bool UseSpecificRetractFeedrate { get; set; }
        public double WithdrawalDistance { get; set; }
    }

    public class domAccProfile { }

    public class domAccPreset
    {
        public bool RTCP { get; set; }
    }

    /// <summary>Axes configuration of the output coordinates.</summary>
    public class domAcc
    {
        public static IDictionary<eAccProfileType, domAccProfile> Profiles { get; } = new Dictionary<eAccProfileType, domAccProfile> {
            { eAccProfileType.Preset_3plus2_ToolpathStored, new domAccProfile() },
            { eAccProfileType.Preset_3plus2_ToolpathTransformed, new domAccProfile() },
            { eAccProfileType.Preset_5axis, new domAccProfile() } };

        public domAccProfile ActiveProfile { get; set; }
        public bool Enabled { get; set; }
        public eMachineAttachPoint MachineAttachPoint { get; set; }
        public bool Mapo3AxisToolTip { get; set; } = true;
        public eAccPresetType Preset3axisType { get; set; }
        public eAccPresetType Preset3plus2axisType { get; set; }
        public domAccPreset Preset5axis { get; } = new domAccPreset();
        public eAccPresetType Preset5axisType { get; set; }
    }

    public class domRunTimeEvent
    {
        public int Level { get; set; }
    }

    public class domOptfileInfo
    {
        public string Description { get; set; }
    }

    public class domOptfile : IOptfileRO
    {
        public domAcc ACC { get; } = new domAcc();
        public domArcsSplines ArcsSplines { get; } = new domArcsSplines();
        public domCannedCycles CannedCycles { get; } = new domCannedCycles();
        public domCommandList Commands { get; } = new domCommandList();
        public FileInfo File { get; set; }
        public IDictionary<string, domFormat> Formats { get; } = new Dictionary<string, domFormat>();
        public domGeneral General { get; } = new domGeneral();
        public domOptfileInfo Info { get; } = new domOptfileInfo();
        public domKinematics Kinematics { get; set; } = domKinematics.CreateDefault();
        public domMultiaxis Multiaxis { get; } = new domMultiaxis();
        public domParameterList Parameters { get; } = new domParameterList();
        public domRetractReconfigure RetractReconfigure { get; } = new domRetractReconfigure();
        public IDictionary<string, domRunTimeEvent> RunTimeEvents { get; } = new Dictionary<string, domRunTimeEvent> { { "0831", new domRunTimeEvent() } };
        public domScript Script { get; } = new domScript();

        /// <summary>Walks the script, the user parameters, and each command with its blocks.</summary>
        public void Accept(domOptfileVisitor a_visitor)
        {
            if (!a_visitor.VisitOptfileStart(this))
                return;
            a_visitor.VisitScriptStart(Script);
            if (a_visitor.VisitParameterListStart(Parameters))
            {
                foreach (domParameterUser parameter in Parameters.Values.OfType<domParameterUser>())
                    a_visitor.VisitParameterUserStart(parameter);
            }
            if (a_visitor.VisitCommandListStart(Commands))
            {
                foreach (domCommandBase command in Commands.Values)
                {
                    if (!(command is domCommandUser user ? a_visitor.VisitCommandUserStart(user) : a_visitor.VisitCommandGenericStart(command))
                        || !a_visitor.VisitBlockListStart(command.Blocks))
                        continue;
                    foreach (domBlock block in command.Blocks)
                    {
                        if (a_visitor.VisitBlockStart(block) && block is domBlockConditionMarkerIf marker)
                            a_visitor.VisitBlockConditionMarkerIf(marker);
                    }
                }
            }
            a_visitor.VisitOptfileEnd(this);
        }
    }
}
