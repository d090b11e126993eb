/*
 * Converts DuctPost files that set only flags, words and codes, and checks the settings and script
 * the converter derives from them. Converted is the shared entry point, also used by BlockTests.
 * It makes a converter, lets that converter create its DuctPost file, names it fanuc.opt, hands it
 * to a callback to fill, then converts. Function cuts one command's script function out of
 * Script.Text so tests can check its body. The tests cover block numbering and units, arcs, the
 * first move after a tool change, kinematics, tape splitting, word formats and M1 code handling.
 */
using System;
using System.Linq;
using Veltelio.Postprocessor.Dom.DuctPostImporter;
using Veltelio.Postprocessor.Dom.Kinematics;
using Veltelio.Postprocessor.Dom.Optfile;
using Xunit;

namespace DuctPostImporter.Tests
{
    // Converting a DuctPost file without block contents: the settings that its flags ask for.
    public class ConversionTests
    {
        /// <summary>
        /// The order matters. The file must come from CreateDuctpostOptfile on the same converter,
        /// because ConvertOptfile takes no argument, so the callback has to finish its edits before
        /// conversion. The name fanuc.opt is what the error messages in BlockTests quote, and it
        /// gives the converted file name fanuc.pmoptz.
        /// </summary>
        internal static domOptfile Converted(Action<domDuctPostOptFile> a_fill)
        {
            var converter = new domDuctPostConverter();
            domDuctPostOptFile ductPost = converter.CreateDuctpostOptfile();
            ductPost.FileName = "fanuc.opt";
            a_fill(ductPost);
            return converter.ConvertOptfile();
        }

        // the script function that answers a command
        internal static string Function(domOptfile a_optfile, string a_commandId)
        {
            string script = a_optfile.Script.Text;
            // Finds "function <Advanced>()" for the command and returns the text from there up to
            // the first following line that starts with "}". The closing brace is left out, so a
            // test can check how the body ends, such as BR's final return.
            int start = script.IndexOf("function " + a_optfile.Commands[a_commandId].Advanced + "()");
            return script.Substring(start, script.IndexOf(Environment.NewLine + "}", start) - start);
        }

        [Fact]
        public void FreshFileConvertsFollowingItsFlags()
        {
            var converter = new domDuctPostConverter();
            domDuctPostOptFile ductPost = converter.CreateDuctpostOptfile();
            ductPost.FileName = "fanuc.opt";
            ductPost.Flags["block start"] = 10d;
            ductPost.Flags["block increment"] = 5d;
            ductPost.Flags["maximum block number"] = 99999d;
            ductPost.Flags["units"] = "imperial";
            ductPost.Flags["circle output"] = new double[] { 1, 0, 0, 0 };
            ductPost.Flags["suppress xz arc"] = true;
            ductPost.Flags["tool reset coordinate"] = 2d;

            domOptfile optfile = converter.ConvertOptfile();

            // The converted file keeps the base name and takes the .pmoptz extension.
            Assert.Equal("fanuc.pmoptz", optfile.File.Name);
            Assert.Equal(10d, optfile.General.BlockNumberMin);
            Assert.Equal(5d, optfile.General.BlockNumberIncrement);
            Assert.Equal(99999d, optfile.General.BlockNumberMax);
            Assert.Equal(eUnitsLinear.Imperial, optfile.General.UnitsLinear);
            // With circle output {1,0,0,0} and suppress xz arc set, XY and YZ arcs are expected
            // on, and both XZ settings, 3-axis and 3+2 workplane, are expected off.
            Assert.True(optfile.ArcsSplines.Enabled3AxisXY);
            Assert.False(optfile.ArcsSplines.Enabled3AxisXZ);
            Assert.False(optfile.ArcsSplines.Enabled3plus2WpXZ);
            Assert.True(optfile.ArcsSplines.Enabled3AxisYZ);
            // Tool reset coordinate 2 selects FirstMoveXY, matching the Theory below: BR's
            // function calls it and the script defines it.
            Assert.Contains("FirstMoveXY()", Function(optfile, "BR"));
            Assert.Contains("function FirstMoveXY()", optfile.Script.Text);
            Assert.Contains("HoldCoordinatesStart();", Function(optfile, "LM"));
        }

