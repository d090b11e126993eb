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
}
