/*
 * Builds Associate candidates from match items or keyword hits, and offers two ways to order a
 * candidate list. The match-item constructor records the runtime type name in From, which the
 * placeholder ordering compares with "ASMatchItem". The keyword constructor tags its score as
 * Custom. DirectMatchOrderByDescending sorts by total score, while OrderByDescending ignores
 * scores and lets the shared AssociateOrderManager move one or two candidates to the front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Business.Model.Basic;

using ELLEDEX.Infrastructure.Log;

using ELLEDEX.LatexAssociation.Order;

namespace ELLEDEX.LatexAssociation.Model
{
    class AssociateEx:Associate
    {
        protected AssociateEx()
        {
        }

        public AssociateEx(MatchItemBase item,AssociateScore other)
        {
            // The keyword is the slice of SourceText that the item covers.
            string keyWord = item.SourceText.Substring(item.Range.Location,item.Range.Length);
            this.keyword = keyWord; //keyword 
            this.latex = item.Latex;
            this.TextRange = item.Range.Clone();
            this.From = item.GetType().Name;
            // An explicit score wins; otherwise the item's own score is copied. With neither,
            // Score stays as the base class leaves it.
            if (other != null)
            {
                this.Score = new AssociateScore(other);
            }
            else if(item.AssocScore != null)
            {
                this.Score = new AssociateScore(item.AssocScore);
            }
            if (item.DebugAttach != null)
            {
                this.DebugAttach += item.DebugAttach.ToString();
            }
            this.DebugAttach += "----------------------------\n";
        }

        public AssociateEx(KeywordLatex item,int index,string strLatex)
        {
            this.keyword = item.Keyword; //keyword 
            this.latex = strLatex;
            this.TextRange = item.KeyWordRange.Clone();
            // The keyword score goes into the third constructor argument; the first two are zero.
            var assocScore = new AssociateScore(0,0,item.Score);
            assocScore.LatexType = AssociateLatexType.Custom;
            this.Score = assocScore;
            this.From = item.GetType().Name;
            this.DebugAttach += base.DetailString(index);
        }

        /// <summary>
        /// 按照分数进行排序
        /// </summary>
        /// <param name="latexInfoList"></param>
        /// <returns></returns>
        public static List<Associate> DirectMatchOrderByDescending(List<Associate> latexInfoList)
        {
            if (latexInfoList == null)
                return null;
            if (latexInfoList.Count == 1)
                return latexInfoList;
            // Sorts into a new list. LINQ's OrderByDescending is stable, so equal sums keep their
            // previous order.
            latexInfoList = latexInfoList.OrderByDescending(item => item.Score.SumValue).ToList();
            return latexInfoList;
        }

        public static List<Associate> OrderByDescending(List<Associate> latexInfoList)
        {
            if (latexInfoList == null) return null;
            // Unlike the score sort, this reorders the given list in place through the manager.
            if (latexInfoList.Count == 1) return latexInfoList;
            latexInfoList = AssociateOrderManager.ShareInstance().OrderByDescending(latexInfoList);
            return latexInfoList;
        }

    }
}