        [Theory]
        [InlineData(0, "NoFirstMove()")]
        [InlineData(1, "MoveByMotionMode()")]
        [InlineData(2, "FirstMoveXY()")]
        [InlineData(3, "FirstMoveXY_Z()")]
        [InlineData(4, "FirstMoveZ_XY()")]
        public void FirstMoveAfterToolChangeFollowsToolResetCoordinate(double a_reset, string a_response)
        {
            domOptfile optfile = Converted(d => d.Flags["tool reset coordinate"] = a_reset);

            // TrimEnd drops any whitespace left before the closing brace that Function cuts off.
            Assert.EndsWith("return   " + a_response, Function(optfile, "BR").TrimEnd());
            Assert.Contains("function " + a_response, optfile.Script.Text);
        }

        [Fact]
        public void KinematicsFollowTheAxisWordsAndTheirRotationFlags()
        {
            Action<domDuctPostOptFile> azimuth = d => d.Keys["azimuth axis"].Word = d.Words["C"];
            Action<domDuctPostOptFile> elevation = d => d.Keys["elevation axis"].Word = d.Words["A"];

            Assert.Equal(eMtdType.ThreeAxis, Converted(d => { }).Kinematics.MtdType);
            Assert.Equal(eMtdType.FourAxis_TA_Table, Converted(azimuth).Kinematics.MtdType);
            Assert.Equal(eMtdType.FourAxis_TA_Head, Converted(d => { elevation(d); d.Flags["spindle elevation rotation"] = true; }).Kinematics.MtdType);

            domOptfile tableTable = Converted(d => { azimuth(d); elevation(d); });
            Assert.Equal(eMtdType.MtdStdTableTable, tableTable.Kinematics.MtdType);
            Assert.True(tableTable.ACC.Enabled);
            Assert.Equal(eMachineAttachPoint.Table, tableTable.ACC.MachineAttachPoint);
            Assert.Equal(eMtdType.MtdCenHeadHeadTable, Converted(d => { azimuth(d); elevation(d); d.Flags["spindle elevation rotation"] = true; }).Kinematics.MtdType);
            Assert.Equal(eMtdType.MtdStdHeadHead, Converted(d => { azimuth(d); elevation(d); d.Flags["spindle azimuth rotation"] = true; d.Flags["spindle elevation rotation"] = true; }).Kinematics.MtdType);
        }

        [Fact]
        public void TapeSplitsByBlocksLengthOrSegment()
        {
            // Maximum tape blocks with segment type 2 gives segment splitting by block count at
            // 500. The positive retract distance of 10 becomes an addition of 10 to Z in the SEG
            // function.
            domOptfile blocks = Converted(d => { d.Flags["maximum tape blocks"] = 500d; d.Flags["segment type"] = 2d; d.Flags["tape split retract distance"] = 10d; });
            Assert.Equal(eSplitMode.Segment, blocks.General.SplitMode);
            Assert.Equal(eSplitCriterion.BlockCount, blocks.General.SplitCriterion);
            Assert.Equal(500d, blocks.General.SplitCriterionThreshold);
            Assert.Contains("SetParam(\"%p(Z)%\", GetParam(\"%p(Z)%\", false) + 10);", Function(blocks, "SEG"));

            // Maximum tape length without a segment type gives file splitting by length, with an
            // expected threshold of 360 for 3000. A retract distance of -1 makes SSE restore Z
            // from the From Z parameter rather than add to it.
            domOptfile feet = Converted(d => { d.Flags["maximum tape length"] = 3000d; d.Flags["tape split retract distance"] = -1d; });
            Assert.Equal(eSplitMode.File, feet.General.SplitMode);
            Assert.Equal(eSplitCriterion.Length, feet.General.SplitCriterion);
            Assert.Equal(360d, feet.General.SplitCriterionThreshold);
            Assert.Contains("SetParam(\"%p(Z)%\", GetParam(\"%p(From Z)%\", false));", Function(feet, "SSE"));

            // With segment type 3, a tape length of 3500 is expected to give the threshold 3.
            Assert.Equal(3d, Converted(d => { d.Flags["maximum tape length"] = 3500d; d.Flags["segment type"] = 3d; }).General.SplitCriterionThreshold);

            // Maximum segment alone gives segment splitting with the threshold 12 for 100, but
            // with segment type 1 no split criterion is expected.
            domOptfile segment = Converted(d => d.Flags["maximum segment"] = 100d);
            Assert.Equal(eSplitMode.Segment, segment.General.SplitMode);
            Assert.Equal(12d, segment.General.SplitCriterionThreshold);
            Assert.Equal(eSplitCriterion.None, Converted(d => { d.Flags["maximum segment"] = 100d; d.Flags["segment type"] = 1d; }).General.SplitCriterion);
        }

