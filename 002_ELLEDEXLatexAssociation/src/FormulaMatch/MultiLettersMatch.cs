/*
 * Turns runs of letters, digits and Greek characters in a formula's source text into LaTeX
 * candidates such as subscripts, superscripts, derivative primes and permutation or combination
 * symbols, each returned as a SpecialMatchItem with a score. Build stores the source text and
 * hands the earlier special matches to BuildMultiLettersLatex. That method passes a working copy
 * of the text through each earlier match's StringReplace with '#', then runs regex builders over
 * the copy in a fixed order. The superscript, delta and regular builders each end the search on
 * success, while the subscript and permutation builders both run and add to the result. Each item
 * is created against the stored source text in _SrcText, and Build appends the new items to the
 * caller's list.
 */
using ELLEDEX.Business.Model;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.LatexAssociation.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ELLEDEX.LatexAssociation.FormulaMatch
{
    /// <summary>
    /// 多个连续字母匹配
    /// </summary>
    internal class MultiLettersMatch : LatexMatch
    {
        /// <summary>
        /// Source text set only by Build and passed to every item created here, so Build must run
        /// before the public Build...Latex methods are used on their own.
        /// </summary>
        private string _SrcText;
        public MultiLettersMatch() : base("", "")
        {
        }

        /// <summary>
        /// 组织公式匹配信息
        /// </summary>
        /// <param name="SpecialMatchItems">已经完成的特殊词组匹配项</param>
        /// <param name="srcText">公式原句</param>
        /// <returns>构造是否成功</returns>
        public bool Build(List<Model.SpecialMatchItem> SpecialMatchItems, string srcText)
        {
            // Stored first because every builder called below reads _SrcText when it creates an
            // item.
            _SrcText = srcText;

            // The array snapshot holds only the matches that existed before this call, so the
            // items appended below are not used to mask the text.
            Model.SpecialMatchItem[] specialItems = SpecialMatchItems.ToArray();

            List<Model.SpecialMatchItem> matchItems = BuildMultiLettersLatex(specialItems);

            // The new items are appended to the caller's list in place, so the caller sees them
            // without a return value, and the method reports true in every case.
            SpecialMatchItems.AddRange(matchItems);

            return true;
        }

        /// <summary>
        /// 构造多个连续字母数字匹配
        /// </summary>
        /// <param name="specialItems">已有特殊词包匹配好的特殊词数组</param>
        /// <returns>生成结果集合</returns>
        protected List<Model.SpecialMatchItem> BuildMultiLettersLatex(Model.SpecialMatchItem[] specialItems)
        {
            List<Model.SpecialMatchItem> allMatchItems = new List<Model.SpecialMatchItem>();
            // Working copy of the source; the earlier matches rewrite it, and all regex builders
            // below search it rather than _SrcText.
            string ReplaceSrcString = _SrcText;
            // 把已经过的匹配的字符串过滤
            try
            {
                if (specialItems != null && specialItems.Any())
                {
                    foreach (Model.SpecialMatchItem specialItem in specialItems)
                    {
                        if (specialItem != null)
                        {
                            // Each earlier match rewrites the copy through its own StringReplace
                            // with '#', and the result feeds the next match, so the rewrites pile
                            // up.
                            ReplaceSrcString = specialItem.StringReplace(ReplaceSrcString, '#');
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged; the copy keeps whatever rewrites were done before it,
                // and the builders still run on it.
                Logger.LogException("多字符联想-替换关键字时出错！", ex);
            }

            List<Model.SpecialMatchItem> MatchItems = null;

            // Superscript forms take precedence; when any are found, no other builder runs.
            if(this.BuildSuperScriptLatex(ReplaceSrcString,out MatchItems))
            {
                allMatchItems.AddRange(MatchItems);
                return allMatchItems;
            }

            // Reached only when no '^' form was found.
            if (this.BuildDeltaLatex(ReplaceSrcString, out MatchItems))
            {
                allMatchItems.AddRange(MatchItems);
                return allMatchItems;
            }

            // Reached only when neither the superscript nor the delta builder produced anything.
            if (this.BuildRegularLatex(ReplaceSrcString, out MatchItems))
            {
                allMatchItems.AddRange(MatchItems);
                return allMatchItems;
            }

            // From here there is no early return: subscript and permutation candidates are
            // gathered together, and either builder may add nothing.
            if (this.BuildSubScriptLatex(ReplaceSrcString, out MatchItems))
            {
                allMatchItems.AddRange(MatchItems);
            }

            if (this.BuildPermAndCombLatex(ReplaceSrcString, out MatchItems))
            {
                allMatchItems.AddRange(MatchItems);
            }

            return allMatchItems;
        }

        /// <summary>
        /// 构造上标匹配
        /// </summary>
        /// <param name="targetStr">目标字符串</param>
        /// <param name="resultItems">返回匹配项</param>
        /// <returns>是否构造了匹配</returns>
        public bool BuildSuperScriptLatex(string targetStr, out List<SpecialMatchItem> resultItems)
        {
            resultItems = new List<SpecialMatchItem>();
            //后向匹配 xy^m -> x_{y}^{m}
            var backwardMatchRegex = new Regex(@"[A-Za-z\u0370-\u03ff][A-Za-z][\^][0-9nmijk]*");
            // Only the first backward hit is used, e.g. "xy^2", read as a letter with a one-letter
            // subscript and then a power.
            Match backwardMatch = backwardMatchRegex.Match(targetStr);
            if (backwardMatch.Success)
            {
                // The exponent class cannot contain '^', so the split always gives exactly two
                // parts; the second part is empty when nothing follows the caret.
                string[] splits = backwardMatch.Value.Split('^');
                if (splits[1] == "")
                {
                    // A bare caret gets the inherited replaceChar as its exponent, braced like a
                    // real one.
                    splits[1] = "{" + replaceChar + "}";
                }
                else
                {
                    splits[1] = "{" + splits[1] + "}";
                }
                char[] chars = splits[0].ToCharArray();
                // "xy^2" becomes "x_{y}^{2}": the first char is the base, the second becomes the
                // subscript, and the braced exponent is kept.
                SpecialMatchItem matchItem = new SpecialMatchItem(chars[0] + @"_{" + chars[1] + @"}^" + splits[1], new Range(backwardMatch), _SrcText);
                matchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.LatexMixed, 4);
                resultItems.Add(matchItem);
            }
            //前向匹配 a1^2或者?^n
            var forwardMatchRegex = new Regex(@"[A-Za-z0-9\u0370-\u03ff]+[\^][0-9nmijk]*");
            // Every text the backward pattern matches also fits this one, so a backward hit always
            // leads to a true return here. "a1^2" gives "a1^{2}", and "xy^2" gives a second
            // candidate "xy^{2}".
            var matches = forwardMatchRegex.Matches(targetStr);
            if (matches.Count != 0)
            {
                foreach (Match match in matches)
                {
                    string[] splits = match.Value.Split('^');
                    if (splits[1] == "")
                    {
                        splits[1] = "{" + replaceChar + "}";
                    }
                    else
                    {
                        splits[1] = "{" + splits[1] + "}";
                    }
                    SpecialMatchItem matchItem = new SpecialMatchItem(splits[0] + "^" + splits[1], new Range(match), _SrcText);
                    matchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.LatexMixed, 4);
                    resultItems.Add(matchItem);
                }
                return true;
            }
            // Only the items of a true result are used by BuildMultiLettersLatex.
            return false;
        }

        /// <summary>
        /// 构造德尔塔匹配
        /// </summary>
        /// <param name="targetStr">目标字符串</param>
        /// <param name="resultItems">返回匹配项</param>
        /// <returns>是否构造了匹配</returns>
        public bool BuildDeltaLatex(string targetStr, out List<SpecialMatchItem> resultItems)
        {
            resultItems = new List<SpecialMatchItem>();
            // Exactly three chars: a delta sign, one letter, and one digit or one of m, n, i, j,
            // k.
            Regex regex = new Regex(@"[Δδ][a-zA-Z\u0370-\u03ff][0-9mnijk]");
            MatchCollection matches = regex.Matches(targetStr);

            if (matches.Count != 0)
            {
                foreach (Match match in matches)
                {
                    string matchValue = match.Value;
                    // "Δx1" becomes "Δx_{1}"; because the match is always three chars long, the
                    // braced part is a single char.
                    Model.SpecialMatchItem matchItem = new Model.SpecialMatchItem(matchValue.Substring(0, 2) + "_{" + matchValue.Substring(2, matchValue.Length - 2) + "}", new Range(match), _SrcText);
                    matchItem.ContextEnable = 2;
                    matchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.LatexMixed, 4);
                    resultItems.Add(matchItem);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 构造正常匹配项
        /// </summary>
        /// <param name="targetStr">目标字符串</param>
        /// <param name="resultItems">构造结果</param>
        /// <returns>构建是否成功</returns>
        public bool BuildRegularLatex(string targetStr, out List<SpecialMatchItem> resultItems)
        {
            resultItems = new List<SpecialMatchItem>();
            // A letter followed by one digit or one of m, n, i, j, k; note that "mn" also fits,
            // because n is in the second class.
            Regex regex = new Regex(@"[a-zA-Z\u0370-\u03ff][0-9mnijk]");
            var matches = regex.Matches(targetStr);
            // At least two hits are needed before any items are built, and the count is checked
            // again after trimming below.
            if (matches.Count >= 2)
            {
                Match preMatch = null;
                foreach (Match match in matches)
                {
                    // Same text as match.Value, since the index and length come from the match.
                    string matchValue = targetStr.Substring(match.Index, match.Length);
                    // "a1" becomes "a_{1}".
                    SpecialMatchItem matchItem = new SpecialMatchItem(matchValue.Substring(0, 1) + "_{" + matchValue.Substring(1, matchValue.Length - 1) + "}", new Range(match), _SrcText);
                    matchItem.ContextEnable = 2;
                    matchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.LatexMixed, 4);

                    if (preMatch != null)
                    {
                        int preMatchEnd = preMatch.Index + preMatch.Length;
                        // 处理 d12sin这种情况，截到d12之后，紧跟sin这个时罢黜掉
                        if(match.Index > preMatchEnd)
                        {
                            // A gap between hits drops everything gathered so far, so only the
                            // last unbroken run of hits survives. In "d12sin", "d1" is found at 0
                            // and then "in" at 4; the gap clears "d1", leaving one item and a
                            // false result.
                            resultItems.Clear();
                        }                            
                    }

                    resultItems.Add(matchItem);
                    preMatch = match;
                }

                // Two adjacent hits such as "a1b2" survive as "a_{1}" and "b_{2}"; a final run of
                // one hit fails.
                if (resultItems.Count < 2)
                {
                    return false;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// 构造下标匹配项
        /// </summary>
        /// <param name="targetStr">目标字符串</param>
        /// <param name="resultItems">构造结果</param>
        /// <returns>构建是否成功</returns>
        public bool BuildSubScriptLatex(string targetStr, out List<SpecialMatchItem> resultItems)
        {
            resultItems = new List<SpecialMatchItem>();

            string GreekAlphabetMatchStr = targetStr;

            // 超过2位的字符串，从末尾开始，跳过特殊字符，把最后3个字符之前的部分用#填充。
            // 使已存在的匹配的省略符之前的部分在下面的匹配中，不产生匹配项
            if (targetStr.Length > 2)
            {
                // Walks back from the last char, skipping ' and /, until a third counted char is
                // found. In "abcde" it stops at index 2 on 'c'.
                int index = targetStr.Length - 1;
                int countNum = 0;
                // The loop stops at index 0, so with fewer than three counted chars the index ends
                // at 0.
                for (; index > 0; index--)
                {
                    if (targetStr[index] != '\'' && targetStr[index] != '/')
                    {
                        countNum++;
                        if (countNum == 3)
                        {
                            break;
                        }
                    }
                }
                if (index < 0)
                {
                    index = 0;
                }
                // The prefix before that index is filled with '#' in a copy; the later pattern
                // searches use this copy, while the identifier and derivative searches use the
                // unmasked input.
                GreekAlphabetMatchStr = StringHelper.StringReplace(targetStr, '#', new Range(0, index));
            }

            //希腊字符匹配
            Regex regex = new Regex("[A-Za-zͰ-Ͽ][A-Za-z0-9]*");
            // Any identifier that starts with a Latin or Greek letter and continues with Latin
            // letters or digits. A text with none makes the whole method return false.
            MatchCollection matches = regex.Matches(targetStr);
            if (matches.Count != 0)
            {
                foreach (Match match in matches)
                {
                    string matchValue = match.Value;
                    // The item keeps the identifier as it is, with no LaTeX change.
                    SpecialMatchItem matchItem = new SpecialMatchItem(matchValue, new Range(match), _SrcText);
                    // 如果目标串以“ / ”符号结尾，优先级提升
                    if (targetStr.EndsWith("/"))
                    {
                        // A target ending with '/' gives these plain items context 2 instead of 1.
                        matchItem.ContextEnable = 2;
                    }
                    else
                    {
                        matchItem.ContextEnable = 1;
                    }
                    if (Regex.Match(matchValue, @"[Δδ]").Success)
                    {
                        // Identifiers that contain a delta sign score 8, others 0.
                        matchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.None, 8);
                    }
                    else
                    {
                        matchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.None, 0);
                    }
                    //防止 ' 后给导函数的联想框
                    if (!GreekAlphabetMatchStr.Contains("'"))
                    {
                        // The plain identifier items are dropped when the masked copy contains a
                        // prime, leaving the prime to the derivative pattern below.
                        resultItems.Add(matchItem);
                    }
                }
            }
            else
            {
                return false;
            }

            //导函数匹配
            //如果最后字母后紧接'，就先匹配最后一个字母上的导函数
            string derivativePattern = @"[A-Za-zͰ-Ͽ]{0,1}[A-Za-z0-9][']+";
            // One optional letter, one letter or digit, then one or more primes, e.g. "f'" or
            // "y1''"; the item keeps the matched text as it is.
            var derivativeMatches = Regex.Matches(targetStr, derivativePattern);
            if (derivativeMatches.Count != 0)
            {
                foreach (Match match in derivativeMatches)
                {
                    Model.SpecialMatchItem matchItem = new Model.SpecialMatchItem(match.Value, new Range(match), _SrcText);
                    matchItem.ContextEnable = 2;
                    matchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.LatexMixed, 4);
                    resultItems.Add(matchItem);
                }
            }
            //匹配大于等于2位的数
            string twoLetterSubscriptPattern = @"[A-Za-zͰ-Ͽ][A-Za-z][0-9mnijk][']*";
            // A letter, a second Latin letter, one digit or one of m, n, i, j, k, then optional
            // primes, searched in the masked copy.
            var twoLetterSubscriptMatches = Regex.Matches(GreekAlphabetMatchStr, twoLetterSubscriptPattern);
            if (twoLetterSubscriptMatches.Count != 0)
            {
                foreach (Match match in twoLetterSubscriptMatches)
                {
                    string matchValue = match.Value;
                    string value = null;
                    if (matchValue.EndsWith("'"))
                    {
                        int primeIndex = matchValue.IndexOf('\'');
                        // The first prime sits at index 3 at the earliest, so for "ab1'" the
                        // subscript is "1" and the result is "ab_{1}'" with the primes kept after
                        // the brace.
                        value = matchValue.Substring(0, 2) + "_{" + matchValue.Substring(2, primeIndex - 2) + "}" + matchValue.Substring(primeIndex);
                    }
                    else
                    {
                        value = matchValue.Substring(0, 2) + "_{" + matchValue.Substring(2, matchValue.Length - 2) + "}";
                    }
                    Model.SpecialMatchItem matchItem = new Model.SpecialMatchItem(value, new Range(match), _SrcText);
                    // These two-letter forms get context 3, the highest set in this method.
                    matchItem.ContextEnable = 3;
                    matchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.LatexMixed, 4);
                    resultItems.Add(matchItem);
                }
            }

            //匹配等于2位的数
            string subscriptPattern = @"[A-Za-zͰ-Ͽ][A-Za-z0-9]{1,2}[']*";
            // A letter followed by one or two letters or digits, greedy, then optional primes;
            // "x12" gives "x_{12}" and "ab" gives "a_{b}".
            var subscriptMatches = Regex.Matches(GreekAlphabetMatchStr, subscriptPattern);
            if (subscriptMatches.Count != 0)
            {
                foreach (Match match in subscriptMatches)
                {
                    string matchValue = match.Value;
                    string value = null;
                    if (matchValue.EndsWith("'"))
                    {
                        int primeIndex = matchValue.IndexOf('\'');
                        // For "x1'" the prime is at index 2, so the result is "x_{1}'".
                        value = matchValue.Substring(0, 1) + "_{" + matchValue.Substring(1, primeIndex - 1) + "}" + matchValue.Substring(primeIndex);
                    }
                    else
                    {
                        value = matchValue.Substring(0, 1) + "_{" + matchValue.Substring(1, matchValue.Length - 1) + "}";
                    }
                    Model.SpecialMatchItem matchItem = new Model.SpecialMatchItem(value, new Range(match), _SrcText);
                    matchItem.ContextEnable = 2;
                    matchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.LatexMixed, 4);
                    resultItems.Add(matchItem);
                }
            }

            //字母之后跟1到2位数字或mnijk，且该匹配结果必须在输入串的末尾
            string superscriptPattern = @"[A-Za-zͰ-Ͽ][0-9mnijk]{1,2}$";
            // Anchored at the end of the masked copy, so at most one hit: a letter with one or two
            // digits or m, n, i, j, k.
            var superscriptMatches = Regex.Matches(GreekAlphabetMatchStr, superscriptPattern);
            if (superscriptMatches.Count != 0)
            {
                foreach (Match match in superscriptMatches)
                {
                    string matchValue = match.Value;
                    // "x2" becomes "x^{2}", offered as a power, with context 0 and the AddChar
                    // type at weight 2.
                    Model.SpecialMatchItem matchItem = new Model.SpecialMatchItem(matchValue.Substring(0, 1) + "^{" + matchValue.Substring(1, matchValue.Length - 1) + "}", new Range(match), _SrcText);
                    matchItem.ContextEnable = 0;
                    matchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.AddChar, 2);

                    resultItems.Add(matchItem);
                }
            }
            // True whenever the identifier search found anything, even if every later pattern
            // found nothing.
            return true;
        }

        /// <summary>
        /// 构造排列组合匹配项
        /// </summary>
        /// <param name="targetStr">目标字符串</param>
        /// <param name="resultItems">构造结果</param>
        /// <returns>构建是否成功</returns>
        public bool BuildPermAndCombLatex(string targetStr, out List<SpecialMatchItem> resultItems)
        {
            resultItems = new List<SpecialMatchItem>();
            var Permmutation = new Regex(@"[ACac][A-Za-z0-9]*$");
            // Gate: the text must end in A, C, a or c followed only by letters and digits. The
            // specific forms below are then tried in order, and the first that matches decides.
            Match match = Permmutation.Match(targetStr);
            if (match.Success)
            {
                Permmutation = new Regex(@"[ACac][A-Za-z]{2}$");
                // Two letters after the symbol: "Cnm" becomes "C_{n}^{m}".
                match = Permmutation.Match(targetStr);
                if (match.Success)
                {
                    string value = match.Value;
                    // The symbol letter is upper-cased, so "cnm" also gives "C_{n}^{m}".
                    Model.SpecialMatchItem matchItem = new Model.SpecialMatchItem(value.Substring(0, 1)?.ToUpper() + "_{" + value.Substring(1, 1) + "}^{" + value.Substring(2, 1) + "}", new Range(match), _SrcText);
                    matchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.Addition, 128);
                    resultItems.Add(matchItem);
                    return true;
                }

                Permmutation = new Regex(@"[ACac][0-9]+$");
                match = Permmutation.Match(targetStr);
                if (match.Success)
                {
                    string value = match.Value;
                    // All digits: the last digit becomes the superscript and the rest the
                    // subscript, so "C52" gives "C_{5}^{2}" and "A123" gives "A_{12}^{3}". The
                    // length test is on the whole target, so a target of just "C5" adds no item.
                    if (targetStr.Length > 2)
                    {
                        Model.SpecialMatchItem matchItem = new Model.SpecialMatchItem(value.Substring(0, 1)?.ToUpper() + "_{" + value.Substring(1, match.Length - 2) + "}^{" + value.Substring(match.Length - 1, 1) + "}", new Range(match), _SrcText);
                        matchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.Addition, 128);
                        resultItems.Add(matchItem);
                    }
                    // Returns true even when the length test added no item.
                    return true;
                }

                Permmutation = new Regex(@"[ACac][0-9]+[A-Za-z]$");
                match = Permmutation.Match(targetStr);
                if (match.Success)
                {

                    string value = match.Value;
                    // Digits then one final letter: "C5n" becomes "C_{5}^{n}".
                    Model.SpecialMatchItem matchItem = new Model.SpecialMatchItem(value.Substring(0, 1)?.ToUpper() + "_{" + value.Substring(1, match.Length - 2) + "}^{" + value.Substring(match.Length - 1, 1) + "}", new Range(match), _SrcText);
                    matchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.Addition, 128);
                    resultItems.Add(matchItem);
                    return true;
                }

                Permmutation = new Regex(@"[ACac][A-Za-z][0-9]+$");
                match = Permmutation.Match(targetStr);
                if (match.Success)
                {
                    string value = match.Value;
                    // One letter then digits: "Cn5" becomes "C_{n}^{5}", weighted 1 instead of
                    // 128.
                    Model.SpecialMatchItem matchItem = new Model.SpecialMatchItem(value.Substring(0, 1)?.ToUpper() + "_{" + value.Substring(1, 1) + "}^{" + value.Substring(2, match.Length - 2) + "}", new Range(match), _SrcText);
                    matchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.Addition, 1);
                    resultItems.Add(matchItem);
                    return true;
                }
            }
            // False when the gate fails or the gated text fits none of the four forms, e.g. a tail
            // like "Cab1c".
            return false;
        }
    }
}
