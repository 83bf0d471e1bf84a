/*
 * Defines the match results produced when text is matched to LaTeX, the configuration entries they
 * come from, and the solutions that group them. MatchItemBase and its subclasses carry a formula,
 * the source text and the Range of that text, and the virtual Clone deep-copies their nested
 * sub-matches. AssociateSolution holds one reading of the text as a list of match items.
 * updateRecommendValue must run before its Score is used, because compareSolution and
 * AssociateSolutionComparer rank solutions by RecommendValue, then MaxType, then SumValue from
 * that Score. The dump, DetailString and ToString members only write or format the current state.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.LatexAssociation.FormulaMatch;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ELLEDEX.LatexAssociation.Model
{
    public class MatchItemBase
    {
        /// <summary>
        /// Each item starts with its own all-zero AssociateScore instead of null, so scoring code
        /// can read it before a real score is set.
        /// </summary>
        public AssociateScore AssocScore { get; set; } = new AssociateScore(0, 0, 0);
        
        // 匹配的LaTex公式
        public string Latex { get; set; }
                
        // 匹配的文字
        public string SourceText { get; set; }
        
        // 匹配的文字在当前内容中的位置
        public Range Range { get; set; }
        
        // 子项的匹配项
        public List<MatchItemBase> SubMatchItems { get; set; }
        
        // debug用 - 解法
        public object DebugAttach { get; set; }
        
        /// <summary>
        /// Gives the child the parent's SourceText, then adds it unless that same instance is
        /// already present. MatchItemBase defines no Equals, so Contains compares references.
        /// SubMatchItems must already be a list, because nothing here creates it.
        /// </summary>
        public void AddSubMatchItem(MatchItemBase subMatchItem)
        {
            subMatchItem.SourceText = SourceText;
            if (!SubMatchItems.Contains(subMatchItem))
            {
                SubMatchItems.Add(subMatchItem);
            }
        }

        /// <summary>
        /// Builds a deep copy: the score and Range are cloned, and sub-items are cloned recursively
        /// through the virtual Clone so each keeps the type its own Clone returns. DebugAttach is
        /// shared by reference, and a null SubMatchItems stays null in the copy.
        /// </summary>
        public virtual MatchItemBase Clone()
        {
            MatchItemBase rtnItem = new MatchItemBase();

            rtnItem.SourceText = this.SourceText;
            rtnItem.Latex = this.Latex;
            rtnItem.AssocScore = this.AssocScore.Clone();
            rtnItem.Range = this.Range.Clone();
            rtnItem.DebugAttach = this.DebugAttach;
            
            if (this.SubMatchItems != null)
            {
                rtnItem.SubMatchItems = new List<MatchItemBase>();
                this.SubMatchItems.ForEach((item) =>
                {
                    MatchItemBase subItem = item.Clone();
                    rtnItem.SubMatchItems.Add(subItem);
                });
            }
            
            return rtnItem;
        }
        
        /// <summary>
        /// Writes the fields to the console, including the sub-item count only when the list
        /// exists. Overrides call this first and then append their own fields.
        /// </summary>
        public virtual void dump(string strTitle)
        {
            if (!string.IsNullOrEmpty(strTitle))
            {
                Console.WriteLine(strTitle);
            }
            Console.WriteLine(string.Format("\tLatex:{0}", Latex));
            Console.WriteLine(string.Format("\tSourceText:{0}", SourceText));
            Console.WriteLine(string.Format("\tRange:{0}", Range));
            Console.WriteLine(string.Format("\tAssocScore:{0}", AssocScore));
            
            if (this.SubMatchItems != null)
            {
                Console.WriteLine(string.Format("\tSubMatchItems:{0}", this.SubMatchItems.Count));
            }
        }

        public override string ToString()
        {
            return string.Format("MatchItemBase(Latex:{0},SourceText:{1},Range:{2})", Latex, SourceText, Range);
        }

        /// <summary>
        /// Returns the same fields as dump, one tab-indented field per line. The last line has no
        /// trailing newline, so overrides append with a leading one.
        /// </summary>
        public virtual string DetailString(string strTitle)
        {
            string rtnStr = "";
            
            if (!string.IsNullOrEmpty(strTitle))
            {
                rtnStr += strTitle;
                rtnStr += "\n";
            }
            rtnStr += string.Format("\tLatex: {0}\n", Latex);
            rtnStr += string.Format("\tSourceText: {0}\n", SourceText);
            rtnStr += string.Format("\tRange: {0}\n", Range);
            rtnStr += string.Format("\tAssocScore: {0}", AssocScore);
            
            if (this.SubMatchItems != null)
            {
                rtnStr += "\n";
                rtnStr += string.Format("\tSubMatchItems: {0}", this.SubMatchItems.Count);
            }
            
            return rtnStr;
        }
        
        /// <summary>
        /// 将指定字符串targetString中的“当前MatchItemBase匹配字符（从range指定的位置开始）”
        /// （保持字符长度不变的前提）替换成指定的：replaceChar
        /// </summary>
        public string StringReplace(string targetString, Char replaceChar)
        {
            // Empty input, a negative start, a zero or negative length, or a range running past
            // the end all return the input unchanged.
            if (string.IsNullOrEmpty(targetString))
            {
                return targetString;
            }

            if (this.Range.Location < 0 || this.Range.Length <= 0)
            {
                return targetString;
            }
            if (this.Range.Location + this.Range.Length > targetString.Length)
            {
                return targetString;
            }

            StringBuilder targetStr = new StringBuilder(targetString);
            StringBuilder replaceStr = new StringBuilder();
            // Example: target "角ABC=3" with Range(1,3) and replaceChar '#' gives "角###=3". The
            // replacement is as long as the range, so positions of other ranges in the same string
            // stay valid.
            string rangeStr = targetString.Substring(this.Range.Location, this.Range.Length);
            for (int i = 0; i < this.Range.Length; i++)
            {
                replaceStr.Append(replaceChar);
            }

            // StringBuilder.Replace with a start index and count only searches inside that span,
            // and rangeStr is exactly that span. So only this item's characters change, even if
            // the same text occurs elsewhere.
            string rtnString = targetStr.Replace(rangeStr, replaceStr.ToString(), this.Range.Location, this.Range.Length).ToString();
            
            return rtnString;
        }
        
        public static void dumpMatchItemBaseList(List<MatchItemBase> specialItems, string strTitle)
        {
            if (!string.IsNullOrEmpty(strTitle))
            {
                Console.WriteLine(string.Format("\n-----List<MatchItemBase> {0},Count:{1}-----", strTitle, specialItems.Count));
            }
            
            int index = 0;
            foreach (var item in specialItems)
            {
                // Titles read as the type name and position, e.g. "SpecialMatchItem - [2]".
                item.dump(string.Format("{1} - [{0}]", index, item.GetType().Name));
                index++;
            }
        }
        
        public static void dumpMatchItemBaseListList(List<List<MatchItemBase>> specialItems, string strTitle)
        {
            if (!string.IsNullOrEmpty(strTitle))
            {
                Console.WriteLine(string.Format("\n-----List<List<MatchItemBase>> {0},Count:{1}-----", strTitle, specialItems.Count));
            }
            
            int index0 = 0;
            int index1 = 0;
            foreach (var items in specialItems)
            {
                // The inner index restarts for every inner list, so titles read "[outer,inner]",
                // e.g. "[1,0]" for the first item of the second list.
                index1 = 0;
                foreach (var item in items)
                {
                    item.dump(string.Format("{2} - [{0},{1}]", index0, index1, item.GetType().Name));
                    index1++;
                }
                
                index0++;
            }
        }
    }

    /// <summary>
    /// Adds the matched text and links to a parent and associated items. Its SubMatchItems hides
    /// the base property with a list of NormalMatchItem, so base members such as AddSubMatchItem,
    /// Clone and dump use the base list, not this one. It does not override Clone, so cloning one
    /// returns a plain MatchItemBase.
    /// </summary>
    public class NormalMatchItem : MatchItemBase
    {
        // 匹配的文字
        public string MatchText { get; set; }

        // 父匹配
        public List<MatchItemBase> AssociateMatchItems { get; set; }

        // 父匹配
        public NormalMatchItem ParentMatchItem { get; set; }

        // 子项的匹配项
        public new List<NormalMatchItem> SubMatchItems { get; set; }
    }
    
    //**************************************************************

    // 特殊匹配项的配置项（从SpecialExpressionItem.plis文件中读取出来的每一个数据项）
    public class SpecialItem
    {
        public SpecialItem(string key, List<string> specialExpression)
        {
            this.Key = key;
            this.SpecialExpression = specialExpression;
        }

        // 对应实体书写原稿中的这个key值
        public string Key { get; set; }
        
        // 对应在Latex公式写法中的这个公式数组
        public List<string> SpecialExpression { get; set; }
    }
    
    // 特殊匹配的匹配项（比如“角A”、“三角形ABC”等情况）
    // 例如：原稿中是“三角形ABC”的各种组合后，匹配到上一步配置的"\\triangle ${0}"的格式的输出的结果
    public class SpecialMatchItem : MatchItemBase
    {
        public int ContextEnable { get; set; }

        /// <summary>
        /// Stores a copy of range, so later changes to the caller's Range do not move this item.
        /// </summary>
        public SpecialMatchItem(string latex, Range range, string sourceText)
        {
            this.Latex = latex;
            this.Range = range.Clone();
            this.SourceText = sourceText;
        }

        /// <summary>
        /// Rebuilds through the constructor, which clones the Range again, then copies the score
        /// and ContextEnable and deep-copies sub-items as the base Clone does. BackupItem and StandardItem inherit
        /// this, so their clones come back as SpecialMatchItem.
        /// </summary>
        public override MatchItemBase Clone()
        {
            SpecialMatchItem rtnItem = new SpecialMatchItem(this.Latex, this.Range, this.SourceText);
            rtnItem.AssocScore = this.AssocScore.Clone();
            rtnItem.DebugAttach = this.DebugAttach;
            rtnItem.ContextEnable = this.ContextEnable;

            if (this.SubMatchItems != null)
            {
                rtnItem.SubMatchItems = new List<MatchItemBase>();
                this.SubMatchItems.ForEach((item) =>
                {
                    MatchItemBase subItem = item.Clone();
                    rtnItem.SubMatchItems.Add(subItem);
                });
            }

            return rtnItem;
        }

        public override string ToString()
        {
            return string.Format("SpecialMatchItem(Latex:{0},SourceText:{1},Range:{2},ContextEnable:{3})", Latex, SourceText, Range, ContextEnable);
        }
        
        public override void dump(string strTitle)
        {
            base.dump(strTitle);
            Console.WriteLine(string.Format("\tContextEnable:{0}", ContextEnable));
        }

        public override string DetailString(string strTitle)
        {
            string rtnStr = base.DetailString(strTitle) + "\n";
            rtnStr += string.Format("\tContextEnable:{0}", ContextEnable);
            return rtnStr;
        }
        
        public static void dumpSpecialMatchItemList(List<SpecialMatchItem> specialItems, string strTitle)
        {
            if (!string.IsNullOrEmpty(strTitle))
            {
                Console.WriteLine(string.Format("\n-----List<SpecialMatchItem> {0},Count:{1}-----", strTitle, specialItems.Count));
            }
            
            int index = 0;
            foreach (var item in specialItems)
            {
                item.dump(string.Format("{1} - [{0}]", index, item.GetType().Name));
                index++;
            }
        }
    }

    // back，的匹配项
    public class BackupItem : SpecialMatchItem
    {
        // 对应转化的Latex公式
        public string BackupWord { get; set; }

        /// <summary>
        /// The base constructor stores a copy of range with a null Latex. Assigning Range again
        /// afterwards replaces that copy with the caller's own instance, so the two share it.
        /// </summary>
        public BackupItem(string backupWord, Range range, string sourceText) : base(null, range, sourceText)
        {
            this.BackupWord = backupWord;
            this.Range = range;
            this.SourceText = sourceText;
        }
        
        public override string ToString()
        {
            return string.Format("BackupItem(Latex:{0},SourceText:{1},Range:{2},BackupWord:{3})", Latex, SourceText, Range, BackupWord);
        }
    }
    
    public class StandardItem : SpecialMatchItem
    {
        // 对应的标准写法
        public string StandardWord { get; set; }
        
        // 旧的source word
        public string SrcWord { get; set; }
        
        // 新的range
        public Range NewRange { get; set; }

        /// <summary>
        /// Range holds oldRange and NewRange holds newRange, both as given. As in BackupItem, Range
        /// ends up as the caller's instance rather than the copy made by the base constructor.
        /// </summary>
        public StandardItem(string standardWord, Range newRange, string srcWord, Range oldRange, string sourceText) : base(null, oldRange, sourceText)
        {
            this.StandardWord = standardWord;
            this.NewRange = newRange;
            this.SrcWord = srcWord;
            this.Range = oldRange;
            this.SourceText = sourceText;
        }
        
        public override string ToString()
        {
            return string.Format("StandardItem(Latex:{0},SourceText:{1},Range:{2},StandardWord:{3},SrcWord:{4},NewRange:{5})", 
                Latex, SourceText, Range, StandardWord, SrcWord, NewRange);
        }
    }
    
    //**************************************************************

    // “三角函数”的配置项（从TrigonometryItemConfig.plis文件中读取出来的每一个数据项）
    public class TrigonometryItem
    {
        public TrigonometryItem(string key, string specialExpression)
        {
            this.Key = key;
            this.SpecialExpression = specialExpression;
        }

        // 对应实体书写原稿中的这个key值
        public string Key { get; set; }
        
        // 对应在Latex公式写法中的这个公式数组
        public string SpecialExpression { get; set; }
    }

    // “三角函数”的匹配项
    public class TrigonometryMatchItem : MatchItemBase
    {
        /// <summary>
        /// Unlike SpecialMatchItem, keeps the caller's Range instance instead of a copy.
        /// </summary>
        public TrigonometryMatchItem(string latex, Range range, string sourceText)
        {
            this.Latex = latex;
            this.Range = range;
            this.SourceText = sourceText;
        }
    }

    /// <summary>
    /// Score stays null until updateRecommendValue, directly or through the static scoring helpers,
    /// sets it. Clone and compareSolution both read it.
    /// </summary>
    public class AssociateSolution
    {
        // 该解法的总分数，这是一个关键指标，用于比较重复子串，保留分数最高的项。
        public AssociateScore Score;

        // 解法集合明细
        public List<MatchItemBase> SolutionItems { get; set; } = new List<MatchItemBase>();
        
        // 该解法是否为上下文的解法
        public bool IsContextSolution;

        /// <summary>
        /// 深拷贝（不仅拷贝字面意义上的赋值操作，而且会在数据模型上尽可能地拷贝所有关联数据）
        /// </summary>
        public AssociateSolution Clone()
        {
            // Deep-copies each item through its virtual Clone and drops null entries, so the copy
            // can hold fewer items than the original. Score is cloned and IsContextSolution kept.
            AssociateSolution rtnSolution = new AssociateSolution();

            List<MatchItemBase> solutionItems = new List<MatchItemBase>();
            foreach (MatchItemBase item in SolutionItems)
            {
                if (item == null)
                {
                    continue;
                }

                MatchItemBase subItem = item.Clone();
                solutionItems.Add(subItem);
            }

            rtnSolution.SolutionItems = solutionItems;
            rtnSolution.Score = this.Score.Clone();
            rtnSolution.IsContextSolution = this.IsContextSolution;
            
            return rtnSolution;
        }

        public override string ToString()
        {
            string rtnStr = string.Format("SolutionItems({0},SolutionItems:{1})", Score, SolutionItems.Count);
            rtnStr += "\n";
            int index = 0;
            foreach (var item in SolutionItems)
            {
                rtnStr += item.DetailString(string.Format("{1} - [{0}]", index, item.GetType().Name));
                rtnStr += "\n";
                index++;
            }
            return rtnStr;
        }
        
        public void dump(string strTitle)
        {
            if (!string.IsNullOrEmpty(strTitle))
            {
                Console.WriteLine(strTitle);
            }
            
            Console.WriteLine(string.Format("{0}", this));
        }
        
        public static void dumpAssociateSolutionList(List<AssociateSolution> nonContextSolutions, string strTitle)
        {
            if (!string.IsNullOrEmpty(strTitle))
            {
                Console.WriteLine(string.Format("\n-----List<AssociateSolution> {0},Count:{1}-----", strTitle, nonContextSolutions.Count));
            }
            
            int index = 0;
            foreach (var item in nonContextSolutions)
            {
                item.dump(string.Format("{1} - [{0}]", index, item.GetType().Name));
                index++;
            }
        }

        //************************解法的unit test相关辅助处理************************

        /// <summary>
        /// 根据解法的明细项数组，更新所有明细项（List<MatchItemBase>）的DebugAttach属性为解法自身
        /// </summary>
        public void MatchItemListAddSolution(List<MatchItemBase> resultItems)
        {
            // Each item's DebugAttach points back to this solution. Item Clone copies that
            // reference, so cloned items still point at the original solution.
            foreach (var item in resultItems)
            {
                item.DebugAttach = this;
            }
        }

        /// <summary>
        /// 根据解法自身的数组（List<MatchItemBase>）和整个解法的分值标准（AssociateScore），更新AssociateSolution.AssocScore属性
        /// </summary>
        public void updateRecommendValue()
        {
            var matchItems = this.SolutionItems;

            int recommendValue = 0;
            int maxType = 0;
            int sumValue = 0;
            List<MatchItemScore> MatchScores;

            // Recomputes from the current SolutionItems and replaces Score with a new object, so
            // call it again whenever the items change.
            this.GetRecommendValue(matchItems, out recommendValue, out maxType, out sumValue, out MatchScores);
            this.Score = new AssociateScore(recommendValue, maxType, sumValue);
            this.Score.MatchScores = MatchScores;
        }

        /// <summary>
        /// 推荐指数的计算
        /// 基本规则：连接匹配的次数越多（如果匹配的项不一致，就不能形成连接计数），推荐系数越大，
        /// 直接的例子：
        ///  “三角形ABC=正弦定理”，
        ///  第一个匹配NormalMatchItem出来的任一字符视为没有连接计数，推荐系数为0（2^0=1）；
        ///  第二个匹配SpecialMatchItem出来“三角形ABC”整体视为有计数；推荐系数为1（2^1=2）；
        ///  第三个匹配SpecialMatchItem出来“正弦定理”整体视为有计数；推荐系数为1（2^1=2）；
        ///  正弦定理（2）>三角形（2）>间隔字母（1）>数字或字母（0）
        ///  
        ///  也就是说，连接越多，说明整个Latex公示越符合数学公式的写法，而不是单个字母、数字等单个的匹配。
        ///  
        /// 推荐系数的确定在有冲突的条件下，优先选择maxType最大（MatchScore.GetMaxScore()）的解法；
        /// 如果maxType相同则按照以上推荐系数计算出的（sumValue）来优先选择，sumValue大的优先推荐；
        /// </summary>
        /// <param name="matchItems"></param>
        /// <param name="recommendValue"></param>
        /// <param name="maxType"></param>
        /// <param name="sumValue"></param>
        private void GetRecommendValue(List<MatchItemBase> matchItems, out int recommendValue, out int maxType, out int sumValue, 
            out List<MatchItemScore> MatchScores)
        {
            recommendValue = 0; //*** 最终推荐系数
            maxType = 0;
            sumValue = 0;
            MatchScores = new List<MatchItemScore>();

            // A null list is logged and leaves every output at zero, with an empty MatchScores.
            if (matchItems == null)
            {
                string msg = "参数错误 - AssociateSolution.GetRecommendValue(matchItems = null)";
                Console.WriteLine(msg);
                Logger.LogError(msg, null);
                return;
            }

            int maxValue = 0; //返回量, 如果相邻的指数相等，应该将连续的长度相加
            int preTempType = 0;
            int currTempType = 0;
            int sameTypeCount = 0; //统计连续一样的度数

            // 按匹配项分值从小到大排序后再处理
            List<MatchItemBase> matchItemsOrder = matchItems.OrderBy((item) => (item.AssocScore.MatchScore.GetScore())).ToList();

            preTempType = 0;
            currTempType = 0;
            sumValue = 0;
            int matchItemsCount = 0;
            maxValue = 0;
            // Walks the items in ascending score order, grouping equal neighbouring scores into
            // runs. Each run adds 2^sameTypeCount to the recommend value, where a lone item counts
            // 0 and a run of n ≥ 2 counts n. Example: scores 1,2,2 add 2^0 for the 1 and 2^2 for
            // the pair, giving recommendValue 5, maxType 2 and sumValue 5.
            for (int i = 0; i < matchItemsOrder.Count; i++)
            {
                int currValue = matchItemsOrder[i].AssocScore.MatchScore.GetScore();
                // MatchScores gets a copy of every item's score in sorted order, including zero
                // scores.
                MatchScores.Add(matchItemsOrder[i].AssocScore.MatchScore.Clone());

                currTempType = currValue;
                // An item scoring 0 joins no run and adds nothing to sumValue.
                if (currTempType != 0)
                {
                    if (preTempType != 0)
                    {
                        //目前类型不为零，与上一个不匹配
                        if (preTempType != currTempType)
                        {
                            // A change of score closes the previous run. It adds 2^sameTypeCount,
                            // and the run becomes the best one if it is longer, or equally long
                            // with a higher score.
                            matchItemsCount += (int)Math.Pow(2,sameTypeCount);
                            if (sameTypeCount > maxValue
                                || (sameTypeCount == maxValue && preTempType > maxType))
                            {
                                maxValue = sameTypeCount;
                                maxType = preTempType;
                            }
                            sameTypeCount = 0;
                        }
                        else if (preTempType == currTempType)
                        {
                            // The first repeat counts both items at once, so a run of n equal
                            // scores ends with sameTypeCount = n while a lone item stays at 0.
                            if (sameTypeCount == 0)
                            {
                                sameTypeCount += 2;
                            }
                            else
                            {
                                sameTypeCount++;
                            }
                        }
                    }

                    preTempType = currTempType;

                    // The last run is closed only here, and only when the last item scores
                    // non-zero. With all scores 0 every output stays 0.
                    if (i == matchItems.Count - 1)
                    {
                        matchItemsCount += (int)Math.Pow(2, sameTypeCount);
                        if (sameTypeCount > maxValue
                            || (sameTypeCount == maxValue && preTempType > maxType))
                        {
                            maxValue = sameTypeCount;
                            maxType = preTempType;
                        }
                    }

                    sumValue = sumValue + currTempType;
                }
            }
            recommendValue = matchItemsCount;
        }

        /// <summary>
        /// Three-way sign of v1 against v2: 1, 0 or -1.
        /// </summary>
        private int CompareValue(int v1, int v2)
        {
            if (v1 == v2)
            {
                return 0;
            }
            else if (v1 > v2)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        //********************************************************
        //*** 解法之间的比较（用于确定1-n的整体数据流顺序）***
        public int compareSolution(AssociateSolution theOther)
        {
            // Positive when this solution ranks higher: a larger RecommendValue wins, and MaxType
            // then SumValue break ties. Example: (5,2,5) against (5,3,3) gives -1 on MaxType. Both
            // solutions need a Score set.
            int rtn = CompareValue(this.Score.RecommendValue, theOther.Score.RecommendValue);
            if (rtn != 0)
            {
                return rtn;
            }

            rtn = CompareValue(this.Score.MaxType, theOther.Score.MaxType);
            if (rtn != 0)
            {
                return rtn;
            }

            rtn = CompareValue(this.Score.SumValue, theOther.Score.SumValue);
            return rtn;
        }

        /// <summary>
        /// 对MatchItemBase的分值进行计算，并返回计算后的数值
        /// （这样mathcitems（List<MatchItemBase>）中每一个matchitem（MatchItemBase）的AssocScore数据是被处理过后的）
        /// </summary>
        public static AssociateScore GetMatchItemBaseScore(MatchItemBase item)
        {
            // Scores one item by wrapping it in a temporary solution. A single item scoring 3
            // yields recommendValue 1, maxType 3 and sumValue 3.
            AssociateSolution solution = new AssociateSolution();

            solution.SolutionItems.Add(item);

            solution.updateRecommendValue();

            return solution.Score.Clone();
        }

        /// <summary>
        /// 对MatchItemBase的列表进行分值计算，并返回累积的分值
        /// （这样mathcitems（List<MatchItemBase>）中每一个matchitem（MatchItemBase）的AssocScore数据是被处理过后的）
        /// </summary>
        public static AssociateScore GetMatchItemBaseListScore(List<MatchItemBase> items)
        {
            // Same as GetMatchItemBaseScore but over a whole list, so equal scores among the items
            // form runs as in GetRecommendValue.
            AssociateSolution solution = new AssociateSolution();

            solution.SolutionItems.AddRange(items);

            solution.updateRecommendValue();

            return solution.Score.Clone();
        }
    }
    
    //*************************************************************
    
    /// <summary>
    /// 解法比较器：按推荐系数、最大类型、累计分值依次比较
    /// </summary>
    public class AssociateSolutionComparer: IComparer<AssociateSolution>
    {
        /// <summary>
        /// Delegates to compareSolution, so List.Sort with this comparer puts the lowest-ranked
        /// solution first and the best last.
        /// </summary>
        public int Compare(AssociateSolution x, AssociateSolution y)
        {
            return x.compareSolution(y);
        }
    }
}
