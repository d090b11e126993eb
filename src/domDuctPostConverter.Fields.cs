using Veltelio.Postprocessor.Dom.Fundamental;
using Veltelio.Postprocessor.Dom.Kinematics;
using Veltelio.Postprocessor.Dom.Optfile;
using Veltelio.Postprocessor.Dom.Optfile.dom;
using Veltelio.Postprocessor.Dom.Optfile.domIRCode;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    public partial class domDuctPostConverter : IDPOptfileVisitor, IExpressionVisitor
    {
        private domNotificationManager m_notificationManager = (domNotificationManager)null;
        private domOptfile m_optFile = (domOptfile)null;
        private domDuctPostOptFile m_ductPostOptFile = (domDuctPostOptFile)null;
        private domParamFixInitInScript m_paramFixInitInScript = (domParamFixInitInScript)null;
        protected bool m_bHideSpindleOnMoveRapid;
        private domParameterBase m_azimuthAxisParameter = (domParameterBase)null;
        private domParameterBase m_elevationAxisParameter = (domParameterBase)null;
        private domAxisRotary m_azimuthAxis = (domAxisRotary)null;
        private domAxisRotary m_elevationAxis = (domAxisRotary)null;
        private domBlock m_currentBlock;
        private double m_counterStart = 0.0;
        private domBlockList m_currentBlockList = (domBlockList)null;
        private domCommandBase m_currentCommand = (domCommandBase)null;
        protected bool m_bSortBlockLineByWordOrder = false;
        protected bool m_bBlockIsWholeWordOrder = false;
        protected domBlockList m_dumpBlockList = (domBlockList)null;
        protected bool m_bUseSpecialM1Resolver = false;
        protected bool m_blockOrder;
    }
}
