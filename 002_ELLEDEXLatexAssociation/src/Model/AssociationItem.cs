/*
 * Holds one association rule: a regular expression, its LaTeX templates, the slot numbers where
 * tokens go, a score, and the LaTeX types that rule it out. The constructor parses the slot
 * numbers and the comma-separated exclude list as unsigned 16-bit values. A non-numeric entry
 * therefore throws a FormatException, and a negative or too-large one throws an OverflowException.
 * The SupportLatexType overloads say whether a type, or a match item's score, is compatible.
 * SubMatchItemSupportLatexType applies the item check to direct children.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ELLEDEX.Infrastructure.Log;

namespace ELLEDEX.LatexAssociation.Model
{
    public class AssociationItem
    {
        public AssociationItem(string regularExpression,List<String> latexs,List<String> location,int score,string strExcludeType)
        {
            this.RegularExpression = regularExpression;
            this.Latexs = latexs;
            Location = new List<int>();
            for (int index = 0; index < location.Count; index++)
            {
                // Each stored value is in 0..65535.
                int value = Convert.ToUInt16(location[index]);
                Location.Add(value);
            }
            this.Score = score;
            if (!string.IsNullOrEmpty(strExcludeType))
            {
                // For example, "3,5" gives the exclusions 3 and 5.
                string[] strTypes = strExcludeType.Split(new char[] { ',' });
                if (strTypes.Length == 0)
                {
                    int value = Convert.ToUInt16(strExcludeType);
                    this.ExcludeType.Add(value);
                }
                for (int i = 0; i < strTypes.Length; i++)
                {
                    int value = Convert.ToUInt16(strTypes[i]);
                    this.ExcludeType.Add(value);
                }
            }
        }

        public string RegularExpression { get; set; }
        public List<String> Latexs { get; set; }

        /// <summary>
        /// Slot number for each token in order; CombineLatex counts slots from 0.
        /// </summary>
        public List<int> Location { get; set; }
        protected List<int> ExcludeType { get; set; } = new List<int>();
        /// <summary>
        /// Holds -1 until the constructor stores the given score.
        /// </summary>
        public int Score { get; set; } = -1;

        /// <summary>
        /// False only when nType is in the exclude list; an empty list accepts every type.
        /// </summary>
        public bool SupportLatexType(int nType)
        {
            for (int index = 0; index < this.ExcludeType.Count; index++)
            {
                if(ExcludeType[index]== nType) return false;
            }
            return true;
        }

        /// <summary>
        /// A null item or null score counts as supported. The item is rejected if its score reports
        /// any excluded type as matched.
        /// </summary>
        public bool SupportLatexType(MatchItemBase item)
        {
            var supportLatexType = true;
            if (item == null) return supportLatexType;
            if (item.AssocScore == null) return supportLatexType;
            for (int index = 0; index < this.ExcludeType.Count; index++)
            {
                if (item.AssocScore.HasMatchLatex(this.ExcludeType[index])) return false;
            }
            return supportLatexType;
        }

        /// <summary>
        /// Checks only one level of children; a child's own sub-matches are not visited. An item
        /// with no children is supported.
        /// </summary>
        public bool SubMatchItemSupportLatexType(MatchItemBase item)
        {
            var supportLatexType = true;
            if (item == null) return supportLatexType;
            if (item.SubMatchItems == null) return supportLatexType;
            if (!item.SubMatchItems.Any()) return supportLatexType;
            //子item也一样会出现错匹配的情况
            foreach (var subMatchItem in item.SubMatchItems)
            {
                if (!this.SupportLatexType(subMatchItem))
                {
                    return false;
                }
            }
            return supportLatexType;
        }

        public override string ToString()
        {
            return string.Format("AssociationItem(RegularExpression:\"{0}\",Latex:{1},Location:{2},Score:{3})",
                RegularExpression,Latexs.Count,Location.Count,Score);
        }
    }

}
