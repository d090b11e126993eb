// Stand-in for the Veltelio PostProcessor's optfile object model: machine kinematics (namespace Kinematics).
using System.Collections.Generic;

namespace Veltelio.Postprocessor.Dom.Kinematics
{
    public enum eAxisType { DP_AXISTYPE_ROTARY }

    public enum eMtdType
    {
        ThreeAxis,
        FourAxis_TA_Head,
        FourAxis_TA_Table,
        FiveAxis_TAandTB_Table,
        FiveAxis_TAandTC_Table,
        MtdStdTableTable = FiveAxis_TAandTC_Table,
        MtdStdHeadHead,
        MtdCenHeadHeadTable,
    }

    public interface IAxis
    {
        eAxisType Type { get; }
    }

    public class domAxisRotary : IAxis
    {
        public domAxisRotary(string a_name) { Name = a_name; }

        public eAxisType Type { get { return eAxisType.DP_AXISTYPE_ROTARY; } }
        public string Name { get; private set; }
    }

    /// <summary>A machine: its type and its rotary axes, the azimuth (C) before the elevation (A).</summary>
    public class domKinematics
    {
        private domKinematics(eMtdType a_type, params string[] a_rotaryAxes)
        {
            MtdType = a_type;
            foreach (string name in a_rotaryAxes)
                Axes.Add(new domAxisRotary(name));
        }

        public eMtdType MtdType { get; private set; }
        public List<IAxis> Axes { get; } = new List<IAxis>();

        public static domKinematics Create3Axis() { return new domKinematics(eMtdType.ThreeAxis); }
        public static domKinematics Create4AxisHead() { return new domKinematics(eMtdType.FourAxis_TA_Head, "A"); }
        public static domKinematics Create4AxisTable() { return new domKinematics(eMtdType.FourAxis_TA_Table, "A"); }
        public static domKinematics Create5AxisHeadHead() { return new domKinematics(eMtdType.MtdStdHeadHead, "C", "A"); }
        public static domKinematics Create5AxisTableHead() { return new domKinematics(eMtdType.MtdCenHeadHeadTable, "C", "A"); }
        public static domKinematics Create5AxisTableTable() { return new domKinematics(eMtdType.MtdStdTableTable, "C", "A"); }
        public static domKinematics CreateDefault() { return Create3Axis(); }
    }
}
