// Stand-in for the Veltelio PostProcessor's optfile object model: its enumerations (namespace Optfile).
// Spellings that the importer's files use for one meaning are aliases with the same value.
namespace Veltelio.Postprocessor.Dom.Optfile
{
    public enum eValueType { Invalid, Integer, Real, REAL = Real, Float, Distance, String, Text, Switch, Time, Key, Parameter }

    public enum eOutputToTape
    {
        Unknown, Undefined = Unknown,
        No, Never_Output = No, DP_OUTPUTTOTAPE_NEVER = No, InPostSwitch = No,
        Yes, Always = Yes, InPostBlock = Yes,
        Changes, Conditional, Consequently, Permanent, Suppressed,
    }

    public enum eCommandState { None, DP_COMMANDSTATE_ON, Enabled = DP_COMMANDSTATE_ON, DP_COMMANDSTATE_OFF, NoOutput, Permanent, Pseudo, Suggested, Unsupported }

    public enum eCommandCategory { DP_COMMANDCATEGORY_DRILLING = 1 }

    public enum eDependency { None, Independent, Dependent, IsDependent = Dependent, DP_DEPENDENCY_TARGET, Static }

    public enum eDecimalZero { Exclude, Leave, Never, Always, DP_DECIMALZERO_ON = Always }

    public enum eIntegerZero { Exclude, Leave, Never }

    public enum eSignOutput { OutputWhenNegative, OutputAlways, DP_SIGNOUTPUT_ON = OutputAlways, OutputNever }

    public enum eWidthMode { ConstantToFitPlusLeftRight, ProgressiveToFitPlusRight, DP_WIDTHMODE_FIXED }

    public enum eTextCase { Upper }

    public enum eNcbUnits { DP_NCBUNITS_UNDEFINED, Dependent }

    public enum eIncrementality { Absolute, Incremental }

    public enum eOrigin { DP_ORIGIN_CURRENT, Optimised, Workplane, Tool }

    public enum eBlockItemPosition { DP_BLOCKITEM_POSITION_WORD = 1 }

    public enum eParameterValueHolderType
    {
        VARIABLE, Null = VARIABLE,
        CONSTANT, Constant = CONSTANT, Fixed = CONSTANT,
        Key, Parameter = Key,
        Logic, RawString = Logic,
        Expression, Function, GroupParameter,
    }

    public enum eInitialisationType { Initialise, BeginFile, FirstCommand }

    public enum eLinearisation { None, IfUnsupported, IK }

    public enum eCycleType { FixPkD, FixPkI, VarPkD, VarPkI }

    public enum eUnitsLinear { Metric, Imperial, Ambivalent }

    public enum eOptfileUnitsLinear { Metric, Imperial, Ambivalent }

    public enum eUnitsAngular { Degrees, Radians }

    public enum eSplineMode { BSpline, Polynomial }

    public enum eSplitMode { File, Segment }

    public enum eSplitCriterion { None, BlockCount, Length }

    public enum eWorkplaneDefinition { Nominal, Apparent }

    public enum eAngularLimitAction { None, Retract }

    public enum eMachineAttachPoint { Table = 1 }

    public enum eAccProfileType { Preset_3plus2_ToolpathStored, Preset_3plus2_ToolpathTransformed, Preset_5axis }

    public enum eAccPresetType { XYZIJandXYZ, XYZIJKandY, XYZIJKandTable, XYZIJKandXYZABC, XYZIJKandXYZIJK }

    public enum eEulerConventions
    {
        eupot, eulpot, eupoi, eulpoi, euioz, eulioz, eyaxz, eylaxz, ezay, ezlay, exao, exlao,
        exyx, exlyx, exzx, exlzx, eyxy, eylxy, eyzy, eylzy, ezxz, ezlxz, ezyz, ezlyz,
    }

    // targets of using-aliases only
    public enum ePPEProperties { }
    public enum ePostProperties { }
    public enum ePProgramProperties { }
}

// namespaces that files import and take nothing from: a namespace of a referenced assembly exists only with a type in it
namespace Veltelio.Postprocessor.Dom.Expression { internal static class NamespaceMarker { } }
namespace Veltelio.Postprocessor.Dom.Common { internal static class NamespaceMarker { } }
namespace Veltelio.Postprocessor.Dom.Chron { internal static class NamespaceMarker { } }
namespace Veltelio.Postprocessor.Dom.Internal.Fundamental { internal static class NamespaceMarker { } }
namespace Veltelio.Postprocessor.Dom.Spatial { internal static class NamespaceMarker { } }
namespace Veltelio.Postprocessor.Dom.Extension { internal static class NamespaceMarker { } }
namespace Veltelio.Postprocessor.Dom.Functional { internal static class NamespaceMarker { } }
namespace Veltelio.Postprocessor.Dom.CommonResources { internal static class NamespaceMarker { } }
namespace Veltelio.Postprocessor.Dom.Utilities { internal static class NamespaceMarker { } }
namespace Veltelio.Postprocessor.Dom.Optfile.dom { internal static class NamespaceMarker { } }
namespace Veltelio.Postprocessor.Dom.Optfile.domIRCode { internal static class NamespaceMarker { } }
namespace Veltelio.Postprocessor.Dom.Optfile.Compatibility3.Functions { internal static class NamespaceMarker { } }
namespace Veltelio.Postprocessor.Dom.Optfile.Compatibility3.System { internal static class NamespaceMarker { } }
namespace Veltelio.Common { internal static class NamespaceMarker { } }
namespace Veltelio.Fundamental.Localization.LocaleSupport.Data { internal static class NamespaceMarker { } }
namespace HyperMath.Veltelio.Postprocessor.DuctPostImporter { internal static class NamespaceMarker { } }
