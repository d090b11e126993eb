/*
 * Builds small DuctPost block layouts through ConversionTests.Converted and checks what the
 * converter makes of them, mostly by rendering converted blocks as strings. Var, Bin and Is
 * assemble condition and count expressions, Line appends items as one line of a block element
 * list, and If adds a conditional element whose first section holds one line. Items turns a block
 * into space-separated text and a command into its blocks joined by " | ", so each assertion
 * compares a single string. Commands are looked up by two-letter id or by name, and script checks
 * search the generated Script.Text.
 */
using System;
using System.Linq;
using Veltelio.Postprocessor.Dom.DuctPostImporter;
using Veltelio.Postprocessor.Dom.Optfile;
using Veltelio.Postprocessor.Utilities;
using Xunit;

namespace DuctPostImporter.Tests
{
    // Converting DuctPost blocks: lines, if/else sections, repeats, user blocks and expressions.
    public class BlockTests
    {
        /// <summary>
        /// Var names a DuctPost variable, Bin joins two subexpressions with an operator, and Is
        /// builds the comparison variable == value used by most conditions here, for example
        /// Is("cycle", 1).
        /// </summary>
        internal static IExpression Var(string a_name) { return new domExpressionVariable { Name = a_name }; }
        internal static IExpression Bin(IExpression a_first, eOperator a_operator, IExpression a_second) { return new domExpressionBinary { First = a_first, Operator = a_operator, Second = a_second }; }
        private static IExpression Is(string a_variable, double a_value) { return Bin(Var(a_variable), eOperator.Equal, new domExpressionValue { Value = a_value }); }

        // one line of items
        internal static void Line(domDuctPostBlockElementList a_elements, params domDuctPostBlockItem[] a_items)
        {
            // Only the first item is added with true and every later one with false. The tests
            // rely on separate Line calls on one list staying separate lines: two calls on tape
            // start come out as two blocks of PS. An empty item array adds nothing.
            for (int i = 0; i < a_items.Length; i++)
                a_elements.AddItem(a_items[i], i == 0);
        }

        /// <summary>
        /// The element is filled before it is appended. It is returned so a test can add further
        /// sections with CreateSection or fill ElseElements, which become later branches of the
        /// same element.
        /// </summary>
        private static domDuctPostBlockElementIf If(domDuctPostBlockElementList a_elements, IExpression a_condition, params domDuctPostBlockItem[] a_items)
        {
            var element = new domDuctPostBlockElementIf();
            Line(element.CreateSection(a_condition), a_items);
            a_elements.Add(element);
            return element;
        }

        /// <summary>
        /// A text item renders as its text in single quotes. Every other item is cast to
        /// domBlockItemParameter and renders as reference name, "=", and the value holder's value,
        /// for example "G5=90", or "X=" when the value is empty. Any other item type would make the
        /// cast throw, so the tests only call this on blocks of text and parameter items. A block
        /// with no items gives an empty string.
        /// </summary>
        private static string Items(domBlock a_block)
        {
            return string.Join(" ", a_block.Select(a_item => a_item is domBlockItemText text ? "'" + text.Text + "'" :
                ((domBlockItemParameter)a_item).Reference.Name + "=" + ((domBlockItemParameter)a_item).ValueHolder.Value));
        }

        /// <summary>
        /// An empty block still leaves its separator. The repeat command in
        /// BlocksComeThroughIntoTheCommands is expected as "'M00' | ", because its second block is
        /// the nested inner repeat and renders as no items.
        /// </summary>
        private static string Items(domCommandBase a_command) { return string.Join(" | ", a_command.Blocks.Select(Items)); }

