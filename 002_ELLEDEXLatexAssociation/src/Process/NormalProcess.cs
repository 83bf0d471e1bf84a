/*
 * Turns an input text into LaTeX match items using the regular-expression entries of the
 * association library, with extra handling when the text holds a division marker.
 * GetMatchedItemFromText does the core work. It masks spans already matched, applies the first
 * library pattern that matches, folds earlier items contained in each new match into it as
 * sub-items, and recurses until a round finds nothing or the text is used up. FractionItemsMatch
 * builds on it. With a single marker it first widens items over leading digits, matches a copy
 * split at the marker, then rematches the whole text. In every case it then rematches the region
 * from the item ending at the marker to the end through GetMatchedItemInRange, which shifts item
 * ranges into a substring and back. Item lists are shared and changed in place.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.LatexAssociation.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ELLEDEX.LatexAssociation.Process
{
    public class NormalProcess
    {
        public NormalProcess()
        {
        }

        //分割线(除号) 匹配：$#{0}\f23C4$924V$
        public bool FractionItemsMatch(string text, AssociateSolution solution, List<KeyWordMatchItem> keyWords,out List<MatchItemBase> rtnItems)
        {
            // An empty list comes back with every false result, and with the true results that end
            // the single-marker branch early at the keyword check or the first trailing-slash
            // check.
            rtnItems = new List<MatchItemBase>();
            List<MatchItemBase> backupItems = null;
            if (solution == null)
            {
                return false;
            }
            // The solution's own list is used, so widening and matching below change the
            // solution's items in place.
            List<MatchItemBase> preMatchItems = solution.SolutionItems;
            string copyText = string.Copy(text);
            List<Match> fracMatches;
            // Matches are gathered pattern by pattern: all slashes first, then the other two
            // patterns. So fracMatches[0] is the first slash when one exists, not necessarily the
            // leftmost marker.
            int fracCount = FractionCount(copyText, out fracMatches);
            if (fracCount > 0)
            {
                // Only a text with exactly one marker gets the widening, the split pass and the
                // full pass. Texts with several markers go straight to the region rematch.
                if (fracCount == 1)//进实粘接处理
                {

                    //拓宽数字输入
                    TryToExpandRange(preMatchItems, text);

                    // The backup comes from a clone taken after widening and before any matching.
                    // It stays null if Clone returns null, which sends the region step to the
                    // rightmost-marker path.
                    backupItems = solution.Clone()?.SolutionItems;
                    string matchFrac = null;

                    if (fracMatches.Any())
                    {
                        matchFrac = fracMatches[0].Value;
                    }
                    if (!string.IsNullOrEmpty(matchFrac))
                    {
                        // The marker span is overwritten with '#', which acts as a break, so no
                        // library pattern can match across the marker in this pass.
                        copyText = copyText.StringReplace('#', new Range(fracMatches[0]));

                        //判断首字符是否为正负符号
                        if (System.Text.RegularExpressions.Regex.Match(copyText, "^[\\+\\-\\u00b1\\u2213]").Success)
                        {
                            // A leading sign character is swapped for '#' by removing one
                            // character and inserting one, so later positions do not move.
                            copyText = copyText.Remove(0, 1).Insert(0, "#");
                        }
                        //判断打断符号是否为=
                        if (copyText.Contains("="))
                        {
                            // Every '=' becomes '#', so matches in this pass cannot run across an
                            // equation sign either.
                            copyText = copyText.Replace("=", "#");
                        }


                        {//进行输入匹配
                            // This first pass matches the masked copy while items keep text as
                            // their source.
                            GetMatchedItemFromText(preMatchItems, copyText, text);
                            
                            //判断打断符号前是否存在键值串
                            if (keyWords != null && keyWords.Any())
                            {
                                // If a non-box keyword ends exactly where the first marker starts
                                // (Location + Length == index), processing stops with true and no
                                // items. For example, a keyword at 0 with length 3 and a marker at
                                // 3 stops here.
                                int index = fracMatches[0].Index;
                                foreach (KeyWordMatchItem item in keyWords)
                                {
                                    if (item.KeyItem.Type != KeyWordType.BoxType)
                                    {
                                        int itemIndex = item.Range.Location;
                                        int itemLength = item.Range.Length;
                                        if (itemIndex + itemLength == index)
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                            
                        }

                        //判断粘接model类型是否为KeyWord
                        if (text.EndsWith("/"))
                        {
                            // For each item, its LaTeX is cut to the part after \overrightarrow
                            // and its braces are dropped. For example, "\overrightarrow{ab}"
                            // becomes "ab". If the input without trailing slashes does not end
                            // with that value, but the item reaches its end (MaxRange equals the
                            // trimmed length), the method returns true with no items.
                            MatchItemBase[] srcItems = preMatchItems.ToArray();
                            foreach (var item in srcItems)
                            {
                                if (!string.IsNullOrEmpty(item.Latex))
                                {
                                    string checkValue = item.Latex;
                                    string overRightArrowString = "\\overrightarrow";
                                    if (checkValue.Contains(overRightArrowString))
                                    {
                                        int overRightArrowIndex = checkValue.IndexOf(overRightArrowString);
                                        overRightArrowIndex += overRightArrowString.Length;
                                        checkValue = checkValue.Substring(overRightArrowIndex);
                                    }
                                    checkValue = checkValue.Replace("{", "").Replace("}", "");
                                    string inputValue = text.TrimEnd('/');
                                    if (!inputValue.EndsWith(checkValue))
                                    {
                                        if (item.Range.MaxRange() == inputValue.Length)
                                            return true;
                                    }
                                }
                            }
                        }


                        {//进行输入匹配
                            // The second pass runs over the unmasked text. Items from the first
                            // pass are masked inside, so this pass continues from them and can now
                            // build matches that span the marker.
                            GetMatchedItemFromText(preMatchItems, null, text);
                            foreach (MatchItemBase item in preMatchItems)
                            {
                                // Each item gets its own clone of the solution score, marked
                                // Total. A null score leaves item scores as they were.
                                if (solution.Score != null)
                                {
                                    //赋值使用时需要克隆，否则需要每次显式初始化对象并赋值
                                    item.AssocScore = solution.Score.Clone();
                                    item.AssocScore.LatexType = AssociateLatexType.AssociateLatexType_Total;
                                }
                            }
                            rtnItems.AddRange(preMatchItems);
                        }
                    }

                }


                //粘接只有两层，以左右标签来划分，采取优先逐步粘接向左粘接的方式
                List<MatchItemBase> findItems = new List<MatchItemBase>();
                // This is the start of the region to rematch. It stays 0 when no item ends exactly
                // at the marker, so the whole text is then rematched.
                int newIndex = 0;
                if (fracMatches.Any())
                {
                    if (backupItems != null)
                    {
                        // With a backup, the region is anchored at fracMatches[0].Index and built
                        // from the items cloned before the two passes.
                        int fracLoc = fracMatches[0].Index;
                        GetFracRangeItems(backupItems, fracLoc, out findItems, out newIndex);
                    }
                    else
                    {
                        //分割符前出现范围可能包含分割符后出现的匹配项
                        int fracLoc = 0;
                        // Without a backup, the largest marker index is used, that is, the
                        // rightmost marker.
                        fracMatches.ForEach(item =>
                        {
                            if (item != null)
                            {
                                if (item.Index > fracLoc)
                                {
                                    fracLoc = item.Index;
                                }
                            }
                        });
                        GetFracRangeItems(preMatchItems, fracLoc, out findItems, out newIndex);
                    }
                }
                // The second argument is the text length. ChangeMatchRange subtracts Location from
                // it to get a substring length, so the region runs from newIndex to the end of
                // text. For example, newIndex 4 and length 9 give Substring(4, 5).
                Range adjoinRange = new Range(newIndex, text.Length);
                //条件：粘接范围存在匹配项切不是根据占位符进行匹配截取
                if (text.EndsWith("/"))
                {
                    // This check compares raw LaTeX, without the \overrightarrow cut, and requires
                    // the item's End to equal text.Length - 1 before returning true early.
                    foreach (var item in findItems)
                    {
                        if (!string.IsNullOrEmpty(item.Latex))
                        {
                            string checkValue = item.Latex;
                            string inputValue = text.TrimEnd('/');
                            if (!inputValue.EndsWith(checkValue))
                            {
                                if (item.Range.End == text.Length - 1)
                                    return true;
                            }
                        }
                    }
                }
                // Only the region items and whatever is newly found inside the region come back
                // here.
                List<MatchItemBase> results = GetMatchedItemInRange(findItems, text, adjoinRange);
                foreach (MatchItemBase item in results)
                {
                    if (solution.Score != null)
                    {
                        item.AssocScore = solution.Score.Clone();
                        // Region results are marked Child and then placed ahead of any Total items
                        // from the full pass.
                        item.AssocScore.LatexType = AssociateLatexType.AssociateLatexType_Child;
                    }
                }
                if (rtnItems.Any())
                {
                    rtnItems.InsertRange(0, results);
                }
                else
                {
                    rtnItems.AddRange(results);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Widens each item leftward over the ASCII digits just before it, prepending each digit to
        /// its LaTeX and growing its Range by one. It returns whether anything grew. For example,
        /// in text "12x", an item "x" at (2,1) becomes "2x" at (1,2) and then "12x" at (0,3). Null
        /// entries and items with zero or negative length are skipped.
        /// </summary>
        public bool TryToExpandRange(List<MatchItemBase> preMatchItems, string text)
        {
            bool isExpand = false;
            if (preMatchItems != null)
            {
                if (preMatchItems.Any())
                {
                    int count = preMatchItems.Count;
                    for (int index = 0; index < count; index++)
                    {
                        if (preMatchItems[index] == null) continue;
                        MatchItemBase item = preMatchItems[index];
                        int itemLocation = item.Range.Location;
                        if (item.Range.Length <= 0) continue;
                        while (itemLocation > 0)
                        {
                            itemLocation--;
                            if (index > 0)
                            {
                                // Widening stops before reaching into the previous entry in list
                                // order, that is, when that entry's End is greater than the
                                // current position.
                                if(preMatchItems[index - 1] != null && preMatchItems[index - 1].Range.End > itemLocation)
                                {
                                    break;
                                }
                            }
                            var beforeText = text[itemLocation];
                            // Any character outside '0'..'9', including a letter or a space, ends
                            // the walk.
                            if (beforeText > '9' || beforeText < '0')
                            {
                                break;
                            }
                            item.Latex = beforeText + item.Latex;
                            item.Range = new Range(item.Range.Location - 1, item.Range.Length + 1);
                            isExpand = true;
                        }
                    }
                }
            }
            return isExpand;
        }

        /// <summary>
        /// Adds up the match scores of items whose range lies inside partRange or intersects it. A
        /// null or empty list gives 0.
        /// </summary>
        private int updateFracSumValue(AssociateSolution solution, Range partRange)
        {
            int sumScore = 0;
            List<MatchItemBase> solutionItems = solution.SolutionItems;
            if (solutionItems != null)
            {
                if (solutionItems.Any())
                {
                    foreach (var item in solutionItems)
                    {
                        if (partRange.rangeRelation(item.Range) == RangeRelation.Range1ContainRange2 ||
                            partRange.rangeRelation(item.Range) == RangeRelation.Range2HasIntersectionWithRange1)
                        {
                            sumScore += item.AssocScore.MatchScore.GetScore();
                        }

                    }
                }
            }
            return sumScore;
        }

        
        /// <summary>
        /// Counts occurrences of the slash and of the two other division patterns, where the third
        /// pattern's trailing '?' makes its last character optional. Each Match is collected in
        /// pattern order. Null or empty content gives 0 and an empty list.
        /// </summary>
        private int FractionCount(string content, out List<Match> foundMatches)
        {
            int fracCount = 0;
            foundMatches = new List<Match>();
            string[] regexStrings = new string[] { @"[/]", "分之", "除以?" };
            if (!string.IsNullOrEmpty(content))
            {
                foreach (string findString in regexStrings)
                {
                    MatchCollection matches = Regex.Matches(content, findString);
                    if (matches.Count > 0)
                    {
                        fracCount += matches.Count;
                        foreach (var item in matches)
                        {
                            if (item is Match)
                            {
                                foundMatches.Add((Match)item);
                            }
                        }
                    }
                }
            }
            return fracCount;
        }

        //验证横线分割情况
        private void GetFracRangeItems(List<MatchItemBase> preMatchItems, int fracLoc, out List<MatchItemBase> fracRangeItems, out int newIndex)
        {
            // Collects the items whose End is at or after fracLoc. newIndex becomes the Location
            // of the last such item whose End equals fracLoc, otherwise it is 0. For example, with
            // fracLoc 5, an item at Location 2 with End 5 sets newIndex to 2.
            fracRangeItems = new List<MatchItemBase>();
            newIndex = 0;
            if (preMatchItems != null)
            {
                if (preMatchItems.Any())
                {
                    foreach (MatchItemBase item in preMatchItems)
                    {
                        if (item != null)
                        {
                            int itemIndex = item.Range.Location;
                            int itemRangeMax = item.Range.End;
                            if (itemRangeMax >= fracLoc)
                            {
                                fracRangeItems.Add(item);
                                if (itemRangeMax == fracLoc)
                                {
                                    newIndex = itemIndex;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 对特定范围内的文本进行匹配
        /// </summary>
        /// <param name="srcText">源文本</param>
        /// <param name="range">范围</param>
        /// <returns></returns>
        public List<MatchItemBase> GetMatchedItemInRange(List<MatchItemBase> preMatchItems, string srcText, Range range)
        {
            // Matches only the region's substring. The list passed in is narrowed in place to the
            // items touching the region, their ranges are shifted to substring positions, matching
            // adds new items to the same list, and all ranges are then shifted back. The returned
            // list holds those same item objects.
            List<MatchItemBase> rtnItems = new List<MatchItemBase>();
            string copyStr = string.Copy(srcText);
            ChangeMatchRange(ref preMatchItems, ref copyStr, range);
            GetMatchedItemFromText(preMatchItems, null, copyStr);
            RecoverMatchRange(ref preMatchItems, srcText, range);
            rtnItems.AddRange(preMatchItems);

            return rtnItems;
        }


        /// <summary>
        /// 从文本中取得所有匹配项
        /// </summary>
        /// <param name="searchText">要搜索的文本，为nil时，表示继续匹配</param>
        /// <param name="srcText">原文本</param>
        public void GetMatchedItemFromText(List<MatchItemBase> preMatchItems, string searchText, string srcText)
        {
            // A null searchText means matching starts over the whole source text.
            if (searchText == null)
            {
                searchText = string.Copy(srcText);
            }
            //标记空格已经被匹配
            if (preMatchItems != null)
            {
                // Spans of items already matched are overwritten with 'V' so patterns skip them. A
                // null list is replaced by a local one, so a caller only sees results through a
                // list it passes in.
                foreach (MatchItemBase item in preMatchItems)
                {
                    searchText = item.StringReplace(searchText, 'V');
                }
            }
            else
            {
                preMatchItems = new List<MatchItemBase>();
            }

            bool isMatch = true;//设定结束点 如果存在剩余字符串未匹配完成的情况，防止无线循环, 采用开始前判断设定点
            List<AssociationItem> singleItems = AssociateLibrary.ShareInstance().AssociationItems;
            // Patterns are tried in library order. Only the first pattern that matches anything is
            // applied in a round.
            for (int i = 0; i < singleItems.Count; ++i)
            {
                AssociationItem single = singleItems[i];
                string regexString = single.RegularExpression;

                //优先消化匹配：向量a，向量b 现象： 然后需要检查两个相邻粘接的字符串
                bool hasContain = false;
                // When any existing item's LaTeX already holds overrightarrow, this one specific
                // pattern is skipped for the round.
                if (regexString.Equals(@"向量[a-z0-9A-Z\']+"))
                {
                    foreach (var item in preMatchItems.ToArray())
                    {
                        if (!string.IsNullOrEmpty(item.Latex) && item.Latex.Contains("overrightarrow"))
                        {
                            hasContain = true;
                            break;
                        }
                    }
                }
                if (hasContain)
                {
                    continue;
                }

                Regex regObj = new Regex(regexString);
                // Matches are computed once against the text as masked at this point. The masking
                // done inside the loop does not change this collection.
                MatchCollection matches = regObj.Matches(searchText);//取得标签匹配项
                if (matches.Count > 0)
                {
                    //还需找下是否存在其他匹配
                    isMatch = false;
                }
                bool isStop = false;
                foreach (Match m in matches)
                {
                    Range matchRange = new Range(m);
                    // The item text is cut from the masked copy, so it may include 'V' where
                    // earlier items sit.
                    ASMatchItem item = new ASMatchItem(searchText.Substring(m.Index,m.Length), matchRange, srcText, regexString);
                    item.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.MatchLatexType_RegularExpressionMatch, single.Score);
                    item.AssociationItem = single;
                    if (preMatchItems.Count > 0)
                    {
                        //删除已经匹配的串
                        foreach (MatchItemBase matchedItem in preMatchItems.ToList())
                        {
                            // Earlier items that lie fully inside the new match become its
                            // sub-items and leave the top-level list.
                            if (item.Range.rangeRelation(matchedItem.Range) == RangeRelation.Range1ContainRange2)
                            {
                                item.AddSubMatchItem(matchedItem);
                                preMatchItems.Remove(matchedItem);
                            }
                        }
                    }
                    if (item.SubMatchItems != null)
                    {
                        if (item.SubMatchItems.Count > 1)
                        {
                            // Sub-items are sorted by position so they read left to right.
                            item.SubMatchItems = item.SubMatchItems.OrderBy(item1 => item1.Range.Location).ToList();
                        }
                    }
                    //去掉标签前面和后面字符
                    string associateWord = AdjoinHelper.PickupAssociateWord(regexString);
                    item.ConvertToLatex(associateWord, true);
                    if(item.SubLatexs != null)
                    {
                        // Each alternative LaTeX becomes its own clone added to the list. In that
                        // case the original item itself is never added.
                        foreach (string  str in item.SubLatexs)
                        {
                            ASMatchItem sub = item.Clone() as ASMatchItem;
                            sub.Latex = str;
                            sub.SubLatexs = null;
                            AddMatchItem(preMatchItems, sub, single);
                        }
                        item.SubLatexs = null;
                    }
                    else
                    {
                        AddMatchItem(preMatchItems, item, single);
                    }
                    // The new item's span is masked. When only 'V' and whitespace remain, isMatch
                    // is set to true and recursion stops.
                    searchText = item.StringReplace(searchText, 'V');
                    if (searchText.Trim('V').Trim() == "")
                    {
                        isMatch = true;
                    }
                    isStop = true;
                }
                // After the first pattern that matched, the round ends. The recursive call starts
                // the next round from the first pattern again.
                if (isStop)
                {
                    break;
                }
            }
            if (!isMatch)
            {
                // Recursion runs again only if this round matched something and the text is not
                // yet used up. A round with no match leaves isMatch true and ends the chain.
                GetMatchedItemFromText(preMatchItems, searchText, srcText);
            }
        }

        /// <summary>
        /// 条件判断是否为支持的latex类型
        /// </summary>
        /// <param name="preMatchItems"></param>
        /// <param name="matchItem"></param>
        /// <param name="associationItem"></param>
        protected void AddMatchItem(List<MatchItemBase> preMatchItems, ASMatchItem matchItem, AssociationItem associationItem)
        {
            // An item is kept only when the association item accepts its LaTeX type. Otherwise it
            // is written to the console and dropped.
            if (associationItem.SubMatchItemSupportLatexType(matchItem))
            {
                preMatchItems.Add(matchItem);
            }
            else
            {
                Console.WriteLine("{0} - 不支持\n{1}", associationItem, matchItem.DetailString(null));
            }
            
        }

        /// <summary>
        /// Cuts copyText to the region and shifts the items that lie in it or intersect it to
        /// substring positions. For example, an item at 6 with region start 4 moves to 2. All other
        /// items are removed from the caller's list. A zero length or a negative start leaves
        /// everything as is. An exception is logged, leaving the text and the list as they were at
        /// the throw.
        /// </summary>
        private void ChangeMatchRange(ref List<MatchItemBase> matchItems, ref string copyText, Range adjoinRange)
        {
            try
            {
                if (adjoinRange.Length != 0 && adjoinRange.Location >= 0)
                {
                    copyText = copyText.Substring(adjoinRange.Location, adjoinRange.Length - adjoinRange.Location);
                    RangeRelation relation = RangeRelation.NoIntersection;
                    if (matchItems != null)
                    {
                        if (matchItems.Any())
                        {
                            MatchItemBase[] srcItems = matchItems.ToArray();
                            foreach (MatchItemBase item in srcItems)
                            {
                                relation = adjoinRange.rangeRelation(item.Range);
                                if (relation == RangeRelation.Range1ContainRange2 ||
                                    relation == RangeRelation.Range2HasIntersectionWithRange1)
                                {
                                    item.Range = new Range(item.Range.Location - adjoinRange.Location, item.Range.Length);
                                }
                                else
                                {
                                    matchItems.Remove(item);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException("字符串粘接时，Range超出范围！", e);
            }
            
        }

        /// <summary>
        /// Reverses ChangeMatchRange under the same guard. Every item, including ones found in the
        /// substring, moves back by the region start and gets the full text as its source.
        /// </summary>
        private void RecoverMatchRange(ref List<MatchItemBase> matchItems, string srcText, Range adjoinRange)
        {
            if (adjoinRange.Length != 0 && adjoinRange.Location >= 0)
            {
                if (matchItems != null)
                {
                    if (matchItems.Any())
                    {
                        foreach (MatchItemBase item in matchItems)
                        {
                            item.SourceText = srcText;
                            item.Range = new Range(item.Range.Location + adjoinRange.Location, item.Range.Length);
                        }
                    }
                }
            }
        }
    }
}
