/*
 * Tests the two visitors. A block-list finder reports whether a DuctPost option file refers to a
 * named word, and a complexity assessor scores a converted optfile. Fixtures start from the
 * converter's default DuctPost file or come from ConversionTests.Converted, which takes a callback
 * that edits the DuctPost file. Blocks are filled with the Var and Line helpers from BlockTests.
 */
using System.Linq;
using Veltelio.Postprocessor.Dom.DuctPostImporter;
using Veltelio.Postprocessor.Dom.Optfile;
using Xunit;
using static DuctPostImporter.Tests.BlockTests;

namespace DuctPostImporter.Tests
{
    // The two visitors: does a DuctPost file use a word, and how complex is an optfile.
    public class VisitorTests
    {
        /// <summary>
        /// Matches names exactly, lets the file drive the walk through Accept, and then reads
        /// whether any item matched.
        /// </summary>
        private static bool Uses(domDuctPostOptFile a_file, string a_word)
        {
            var finder = new domDuctPostBlockListFinder { FindWordPredicate = a_name => a_name == a_word };
            a_file.Accept(finder);
            return finder.IsFoundItem;
        }

        [Fact]
        public void FinderLooksThroughNestedElementsForAWord()
        {
            domDuctPostOptFile file = new domDuctPostConverter().CreateDuctpostOptfile();
            var condition = new domDuctPostBlockElementIf();
            condition.CreateSection(Var("swa"));
            var repeat = new domDuctPostBlockElementRepeat(Var("inta"));
            // P is reached only through the else branch's repeat element, so the finder must
            // descend into nested elements.
            Line(repeat.Elements, new domDuctPostBlockItemText("("), new domDuctPostBlockItemWord(file.Words["P"]));
            condition.ElseElements.Add(repeat);
            file.Blocks["tape end"].Elements.Add(condition);
            Line(file.Blocks["move rapid"].Elements, new domDuctPostBlockItemCode(file.Codes["rapid"]), new domDuctPostBlockItemKey(file.Keys["x coordinate"]));

            Assert.True(Uses(file, "P"));
            Assert.True(Uses(file, "G1"));
            Assert.True(Uses(file, "X"));
            Assert.False(Uses(file, "W"));

            // While no block uses the tool radius key, TD keeps 3 decimal places despite D being
            // set to 1. Once the tool change block uses that key, TD gets 1.
            double unused = ConversionTests.Converted(d => d.Words["D"].AddKeyValue("decimal places", "1")).Parameters["TD"].Format.Metric.DecimalPlaces;
            double used = ConversionTests.Converted(d =>
            {
                d.Words["D"].AddKeyValue("decimal places", "1");
                Line(d.Blocks["tool change"].Elements, new domDuctPostBlockItemKey(d.Keys["tool radius"]));
            }).Parameters["TD"].Format.Metric.DecimalPlaces;
            Assert.Equal(3, unused);
            Assert.Equal(1, used);
        }

        [Fact]
        public void AssessorScoresAConvertedOptfile()
        {
            domOptfile optfile = ConversionTests.Converted(d =>
            {
                d.WordOrder.Add("X");
                // Adds 25 if elements to the linear move, each with one line that uses the x
                // coordinate key.
                for (int i = 0; i < 25; i++)
                {
                    var condition = new domDuctPostBlockElementIf();
                    Line(condition.CreateSection(Var("swa")), new domDuctPostBlockItemKey(d.Keys["x coordinate"]));
                    d.Blocks["move linear"].Elements.Add(condition);
                }
            });
            var assessor = new domOptfileComplexityAssessor();
            optfile.Accept(assessor);

            var criterions = assessor.Criterions;
            Assert.Equal(optfile.Script.Text.Length, criterions[eComplexityCriterion.ScriptLength].Quality);
            Assert.Equal(optfile.Parameters.Values.OfType<domParameterUser>().Count(), criterions[eComplexityCriterion.AmountOfUserParameters].Quality);
            Assert.Equal(optfile.Commands.Values.Sum(c => c.Blocks.Count), criterions[eComplexityCriterion.AmountOfBlocksEveryWhere].Quality);
            // Expects 75 blocks in the linear move, 25 conditions there, and 26 conditions across
            // the whole optfile.
            Assert.Equal(75, criterions[eComplexityCriterion.AmountOfBlocksInLinearMove].Quality);
            Assert.Equal(25, criterions[eComplexityCriterion.AmountOfConditionsInLinearMove].Quality);
            Assert.Equal(26, criterions[eComplexityCriterion.AmountOfConditionsEveryWhere].Quality);
            // The overall weight must equal the sum of each criterion's quality times its weight,
            // compared to 6 decimal places.
            Assert.Equal(criterions.Values.Sum(c => c.Quality * c.Weight), assessor.OptfileWeight, 6);
            // Exactly one limit is exceeded, and it counts as critical.
            Assert.Equal(1, assessor.NumberOfExceededLimits);
            Assert.True(assessor.CriticalLimitExceeded);
        }
    }
}
