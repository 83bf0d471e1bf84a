/*
 * Picks which candidate formula should move to the front by comparing the other candidates with
 * the placeholders of the first one. Check uses the first Associate as the template and asks
 * FindPlaceholder for every "{⬚}" slot in its latex, along with the command text that opens that
 * slot. It then scans the remaining candidates twice. The first scan, IsPlaceholderMatchLocation,
 * wants simple content at the same slot position. The second, IsPlaceholderMatchContain, only
 * looks for the same command anywhere in the candidate. The first candidate to pass either scan
 * gives the returned index, and -1 means the order stays as it is.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.LatexAssociation.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ELLEDEX.LatexAssociation.Order
{
    /// <summary>
    /// 字母如何排序
    /// 第一个选项：占位符在变量或者数据的紧挨着的前面
    /// 第二个选项：占位符在左右的普通括号内包裹前的左方；匹配第一个选项，如果出现@{\frac{}},只支持@(C/{A+B})二次方比值一类的公式
    /// 第三个选项：占位符在根号的包含前面
    /// 下面两个条件二选一
    /// 第四个选项：占位符在_{+}里面,并且可变长度内的数据是可变数据或者随机数
    /// 第五个选项:约束\\frac{ac({300})}{\textcolor[RGB]{233,191,90}{bc3}}\textcolor[RGB]{233,191,90}{m}-\textcolor[RGB]{233,191,90}{mgsinθ}=\textcolor[RGB]{233,191,90}{ma}
    /// </summary>
    class AssociateLatters
    {
        /// <summary>
        /// Slot marker searched for in the template latex; its length of 3 is the Range length
        /// stored for each placeholder.
        /// </summary>
        private string latexPlaceHolder = @"{⬚}";
        /// <summary>
        /// Every placeholder's Right: the closing brace that both scans look for after a slot.
        /// </summary>
        private string latexPlaceHolderEnd = @"}";
        /// <summary>
        /// Backslash searched for backward from a slot, to find where the command before the slot
        /// starts.
        /// </summary>
        private char latexStartChar = '\\';
        /// <summary>
        /// A placeholder whose Left equals this gets the extra score-type checks in
        /// IsPlaceholderMatchLocation.
        /// </summary>
        private string latexFrac = @"\frac";


        /// <summary>
        /// 找出占位符
        /// </summary>
        protected List<AssociatePlaceHolder> FindPlaceholder(Associate associate)
        {
            // Walks the latex from left to right. For each slot, the backward search covers only
            // the text since the previous slot, so Left is the command that opens this slot, or
            // empty when no backslash lies in that window. Example with "\frac{⬚}{⬚}": the first
            // slot at 5 searches indices 5..0 and finds the backslash at 0, so Left is "\frac".
            // The second slot at 8 searches 8..5, finds none, and gets an empty Left.
            List<AssociatePlaceHolder> listPlaceholder = new List<AssociatePlaceHolder>();
            if (associate == null) return listPlaceholder;
            if (string.IsNullOrEmpty(associate.latex)) return listPlaceholder;
            int index = 0;
            int nextindex = 0;
            int length = associate.latex.Length;

            //用来跳过单次LaTeX内的重复成员
            int lastplaceholderindex = 0;
            int size = 0;
            int loc = 0;
            // Stops once no further slot is found; index moves one past each hit so the next
            // search starts after it.
            while (index <= length && nextindex > -1)
            {
                nextindex = associate.latex.IndexOf(this.latexPlaceHolder, index);
                if (nextindex == -1) break;
                loc = nextindex;
                size = loc - lastplaceholderindex;
                string strLeft = "";
                string strRight = latexPlaceHolderEnd;
                // With start loc and count size+1, LastIndexOf looks at positions loc down to
                // lastplaceholderindex.
                int nextLength = associate.latex.LastIndexOf(latexStartChar, loc, size + 1);
                if (nextLength != -1)
                {
                    strLeft = associate.latex.Substring(nextLength, loc - nextLength);
                }
                else
                {
                    strLeft = "";
                }
                // The range holds the slot start and the marker length.
                AssociatePlaceHolder placeholder = new AssociatePlaceHolder(strLeft, strRight, new Range(nextindex, latexPlaceHolder.Length));
                listPlaceholder.Add(placeholder);
                index = nextindex + 1;
                lastplaceholderindex = nextindex;
            }
            return listPlaceholder;
        }

        /// <summary>
        /// Adds up the lengths of all non-overlapping matches, so the sum equals subLatex.Length
        /// only when the pattern covers every character. Callers use that equality to mean "the
        /// whole string is made of allowed characters". An empty string gives 0, which equals its
        /// length. The regex is built anew on every call.
        /// </summary>
        protected int MatchLength(string subLatex, string targetRegStr)
        {
            int nMatch = 0;
            Regex regex = new Regex(targetRegStr);
            MatchCollection matches = regex.Matches(subLatex);
            if (matches.Count > 0)
            {
                foreach (Match item in matches)
                {
                    nMatch += item.Length;
                }
            }
            return nMatch;
        }

        /// <summary>
        /// Accepts only candidates whose From is "ASMatchItem". For each slot that lies inside the
        /// candidate's length, it finds the next closing brace after the slot position. It then
        /// requires the candidate's text before the slot to equal the slot's Left exactly, and
        /// reads the characters between the opening brace and that closing brace. A prefix mismatch
        /// on any slot ends the whole check with false.
        /// </summary>
        protected bool IsPlaceholderMatchLocation(Associate associate, List<AssociatePlaceHolder> listPlaceholder)
        {
            if (associate == null) return false;
            if (string.IsNullOrEmpty(associate.latex)) return false;
            if (associate.From != "ASMatchItem") return false;
            int index = 0;
            string mathLatex = "";
            int length = 0;
            foreach (var item in listPlaceholder)
            {
                if (item.HolderRange.Location < associate.latex.Length)
                {
                    index = associate.latex.IndexOf(item.Right, item.HolderRange.Location);
                    if (index != -1)
                    {
                        // Length of the content between the brace at the slot position and the
                        // closing brace found; empty content (length 0) is skipped. Example:
                        // candidate "\frac{mv}{qB}" with a slot at 5 finds "}" at 8, giving length
                        // 2, and reads "mv" from index 6.
                        length = index - item.HolderRange.Location - 1;
                        if (length >= 1)
                        {
                            if (associate.latex.Substring(0, item.HolderRange.Location) != item.Left) return false;
                            mathLatex = associate.latex.Substring(item.HolderRange.Location + 1, length);
                            //已组合部分有包框存在，不排序
                            if (mathLatex.Contains(AssociateManager.StructBox)) return true;
                            // Content made only of letters, digits, dots and Greek-block
                            // characters counts as a plain variable. It passes at once unless the
                            // slot's command is \frac, in which case the score type decides.
                            if (this.MatchLength(mathLatex, "[A-Za-z0-9.Ͱ-Ͽ]+") == mathLatex.Length)
                            {
                                if (item.Left == this.latexFrac)
                                {
                                    //还原答案步骤部分已选择以LaTeX为主的公式，不需要调用此排序，真实案例匹配，AB=\frac{mv_{θ}^{2}}{qB}
                                    if (associate.Score.LatexType != AssociateLatexType.LaTeXAssociation) return true; 
                                    //和Better类似单个LaTeX匹配
                                    if (associate.Score.IsOnlyMatchLatex((int)AssociateLatexType.Better)) return true;

                                }
                                else
                                {
                                    return true;
                                }
                            }
                            // A \frac slot also passes when the candidate is a unit association,
                            // whatever its content.
                            if (item.Left == this.latexFrac && associate.Score.LatexType == AssociateLatexType.LaTeXUnitAssociation)
                            {
                                return true;
                            }
                        }
                    }

                }
            }
            return false;
        }
        /// <summary>
        /// Looser pass. For each slot with a non-empty Left, it finds that command anywhere in the
        /// candidate and skips the one character after it, which the code treats as the opening
        /// brace. It then reads up to the next closing brace. The slot passes when that content is
        /// only letters, digits, "(" or "{", or when it holds the struct box. Slots with an empty
        /// Left are ignored, and no source filter is applied here. A candidate without latex fails.
        /// </summary>
        protected bool IsPlaceholderMatchContain(Associate associate, List<AssociatePlaceHolder> listPlaceholder)
        {
            if (string.IsNullOrEmpty(associate.latex)) return false;
            string mathLatex = "";
            int index = 0;
            int rightIndex = 0;
            foreach (var item in listPlaceholder)
            {
                if (!string.IsNullOrEmpty(item.Left))
                {
                    index = associate.latex.IndexOf(item.Left);
                    if (index != -1)
                    {
                        index += item.Left.Length;
                        rightIndex = associate.latex.IndexOf(item.Right, index);
                        if (rightIndex != -1)
                        {
                            index++;
                            mathLatex = associate.latex.Substring(index, rightIndex - index);
                            //已组合部分有包框存在，不排序
                            if (mathLatex.Contains(AssociateManager.StructBox)) return true;
                            if (this.MatchLength(mathLatex, "[A-Za-z0-9({]+") == mathLatex.Length)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the index (1 or more) of the candidate to bring to the front, or -1. The
        /// location pass covers every candidate before the contain pass starts, so a location hit
        /// further down the list wins over a contain hit near the top.
        /// </summary>
        public int Check(List<Associate> associates)
        {
            //这个AS排序没有实际意义。只有大于1个才需要排序
            if (associates == null) return -1;
            if (associates.Count < 2)
                return -1;
            // The first candidate is the template whose slots the others are compared against.
            Associate associate = associates[0];
            List<AssociatePlaceHolder> listPlaceholder = this.FindPlaceholder(associate);
            //没有占位符，
            if (!listPlaceholder.Any()) return -1;
            Associate asItem = null;
            //匹配位置
            for (int i = 1; i < associates.Count; i++)
            {
                asItem = associates[i];
                if (this.IsPlaceholderMatchLocation(asItem, listPlaceholder)) return i;
            }
            //onlyMatchLatex
            //{\color[RGB]{233,191,90}\left\lbrack {\left( {{4500} - {300}} \right) \times 8.8} \right\rbrack }\cancel{-} 
            //{300} \times 8.8 + 4500{\text{.0J}} * 8.8+4500
            for (int i = 1; i < associates.Count; i++)
            {
                asItem = associates[i];
                if (this.IsPlaceholderMatchContain(asItem, listPlaceholder)) return i;
            }

            return -1;
        }
    }
}
