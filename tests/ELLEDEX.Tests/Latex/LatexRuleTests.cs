using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.LatexAssociation;
using ELLEDEX.LatexAssociation.Model;
using Xunit;

namespace ELLEDEX.Tests.Latex
{
    public class LatexRuleTests
    {
        // The rule "x+y" with the given templates, matched over the whole of text.
        private static ASMatchItem Converted(string text, List<string> latexs, params MatchItemBase[] subs)
        {
            var item = new ASMatchItem(text, new Range(0, text.Length), text, "");
            item.AssociationItem = new AssociationItem("", latexs, new List<string> { "0", "1" }, 4, "");
            foreach (var sub in subs)
            {
                item.AddSubMatchItem(sub);
            }
            item.ConvertToLatex(null, false);
            return item;
        }

        [Fact]
        public void EachTemplateOfARuleGivesOneResult()
        {
            var item = Converted("a+b", new List<string> { "+", "-" });
            Assert.Equal(new[] { "a+b", "a-b" }, item.SubLatexs);
        }

        [Fact]
        public void SubMatchAtTokenStartIsLeftAsItWas()
        {
            var alpha = new MatchItemBase { Latex = "α", Range = new Range(0, 1) };
            var item = Converted("ab+c", new List<string> { "+" }, alpha);
            Assert.Equal("αb+c", item.Latex);
            Assert.Equal("α", alpha.Latex);
        }

        [Fact]
        public void TokensAfterTheLastSubMatchTranslateNumerals()
        {
            var beta = new MatchItemBase { Latex = "β", Range = new Range(1, 1) };
            Assert.Equal("aβ+2", Converted("ab+二", new List<string> { "+" }, beta).Latex);
        }

        [Fact]
        public void SolutionCloneKeepsContextFlags()
        {
            var solution = new AssociateSolution { IsContextSolution = true };
            solution.SolutionItems.Add(new SpecialMatchItem("a", new Range(0, 1), "a") { ContextEnable = 2 });
            solution.updateRecommendValue();
            var clone = solution.Clone();
            Assert.True(clone.IsContextSolution);
            Assert.Equal(2, ((SpecialMatchItem)clone.SolutionItems[0]).ContextEnable);
        }

        [Fact]
        public void CommandAfterOtherTextBeforeSlotDoesNotBreakOrdering()
        {
            // Both suggestions have text before the command that opens their slot.
            var latexs = AssociateManager.ShareInstance().AssociaText("x+limab", false).Select(a => a.latex).ToList();
            Assert.Contains("x+\\lim_{\u2B1A}a_{b}", latexs);
            Assert.Contains("x+\\lim_{\u2B1A}ab", latexs);
        }
    }
}
