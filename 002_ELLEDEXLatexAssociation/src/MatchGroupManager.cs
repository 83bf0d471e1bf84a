/*
 * Sorts match items into groups of related candidates. Each new item is compared with the head of
 * every existing group in turn and joins the first group whose head relates to it as Smaller,
 * Contains or Larger; otherwise it starts a new group. AssociateManager then picks one item from
 * each group to form each solution.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.LatexAssociation.Model;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELLEDEX.LatexAssociation
{
    public class MatchGroupManager
    {
        /// <summary>
        /// Inserts into a non-empty group, never before index 0. The item goes before the first
        /// later element whose relation to it is not Smaller, or else at the end; for example, a
        /// one-item group simply gets the item appended. An empty group is left unchanged.
        /// </summary>
        private void AddMatchItemBase(MatchItemBase item, List<MatchItemBase> grp)
        {
            int i = 0;
            while (i < grp.Count())
            {
                i++;
                if (grp.Count() <= i)
                {
                    grp.Add(item);
                    break;
                }
                else if (Range.GetRangeRelation(grp[i].Range, item.Range) != RangeRelation.Smaller)
                {
                    grp.Insert(i, item);
                    break;
                }
            }
        }

        /// <summary>
        /// A null list is logged and gives null; an empty list gives no groups.
        /// </summary>
        public List<List<MatchItemBase>> GetGroups(List<MatchItemBase> items)
        {
            if (items == null)
            {
                Logger.LogError("MatchGroupManage.GetGroups(items == null)");
                return null;
            }

            List<List<MatchItemBase>> groups = new List<List<MatchItemBase>>();

            int totalCount = items.Count();

            if (totalCount == 0)
            {
                return groups;
            }

            List<MatchItemBase> _g = new List<MatchItemBase>();
            _g.Add(items[0]);

            groups.Add(_g);

            if (totalCount == 1)
            {
                return groups;
            }

            for (int i = 1; i < totalCount; i++)
            {
                int j = 0;
                for (; j < groups.Count(); j++)
                {
                    List<MatchItemBase> group = groups[j];
                    var rel = Range.GetRangeRelation(group[0].Range, items[i].Range);
                    if (rel == RangeRelation.Smaller)
                    {
                        AddMatchItemBase(items[i], group);
                        break;
                    }
                    if (rel == RangeRelation.Contains)
                    {
                        // Contains places the item right after the head, while Larger makes it the
                        // new head at index 0.
                        group.Insert(1, items[i]);
                        break;
                    }
                    if (rel == RangeRelation.Larger)
                    {
                        group.Insert(0, items[i]);
                        break;
                    }
                }
                if (j == groups.Count())
                {
                    List<MatchItemBase> newGroup = new List<MatchItemBase>();
                    newGroup.Add(items[i]);
                    groups.Add(newGroup);
                }
            }

            // Keeps one group per head object, the first one in list order.
            List<List<MatchItemBase>> resultGroups = new List<List<MatchItemBase>>();
            resultGroups.Add(groups[0]);
            foreach (List<MatchItemBase> group in groups)
            {
                if (resultGroups.All(resultGroup => resultGroup[0] != group[0]))
                {
                    resultGroups.Add(group);
                }
            }
            return resultGroups;
        }
    }
}
