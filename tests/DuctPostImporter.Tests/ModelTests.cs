/*
 * Unit tests for the DuctPost option file model, built by hand with no converter involved. They
 * cover keyword and synonym lookup, code group membership, per-unit-system word formats, and the
 * DuctPost text that expressions and block elements print. Each test builds its own objects and
 * asserts on lookups, thrown exceptions or ToString output. The only shared state is the NL
 * constant.
 */
using System;
using Veltelio.Postprocessor.Dom.DuctPostImporter;
using Xunit;

namespace DuctPostImporter.Tests
{
    // The DuctPost option file model, without the converter.
    public class ModelTests
    {
        /// <summary>
        /// Expected strings are built with the platform newline so they match what the block
        /// elements' ToString produces on any OS.
        /// </summary>
        private static readonly string NL = Environment.NewLine;

        [Fact]
        public void KeyWordMapFindsMultiWordEntriesByAbbreviationAndOneWordEntriesOnlyByName()
        {
            var map = new domKeyWordMap<int> { { "tool length offset", 1 }, { "feedrate", 2 } };

            // Each word of "tool len off" is a shortened form of the matching word in the
            // three-word key, and the test expects the lookup to resolve to value 1.
            Assert.Equal(1, map["tool len off"]);
            Assert.Equal("tool length offset", map.CorrectKey("tool len off"));
            Assert.True(map.ContainsKey("feedrate"));
            // A one-word entry matches only its full name, so the prefix "feed" finds nothing even
            // though "feedrate" is present.
            Assert.False(map.ContainsKey("feed"));
            // A newly created option file is expected to report 0 for this flag.
            Assert.Equal(0d, new domDuctPostOptFile().Flags.GetValue<double>("tool reset coordinate"));
        }

        [Fact]
        public void WordContainerMapFindsCodesBySynonymAndRejectsUnknownStrings()
        {
            var codes = new domWordContainerMap<domCode>();
            var rapid = new domCode("rapid");
            rapid.Synonyms.Add("rapi");
            codes.Add("rapid", rapid);

            Assert.True(codes.ContainsKeySynonyms("rapi"));
            Assert.Same(rapid, codes.GetBySynonym("rapi"));
            Assert.False(codes.ContainsKeySynonyms("warp"));
            // An unknown synonym makes ContainsKeySynonyms return false, and GetBySynonym throws a
            // plain Exception whose message names the string.
            Assert.Equal("Unknown string: warp", Assert.Throws<Exception>(() => codes.GetBySynonym("warp")).Message);

            // a code sits in one group at a time
            var motion = new domCodeGroup("Motion Mode");
            rapid.CodeGroup = motion;
            // Giving the code a second group must take it out of the first, so the motion group's
            // Codes end up empty.
            rapid.CodeGroup = new domCodeGroup("Plane Mode");
            Assert.Empty(motion.Codes);
        }

        [Fact]
        public void WordKeyValuesGoToTheChosenUnitSystems()
        {
            var word = new domWord("X", "X");
            // With no unit system chosen yet, a key value goes to both the metric and the imperial
            // format.
            word.AddKeyValue("decimal places", "4");
            Assert.Equal(4, word.MetricFormat.DecimalPlaces);
            Assert.Equal(4, word.ImperialFormat.DecimalPlaces);

            // A "metric formats" key with a null value limits the keys that follow to the metric
            // format, so the next call changes metric to 2 and leaves imperial at 4.
            word.AddKeyValue("metric formats", null);
            word.AddKeyValue("decimal places", "2");
            Assert.Equal(2, word.MetricFormat.DecimalPlaces);
            Assert.Equal(4, word.ImperialFormat.DecimalPlaces);

            // Passing "metric formats" as the value makes the imperial format take the metric
            // settings, so imperial reads 2 and Format is then the ImperialFormat instance itself.
            word.AddKeyValue("imperial formats", "metric formats");
            Assert.Equal(2, word.ImperialFormat.DecimalPlaces);
            Assert.Same(word.ImperialFormat, word.Format);
        }

        [Fact]
        public void WordFormatMapsPredefinedKeysAndRejectsUnknownOnes()
        {
            var format = new domWordFormat();
            // Modality stays undefined until a "modal" or "not modal" key is added.
            Assert.True(format.IsModalUndefined);

            format.Add("not modal", null);
            Assert.False(format.IsModalUndefined);
            Assert.False(format.IsModal);
            // A later modality key overrides the earlier one.
            format.Add("modal", null);
            Assert.True(format.IsModal);
            format.Add("sign", "if negative");
            Assert.Equal("if negative", format.Sign);

            // Unknown format keys throw ApplicationException, unlike the map lookups, which throw
            // a plain Exception.
            Assert.Throws<ApplicationException>(() => format.Add("colour", "red"));
        }

        [Fact]
        public void BinaryExpressionsAreGroupedInsideUnaryAndNotAtTheTop()
        {
            var sum = new domExpressionBinary { First = new domExpressionVariable { Name = "inta" }, Operator = eOperator.Plus, Second = new domExpressionValue { Value = 1.5 } };
            // A binary expression at the top level prints without parentheses.
            Assert.Equal("inta + 1.5", sum.ToString());

            var product = new domExpressionBinary { First = new domExpressionVariable { Name = "intb" }, Operator = eOperator.Multiply, Second = sum };
            // A binary expression used as an operand is wrapped in parentheses.
            Assert.Equal("intb * (inta + 1.5)", product.ToString());

            var both = new domExpressionBinary { First = new domExpressionVariable { Name = "swa" }, Operator = eOperator.And, Second = new domExpressionVariable { Name = "swb" } };
            var not = new domExpressionUnary { Operator = eOperator.Not, Subexpression = both };
            // Not wraps its binary subexpression in parentheses, and And prints as &&.
            Assert.Equal("Not (swa && swb)", not.ToString());
        }

        [Fact]
        public void BlockElementsPrintAsDuctPostText()
        {
            var ifElement = new domDuctPostBlockElementIf();
            // The first section prints as "if(...)" and each later one as "else if(...)". Every
            // section's line is followed by an empty line.
            ifElement.CreateSection(new domExpressionBinary { First = new domExpressionVariable { Name = "cycle" }, Operator = eOperator.Equal, Second = new domExpressionValue { Value = 1 } })
                .AddItem(new domDuctPostBlockItemText("G81"));
            ifElement.CreateSection(new domExpressionVariable { Name = "swa" }).AddItem(new domDuctPostBlockItemResetCounter());
            // The else elements print after all sections, and "end if" closes the element.
            ifElement.ElseElements.AddItem(new domDuctPostBlockItemError("no cycle"));
            Assert.Equal("if(cycle == 1)" + NL + "'G81'" + NL + NL + "else if(swa)" + NL + "reset<counter>" + NL + NL +
                "else" + NL + "error<no cycle>" + NL + NL + "end if" + NL, ifElement.ToString());

            var repeat = new domDuctPostBlockElementRepeat(new domExpressionVariable { Name = "intb" });
            // The leading '+' of the block name is dropped in the printed text "block<drill>".
            repeat.Elements.AddItem(new domDuctPostBlockItemCallBlock("+drill"));
            // Passing false puts the item on the same line as the previous one, joined with ';'.
            repeat.Elements.AddItem(new domDuctPostBlockItemText("X"), false);
            Assert.Equal("repeat(intb)" + NL + "block<drill>;'X'" + NL + NL + "end repeat" + NL, repeat.ToString());
        }
    }
}
