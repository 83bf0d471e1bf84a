/*
 * Finds every occurrence of the library's keyword strings in an input text and keeps a reduced set
 * of hits ordered by position. Keywords are scanned in library order. A hit for the box keyword is
 * widened to the run of letters and digits just before it. Each hit then competes, through
 * RangeOverlapChoose, with the hits already kept that it intersects. An accepted hit removes every
 * kept hit it intersects. The input is kept in SrcText for later reads.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.LatexAssociation.Model;
using ELLEDEX.LatexAssociation.Order;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ELLEDEX.LatexAssociation.Process
{
    public class KeyWordProcess
    {
        /// <summary>
        /// Holds the text from the last ProcessKeyWord call, even when that text was null or empty.
        /// </summary>
        private string _SrcText = "";
        public string SrcText { get { return _SrcText; } }
        public KeyWordProcess()
        {
        }

        /// <summary>
        /// 匹配键值串
        /// </summary>
        /// <param name="srcText"></param>
        public List<KeyWordMatchItem> ProcessKeyWord(string srcText)
        {
            // The text is stored before the empty check, so SrcText always reflects the latest
            // call, even one that returns null.
            _SrcText = srcText;
            if (string.IsNullOrEmpty(_SrcText))
            {
                return null;
            }
            // Library order matters. When two hits have the same start and length, the hit kept
            // earlier wins.
            List<KeyWordItem> keyWords = AssociateLibrary.ShareInstance().KeyWordItems;

            List<KeyWordMatchItem> rtnMatchItems = new List<KeyWordMatchItem>();
            string copyStr = string.Copy(srcText);
            for (int i = 0; i < keyWords.Count; ++i)
            {
                KeyWordItem singleKeyItem = keyWords[i];
                // The keyword is escaped, so regex metacharacters inside a keyword are matched
                // literally.
                string patterString = Regex.Escape(singleKeyItem.KeyWordString);
                var regex = new Regex(patterString);
                MatchCollection matchs = regex.Matches(copyStr);
                // This is the start position for the box-prefix search. It moves past each widened
                // box, so the n-th box occurrence is paired with its own prefix instead of finding
                // the first one again.
                int boxStart = 0;
                foreach (Match m in matchs)
                {
                    Range range = new Range(m);
                    string keyString = singleKeyItem.KeyWordString;
                    KeyWordMatchItem matchItem = null;
                    if (keyString == AssociateManager.StructBox)
                    {
                        // The pattern matches a possibly empty run of ASCII letters, digits and
                        // characters in the U+0370–U+03FF block directly before the box keyword.
                        // Because the regex finds the leftmost match, the whole run is taken. For
                        // example, "x2" followed by the box yields one hit covering "x2" and the
                        // box.
                        string searchStr = "[A-Za-z0-9\\u0370-\\u03ff]*" + patterString;
                        Match findM = new Regex(searchStr).Match(copyStr, boxStart);
                        if (findM.Success)
                        {
                            boxStart = findM.Index + findM.Length;
                            range = new Range(findM);
                            // A new BoxType keyword item is built from the widened text, so this
                            // hit's keyword string includes the prefix.
                            matchItem = new KeyWordMatchItem(new KeyWordItem(new List<string>() { findM.Value, KeyWordType.BoxType.ToString() }), range, srcText);
                            if (rtnMatchItems.Count == 0)
                            {
                                rtnMatchItems.Add(matchItem);
                            }
                            else
                            {
                                List<KeyWordMatchItem> temp = new List<KeyWordMatchItem>();
                                temp.AddRange(rtnMatchItems);
                                bool isMatchOverlap = false;
                                foreach (KeyWordMatchItem item in temp)
                                {
                                    // The new hit is rejected as soon as it intersects a kept hit
                                    // and RangeOverlapChoose does not pick the new range.
                                    if (matchItem.Range.IntersectWithRange(item.Range))
                                    {
                                        Range overRange = RangeOverlapChoose(matchItem.Range, item.Range);
                                        if (!overRange.Equals(matchItem.Range))
                                        {
                                            isMatchOverlap = true;
                                            break;
                                        }
                                    }
                                }
                                if (!isMatchOverlap)
                                {
                                    // Once accepted, the new hit replaces every kept hit it
                                    // intersects.
                                    rtnMatchItems.RemoveAll(item => matchItem.Range.IntersectWithRange(item.Range));
                                    rtnMatchItems.Add(matchItem);
                                }
                            }
                           
                            // This skips the ordinary handling. If the widened search fails, the
                            // hit falls through and is kept as a plain keyword hit.
                            continue;
                        }                       
                    }
                    // An ordinary hit uses the keyword item itself and follows the same
                    // accept-or-reject rule as box hits.
                    matchItem = new KeyWordMatchItem(keyWords[i], range, srcText);
                    if (rtnMatchItems.Count == 0)
                    {
                        rtnMatchItems.Add(matchItem);
                    }
                    else
                    {
                        List<KeyWordMatchItem> temp = new List<KeyWordMatchItem>();
                        temp.AddRange(rtnMatchItems);
                        bool isMatchOverlap = false;
                        foreach (KeyWordMatchItem item in temp)
                        {
                            if (matchItem.Range.IntersectWithRange(item.Range))
                            {
                                Range overRange = RangeOverlapChoose(matchItem.Range, item.Range);
                                if (!overRange.Equals(matchItem.Range))
                                {
                                    isMatchOverlap = true;
                                    break;
                                }
                            }
                        }
                        if (!isMatchOverlap)
                        {
                            rtnMatchItems.RemoveAll(item => matchItem.Range.IntersectWithRange(item.Range));
                            rtnMatchItems.Add(matchItem);
                        }
                    }

                }
            }
            // Hits are sorted by start position because processing in keyword order leaves them
            // unordered.
            return rtnMatchItems.OrderBy(item=>item.Range.Location).ToList();
        }

        /// <summary>
        /// The earlier start wins. On a tie, the strictly longer range wins, otherwise the old one
        /// does. For example, new (3,4) against old (3,2) picks new, and new (5,1) against old
        /// (3,4) picks old.
        /// </summary>
        private Range RangeOverlapChoose(Range newRange, Range oldRange)
        {
            if (newRange.Location < oldRange.Location)
            {
                return newRange;
            }
            else if (newRange.Location > oldRange.Location)
            {
                return oldRange;
            }
            else
            {
                if (newRange.Length > oldRange.Length)
                {
                    return newRange;
                }
                return oldRange;
            }
        }

    }
}
