/*
 * Turns a regular-expression match over the source text into LaTeX by filling the slots of the
 * matched AssociationItem's templates. ConvertToLatex splits MatchText into variable-like tokens.
 * Each token either stands for itself or is rebuilt from the LaTeX of nested sub-matches inside
 * it, joined by the raw source text between them. The token strings go to ParseLatexWithoutVector,
 * which passes each template to CombineLatex to place one string per slot number from
 * AssociationItem.Location. Sub-matches must share this item's SourceText, which AddSubMatchItem
 * sets, because every offset indexes that text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Infrastructure.Log;
using System.Text.RegularExpressions;

using ELLEDEX.Business.Model.Basic;

namespace ELLEDEX.LatexAssociation.Model
{
    public class ASMatchItem : MatchItemBase
    {
        public string RegularExpression { get; set; } = "";

        /// <summary>
        /// Matched text; its offsets are treated as starting at Range.Location in SourceText.
        /// </summary>
        public string MatchText { get; set; }
        /// <summary>
        /// (latex)substring
        /// </summary>
        public List<String> SubLatexs { get; set; }

        /// <summary>
        /// Source of the templates (Latexs) and slot numbers (Location) that ConvertToLatex fills;
        /// Clone shares it rather than copying it.
        /// </summary>
        public AssociationItem AssociationItem { get; set; }

        /// <summary>
        /// 搜索结果汇总
        /// </summary>
        public ASMatchItem(string matchText,Range range,string sourceText,string regularExpression)
        {
            this.MatchText = matchText;
            this.SourceText = sourceText;
            this.Range = range.Clone();
            // Starts with an empty sub-match list that AddSubMatchItem fills.
            this.SubMatchItems = new List<MatchItemBase>();
            this.RegularExpression = regularExpression;
        }

        public override string DetailString(string strTitle)
        {
            string str = base.DetailString(strTitle) + "\n";
            str += string.Format("\tRegularExpression: {0}",RegularExpression) + "\n";
            str += string.Format("\tSubMatchItems: {0}",SubMatchItems.Count);
            return str;
        }

        public override void dump(string strTitle)
        {
            base.dump(strTitle);
            Console.WriteLine(string.Format("\tRegularExpression: {0}",RegularExpression));
            Console.WriteLine(string.Format("\tSubMatchItems: {0}",SubMatchItems.Count));
        }

        /// <summary>
        /// The copy starts with an empty SubMatchItems list, because the constructor creates a new
        /// one and no children are copied over. SubLatexs gets its own list, while AssociationItem
        /// is shared.
        /// </summary>
        public override MatchItemBase Clone()
        {
            ASMatchItem item = new ASMatchItem(MatchText,Range,SourceText,RegularExpression);
            item.Latex = this.Latex;
            item.SubLatexs = this.SubLatexs?.ToList();
            item.DebugAttach = this.DebugAttach;
            item.AssociationItem = this.AssociationItem;
            item.AssocScore = this.AssocScore.Clone();
            return item;
        }

        /// <summary>
        /// latex匹配,
        /// latex（latex语法）、html代码化
        /// \(ax^{2}+bx+c=0\)、a x <sup>2</sup> + b x + c = 0[{a,x,^{2},+,b,x,+,c,=,0}]
        /// \(x^{2}+ax+b=0\)、x <sup>2</sup> + a x + b = 0
        /// 匹配失败则取第一个latex
        /// 根据输入数据进行转化为latex后处理
        /// </summary>
        /// <param name="needProtectedWord">需要保护不参与匹配的词</param>
        /// <param name="isVector">是否向量</param>
        public void ConvertToLatex(string needProtectedWord, bool isVector)
        {
            // Any failure below is logged and swallowed, leaving Latex and SubLatexs as they were,
            // since both are assigned only at the end.
            try
            {
                List<String> subLatexs = new List<String>();
                string strMatchText = this.MatchText;
                //这个不用/p{L}/<中文>，否则，中文乘以中文有问题，乘被匹配了
                //中文unicode取值范围：[\u4e00-\u9fa5]
                string test_variable_value = "[a-z0-9A-Z零一二三四五六七八九().!']+";
                //`('默认字符串中的')[, : {;.!?]'是非闭合字符, 而`(')'默认是闭合字符
                if (strMatchText.Contains("!="))
                {
                    // When the text contains "!=", '!' is dropped from the character class so that
                    // the operator splits tokens instead of joining its neighbours.
                    test_variable_value = "[a-z0-9A-Z零一二三四五六七八九().']+";
                }
                if (!string.IsNullOrEmpty(needProtectedWord) && strMatchText.Contains(needProtectedWord))
                {
                    int needProtectedWordLength = needProtectedWord.Length;
                    // Masks the protected word with the same number of '$' characters. '$' is
                    // outside the token class, so the word cannot join a token, and offsets into
                    // MatchText stay aligned with SourceText.
                    string newConvertWord = new string('$',needProtectedWordLength);
                    strMatchText = strMatchText.Replace(needProtectedWord,newConvertWord);
                }
                List<string> strSourceList = new List<string>();
                int nOffsetSub = 0;
                RangeRelation relation = RangeRelation.Smaller;
                // Each match is one token; its index plus Range.Location gives its position in
                // SourceText.
                Regex variableRegex = new Regex(test_variable_value);
                foreach (Match m in variableRegex.Matches(strMatchText))
                {
                    string strSource = strMatchText.Substring(m.Index,m.Length);
                    //获取变量识别中的中文数字转化为阿拉伯数字
                    foreach (var item in Regex.Matches(strSource,"[零一二三四五六七八九]"))
                    {
                        var chineseNum = item.ToString();
                        var arabNum = TranslateChineseNum2ArabNum(chineseNum);
                        if (!string.IsNullOrEmpty(arabNum))
                        {
                            // Numerals are replaced only in strSource, which is used as the
                            // token's latex when no sub-match is left; the sub-match path reads
                            // SourceText instead.
                            strSource = strSource.Replace(chineseNum,arabNum);
                        }
                    }
                    strSourceList.Add(strSource);
                    string strLatex = null;
                    Range tempRange = new Range(m.Index + this.Range.Location,m.Length);

                    //匹配到了变量，并且有子匹配集合，将原变量切块
                    if (SubMatchItems?.Count > 0 && SubMatchItems.Count > nOffsetSub)
                    {
                        //只用来装一个SubLatex
                        MatchItemBase subItem = new MatchItemBase();
                        // nOffsetSub is a cursor into SubMatchItems, which are walked in list
                        // order. A sub-match that starts exactly at the token is taken as the
                        // start, and the cursor moves past it.
                        if (SubMatchItems[nOffsetSub].Range.Location == tempRange.Location)
                        {
                            //此时绝对吻合
                            subItem.Latex = SubMatchItems[nOffsetSub].Latex;
                            subItem.Range = SubMatchItems[nOffsetSub].Range;
                            nOffsetSub++;
                        }
                        else
                        {
                            relation = Range.GetRangeRelation(tempRange,SubMatchItems[nOffsetSub].Range);
                            //当前item包含子item，或者相交关系
                            if (relation == RangeRelation.Contain || relation == RangeRelation.LeftIntersect)
                            {
                                // Otherwise, when the relation is Contain or LeftIntersect, the
                                // text from the token start up to the sub-match start becomes the
                                // prefix. The cursor does not move, so the loop below appends that
                                // same sub-match.
                                int strLength = SubMatchItems[nOffsetSub].Range.Location - (m.Index + this.Range.Location);
                                string subString = this.SourceText.Substring(m.Index + this.Range.Location,strLength);
                                subItem.Latex += subString;
                                subItem.Range = new Range(this.Range.Location + m.Index,strLength);
                            }
                            else
                            {
                                //当前item和子Item无交集
                                string subString = this.SourceText.Substring(tempRange.Location,tempRange.Length);
                                // No overlap: the whole token text from SourceText is used.
                                subItem.Latex += subString;
                                subItem.Range = tempRange;
                            }
                        }


                        //到此subitem和tempRange的关系有三种可能
                        //1.tempRange包含subitem
                        //2.subitem在左交集
                        //3.tempRange在左交集
                        int i = nOffsetSub;
                        // Appends each following sub-match reported as contained in the token,
                        // bridging gaps with source text. The first one that is not contained
                        // stops the loop and becomes the cursor for the next token; when all are
                        // used, the cursor moves past the last one. Example:
                        // SourceText "2a+b" at offset 0 with a sub-match at (1,1). Token "2a" gets
                        // the prefix "2" with range (0,1). If the relation is Contain, the
                        // sub-match starts where the prefix ends, so its LaTeX is appended and the
                        // range becomes (0,2).
                        for (; i < SubMatchItems.Count; i++)
                        {
                            relation = Range.GetRangeRelation(tempRange, SubMatchItems[i].Range);
                            if (relation == RangeRelation.Contain) 
                            {
                                if (subItem.Range.End == SubMatchItems[i].Range.Location) 
                                {
                                    //刚好连上
                                    subItem.Latex += SubMatchItems[i].Latex;
                                    subItem.Range = new Range(subItem.Range.Location,subItem.Range.Length + SubMatchItems[i].Range.Length);
                                }
                                else
                                {
                                    //可能存在子item末尾到父item末尾的剩余
                                    int nLeft = SubMatchItems[i].Range.Location - subItem.Range.End;
                                    if (nLeft > 0)
                                    {
                                        string subString = this.SourceText.Substring(subItem.Range.End,nLeft);
                                        subItem.Latex += subString;
                                        subItem.Latex += SubMatchItems[i].Latex;
                                        // The new length is the gap plus the old length plus the
                                        // sub-match length, measured from the unchanged start.
                                        nLeft += subItem.Range.Length + SubMatchItems[i].Range.Length;
                                        subItem.Range = new Range(subItem.Range.Location,nLeft);
                                    }
                                }
                            }
                            else
                            {
                                //可能此时i+1的item包含subitem
                                nOffsetSub = i;
                                break;
                            }
                        }
                        nOffsetSub = i;
                        // If the assembled range still differs from the token, the rest of the
                        // token's length is copied from SourceText after the assembled end. A tail
                        // that runs past the end of SourceText is logged instead.
                        if ((subItem.Range.Location - this.Range.Location != m.Index) || subItem.Range.Length != m.Length)
                        {
                            //有遗留的数据
                            int nLeft2 = subItem.Range.End;
                            int nLength2 = m.Length - subItem.Range.Length;
                            if (!string.IsNullOrEmpty(this.SourceText) && this.SourceText.Length >= nLeft2 + nLength2)
                            {
                                string subString = this.SourceText.Substring(nLeft2,nLength2);
                                subItem.Latex += subString;
                            }
                            else
                            {
                                Logger.LogError(string.Format("ASMatchItem.ConvertToLatex({0},{1}),公式超出范围啦!", needProtectedWord,isVector), null);
                            }
                        }
                        strLatex = subItem.Latex;
                        if (!string.IsNullOrEmpty(strLatex))
                        {
                            subLatexs.Add(strLatex);
                        }
                    }
                    else
                    {
                        //子item已经处理完毕，剩余部分作为单变量放置到最后一个
                        strLatex = strSource;
                        // Once every sub-match has been used, the remaining tokens stand for
                        // themselves.
                        subLatexs.Add(strLatex);
                    }

                }

                List<String> resultLatex = new List<string>();
                // With no tokens at all, it falls back to the template's first LaTeX as is and
                // logs a warning.
                if (subLatexs.Count == 0)
                {
                    var latexs = this.AssociationItem.Latexs;
                    if (latexs.Any())
                    {
                        string strResultLatex = latexs[0];
                        if (!string.IsNullOrEmpty(strResultLatex))
                        {
                            resultLatex.Add(strResultLatex);
                        }
                    }
                    Logger.LogWarn(string.Format("ASMatchItem.ConvertToLatex({0},{1}),matchedStringsList error！", needProtectedWord, isVector));
                }
                else
                {
                    // Tokens fill the template slots in order.
                    resultLatex = ParseLatexWithoutVector(this.AssociationItem.Latexs,subLatexs,this.AssociationItem.Location,false);
                }
                // A single result becomes Latex. Any other count, including none, goes to
                // SubLatexs, and Latex stays as it was.
                if (resultLatex.Count == 1)
                {
                    this.Latex = resultLatex[0];
                }
                else
                {
                    this.SubLatexs = resultLatex;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(string.Format("ASMatchItem.ConvertToLatex({0},{1})", needProtectedWord,isVector), ex);
            }
        }



        /// <summary>
        /// 匹配字符合并
        /// </summary>
        /// <param name="combineLatexs">待合并的latex模板</param>
        /// <param name="combinedReplaceStringList">替换占位符的字符串</param>
        /// <param name="latexLocation">占位符位置</param>
        /// <param name="isTrigonometric">是否三角函数</param>
        /// <returns>合并后的latex</returns>
        private List<string> ParseLatexWithoutVector(List<string> combineLatexs, List<string> combinedReplaceStringList, List<int> latexLocation, bool isTrigonometric)
        {
            // Pads the fill list with replaceChar strings when there are more slot positions than
            // fill strings, so every slot gets a value; this adds to the caller's list. More fill
            // strings than slots gives an empty result.
            List<string> results = new List<string>();
            if (combinedReplaceStringList.Count < latexLocation.Count)
            {
                int i = latexLocation.Count - combinedReplaceStringList.Count;
                for (int j = 0; j < i; j++)
                {
                    string replaceStr = replaceChar.ToString();
                    combinedReplaceStringList.Add(replaceStr);
                }
            }
            else if (combinedReplaceStringList.Count > latexLocation.Count)
            {
                return results;
            }
            if (combineLatexs != null && combineLatexs.Any())
            {
                foreach (var subLatex in combineLatexs)
                {
                    if (string.IsNullOrEmpty(subLatex)) continue;
                    List<String> tempLatexs = new List<String>();

                    // Templates with "{" or "[" are split on spaces into pieces. The others
                    // are wrapped as an empty left piece, the template and an empty right
                    // piece, so a fill can go before it (slot 0) or after it (slot 1).
                    if (subLatex.Contains("{") || subLatex.Contains("["))
                    {
                        tempLatexs = subLatex.Split(new string[] { " " }, StringSplitOptions.None).ToList();
                        CombineLatex(tempLatexs, combinedReplaceStringList, latexLocation, ref results);
                        continue;
                    }
                    //加入未经latex语法矫正的latex中不含{、[的
                    tempLatexs.Add("");//左
                    tempLatexs.Add(subLatex);//当前
                    tempLatexs.Add("");//右
                    CombineLatex(tempLatexs, combinedReplaceStringList, latexLocation, ref results, true);
                }
            }
            return results;
        }

        private void CombineLatex(List<String> subLatexs, List<string> combinedReplaceStringList, List<int> latexLocation, ref List<string> results, bool deleteBracket = false)
        {
            // Slots are counted over a snapshot of the pieces, so a piece that was already filled
            // still counts by its original text. An empty piece, or one ending in "{" or "[", is a
            // slot. Fill i goes to slot number latexLocation[i]: it replaces an empty piece or is
            // appended to a brace piece. A location past the last slot drops that fill. The pieces
            // are then joined without spaces. Example: "\frac{ }{ }" splits into "\frac{", "}{"
            // and "}"; with fills "a" and "b" at locations 0 and 1, the result is "\frac{a}{b}".
            if (subLatexs.Count > 0)
            {
                string[] splitStrings = new string[subLatexs.Count];
                subLatexs.CopyTo(splitStrings, 0);
                if (combinedReplaceStringList != null && combinedReplaceStringList.Any())
                {
                    for (int i = 0; i < combinedReplaceStringList.Count; i++)
                    {
                        int indexs = latexLocation[i];
                        int count = 0;
                        for (int j = 0; j < splitStrings.Length; j++)
                        {
                            if (splitStrings[j] == "")
                            {
                                if (indexs == count)
                                {
                                    subLatexs[j] = combinedReplaceStringList[i];
                                    break;
                                }
                                count++;
                            }
                            else if (splitStrings[j].EndsWith("{") || splitStrings[j].EndsWith("["))
                            {
                                if (indexs == count)
                                {
                                    subLatexs[j] = splitStrings[j] + combinedReplaceStringList[i];//替换原占位符
                                    break;
                                }
                                count++;
                            }
                        }
                    }
                }
            }
            string strResult = "";
            foreach (var item in subLatexs)
            {
                strResult += item;
            }
            // A join that yields an empty string adds nothing.
            if (!string.IsNullOrEmpty(strResult))
            {
                results.Add(strResult);
            }
        }

        /// <summary>
        /// Maps one Chinese numeral character to its digit; any other input comes back unchanged.
        /// </summary>
        private string TranslateChineseNum2ArabNum(string chineseNum)
        {
            switch (chineseNum)
            {
                case "一":
                    chineseNum = "1";
                    break;
                case "二":
                    chineseNum = "2";
                    break;
                case "三":
                    chineseNum = "3";
                    break;
                case "四":
                    chineseNum = "4";
                    break;
                case "五":
                    chineseNum = "5";
                    break;
                case "六":
                    chineseNum = "6";
                    break;
                case "七":
                    chineseNum = "7";
                    break;
                case "八":
                    chineseNum = "8";
                    break;
                case "九":
                    chineseNum = "9";
                    break;
                case "零":
                    chineseNum = "0";
                    break;
            }
            return chineseNum;
        }

        /// <summary>
        /// Gives the child this item's SourceText so its Range indexes the same text that
        /// ConvertToLatex reads. Adding is skipped when List.Contains already finds an equal item.
        /// </summary>
        public void AddSubMatchItem(ASMatchItem subMatchItem)
        {
            subMatchItem.SourceText = this.SourceText;
            if (!this.SubMatchItems.Contains(subMatchItem))
            {
                this.SubMatchItems.Add(subMatchItem);
            }
        }

        public override string ToString()
        {
            return string.Format("SourceText:{0},MatchText:{1},{2}", SourceText, MatchText, Range);
        }
        /// <summary>
        /// replaceChar, built from this number, is the filler for template slots that get no token.
        /// </summary>
        static int replaceInt = 11034;
        static char replaceChar = (char)replaceInt;
    }
}
