/*
 * Declares the state of a partial converter class that visits both opt-file elements and
 * expressions; every reference field except the block-list stack starts null and every flag starts
 * false until assigned.
 */
using System.Collections.Generic;
using Veltelio.Postprocessor.Dom.Fundamental;
using Veltelio.Postprocessor.Dom.Kinematics;
using Veltelio.Postprocessor.Dom.Optfile;
using Veltelio.Postprocessor.Dom.Optfile.dom;
using Veltelio.Postprocessor.Dom.Optfile.domIRCode;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    public partial class domDuctPostConverter : IDPOptfileVisitor, IExpressionVisitor
    {
        private domNotificationManager m_notificationManager = null;
        private domOptfile m_optFile = null;
        private domDuctPostOptFile m_ductPostOptFile = null;
        private domParamFixInitInScript m_paramFixInitInScript = null;
        protected bool m_bHideSpindleOnMoveRapid;
        private domParameterBase m_azimuthAxisParameter = null;
        private domParameterBase m_elevationAxisParameter = null;
        private domAxisRotary m_azimuthAxis = null;
        private domAxisRotary m_elevationAxis = null;
        private domBlock m_currentBlock;
        private double m_counterStart = 0.0;
        private domBlockList m_currentBlockList = null;
        private domCommandBase m_currentCommand = null;
        protected bool m_bSortBlockLineByWordOrder = false;
        protected bool m_bBlockIsWholeWordOrder = false;
        /// <summary>
        /// Created with the object instead of left null, so block lists can be pushed and popped at
        /// once; the stack starts empty.
        /// </summary>
        protected Stack<domBlockList> m_dumpBlockList = new Stack<domBlockList>();
        protected bool m_bUseSpecialM1Resolver = false;
        /// <summary>
        /// Has no initializer, so like m_bHideSpindleOnMoveRapid it starts false.
        /// </summary>
        protected bool m_blockOrder;
    }
}