        [Fact]
        public void BlocksComeThroughIntoTheCommands()
        {
            domOptfile optfile = ConversionTests.Converted(d =>
            {
                // The word order decides the order of parameter items within each converted line.
                // That is why LF's tool number, spindle and code items, added in that order, are
                // expected as Spindle Speed, T, then M1.
                d.WordOrder.AddRange(new[] { "N", "G1", "G5", "X", "Y", "Z", "I", "J", "K", "F", "S", "T", "M1" });
                Line(d.Blocks["tape start"].Elements, new domDuctPostBlockItemText("%"));
                Line(d.Blocks["tape start"].Elements, new domDuctPostBlockItemCode(d.Codes["absolute data"]));
                Line(d.Blocks["tool change first"].Elements, new domDuctPostBlockItemKey(d.Keys["tool number"]), new domDuctPostBlockItemKey(d.Keys["spindle"]),
                    new domDuctPostBlockItemCode(d.Codes["spindle on cw"]));
                // The line names "pecking" before that block is added to d.Blocks below.
                // Conversion runs only after the callback returns, so the name can still be found,
                // and LF's second block is expected to be a nested command named pecking.
                Line(d.Blocks["tool change first"].Elements, new domDuctPostBlockItemCallBlock("pecking"));
                Line(d.Blocks["move linear"].Elements, new domDuctPostBlockItemCode(d.Codes["linear"]), new domDuctPostBlockItemKey(d.Keys["x coordinate"]), new domDuctPostBlockItemKey(d.Keys["feedrate"]));
                Line(d.Blocks["move circle"].Elements, new domDuctPostBlockItemKey(d.Keys["key i"]), new domDuctPostBlockItemKey(d.Keys["key j"]), new domDuctPostBlockItemKey(d.Keys["key k"]));
                // Cycle start has sections only for cycle 1 and cycle 3. The test expects the
                // drill code as its own command CS (G5=81) and tap as CD (G5=84), with no
                // condition marker, while CB, a cycle with no section here, is expected to be
                // Unsupported.
                domDuctPostBlockElementIf cycles = If(d.Blocks["cycle start"].Elements, Is("cycle", 1), new domDuctPostBlockItemCode(d.Codes["drill"]));
                Line(cycles.CreateSection(Is("cycle", 3)), new domDuctPostBlockItemCode(d.Codes["tap"]));
                // Special record is conditioned on specialrecordcode == 99, yet TE is expected to
                // hold only the '(END)' text, with no condition marker around it.
                If(d.Blocks["special record"].Elements, Is("specialrecordcode", 99), new domDuctPostBlockItemText("(END)"));

                var pecking = new domDuctPostBlock("pecking", true);
                // Expected as "rna=2.5 swa=ON counter=m_counterValue = -1": the edit keeps its
                // number, the set with true shows as ON, and the counter reset becomes a parameter
                // item whose value is a script assignment.
                Line(pecking.Elements, new domDuctPostBlockItemEdit("rna", 2.5), new domDuctPostBlockItemSet("swa", true), new domDuctPostBlockItemResetCounter());
                d.Blocks.Add("pecking", pecking);

                // The outer repeat count is inta + 1, and it contains a second repeat counted by
                // intb. The outer repeat is expected as a nested command at PE block 1, with a
                // script loop that tests m_loopCounter <= GetParam("%p(inta)%")+1. The inner
                // repeat is expected as a nested command in its second block.
                var repeat = new domDuctPostBlockElementRepeat(Bin(Var("inta"), eOperator.Plus, new domExpressionValue { Value = 1d }));
                Line(repeat.Elements, new domDuctPostBlockItemText("M00"));
                var inner = new domDuctPostBlockElementRepeat(Var("intb"));
                Line(inner.Elements, new domDuctPostBlockItemCode(d.Codes["opt stop"]));
                repeat.Elements.Add(inner);
                d.Blocks["tape end"].Elements.Add(repeat);
                // An if on not swb, with an error item and an else line. From index 2, PE is
                // expected to hold the if marker, the error as a nested command whose script
                // function starts with UserError("stop"), an else marker, the 'M30' block and the
                // end-if marker. The marker names swb by its parameter Id, and not becomes ==
                // "OFF".
                domDuctPostBlockElementIf check = If(d.Blocks["tape end"].Elements, new domExpressionUnary { Operator = eOperator.Not, Subexpression = Var("swb") }, new domDuctPostBlockItemError("stop"));
                Line(check.ElseElements, new domDuctPostBlockItemText("M30"));
            });

            Assert.Equal("'%' | G5=90", Items(optfile.Commands["PS"]));
            // The spindle on cw code is expected as an M1 item whose value calls OnM1CodeOutputted
            // with the state name CW and code 3.
            Assert.Equal("Spindle Speed= T= M1=  OnM1CodeOutputted(\"Spindle Mode\",\"CW\",\"3\")", Items(optfile.Commands["LF"].Blocks[0]));
            Assert.Equal("pecking", ((domBlockNestedCommand)optfile.Commands["LF"].Blocks[1]).Command.Name);
            Assert.Equal("rna=2.5 swa=ON counter=m_counterValue = -1", Items(optfile.Commands.ByName["pecking"]));
            Assert.Equal("Motion Mode=LIN X= F=", Items(optfile.Commands["LM"]));
            Assert.Equal("Arc Centre X= Arc Centre Y=", Items(optfile.Commands["KC"]));
            Assert.Equal("G5=81", Items(optfile.Commands["CS"]));
            Assert.Equal("G5=84", Items(optfile.Commands["CD"]));
            Assert.Equal(eCommandState.Unsupported, optfile.Commands["CB"].State);
            Assert.Equal("'(END)'", Items(optfile.Commands["TE"]));

            domBlockList programEnd = optfile.Commands["PE"].Blocks;
            domCommandBase repeated = ((domBlockNestedCommand)programEnd[1]).Command;
            Assert.Equal("'M00' | ", Items(repeated));
            Assert.Equal("M1=  SetM1Value(\"1\",M1_UNDEF_MODE)", Items(((domBlockNestedCommand)repeated.Blocks[1]).Command));
            // Each nested command carries an Advanced name, and the script must define a function
            // of that name for it.
            Assert.Contains("function " + repeated.Advanced + "()", optfile.Script.Text);
            Assert.Contains("m_loopCounter <= GetParam(\"%p(inta)%\")+1;", optfile.Script.Text);
            Assert.Equal("GetParam(\"%pr(" + optfile.Parameters.ByName["swb"].Id + ")%\") == \"OFF\"", ((domBlockConditionMarkerIf)programEnd[2]).Expression);
            domCommandBase error = ((domBlockNestedCommand)programEnd[3]).Command;
            Assert.Contains("function " + error.Advanced + "()" + Environment.NewLine + "{" + Environment.NewLine + " UserError(\"stop\");", optfile.Script.Text);
            Assert.IsType<domBlockConditionMarkerElse>(programEnd[4]);
            Assert.Equal("'M30'", Items(programEnd[5]));
            Assert.IsType<domBlockConditionMarkerEndIf>(programEnd[6]);
        }

