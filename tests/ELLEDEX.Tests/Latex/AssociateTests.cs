using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.LatexAssociation;
using ELLEDEX.LatexAssociation.Model;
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
