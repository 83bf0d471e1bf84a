/*
 * Finds the first associate entry, after the leading one, whose keyword and LaTeX both end with a
 * suffix pair from TextLatexFirstData. Check returns that entry's index, or -1 when the list is
 * null, has fewer than two entries, or has no such entry.
 */
using ELLEDEX.Business.Model.Basic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELLEDEX.LatexAssociation.Order
{
    class AssociateFirst
    {
        /// <summary>
        /// Each pair is a keyword suffix and a LaTeX suffix, and one entry must match both halves
        /// of the same pair.
        /// </summary>
        protected Dictionary<string, string> TextLatexFirstData = new Dictionary<string, string>
        {
            {"xi", "x_{i}"},
        };

        //通过查表配置检测是否匹配
        protected bool isMatchFirst(Associate item){

            if (string.IsNullOrEmpty(item.keyword))
            {
                return false;
            }
            if (string.IsNullOrEmpty(item.latex))
            {
                return false;
            }
            foreach(var text in TextLatexFirstData)
            {
                if (item.keyword.EndsWith(text.Key) && item.latex.EndsWith(text.Value))
                {
                    return true;
                }
            }

            return false;
        }
        public int Check(List<Associate> associates)
        {
            if (associates == null)
            {
                return -1;
            }
            if (associates.Count < 2)
            {
                return -1;
            }
            Associate item = null;
            // The scan starts at 1, so entry 0 is never tested. For example, [a, b], where b's
            // keyword ends with "xi" and its LaTeX ends with "x_{i}", gives 1.
            for (int i = 1; i < associates.Count; ++i)
            {
                item = associates[i];
                if (isMatchFirst(item))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