        [Fact]
        public void CycleStartBranchesOnEqualsOrAndAnd()
        {
            domOptfile optfile = ConversionTests.Converted(d =>
            {
                d.WordOrder.AddRange(new[] { "N", "G5", "Z" });
                domDuctPostBlockElementList cycleStart = d.Blocks["cycle start"].Elements;
                Line(cycleStart, new domDuctPostBlockItemText("(CYCLE)"));
                domDuctPostBlockElementIf cycles = If(cycleStart, Is("cycle", 1), new domDuctPostBlockItemCode(d.Codes["drill"]));
                // An Or of two equalities: cycle 2 and cycle 4 both get the bore 1 code, expected
                // as CB and CT with "G5=85 | Z=".
                Line(cycles.CreateSection(Bin(Is("cycle", 2), eOperator.Or, Is("cycle", 4))), new domDuctPostBlockItemCode(d.Codes["bore 1"]));
                // An And of cycle 5 with the swa switch. The cycle part picks command BA, and the
                // swa part stays as an if marker inside it. BA is expected as the marker, a block,
                // G5=87 at index 2, the end-if, then Z.
                Line(cycles.CreateSection(Bin(Is("cycle", 5), eOperator.And, Var("swa"))), new domDuctPostBlockItemCode(d.Codes["bore 3"]));
                Line(cycleStart, new domDuctPostBlockItemKey(d.Keys["z coordinate"]));
            });

            Assert.Equal("'(CYCLE)'", Items(optfile.Commands["SY"]));
            Assert.Equal("G5=81 | Z=", Items(optfile.Commands["CS"]));
            Assert.Equal("G5=85 | Z=", Items(optfile.Commands["CB"]));
            Assert.Equal("G5=85 | Z=", Items(optfile.Commands["CT"]));
            domBlockList bore = optfile.Commands["BA"].Blocks;
            Assert.Equal("GetParam(\"%p(swa)%\") == \"ON\"", ((domBlockConditionMarkerIf)bore[0]).Expression);
            Assert.Equal("G5=87", Items(bore[2]));
            Assert.IsType<domBlockConditionMarkerEndIf>(bore[3]);
            Assert.Equal("Z=", Items(bore[4]));
            // No section names cycle 3, so CD is expected to be Unsupported.
            Assert.Equal(eCommandState.Unsupported, optfile.Commands["CD"].State);
        }

