/*
 * Turns one keyword found in a formula string into candidate LaTeX fragments, each wrapped in a
 * SpecialMatchItem with a source range and a score entry. Build dispatches on the keyword type.
 * Logarithms, limits and box-type words each yield one candidate, while trigonometric functions go
 * through a staged cascade. That cascade first measures how far the function's argument runs, then
 * tries pure-number, letter and letter-plus-digit readings in turn, and falls back to
 * GeneralMatch. The trigonometry path stores the text it works on in _SrcText, which every helper
 * it calls reads when building items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ELLEDEX.Business.Model;
using ELLEDEX.LatexAssociation.Model;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Infrastructure.Log;

namespace ELLEDEX.LatexAssociation.FormulaMatch
{
    /// <summary>
    /// 关键词匹配
    /// </summary>
    internal class KeyWordMatch : LatexMatch
    {
        /// <summary>
        /// Text that the trigonometry helpers attach to every item they build;
        /// BuildTrigonometryLatex assigns it before calling any of them, so those helpers must not
        /// run before that assignment.
        /// </summary>
        private string _SrcText;
        /// <summary>
        /// Base text and regex are left empty because this matcher works from Build's arguments
        /// rather than the inherited regex path.
        /// </summary>
        public KeyWordMatch()
            : base("", "")
        {
        }

        /// <summary>
        /// Appends the candidates for one keyword to SpecialMatchItems. Returns false only when the
        /// type's name is "None" or empty; every other type returns true, even one the switch
        /// ignores or one whose builder adds nothing.
        /// </summary>
        public bool Build(List<SpecialMatchItem> SpecialMatchItems, string srcText, KeyWordMatchItem keyWordItem, List<KeyWordMatchItem> stdKeyWords)
        {
            KeyWordItem keyItem = keyWordItem.KeyItem;
            Range range = keyWordItem.Range;
            KeyWordType type = keyItem.Type;
            if (type.ToString() == "None" || type.ToString() == string.Empty)
            {
                return false;
            }

            switch (keyItem.Type)
            {
                case KeyWordType.Logarithm:
                    {
                        // Adds one logarithm candidate covering the keyword and the letters and
                        // digits right after it.
                        SpecialMatchItem logMatchItem = this.BuildLogLatex(keyWordItem, srcText);
                        if (logMatchItem != null)
                        {
                            SpecialMatchItems.Add(logMatchItem);
                        }
                        break;
                    }
                case KeyWordType.Limitation:
                    {
                        SpecialMatchItem limitationMatchItem = this.BuildLimitationLatex(keyWordItem, srcText);
                        if (limitationMatchItem != null)
                        {
                            SpecialMatchItems.Add(limitationMatchItem);
                        }
                        break;
                    }
                case KeyWordType.Trigonometry:
                    {
                        //在三角函数中,其后面的关键字是不可以作为三角函数识别。
                        string text = srcText;
                        // Every other keyword item in stdKeyWords is applied to a copy of the text
                        // through StringReplace with '#'. Because '#' lies outside every character
                        // class the trigonometry regexes accept, any span turned into '#' ends
                        // this function's argument there. The current item is skipped so its own
                        // keyword stays matchable.
                        foreach (var item in stdKeyWords)
                        {
                            if (item == keyWordItem)
                                continue;

                            text = item.StringReplace(text, '#');
                        }

                        List<SpecialMatchItem> matchItems = this.BuildTrigonometryLatex(keyWordItem, text);
                        foreach (var item in matchItems)
                        {
                            // The items were built against the '#'-filled copy, so their source
                            // text is reset to the untouched input.
                            item.SourceText = srcText;
                        }
                        if (matchItems != null)
                        {
                            SpecialMatchItems.AddRange(matchItems);
                        }
                        break;
                    }
                case KeyWordType.BoxType:
                    {
                        // A box-type word becomes a fixed match whose LaTeX is the keyword string
                        // itself, over the keyword's range.
                        SpecialMatchItem fixedMatchItem = new SpecialMatchItem(keyItem.KeyWordString, range, srcText);
                        fixedMatchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.FixedMatch, 0);
                        SpecialMatchItems.Add(fixedMatchItem);
                        break;
                    }
                default:
                    break;
            }
            return true;
        }
        /// <summary>
        /// 生成对数（log,ln,lg）
        /// </summary>
        /// <returns></returns>
        protected SpecialMatchItem BuildLogLatex(KeyWordMatchItem keyWordMatchItem, string srcText)
        {
            // The candidate covers the keyword plus any run of ASCII letters and digits directly
            // after it. Example: text "xlog2y" with the keyword at 1 gives text "log2y",
            // formulaStr "log2y", length 5 and LaTeX "{log}_{2y}" over range (1,5).
            string word = keyWordMatchItem.KeyItem.KeyWordString;
            string text = srcText.Substring(keyWordMatchItem.Range.Location);
            Regex regex = new Regex("^" + word + "[A-Za-z0-9]*");
            Match match = regex.Match(text);
            int location = keyWordMatchItem.Range.Location;
            string formulaStr = text.Substring(match.Index, match.Length);
            int length = formulaStr.Length;
            string latexPattern = null;
            // For ln and lg the trailing characters stay inside the braces with the word, so "ln2"
            // gives "{ln2}" rather than a subscript.
            if (word == "ln" || word == "lg")//为ln 和lg 单独处理
            {
                latexPattern = "{" + word + formulaStr.Replace(word, "") + "}"; ;//匹配 形如 lnom lgg2 的情况。
            }
            else if (length <= word.Length)
            {
                latexPattern = "{" + word + "}_{" + replaceChar.ToString() + "}";//未找到底数,显示为log{}_{x}的格式:加ref_NULL_REF,在公式校验中,需要特殊处理的
            }
            else
            {
                latexPattern = "{" + word + "}_{" + formulaStr.Replace(word, "") + "}";
            }


            Range range = new Range(location, length);
            SpecialMatchItem matchItem = new SpecialMatchItem(latexPattern, range, srcText);
            matchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.Logarithm, 0);
            return matchItem;
        }
        /// <summary>
        /// 生成limitation
        /// </summary>
        /// <returns></returns>
        protected SpecialMatchItem BuildLimitationLatex(KeyWordMatchItem keyWordMatchItem, string srcText)
        {
            string word = keyWordMatchItem.KeyItem.KeyWordString;
            Range range = keyWordMatchItem.Range;
            // The doubled braces in the format string produce literal braces, so the result is a
            // backslash, the keyword, then "_{" replaceChar "}". The item spans only the keyword's
            // own range.
            string latexPattern = string.Format("\\{0}_{{{1}}}", word, replaceChar.ToString());//下标以替换字符占位,在公式校验中,需要特殊处理的
            SpecialMatchItem matchItem = new SpecialMatchItem(latexPattern, range, srcText);
            matchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.Limitation, 0);
            return matchItem;
        }
        /// <summary>
        /// 生成三角函数
        /// </summary>
        /// <returns></returns>
        protected List<SpecialMatchItem> BuildTrigonometryLatex(KeyWordMatchItem keyWordMatchItem, string srcText)
        {
            // Always returns a list, possibly empty; each stage below returns as soon as it
            // produces its result.
            List<SpecialMatchItem> tempSpecialResult = new List<SpecialMatchItem>();

            string keyword = keyWordMatchItem.KeyWord;
            if (string.IsNullOrEmpty(keyword))
            {
                Logger.LogWarn("警告：生成三角函数时读取到的关键字为null！");
                return tempSpecialResult;
            }
            if (string.IsNullOrEmpty(srcText))
            {
                return tempSpecialResult;
            }
            _SrcText = srcText;//后面函数要用到！

            string targetString = null;//目标字符串

            #region 截取下一个边界前的所有字符串
            // targetString is everything from the keyword onward. An empty range or a location
            // past the end leaves it null, which yields an empty result.
            if (!keyWordMatchItem.Range.IsEmpty())
            {
                int sIndex = keyWordMatchItem.Range.Location;//在LatexMatch中，location为关键词在公式中的位置（已减源公式的最小位置）

                if (sIndex < _SrcText.Length)
                {
                    targetString = _SrcText.Substring(sIndex);
                }
            }
            #endregion

            if (string.IsNullOrEmpty(targetString))
            {
                return tempSpecialResult;
            }


            int assumeLength = 0;//判定匹配长度
            Range keywordRange = keyWordMatchItem.Range;

            SpecialMatchItem tempMatchItem;
            //判定是否符合三角函数情形（判定数符合OCR源算法要求的长度）算法
            int length = this.IsMeetTrigonometryCondition(targetString, keyword, keywordRange, out tempMatchItem);
            if (length <= 0)//目标串的第一个单词就不符合要求时（比如这个单词是空白单词（所有的空白单词长度都应该被定义为负数））
            {
                tempSpecialResult.Add(tempMatchItem);
                return tempSpecialResult;
            }
            assumeLength = length;
            targetString = targetString.Substring(0, assumeLength);



            //判定是否为单number型单词
            string right = _SrcText.Substring(keywordRange.Location + assumeLength);
            List<SpecialMatchItem> pureNumItems;
            if (!right.Contains("du") && !right.Contains("度") && this.PureNumMatch(targetString, keyword, keywordRange, out pureNumItems))
            {
                tempSpecialResult.AddRange(pureNumItems);
                return tempSpecialResult;
            }

            //判定是否为“单字母+多数字”型单词（例如:ln2,sinn,cosxxxx）
            List<SpecialMatchItem> tempSpecialItems;
            // LettersMatch always fills tempSpecialItems, leaving it empty when no letter follows
            // the keyword; GeneralMatch reuses that list whether or not the letter stages succeed.
            bool lettersMatchResult = this.LettersMatch(targetString, keyword, keywordRange, out tempSpecialItems);
            if (lettersMatchResult)
            {
                List<SpecialMatchItem> lettersNumMatchResult = new List<SpecialMatchItem>();
                bool letterAndNumMatchResult = this.LetterAndNumMatch(targetString, keyword, keywordRange, tempSpecialItems, out lettersNumMatchResult);
                if (letterAndNumMatchResult)
                {
                    tempSpecialResult.AddRange(lettersNumMatchResult);
                    return tempSpecialResult;
                }
            }

            //通用匹配,例如:以上不过走到这里...
            List<SpecialMatchItem> generalResult = new List<SpecialMatchItem>();
            // Reached when no letter follows the keyword, or a letter follows but the rest is not
            // only digits or m, n, i, j, k.
            this.GeneralMatch(targetString, keyword, keywordRange, tempSpecialItems, out generalResult);

            tempSpecialResult.AddRange(generalResult);

            return tempSpecialResult;
        }
        /// <summary>
        /// Returns the length of the keyword plus the following run of ASCII letters, digits, '^'
        /// or characters from U+0370–U+03FF (the Greek and Coptic block); the length counts the
        /// keyword. When none of these follows, it returns -1 and outputs a bare "{keyword}" item
        /// scored as Trigonometry.
        /// </summary>
        private int IsMeetTrigonometryCondition(string targetStr, string keyword, Range keywordRange, out SpecialMatchItem matchItem)
        {
            matchItem = null;

            //关键字后接字母（包含所有希腊字母）、数字或^的字符串正则
            Regex regex = new Regex("^" + keyword + "[A-Za-z0-9Ͱ-Ͽ\\^]+");
            Match match = regex.Match(targetStr);
            if (match.Success)
            {
                return match.Length;
            }

            string latexStr = "{" + keyword + "}";
            matchItem = new SpecialMatchItem(latexStr, keywordRange, _SrcText);
            matchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.Trigonometry, 0);
            return -1;
        }
        /// <summary>
        /// 判定是否为单number型单词
        /// </summary>
        private bool PureNumMatch(string targetStr, string keyword, Range keywordRange, out List<SpecialMatchItem> matchItems)
        {
            // Succeeds only when the whole argument is digits. Example: "sin30" at location 0
            // yields "sin30°" (Degree 128 plus Trigonometry 0) and "sin30" (Trigonometry 0), both
            // over range (0,5), so the degree reading carries the extra weight.
            matchItems = new List<SpecialMatchItem>();

            Regex regex = new Regex("^" + keyword + "[0-9]+$");
            Match match = regex.Match(targetStr);
            if (match.Success)
            {
                //目标字符串
                string matchStr = targetStr.Substring(match.Index, match.Length);

                //latex符号串
                string latexStr = keyword + matchStr.Substring(keyword.Length) + "°";//加入'°'
                int location = keywordRange.Location;
                int length = matchStr.Length;
                SpecialMatchItem item = new SpecialMatchItem(latexStr, new Range(location, length), _SrcText);
                item.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.Degree, 128);
                item.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.Trigonometry, 0);
                matchItems.Add(item);

                latexStr = keyword + matchStr.Substring(keyword.Length);
                item = new SpecialMatchItem(latexStr, new Range(location, length), _SrcText);
                item.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.Trigonometry, 0);
                matchItems.Add(item);

                return true;
            }
            return false;


        }
        /// <summary>
        /// 判定是否为“单字母型”型单词（例如:ln2,sinn,cosxxxx）
        /// </summary>
        /// <param name="targetStr"></param>
        /// <param name="keyword"></param>
        /// <param name="keywordRange"></param>
        /// <param name="matchItems"></param>
        /// <returns></returns>
        private bool LettersMatch(string targetStr, string keyword, Range keywordRange, out List<SpecialMatchItem> matchItems)
        {
            // Succeeds when a letter follows the keyword and records only that first letter.
            // Example: "sinx2" gives "sinx" over (location, keyword length + 1) with Trigonometry
            // 32; the digits are left for LetterAndNumMatch.
            matchItems = new List<SpecialMatchItem>();


            Regex regex = new Regex("^" + keyword + "[A-Za-zͰ-Ͽ]");
            Match match = regex.Match(targetStr);
            if (match.Success)
            {
                string firstLetter = targetStr.Substring(match.Index, match.Length).Last().ToString();

                string latexStr = keyword + firstLetter;
                int location = keywordRange.Location;
                SpecialMatchItem matchItem = new SpecialMatchItem(latexStr, new Range(location, keyword.Length + 1), _SrcText);
                matchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.Trigonometry, 32);
                matchItems.Add(matchItem);

                //关键字后为希腊字母时
                string letters = AssociateLibrary.ShareInstance().trigGreek;
                // If the letter is one of the library's trigGreek characters, its lowercased form
                // is looked up in TrigonDictionary. A hit adds a second item, keyword plus the
                // mapped value plus a trailing space, scored Greek -1 and Trigonometry 32; a
                // missing or empty mapping only logs a warning.
                Regex regexTemp = new Regex("^" + keyword + "[" + letters + "]");
                if (regexTemp.Match(targetStr).Success)
                {
                    Dictionary<string, string> latexTrigonDictionary = AssociateLibrary.ShareInstance().TrigonDictionary;
                    SpecialMatchItem tempMatchItem = null;
                    string key = firstLetter.ToLower();
                    if (latexTrigonDictionary.Keys.Contains(key))
                    {
                        latexStr = latexTrigonDictionary[key];
                        if (!string.IsNullOrEmpty(latexStr))
                        {
                            tempMatchItem = new SpecialMatchItem(keyword + latexStr + " ", new Range(location, keyword.Length + 1), _SrcText);
                            tempMatchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.Greek, -1);
                            tempMatchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.Trigonometry, 32);
                            matchItems.Add(tempMatchItem);
                        }

                    }
                    if (tempMatchItem == null)
                    {
                        Logger.LogWarn("SpecialWord plist match failed,please check the plist!");
                    }
                }

                // Returns true whenever a letter follows, even when the Greek lookup failed.
                return true;
            }
            return false;


        }
        /// <summary>
        /// 判定是否为“单字母+多数字”型单词（例如:ln2,sinn,cosxxxx）
        /// </summary>
        /// <param name="targetStr"></param>
        /// <param name="keyword"></param>
        /// <param name="keywordRange"></param>
        /// <param name="tempSpecialItems"></param>
        /// <param name="matchItems"></param>
        /// <returns></returns>
        private bool LetterAndNumMatch(string targetStr, string keyword, Range keywordRange, List<SpecialMatchItem> tempSpecialItems,
            out List<SpecialMatchItem> matchItems)
        {
            // Requires the argument to be one letter followed only by digits or m, n, i, j, k, and
            // builds candidates from each LettersMatch item.
            matchItems = new List<SpecialMatchItem>();

            Regex regex = new Regex("^" + keyword + "[A-Za-zͰ-Ͽ][0-9mnijk]+$");
            if (regex.Match(targetStr).Success)
            {
                foreach (SpecialMatchItem item in tempSpecialItems)
                {
                    Range range = new Range(keywordRange.Location, targetStr.Length);
                    SpecialMatchItem matchItem = null;
                    // targetTemp is everything after the letter. Example: "sinx2" with item "sinx"
                    // gives targetTemp "2", then "sinx^{2}" (SuttoKeyWord 8), "sinx_{2}" (Integral
                    // 16) and "sin^{2}x" (SuttoKeyWord 64), all over the full five characters;
                    // each one also copies the base item's scores.
                    string targetTemp = targetStr.Substring(keyword.Length + 1);

                    string pLatex = item.Latex + "^{" + targetTemp + "}";
                    matchItem = new SpecialMatchItem(pLatex, range, _SrcText);
                    matchItem.AssocScore.MatchScore.AddMatchLatex(item.AssocScore.MatchScore);
                    matchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.SuttoKeyWord, 8);
                    matchItems.Add(matchItem);

                    if (!targetStr.Contains("^" + targetTemp)) // 这里 用一个判断 去除原字符串含有“^{targetTemp}”的情况...（用户输入可能写成这样x^2^2）！
                    {
                        string nLatex = item.Latex + "_{" + targetTemp + "}";
                        matchItem = new SpecialMatchItem(nLatex, range, _SrcText);
                        matchItem.AssocScore.MatchScore.AddMatchLatex(item.AssocScore.MatchScore);
                        matchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.Integral, 16);
                        matchItems.Add(matchItem);

                        // Inserting at keyword.Length puts the power between the function name and
                        // its argument.
                        string latexTemp = item.Latex.Insert(keyword.Length, "^{" + targetTemp + "}");//为了支持tan2x^2的情况
                        matchItem = new SpecialMatchItem(latexTemp, range, _SrcText);
                        matchItem.AssocScore.MatchScore.AddMatchLatex(item.AssocScore.MatchScore);
                        matchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.SuttoKeyWord, 64);
                        matchItems.Add(matchItem);
                    }
                }


                return true;
            }

            return false;

        }
        /// <summary>
        /// 毫无办法的办法
        /// 也就是除上述所有的匹配之外的匹配,该函数名:GeneralMatch的含义也在此
        /// </summary>
        /// <param name="targetStr"></param>
        /// <param name="keyword"></param>
        /// <param name="keywordRange"></param>
        /// <param name="tempSpecialItems"></param>
        /// <param name="matchItems"></param>
        private void GeneralMatch(string targetStr, string keyword, Range keywordRange, List<SpecialMatchItem> tempSpecialItems, out List<SpecialMatchItem> matchItems)
        {
            // Fallback that fills matchItems from the first case that applies: keyword plus one
            // character, an argument containing Δ or δ, digits followed by a trigGreek character,
            // keyword plus two characters, and finally whether any letter items exist.
            matchItems = new List<SpecialMatchItem>();

            int targetLength = targetStr.Length;

            // 当子公式之和与SrcText相等时。
            if (targetLength == keywordRange.Length + 1)
            {
                matchItems = tempSpecialItems;
                return;

            }
            #region 特殊情形单独处理

            //特殊处理：含Δ或δ时直接输出原串
            if (Regex.Match(targetStr, "[Δδ]").Success)
            {
                // Since targetStr begins with the keyword, the LaTeX equals targetStr itself, and
                // the item gets no score entry.
                string specitalStr = targetStr.Substring(keyword.Length);
                string latexStr = keyword + specitalStr;
                int location = keywordRange.Location;
                int length = targetStr.Length;
                SpecialMatchItem item = new SpecialMatchItem(latexStr, new Range(location, length), _SrcText);
                matchItems.Add(item);
                return;
            }
            #endregion

            #region 当遇到trig+number+letter型公式，这种情况为OCR错误提取特征head。
            string greeks = AssociateLibrary.ShareInstance().trigGreek;
            string head = "^" + keyword + "[0-9]+[" + greeks + "]";//OCR：tan234p
            Match match = Regex.Match(targetStr, head);
            if (match.Success)
            {
                // The last matched character is looked up in TrigonDictionary as it stands,
                // without lowercasing as LettersMatch does. The item keeps the keyword and digits,
                // swaps that character for its mapped value plus a space, and spans match.Length.
                // If the lookup fails, the later cases still run.
                char last = match.Value.Last();
                Dictionary<string, string> latexTrigonDictionary = AssociateLibrary.ShareInstance().TrigonDictionary;
                string latexStr;

                latexStr = last.ToString();

                if (!string.IsNullOrEmpty(latexStr) && latexTrigonDictionary.Keys.Contains(latexStr))
                {
                    latexStr = latexTrigonDictionary[latexStr];
                    if (!string.IsNullOrEmpty(latexStr))
                    {
                        SpecialMatchItem item = new SpecialMatchItem(targetStr.Substring(0, match.Length - 1) + latexStr + " ", new Range(keywordRange.Location, match.Length), _SrcText);
                        item.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.Greek, -1);
                        item.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.Trigonometry, 32);
                        matchItems.Add(item);
                        return;
                    }
                }

            }
            #endregion

            // Two extra characters forming two letters: each letter item gets the second letter as
            // a one-character subscript with Integral 16. Example: "tanxy" with item "tanx" gives
            // "tanx_y", since removing the keyword leaves "xy" and charArr[1] is 'y'.
            if (targetLength == keywordRange.Length + 2)//再加一个后OK
            {
                #region 这部分为了处理“OCR识别错误：tanh50"变成tanx50,或tanh506变成tanx506.”情形

                Regex regexPattern = new Regex("^" + keyword + "[A-Za-zͰ-Ͽ]{2}$");
                Match twoLettersMatch = regexPattern.Match(targetStr);
                if (twoLettersMatch.Success)
                {
                    foreach (SpecialMatchItem item in tempSpecialItems)
                    {
                        char[] charArr = targetStr.Replace(keyword, "").ToArray();
                        string latexS = item.Latex + "_" + charArr[1];
                        int location = keywordRange.Location;
                        SpecialMatchItem subscriptItem = new SpecialMatchItem(latexS, new Range(location, targetStr.Length), _SrcText);
                        subscriptItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.Integral, 16);
                        matchItems.Add(subscriptItem);
                    }
                }
                #endregion
                else
                {
                    // Any other two-character tail, such as "tan5x", is emitted as it stands with
                    // no score.
                    string specitalStr = targetStr.Substring(keyword.Length);
                    string latexStr = keyword + specitalStr;
                    int location = keywordRange.Location;
                    int length = targetStr.Length;
                    SpecialMatchItem item = new SpecialMatchItem(latexStr, new Range(location, length), _SrcText);
                    matchItems.Add(item);
                    return;
                }
            }
            #region 当有其他的匹配的时候,可能还需要加关键词后+1 的特征+特殊匹配
            else if (tempSpecialItems.Count != 0)
            {
                // Longer tails with letter items: each item gets the text past the first letter
                // appended. Example: "sinxyz" with item "sinx" gives "sinxyz", scored Trigonometry
                // 0.
                string specitalStr = targetStr.Substring(keyword.Length + 1); //tan89这样的情况，并且还可以匹配上其他的.
                foreach (SpecialMatchItem item in tempSpecialItems)
                {
                    string latexStr = item.Latex + specitalStr;
                    int location = keywordRange.Location;
                    int length = targetStr.Length;
                    SpecialMatchItem trigonometryItem = new SpecialMatchItem(latexStr, new Range(location, length), _SrcText);
                    trigonometryItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.Trigonometry, 0);
                    matchItems.Add(trigonometryItem);
                }
            }
            #endregion
            else// 当LatexMatch中无相关匹配信息的时候,只匹配不加权重！
            {
                // With no letter items, the keyword and its argument are emitted as they stand,
                // scored Trigonometry 0.
                string specitalStr = targetStr.Substring(keyword.Length);
                string latexStr = keyword + specitalStr;
                int location = keywordRange.Location;
                int length = targetStr.Length;
                SpecialMatchItem item = new SpecialMatchItem(latexStr, new Range(location, length), _SrcText);
                item.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.Trigonometry, 0);
                matchItems.Add(item);
                return;
            }
        }
    }
}
