using Veltelio.Postprocessor.Dom.Expression;
using Veltelio.Postprocessor.Dom.Fundamental;
using Veltelio.Postprocessor.Dom.Optfile;
using Veltelio.Postprocessor.Dom.Kinematics;

using DTVector = Veltelio.Postprocessor.Dom.Fundamental.Vector;
using HyperMath.Veltelio.Postprocessor.DuctPostImporter;

using ppSpindleMode = Veltelio.Postprocessor.Dom.Optfile.ePProgramProperties;
using ppSpindle = Veltelio.Postprocessor.Dom.Optfile.ePProgramProperties;
using ppMACH = Veltelio.Postprocessor.Dom.Optfile.ePProgramProperties;
using ppRotateAxis = Veltelio.Postprocessor.Dom.Optfile.ePProgramProperties;
using Veltelio.Postprocessor.Dom.Common;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
}
