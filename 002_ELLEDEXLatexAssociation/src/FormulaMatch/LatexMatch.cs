/*
 * Base matcher that pairs an input text with a regular expression and turns the regex results into
 * SpecialMatchItem candidates. LatexMatcheAll and LatexMatchOne run the pattern and pass the
 * results to RegexToMatchItems or RegexToMatchItem. Here those add nothing and return false, so
 * subclasses override them to produce items.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ELLEDEX.LatexAssociation.Model;

namespace ELLEDEX.LatexAssociation.FormulaMatch
{
    internal class LatexMatch
    {
        public LatexMatch(string strText, string strRegex)
        {
            m_strText = strText;
            m_strRegex = strRegex;
        }
        public override string ToString()
        {
            return String.Format("Text:{0},Regex:{1}", m_strText, m_strRegex);
        }

        protected static int replaceInt = 11034;
        /// <summary>
        /// replaceChar is the character whose code is replaceInt; KeyWordMatch places it where a
        /// log base or limit subscript is still unknown.
        /// </summary>
        protected static char replaceChar = (char)replaceInt;

        protected string m_strText;
        protected string m_strRegex;

        /// <summary>
        /// A new Regex is built from m_strRegex on every call; an empty pattern, as KeyWordMatch
        /// passes, matches at every position.
        /// </summary>
        protected virtual MatchCollection RegexMatches()
        {
            Regex regex = new Regex(m_strRegex);
            return regex.Matches(m_strText);
        }
        protected virtual Match RegexMatch()
        {
            Regex regex = new Regex(m_strRegex);
            return regex.Match(m_strText);
        }

        public virtual bool LatexMatcheAll(List<SpecialMatchItem> listMatch)
        {
            MatchCollection regexMatches = this.RegexMatches();
            return this.RegexToMatchItems(listMatch, regexMatches);
        }
        public virtual bool LatexMatchOne(List<SpecialMatchItem> listMatch)
        {
            System.Text.RegularExpressions.Match regexMatch = this.RegexMatch();
            return this.RegexToMatchItem(listMatch, regexMatch);
        }

        public virtual bool RegexToMatchItems(List<SpecialMatchItem> listMatch, MatchCollection matches)
        {
            return false;
        }
        public virtual bool RegexToMatchItem(List<SpecialMatchItem> listMatch, System.Text.RegularExpressions.Match match)
        {
            return false;
        }
    }
}