        [Fact]
        public void WordFormatsGiveTheZeroStringAndTheGroupStateValues()
        {
            domOptfile optfile = Converted(d =>
            {
                d.Words["X"].AddKeyValue("leading zeros", "true");
                d.Words["X"].AddKeyValue("field width", "5");
                d.Words["X"].AddKeyValue("sign", "always");
                d.Words["Y"].AddKeyValue("decimal point", "true");
                d.Flags["zero"] = "0.";
                // G1's format shapes the Motion Mode state values: width 2 with leading zeros
                // gives 00, 01 and 03. G2's format, with width 3 and sign always, is expected to
                // give "-01" for the compensation on left code set to -1.
                d.Words["G1"].AddKeyValue("leading zeros", "true");
                d.Words["G1"].AddKeyValue("field width", "2");
                d.Words["G2"].AddKeyValue("leading zeros", "true");
                d.Words["G2"].AddKeyValue("field width", "3");
                d.Words["G2"].AddKeyValue("sign", "always");
                d.Codes["compensation on left"].Value = -1;
                // Moving feedrate per minute onto word G6 with the value 94 makes the Feed Mode
                // state PER_MINUTE come out as plain "94", since G6 has no format keys here.
                d.Codes["feedrate per minute"].Word = d.Words["G6"];
                d.Codes["feedrate per minute"].Value = 94;
            });

            // X with leading zeros, field width 5 and sign always is expected to give the zero
            // string "0000". Y, with a decimal point, takes "0." from the zero flag, and Z, left
            // alone, keeps "0".
            Assert.Equal("0000", optfile.Parameters["X"].Format.Metric.ZeroString);
            Assert.Equal("0.", optfile.Parameters["Y"].Format.Imperial.ZeroString);
            Assert.Equal("0", optfile.Parameters["Z"].Format.Metric.ZeroString);
            var motion = (domParameterValueGroup)optfile.Parameters.ByName["Motion Mode"].ParameterValue;
            Assert.Equal("00", motion.States["RAP"].Value);
            Assert.Equal("01", motion.States["LIN"].Value);
            Assert.Equal("03", motion.States["CCW"].Value);
            Assert.Equal("-01", ((domParameterValueGroup)optfile.Parameters.ByName["Cutter Compensation Mode"].ParameterValue).States["LEFT"].Value);
            Assert.Equal("94", ((domParameterValueGroup)optfile.Parameters.ByName["Feed Mode"].ParameterValue).States["PER_MINUTE"].Value);
        }

        [Fact]
        public void CodeSolversAndTheM1ResolverNameTheStates()
        {
            domOptfile optfile = Converted(d =>
            {
                // Moving bore 1 onto word G6 is expected to make the script's REAM case return
                // false, and no "{0}" placeholder may be left anywhere in the script.
                d.Codes["bore 1"].Word = d.Words["G6"];
                // Spindle output set to {1,1,1,1} is expected to give COOL_CW and COOL_OFF cases
                // that call SetM1ValueFromUpdates with codes 3 and 5 in M1_SPINDLE_MODE.
                d.Flags["spindle output"] = new double[] { 1, 1, 1, 1 };
            });

            Assert.Contains("case \"REAM\": return false; break;", optfile.Script.Text);
            Assert.DoesNotContain("case \"{0}\"", optfile.Script.Text);
            Assert.Contains("case \"COOL_CW\": SetM1ValueFromUpdates(\"3\", M1_SPINDLE_MODE)", optfile.Script.Text);
            Assert.Contains("case \"COOL_OFF\": SetM1ValueFromUpdates(\"5\", M1_SPINDLE_MODE)", optfile.Script.Text);
            Assert.Contains("m_arr_m1_last_value[M1_COOLANT_MODE] != m_arr_m1_defaults[M1_COOLANT_MODE]", optfile.Script.Text);
            // The last item of CR's first block is the coolant off output, expected to report code
            // 9 through OnM1CodeOutputted.
            var coolantOff = (domBlockItemParameter)optfile.Commands["CR"].Blocks[0].Last();
            Assert.Equal("OnM1CodeOutputted(\"Coolant Mode\",\"OFF\",\"9\")", coolantOff.ValueHolder.Value);
        }
    }
}
