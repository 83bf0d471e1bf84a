using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.LatexAssociation;
using ELLEDEX.LatexAssociation.Model;
using ELLEDEX.LatexAssociation.Process;
using Xunit;

namespace ELLEDEX.Tests.Latex
{
    public class AssociateTests
    {
        private static List<string> Latexs(string text)
        {
            return AssociateManager.ShareInstance().AssociaText(text, false).Select(a => a.latex).ToList();
        }

        [Fact]
        public void TypedTextGivesLatexSuggestions()
        {
            Assert.Contains(@"\alpha", Latexs("alpha"));
            Assert.Contains(@"\sin", Latexs("sin"));
            Assert.Contains("sin\\theta ", Latexs("sintheta"));
            Assert.Contains(@"\leq", Latexs("x<="));
            Assert.Contains("{log}_{2}", Latexs("log2"));
            Assert.Contains("x^{2}+{\u2B1A}", Latexs("x^2+"));
            Assert.Contains(@"\frac{a}{b}", Latexs("a/b"));
            var frac = AssociateManager.ShareInstance().AssociaText("frac", false).First(a => a.latex == "\\frac{\u2B1A}{\u2B1A}");
            Assert.Equal(-5, frac.movefor);
            Assert.Empty(Latexs("%%"));
            Assert.Empty(Latexs(""));
        }

        [Fact]
        public void SuggestionEqualToTypedTextIsDropped()
        {
            // "x^2+y" only converts to x^{2}+y, which reads as the typed text once braces go.
            Assert.Empty(Latexs("x^2+y"));
        }

        [Fact]
        public void TableEntryMovesFirstAheadOfDirectMatch()
        {
            var latexs = Latexs("xi");
            Assert.Equal("x_{i}", latexs[0]);
            Assert.Contains(@"\xi", latexs);
        }

        [Fact]
        public void BracketContentIsMatchedAndWrapped()
        {
            Assert.Contains(@"(a\times b)", Latexs("(a*b)"));
            Assert.Contains(@"[a\times b]", Latexs("[a*b]"));
        }

        [Fact]
        public void TrigKeywordIsReadAtItsOwnPlace()
        {
            // Every other keyword is masked, not only the last one.
            Assert.Contains("{sin}\\lim_{\u2B1A}\\lim_{\u2B1A}", Latexs("sinlimlim"));
            // A keyword after other text keeps its place and reads only the text after itself.
            Assert.Contains("x+sin2\\alpha ", Latexs("x+sin2alpha"));
            Assert.Contains("a+b+30du+sin45\u00B0", Latexs("a+b+30du+sin45"));
        }

        [Fact]
        public void NestedBracketContentIsMatched()
        {
            var solution = new AssociateSolution();
            AssociateManager.ShareInstance().BracketMatch("[a+(b*c)]", new Range(), solution);
            Assert.Contains(solution.SolutionItems, item => item.Latex == @"(b\times c)");
        }

        [Fact]
        public void AdjoinedSolutionsKeepTheirOwnLatex()
        {
            MatchItemBase Item(string latex, int location) => new MatchItemBase { Latex = latex, Range = new Range(location, 1) };
            var items = AssociateManager.ShareInstance().ItemAdjoin(new List<MatchItemBase> { Item("p", 0), Item("q", 1), Item("r", 1) }, "ab");
            Assert.Equal(new[] { "pq", "pr" }, items.Select(item => item.Latex));
        }

        [Fact]
        public void StructBoxMarkersAreEachFoundOnceAndReplaceTheKeywordsTheyCover()
        {
            var keyWords = AssociateLibrary.ShareInstance().KeyWordItems;
            var box = new KeyWordItem(new List<string> { AssociateManager.StructBox, "BoxType" });
            keyWords.Add(box);
            try
            {
                var process = new KeyWordProcess();
                Assert.Equal(new[] { "a$$StructBox$$", "b$$StructBox$$" }, process.ProcessKeyWord("a$$StructBox$$+b$$StructBox$$").Select(item => item.KeyWord));
                Assert.Equal(new[] { "sinxcos$$StructBox$$" }, process.ProcessKeyWord("sinxcos$$StructBox$$").Select(item => item.KeyWord));
            }
            finally
            {
                keyWords.Remove(box);
            }
        }

        [Fact]
        public void StringReplaceKeepsLengthAndRecoverPutsTextBack()
        {
            var masked = "a{b}c".StringReplace('#', new Range(1, 3));
            Assert.Equal("a###c", masked);
            Assert.Equal("a{b}c", StringHelper.StringRecover(masked, "{b}", new Range(1, 3)));
            Assert.Equal("abc", "abc".StringReplace('#', new Range(2, 5)));
        }

        [Fact]
        public void OverlappingItemsShareGroupWithLargestFirst()
        {
            MatchItemBase Item(int location, int length) => new MatchItemBase { Range = new Range(location, length) };
            var outer = Item(0, 3);
            var inner = Item(1, 1);
            var same = Item(0, 3);
            var apart = Item(5, 2);
            var larger = Item(0, 5);
            var groups = new MatchGroupManager().GetGroups(new List<MatchItemBase> { outer, inner, same, apart, larger });
            Assert.Equal(2, groups.Count);
            Assert.Equal(new[] { larger, outer, same, inner }, groups[0]);
            Assert.Equal(new[] { apart }, groups[1]);
        }
    }
}
