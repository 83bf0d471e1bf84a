/*
 * Builds vector-mode context items from the special-character matches: each item becomes a
 * ContextMatchItem, wrapped in \overrightarrow when its ContextEnable is above zero, with its
 * match score carried over. Outside vector mode it returns an empty list. Items with ContextEnable
 * 1 are removed from the caller's list at the end, which is why AssociateManager copies that list
 * first.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.LatexAssociation.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ELLEDEX.LatexAssociation.Process
{
    public class ContextProcess
    {
        public ContextProcess()
        {
        }

        public List<MatchItemBase> ProcessContext(List<SpecialMatchItem> specialMatchItems, string srcText, bool IsVector)
        {
            List<MatchItemBase> resultItems = new List<MatchItemBase>();
            if (IsVector == false)
            {
                return resultItems;
            }
            List<SpecialMatchItem> delArr = new List<SpecialMatchItem>();

            var temp = srcText;

            foreach (var item in specialMatchItems)
            {
                string latex;
                // ContextEnable 1 adds a context score of 256 and any higher value adds 128. Both
                // wrap the LaTeX, but only 1 also takes the item out of the input list.
                if (item.ContextEnable > 0)
                {
                    latex = "\\overrightarrow{" + item.Latex + "}";
                    if (item.ContextEnable == 1)
                    {
                        delArr.Add(item);
                    }
                }
                else
                {
                    latex = item.Latex;
                }
                var matchItem = new ContextMatchItem(latex, item.Range, srcText);
                if (item.ContextEnable > 0)
                {
                    if (item.ContextEnable == 1)
                    {
                        matchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.Context, 256);
                    }
                    else
                    {
                        matchItem.AssocScore.MatchScore.AddMatchLatex(MatchLatexType.Context, 128);
                    }
                }

                matchItem.AssocScore.MatchScore.AddMatchLatex(item.AssocScore.MatchScore);

                resultItems.Add(matchItem);

                //把匹配的截取
                StringBuilder builder = new StringBuilder(temp);
                // The item's span in temp is overwritten with the same number of '#' characters,
                // so later positions in temp stay aligned with srcText; for example, a span of
                // length 2 becomes ##.
                StringBuilder maskBuilder = new StringBuilder();

                for (int i = 0; i < item.Range.Length; i++)
                {
                    maskBuilder.Append("#");
                }

                String mask = maskBuilder.ToString();


                String matchedText = srcText.Substring(item.Range.Location, item.Range.Length);


                builder = builder.Replace(matchedText, mask, item.Range.Location, item.Range.Length);


                temp = builder.ToString();
            }

            // Removal waits until the loop is finished, because removing from specialMatchItems
            // inside its own foreach would throw.
            if (delArr.Any())
            {
                foreach (var item in delArr)
                {
                    specialMatchItems.Remove(item);
                }
            }

            return resultItems;
        }
    }
}
