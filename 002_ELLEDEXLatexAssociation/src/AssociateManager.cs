/*
 * Turns a partly typed math text into a ranked list of LaTeX completion suggestions. AssociaText
 * runs AssociatextNew, puts DirectMatch's hard matches in front, then drops duplicate and
 * already-typed formulas and sorts the rest. AssociatextNew gets candidate solutions from
 * GetSolutionsFromText (keyword split, special-character pass, and a context pass in vector mode).
 * For each solution it tries a fraction pattern or falls back to ItemAdjoin, which joins adjacent
 * items into one formula that ends at the end of the text, and BuildAssociate turns what survives
 * into Associate objects. Results of a call are kept in instance fields and processors
 * (MatchedKeyWords, the special processor's item lists), so GetSolutionsFromText must run before
 * the steps that read them.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.LatexAssociation.FormulaMatch;
using ELLEDEX.LatexAssociation.Model;
using ELLEDEX.LatexAssociation.Process;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ELLEDEX.LatexAssociation
{
    /// <summary>
    /// 公式联想主类
    /// </summary>
    public class AssociateManager
    {
        /// <summary>
        /// Lock and lazily created instance for ShareInstance; this class keeps call results in
        /// fields such as MatchedKeyWords, so every caller of ShareInstance shares those fields.
        /// </summary>
        private static readonly object locker = new object();
        private static AssociateManager uniqueInstance = null;

        /// <summary>
        /// Splits a flat item list into groups of related candidates; CreateAssociateSolution uses
        /// it before combining the groups.
        /// </summary>
        private MatchGroupManager groupManage = new MatchGroupManager();

        //关键字处理
        private KeyWordProcess keyWordProcess = new KeyWordProcess();
        /// <summary>
        /// Readonly, set to false here and not set in the constructor, so every DumpDebug branch is
        /// skipped as the code stands.
        /// </summary>
        public readonly bool DumpDebug = false;

        //特殊字符处理
        private SpecialProcess specialProcess = new SpecialProcess();

        //上下文关联处理
        private ContextProcess contextProcess = new ContextProcess();

        //以单个Item为单位的快速组合
        private NormalProcess normalProcess = new NormalProcess();

        //硬关联处理（1/ * ^2或\sqrt \frac等）
        private DirectMatch directMatch = new DirectMatch();

        /// <summary>
        /// Keywords found in the last text passed to GetSolutionsFromText; reset there on each call
        /// and read afterwards by the fraction test in AssociatextNew.
        /// </summary>
        public List<KeyWordMatchItem> MatchedKeyWords;
        //用于拼接№的关键字
        public static readonly string StructBox = "$$StructBox$$";

        /// <summary>
        /// Private, so instances come only from ShareInstance.
        /// </summary>
        private AssociateManager()
        {

        }


        /// <summary>
        /// 共享实例
        /// </summary>
        /// <returns></returns>
        public static AssociateManager ShareInstance()
        {
            // Double-checked locking: the outer check skips the lock once the instance exists, and
            // the inner check stops two threads that both passed the outer one from each creating
            // an instance.
            if (uniqueInstance == null)
            {
                lock (locker)
                {
                    if (uniqueInstance == null)
                    {
                        uniqueInstance = new AssociateManager();
                    }
                }
            }
            return uniqueInstance;
        }

        /// <summary>
        /// 使用单例，会导致联想结果有误
        /// </summary>
        /// <param name="orignalText"></param>
        /// <param name="isVector"></param>
        /// <returns></returns>
        public List<Associate> AssociaText(string orignalText, bool isVector)
        {
            List<Associate> associates = null;

            // An exception thrown out of AssociatextNew is logged with both arguments, and the
            // method returns an empty list instead of rethrowing.
            try
            {
                associates = AssociatextNew(orignalText, isVector);
            }
            catch (Exception ex)
            {
                Logger.LogException(
                    string.Format(
                        "AssociateManager.AssociaText({0},{1})",
                        orignalText,
                        isVector
                    ), ex
                );
                return new List<Associate>();
            }



            if (DumpDebug)
            {
                Associate.dumpAssociateList(associates, "associates");
            }

            //进行硬关联测试
            List<Associate> hardMatchItems = directMatch.Build(orignalText, associates);
            if (DumpDebug)
            {
                Associate.dumpAssociateList(hardMatchItems, "hardAssociates");
            }
            if (hardMatchItems.Any())
            {
                // Hard matches go first so that the Distinct by latex below, which keeps the first
                // element of each key, prefers them over pipeline results with the same LaTeX.
                associates.InsertRange(0, hardMatchItems);
            }

            if (associates != null && associates.Any())
            {
                associates = associates.Distinct(p => p.latex).ToList();

                //去掉相同的公式
                //字符串已经以这个LaTeX结尾了则把该公式去掉
                foreach (var associate in associates.ToArray())
                {
                    if (string.IsNullOrEmpty(associate.latex))
                    {
                        continue;
                    }
                    // Braces are stripped before the suffix test, so for example latex x^{2}
                    // becomes x^2 and is dropped when the text already ends in x^2.
                    var text = associate.latex.Replace("{", string.Empty).Replace("}", string.Empty);

                    if (orignalText.EndsWith(text))
                    {
                        // The list can be changed here because the loop enumerates a ToArray copy.
                        associates.Remove(associate);
                    }
                }
            }
            // AssociateEx.OrderByDescending does the final ranking on the deduplicated list.
            associates = AssociateEx.OrderByDescending(associates);
            return associates;
        }

        /// <summary>
        /// 通过原始字符串获取该字符串能组成的组合解决方案
        /// </summary>
        /// <param name="text">原始字符串</param>
        /// <param name="isVector">是否搜索平时模式的正则表达式</param>
        /// <returns></returns>
        private List<AssociateSolution> GetSolutionsFromText(ref string text, bool isVector)
        {
            List<AssociateSolution> ret = new List<AssociateSolution>();

            // MatchedKeyWords is reset before the empty check, so an empty text leaves no keywords
            // from an earlier call.
            MatchedKeyWords = new List<KeyWordMatchItem>();
            if (string.IsNullOrEmpty(text))
            {
                return ret;
            }

            //2.关键字分离
            MatchedKeyWords = keyWordProcess.ProcessKeyWord(text);

            //3.特殊字符处理
            specialProcess.ProcessSpecialWord(MatchedKeyWords, ref text);

            // The special processor may rewrite text through the ref parameter; its
            // SpecialMatchItems holds this pass's items, and with none there is nothing to
            // combine, so an empty list is returned.
            var specialMatchItems = specialProcess.SpecialMatchItems;

            if (specialMatchItems.Count == 0)
            {
                return ret;
            }

            // The copy is taken before ProcessContext because that call removes items whose
            // ContextEnable is 1 from specialMatchItems; the copy keeps the full set for the plain
            // solutions built below.
            List<MatchItemBase> _SpecialMatchItems = new List<MatchItemBase>();
            _SpecialMatchItems.AddRange(specialMatchItems);

            //4.上下文关联
            var contextMatchItems = contextProcess.ProcessContext(specialMatchItems, text, isVector);

            //特殊字符组合
            if (isVector)
            {
                // In vector mode the context items form solutions of their own. They are flagged
                // so that AssociatextNew keeps only those of their results whose LaTeX contains
                // overrightarrow.
                var contextSolutions = CreateAssociateSolution(contextMatchItems);
                foreach (var contextSolution in contextSolutions)
                {
                    contextSolution.IsContextSolution = true;
                    ret.Add(contextSolution);
                }
            }


            var solutions = CreateAssociateSolution(_SpecialMatchItems);
            ret.AddRange(solutions);

            foreach (var item in ret)
            {
                item.updateRecommendValue();
            }

            ret = ret.OrderByDescending(item => item, new AssociateSolutionComparer()).ToList();

            var count = ret.Count;
            // At most 5 solutions are kept, or 10 in vector mode; for example, 14 sorted
            // vector-mode solutions are cut to the first 10.
            var maxl = 5;

            if (isVector)
            {
                maxl *= 2;
            }
            if (count > maxl)
            {
                ret.RemoveRange(maxl, count - maxl);
            }
            if (DumpDebug)
            {
                AssociateSolution.dumpAssociateSolutionList(ret, "allSolutions");
            }

            return ret;
        }

        /// <summary>
        /// Core pipeline: it builds candidate items per solution, keeps those that reach the end of
        /// the text, and converts them with BuildAssociate. On an exception it logs and returns the
        /// list as it stands, which is empty unless BuildAssociate had already returned.
        /// </summary>
        protected List<Associate> AssociatextNew(string text, bool isVector = false)
        {
            List<Associate> associates = new List<Associate>();

            try
            {
                if (string.IsNullOrEmpty(text))
                {
                    Logger.LogError(string.Format(
                        "AssociateManager.AssociatextNew({0},{1}),IsNullOrEmpty true.",
                        text,
                        isVector
                        ), null);
                    return associates;
                }


                // GetSolutionsFromText can change text through ref, so the untouched input is kept
                // for BuildAssociate, which widens ranges again against the original string.
                string backupText = text;

                //2~4.关键字分割，特殊字符处理，上下文关联
                List<AssociateSolution> processedSolutions = GetSolutionsFromText(ref text, isVector);

                List<MatchItemBase> resultTemp = new List<MatchItemBase>();

                if (processedSolutions.Any())
                {
                    foreach (AssociateSolution solution in processedSolutions)
                    {
                        //5.如果是组合的解决方案
                        List<MatchItemBase> matchItems = solution.SolutionItems;

                        if (matchItems.Count == 0)
                        {
                            continue;
                        }

                        // Bracket pass over the whole text (an empty Range means the whole text);
                        // it may wrap solution items in matching brackets before the fraction and
                        // adjoin steps read them.
                        BracketMatch(text, new Range(), solution);

                        //5.1 如果是组合的解决方案，优先严格遵循"特殊字符——关键字"的数学规则，即测试是否符合分式的模式
                        if (normalProcess.FractionItemsMatch(text, solution, MatchedKeyWords, out var fracItems))
                        {
                            // On a fraction match, only items ending exactly at the end of the
                            // text are kept, and for context solutions only those whose LaTeX
                            // contains overrightarrow; the loop then moves to the next solution.
                            solution?.MatchItemListAddSolution(fracItems);
                            foreach (var item in fracItems)
                            {
                                var range = item.Range;

                                //是否有Ending
                                if (range.End == text.Length && !string.IsNullOrEmpty(item.Latex))
                                {
                                    if (!solution.IsContextSolution || item.Latex.Contains("overrightarrow"))
                                    {
                                        resultTemp.Add(item);
                                    }
                                }
                            }
                            continue;
                        }
                        else
                        {
                            //5.2 如果不符合，则直接拼接各个item
                            if (DumpDebug)
                            {
                                MatchItemBase.dumpMatchItemBaseList(fracItems, "fracItems");
                            }

                            // Fallback: ItemAdjoin joins the solution's items and already returns
                            // only formulas ending at the end of the text, so no Range.End check
                            // is needed below.
                            var normalItems = ItemAdjoin(matchItems, text);

                            if (normalItems.Any())
                            {
                                foreach (var item in normalItems)
                                {
                                    if (item != null)
                                    {
                                        // Scores come from the solution rather than from the
                                        // joined items, so all results of one solution rank with
                                        // that solution's score.
                                        item.AssocScore = solution.Score.Clone();
                                    }
                                }

                                solution?.MatchItemListAddSolution(normalItems);
                                foreach (var item in normalItems)
                                {
                                    //是否有Ending
                                    if (!string.IsNullOrEmpty(item.Latex))
                                    {
                                        if (!solution.IsContextSolution || item.Latex.Contains("overrightarrow"))
                                        {
                                            resultTemp.Add(item);
                                        }
                                    }
                                }
                            }

                            if (DumpDebug)
                            {
                                MatchItemBase.dumpMatchItemBaseList(normalItems, "normalItems");
                            }
                        }
                    }
                }
                else
                {
                    // With no solutions, ItemAdjoin starts from an empty list, so its results come
                    // only from items that GetMatchedItemFromText adds from the text. They share
                    // one score computed over the whole result list and are ordered by start
                    // position.
                    resultTemp = ItemAdjoin(null, text);

                    AssociateScore _assocScore = AssociateSolution.GetMatchItemBaseListScore(resultTemp);

                    if (_assocScore != null)
                    {
                        foreach (var item in resultTemp)
                        {
                            item.AssocScore = _assocScore.Clone();
                        }
                    }

                    if (DumpDebug)
                    {
                        MatchItemBase.dumpMatchItemBaseList(resultTemp, "resultTemp-ItemAdjoin");
                    }
                    resultTemp = resultTemp.OrderBy(item => item.Range.Location).ToList();
                }
                
                if (DumpDebug)
                {
                    MatchItemBase.dumpMatchItemBaseList(resultTemp, "resultTemp");
                }

                //关键字出现在末尾,则以向量搜索模式搜索
                if (text.Contains("向量"))
                {
                    // When the text contains the keyword 向量, an item moves to the front if its
                    // LaTeX, without \overrightarrow and braces, ends the text; for example,
                    // \overrightarrow{AB} moves when the text ends in AB. A matching item met
                    // later ends up ahead of an earlier one.
                    foreach (var item in resultTemp.ToArray())
                    {
                        var clearLatex = item.Latex.Replace("\\overrightarrow", "").Replace("{", "").Replace("}", "");
                        if (text.EndsWith(clearLatex))
                        {
                            resultTemp.Remove(item);
                            resultTemp.Insert(0, item);
                        }
                    }
                }
                // BuildAssociate gets the original text so that ranges shortened by the
                // special-character pass can be stretched back.
                associates = BuildAssociate(resultTemp, backupText);

            }
            catch (Exception ex)
            {
                Logger.LogException(string.Format(
                    "AssociateManager.AssociatextNew({0},{1})-1",
                    text,
                    isVector)
                    , ex);
            }
            return associates;
        }

        /// <summary>
        /// 检查是否存在平级括号
        /// </summary>
        /// <param name="text">字串</param>
        /// <param name="solution">解决方案</param>
        /// <param name="brackcts">括号索引数组</param>
        /// <param name="needAdjoinSearch">是否还要对替换的字段匹配进一步的解决方案</param>
        public void BracketMatch(string text, Range range, AssociateSolution solution, string[] brackcts = null, bool needAdjoinSearch = false)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            int start = 0;
            int len = 0;
            string processedText = null;

            // An empty range means the whole text. Otherwise the parts before start and after
            // start+len are passed to StringHelper.StringReplace with '#', so the scan below looks
            // for brackets only inside the range.
            if (range.Length == 0)
            {
                //整体
                processedText = text;
                len = text.Length;
            }
            else
            {
                start = range.Location;
                len = range.Length;

                // A range outside the text is logged, and the pass stops without touching the
                // solution.
                if (start < 0 || len < 0 || start + len > text.Length)
                {
                    Logger.LogError("查找括号时，Range范围异常！");
                    return;
                }

                if (start > 0)
                {
                    processedText = StringHelper.StringReplace(text, '#', new Range(0, start));
                }

                var indexEnd = start + len;

                if (indexEnd < text.Length)
                {
                    var leng = text.Length - indexEnd;

                    processedText = StringHelper.StringReplace(processedText, '#', new Range(indexEnd, leng));
                }
            }


            //匹配括号的正则表达式,参数\包括{}均不支持

            //括号匹配
            var dict = AssociateLibrary.ShareInstance().BracketDictionary;
            string pttAll = null;
            string brackets = null;
            // Builds a regex character class from the dictionary keys, each one escaped; for
            // example, keys ( and [ give [\(\[] and the brackets string ([. The lookup dict[type]
            // below treats keys as opening brackets and values as their closing ones.
            if (dict != null && dict.Keys.Any())
            {
                pttAll = "[]";
                foreach (var type in dict.Keys)
                {
                    int length = pttAll.Length;
                    pttAll = pttAll.Insert(length - 1, "\\" + type.ToString());
                    brackets += type.ToString();
                }
            }

            // With no bracket types configured, nothing is done.
            if (!string.IsNullOrEmpty(brackets))
            {
                if (Regex.Match(processedText, pttAll).Success)
                {
                    bool isMatching = false;
                    string type = null;
                    int matchLocation = 0;

                    // Scans only inside the range. The first opening bracket found is remembered,
                    // and later positions are compared with its closing bracket from the
                    // dictionary; other opening brackets met while matching do not restart it.
                    for (int i = start; i < start + len; i++)
                    {
                        if (brackets.Contains(processedText[i]) && !isMatching)
                        {
                            isMatching = true;
                            matchLocation = i;
                            type = processedText[i].ToString();
                        }

                        if (isMatching && !string.IsNullOrEmpty(type))
                        {
                            var bracket = dict[type];

                            if (!string.IsNullOrEmpty(bracket))
                            {
                                if (processedText[i].ToString() == bracket)
                                {
                                    // The content between the pair becomes a new range that is
                                    // searched recursively, with the pair passed along; for
                                    // example, in a(b+c) the pair at 1 and 5 gives Range(2,3). An
                                    // empty pair such as () gives no range.
                                    var firstIndex = matchLocation + 1;
                                    var secondLength = i - firstIndex;

                                    string[] brackctss = new string[] { type, bracket };
                                    if (secondLength > 0)
                                    {
                                        //创建Range
                                        Range innerRange = new Range(firstIndex, secondLength);
                                        BracketMatch(text, innerRange, solution, brackctss, true);
                                    }
                                    isMatching = false;
                                }
                                else
                                {
                                    if (i == start + len - 1)
                                    {
                                        //不是这种括号
                                        isMatching = false;
                                    }
                                }
                            }
                        }
                    }

                    // Once any bracket occurs in the range, this call only recurses; the adjoin
                    // search below runs only in a call whose range contains no bracket.
                    return;
                }
                else
                {
                    // Reached from recursive calls, where needAdjoinSearch is true. Items are
                    // searched in the masked text, and each item the range contains is wrapped in
                    // the bracket pair, with its range set one wider on each side; for example,
                    // Range(2,3) becomes Range(1,5).
                    if (needAdjoinSearch)
                    {
                        var solutionItems = solution.SolutionItems;
                        normalProcess.GetMatchedItemFromText(solutionItems, processedText, text);
                        if (solutionItems != null && solutionItems.Any() && brackcts != null && brackcts.Length == 2)
                        {
                            foreach (var item in solutionItems)
                            {
                                if (range.rangeRelation(item.Range) == RangeRelation.Contains)
                                {
                                    var newLocation = range.Location - 1;
                                    var newLength = range.Length + 2;
                                    item.Latex = brackcts[0] + item.Latex + brackcts[1];
                                    item.Range = new Range(newLocation, newLength);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns joined items into Associate objects. It removes duplicate LaTeX (keeping the
        /// first), widens ranges that cover special-character replacements, and skips LaTeX already
        /// present through ReadLatexInfoFromItem.
        /// </summary>
        public List<Associate> BuildAssociate(List<MatchItemBase> matchItems, string orignalText)
        {
            List<Associate> associates = new List<Associate>();

            if (matchItems.Count != 0)
            {
                List<MatchItemBase> resultTemp = matchItems.Distinct<MatchItemBase, string>(
                    (MatchItemBase item) =>
                {
                    return item.Latex;
                }
                ).ToList();

                if (resultTemp == null || resultTemp.Count == 0)
                {
                    return associates;
                }

                RangeRelation relation = RangeRelation.Not;

                //恢复被剥离出去的◇
                foreach (var item in resultTemp)
                {
                    // StandardItems come from the last special-character pass. Each one whose
                    // NewRange relates to the item as Smaller or Contains adds the difference
                    // between its original and new length; for example, an original span of 3
                    // replaced by 1 character adds 2.
                    var length = item.Range.Length;

                    foreach (var diamondItem in specialProcess.StandardItems)
                    {
                        relation = Range.GetRangeRelation(item.Range, diamondItem.NewRange);
                        if (relation == RangeRelation.Smaller || relation == RangeRelation.Contains)
                        {
                            item.SourceText = orignalText;
                            length += diamondItem.Range.Length - diamondItem.NewRange.Length;

                            item.Range = new Range(item.Range.Location, length);
                        }
                    }


                    ReadLatexInfoFromItem(item, associates);
                }
            }

            // Entries with null latex are logged and removed; enumerating a ToArray copy lets
            // Remove run inside the loop.
            foreach (var associate in associates.ToArray())
            {
                if (associate.latex == null)
                {
                    Logger.LogWarn("BuildAssociate结果可能有错误，返回的latex为null");
                    try
                    {
                        associates.Remove(associate);
                    }
                    catch (Exception)
                    {
                        //ignore
                    }
                }
            }

            return associates;
        }

        /// <summary>
        /// Joins each combination of items into one formula. Items touching the current end are
        /// appended, a gap made only of dots is kept in the LaTeX, and any other gap restarts the
        /// formula at the later item. Only formulas whose range ends at the end of the text are
        /// returned.
        /// </summary>
        public List<MatchItemBase> ItemAdjoin(List<MatchItemBase> preMatchItems, string text)
        {
            var textBackup = string.Copy(text);

            List<MatchItemBase> inputItems = new List<MatchItemBase>();

            if (preMatchItems != null)
            {
                // The items are cloned before joining, and any item whose LaTeX the text already
                // ends with is left out.
                preMatchItems.ForEach(item =>
                {
                    var value = item.Clone();
                    if (!text.EndsWith(value.Latex))
                    {
                        inputItems.Add(value);
                    }
                });
            }

            List<MatchItemBase> resultTemps = new List<MatchItemBase>();

            // GetMatchedItemFromText gets the filtered list and the text; the combinations below
            // are built from that list afterwards.
            normalProcess.GetMatchedItemFromText(inputItems, null, textBackup);

            var groups = CreateAssociateSolution(inputItems);
            foreach (var _sol in groups)
            {
                if (_sol.SolutionItems.Count != 0)
                {
                    var items = _sol.SolutionItems.ToList();

                    // The first item of each combination is cloned and then grown in place.
                    var item = items[0].Clone();

                    if (items.Count > 1)
                    {
                        for (int j = 1; j < items.Count; j++)
                        {
                            var preItemRangeEnd = item.Range.End;

                            // Example: in text a..b with items a at (0,1) and b at (3,1), the gap
                            // .. trims to empty, giving LaTeX a..b at (0,4). An item starting
                            // before the current end matches neither branch and is skipped.
                            if (preItemRangeEnd == items[j].Range.Location)
                            {
                                item.Latex += items[j].Latex;
                                item.Range = new Range(item.Range.Location, item.Range.Length + items[j].Range.Length);
                            }
                            else if (items[j].Range.Location >= preItemRangeEnd)
                            {
                                //判断空隙是否只含有.
                                string gap = textBackup.Substring(preItemRangeEnd, items[j].Range.Location - preItemRangeEnd);

                                //去掉两端的.
                                if (gap.Trim(new char[] { '.' }) == "")
                                {
                                    item.Latex = item.Latex + gap + items[j].Latex;
                                    item.Range = new Range(item.Range.Location, items[j].Range.End - item.Range.Location);
                                }
                                else
                                {
                                    //如果不符合，则定位到最后一项
                                    item.Latex = items[j].Latex;
                                    item.Range = items[j].Range;
                                }
                            }
                        }
                    }

                    // Only a formula reaching the end of the text counts as a completion; its
                    // solution is kept on DebugAttach.
                    if (item.Range.End == textBackup.Length)
                    {
                        item.DebugAttach = _sol;
                        resultTemps.Add(item);
                    }
                }
            }

            return resultTemps;
        }

        /// <summary>
        /// Adds an AssociateEx for the item unless an existing entry reports equal LaTeX; the score
        /// is other, or the item's own AssocScore when other is null. Returns whether an entry was
        /// added.
        /// </summary>
        private bool ReadLatexInfoFromItem(MatchItemBase item, List<Associate> associates, AssociateScore other = null)
        {
            foreach (var _asem in associates)
            {
                if (_asem.isEqualLatex(item.Latex))
                {
                    return false;
                }
            }


            if (other == null)
            {
                other = item.AssocScore;
            }

            AssociateEx associate = new AssociateEx(item, other);

            associates.Add(associate);
            return true;
        }

        /// <summary>
        /// Groups the items, orders the groups by their first item's start, and expands them into
        /// every combination. GetGroups returns null only for a null list, which gives no
        /// solutions.
        /// </summary>
        private List<AssociateSolution> CreateAssociateSolution(List<MatchItemBase> items)
        {
            //将MatchItemBase分组
            List<List<MatchItemBase>> groups = groupManage.GetGroups(items);

            if (groups != null)
            {
                groups = groups.OrderBy(group => group[0].Range.Location).ToList();
            }
            else
            {
                groups = new List<List<MatchItemBase>>();
            }

            //组合成可能性
            List<AssociateSolution> solutins = CombineGroups(groups);

            return solutins;
        }

        /// <summary>
        /// Builds the full cartesian product, one solution per choice of one item from each group;
        /// for example, group sizes 2 and 3 give 6 solutions.
        /// </summary>
        private List<AssociateSolution> CombineGroups(List<List<MatchItemBase>> groups)
        {
            List<AssociateSolution> tempSolutionItems = new List<AssociateSolution>();

            if (groups.Count == 0)
            {
                return tempSolutionItems;
            }

            // totalNum is the number of combinations; any empty group makes it zero, and then no
            // solution is built.
            int totalNum = 1;
            for (int i = 0; i < groups.Count; i++)
            {
                totalNum *= groups[i].Count;
            }

            int index = 0;

            for (int m = 0; m < totalNum; m++)
            {
                AssociateSolution item = new AssociateSolution();
                for (int j = 0; j < groups.Count; j++)
                {
                    // CombineNum(j) is the product of the sizes of groups 0 through j, so group
                    // j's index changes every totalNum / CombineNum(j) steps. For sizes [2,3] and
                    // m = 0..5, group 0 gives 0,0,0,1,1,1 and group 1 gives 0,1,2,0,1,2, so the
                    // first group varies slowest.
                    index = ((m * CombineNum(groups, j)) / totalNum) % groups[j].Count;
                    item.SolutionItems.Add(groups[j][index]);
                }
                tempSolutionItems.Add(item);
            }
            return tempSolutionItems;
        }

        /// <summary>
        /// Product of the item counts of groups 0 through n, inclusive.
        /// </summary>
        private int CombineNum(List<List<MatchItemBase>> groups, int n)
        {
            int num = 1;

            for (int i = 0; i < groups.Count; i++)
            {
                if (i > n)
                {
                    break;
                }
                num *= groups[i].Count;
            }

            return num;
        }
    }

    /// <summary>
    /// Compares values by a selected key with the default comparer for the key's type, which also
    /// supplies matching hash codes.
    /// </summary>
    public class DistinctEqualityComparer<T, V> : IEqualityComparer<T>
    {
        private Func<T, V> keySelector;

        public DistinctEqualityComparer(Func<T, V> keySelector) { this.keySelector = keySelector; }

        public bool Equals(T x, T y)
        {
            return EqualityComparer<V>.Default.Equals(keySelector(x), keySelector(y));
        }

        public int GetHashCode(T obj)
        {
            return EqualityComparer<V>.Default.GetHashCode(keySelector(obj));
        }
    }

    public static class DistinctExtensions
    {

        /// <summary>
        /// Distinct by key. Enumerable.Distinct yields the first element of each key in source
        /// order, which AssociaText and BuildAssociate rely on to keep earlier items.
        /// </summary>
        public static IEnumerable<T> Distinct<T, V>(this IEnumerable<T> source, Func<T, V> keySelector)
        {
            return source.Distinct(new DistinctEqualityComparer<T, V>(keySelector));
        }
    }
}