        [Fact]
        public void ExpressionsTurnIntoScript()
        {
            domOptfile optfile = ConversionTests.Converted(d =>
            {
                // The expected translation covers each expression kind. Toolnumber reads parameter
                // TN, the switch swc compares its parameter to "ON", and the indexer toolname[2]
                // reads GetToolpath(2).Tool.Name. The mapper W gives 0, loopcounter becomes
                // m_loopCounter, Or and And become || and &&, and compound parts are wrapped in
                // parentheses.
                IExpression tool = Bin(Bin(Var("toolnumber"), eOperator.Greater, new domExpressionValue { Value = 1d }), eOperator.Or, Var("swc"));
                IExpression name = Bin(new domExpressionIndexer { Name = "toolname", Index = new domExpressionValue { Value = 2d } }, eOperator.Equal, new domExpressionMapper { Name = "W" });
                If(d.Blocks["tape end"].Elements, Bin(Bin(tool, eOperator.And, name), eOperator.And, Is("loopcounter", 2)), new domDuctPostBlockItemText("M01"));
            });

            // Referring to swc in a condition is expected to leave a parameter named swc with the
            // states OFF then ON. Its Id is read back because the expected expression names it by
            // Id, and the marker sits at PE block 1.
            string swc = optfile.Parameters.ByName["swc"].Id;
            Assert.Equal("((GetParam(\"%pr(TN)%\")>1)||GetParam(\"%pr(" + swc + ")%\") == \"ON\")&&(GetToolpath(2).Tool.Name==0)&&(m_loopCounter==2)",
                ((domBlockConditionMarkerIf)optfile.Commands["PE"].Blocks[1]).Expression);
            Assert.Equal(new[] { "OFF", "ON" }, ((domParameterValueGroup)optfile.Parameters.ByName["swc"].ParameterValue).States.Keys);

            // A bare variable used as the whole condition: toolpathtime is expected to read the
            // parameter named Toolpath Cutting Duration, with no comparison added.
            domOptfile time = ConversionTests.Converted(d => If(d.Blocks["tape end"].Elements, Var("toolpathtime"), new domDuctPostBlockItemText("M01")));
            Assert.Equal("GetParam(\"%pr(" + time.Parameters.ByName["Toolpath Cutting Duration"].Id + ")%\")",
                ((domBlockConditionMarkerIf)time.Commands["PE"].Blocks[1]).Expression);
        }

        [Fact]
        public void UnknownVariablesAndBlocksStopTheConversion()
        {
            var unknownVariable = Assert.Throws<uException>(() => ConversionTests.Converted(d =>
                If(d.Blocks["tape end"].Elements, Is("frobnicate", 1), new domDuctPostBlockItemText("M01"))));
            Assert.Equal("Can't import 'fanuc.opt' file.\nunknown block variable (frobnicate)", unknownVariable.Message);

            var unknownBlock = Assert.Throws<uException>(() => ConversionTests.Converted(d =>
                Line(d.Blocks["tape end"].Elements, new domDuctPostBlockItemCallBlock("nowhere"))));
            Assert.Equal("Can't import 'fanuc.opt' file.\ncan't call undefined block (nowhere)", unknownBlock.Message);
        }

        [Fact]
        public void LinesFollowTheWordOrderAndMergeDuplicatedWords()
        {
            domOptfile optfile = ConversionTests.Converted(d =>
            {
                d.WordOrder.AddRange(new[] { "N", "X", "Y" });
                var x = new domDuctPostBlockItemWord(d.Words["X"]);
                x.Value.Expression = new domExpressionValue { Value = 5d };
                Line(d.Blocks["move linear"].Elements, new domDuctPostBlockItemKey(d.Keys["y coordinate"]), x, new domDuctPostBlockItemText("A"),
                    new domDuctPostBlockItemEdit("rna", 1), new domDuctPostBlockItemKey(d.Keys["x coordinate"]), new domDuctPostBlockItemKey(d.Keys["blocknumber"]));
                Line(d.Blocks["move rapid"].Elements, new domDuctPostBlockItemKey(d.Keys["blocknumber"]), new domDuctPostBlockItemKey(d.Keys["blocknumber"]),
                    new domDuctPostBlockItemKey(d.Keys["blocknumber"]));
            });

            Assert.Equal("'A' rna=1 Block Number= X1=5 Y=", Items(optfile.Commands["LM"]));
            Assert.Equal("Block Number=", Items(optfile.Commands["RM"]));

            // a line whose only item has no word: the item goes, and the line with it
            domOptfile noWord = ConversionTests.Converted(d => Line(d.Blocks["move rapid"].Elements, new domDuctPostBlockItemKey(d.Keys["azimuth axis"])));
            Assert.Empty(noWord.Commands["RM"].Blocks);
        }
    }
}
