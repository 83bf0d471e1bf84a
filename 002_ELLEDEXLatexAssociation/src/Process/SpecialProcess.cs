/*
 * Rewrites an input text by replacing spelled-out names from the library's GreekAlphabet table,
 * then builds special match items over the rewritten text. ProcessSpecialWord runs WordStandard
 * first. WordStandard hides keyword hits behind indexed placeholders during the rewrite, records
 * each replaced span as a StandardItem pairing its old and new position, and recomputes keyword
 * ranges against the new text. KeyWordMatch and MultiLettersMatch then fill SpecialMatchItems from
 * that text. srcText is passed by reference and replaced with the rewritten text.
 */
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.LatexAssociation.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.LatexAssociation.FormulaMatch;
using ELLEDEX.Business.Model.Basic;
using System.Text.RegularExpressions;

namespace ELLEDEX.LatexAssociation.Process
{
    public class SpecialProcess
    {
        /// <summary>
        /// This list is replaced with a new one at the start of each ProcessSpecialWord call.
        /// </summary>
        public List<SpecialMatchItem> SpecialMatchItems { get; set; }
        /// <summary>
        /// This is set by each WordStandard call from the original and rewritten texts.
        /// </summary>
        public List<StandardItem> StandardItems { get; set; }
        public SpecialProcess()
        {
        }

        public void ProcessSpecialWord(List<KeyWordMatchItem> keyWordMatchItems, ref string srcText)
        {
            SpecialMatchItems = new List<SpecialMatchItem>();
            // The rewrite must run first, so both builders see the rewritten text and keyword
            // ranges that match it.
            List<KeyWordMatchItem> changeKeyMatchItem = WordStandard(keyWordMatchItems, ref srcText);
            
            {
                KeyWordMatch match = new KeyWordMatch();//优先处理数学字母
                if (changeKeyMatchItem.Count != 0)
                {
                    foreach (KeyWordMatchItem item in changeKeyMatchItem)
                    {
                        // Each keyword item is built on its own, with the full keyword list passed
                        // alongside.
                        match.Build(SpecialMatchItems, srcText, item, changeKeyMatchItem);
                    }
                }
            }

            {
                MultiLettersMatch match = new MultiLettersMatch();//高误报率，放专家集进行治理
                // This runs once over the whole rewritten text, after all keyword items.
                match.Build(SpecialMatchItems, srcText);
            }
           
            
        }

        /// <summary>
        /// Replaces, for each item index i, the first remaining occurrence of its keyword with a
        /// placeholder carrying i. Because the replacements are sequential, two items with the same
        /// keyword "ab" hide the first and second "ab" under placeholders 0 and 1.
        /// </summary>
        private static void ShieldKeyWord(List<KeyWordMatchItem> items, ref string source)
        {
            if (items != null && items.Count() != 0)
            {
                for (int keyIndex = 0; keyIndex < items.Count; keyIndex++)
                {
                    string replaceString = "$#{" + keyIndex.ToString() + "}";
                    string pattern = Regex.Escape(items[keyIndex].KeyItem.KeyWordString);
                    Regex regex = new Regex(pattern);
                    source = regex.Replace(source, replaceString, 1);
                }
            }
        }

        /// <summary>
        /// Puts each keyword string back wherever its indexed placeholder appears, using plain
        /// string replacement.
        /// </summary>
        private static void UnShieldKeyWord(List<KeyWordMatchItem> items, ref string source)
        {
            if (items != null && items.Count() != 0)
            {
                for (int keyIndex = 0; keyIndex < items.Count; keyIndex++)
                {
                    string replaceString = "$#{" + keyIndex.ToString() + "}";
                    string pattern = items[keyIndex].KeyItem.KeyWordString;
                    source = source.Replace(replaceString, pattern);
                }
            }
        }

        /// <summary>
        /// 处理字母机械替换(改变源串)
        /// </summary>
        /// <param name="keyWordMatchItems"></param>
        /// <param name="srcText"></param>
        /// <returns></returns>
        public List<KeyWordMatchItem> WordStandard(List<KeyWordMatchItem> keyWordMatchItems, ref string srcText)
        {
            string text = srcText;
            Dictionary<string, string> standartPairs = AssociateLibrary.ShareInstance().GreekAlphabet;
            
            ShieldKeyWord(keyWordMatchItems, ref text);

            Dictionary<string, string> standPairs = new Dictionary<string, string>();
            foreach (string key in standartPairs.Keys)
            {
                if (!string.IsNullOrEmpty(key))
                {
                    // Backslashes are trimmed from both ends of the key before searching.
                    string resKey = key.Trim(new char[]{'\\'});
                    if (!text.Contains(resKey)) continue;
                    // Keys without an ASCII letter are skipped, and only names longer than two
                    // characters are replaced.
                    if (!new Regex("[A-Za-z]").Match(resKey).Success)continue;
                    if (resKey.Length > 2)
                    {
                        //采用此方法替换，除了第一个字符串不变开始逐个计数替换，开发模式至少保持一次替换发生
                        string[] results = Regex.Split(text, resKey);
                        string destText = null;
                        for (int i = 0; i < results.Length - 1; i++)
                        {
                            destText = destText + results[i] + standartPairs[key];
                        }
                        destText += results[results.Length - 1];
                        text = destText;
                        // Add throws if two keys trim to the same name and both are applied.
                        standPairs.Add(resKey, standartPairs[key]);
                    }
                }

            }
            UnShieldKeyWord(keyWordMatchItems, ref text);
            // The items are built before srcText is overwritten, because they compare the original
            // text with the rewritten one.
            StandardItems = CreateStandItemPairs(standPairs, srcText, text);
            srcText = text;   
            List<KeyWordMatchItem> rtnMatchItems = new List<KeyWordMatchItem>();
            // Null input gives a new empty list, while an empty list is returned as is.
            if (keyWordMatchItems == null)
            {
                return rtnMatchItems;
            }
            if (keyWordMatchItems.Count == 0)
            {
                return keyWordMatchItems;
            }

            KeyWordMatchItem[] matchItems = new KeyWordMatchItem[keyWordMatchItems.Count()];
            keyWordMatchItems.CopyTo(matchItems);
            string copyStr = srcText;
            // Each item takes the first occurrence of its keyword in copyStr, which is then masked
            // with '#', so repeated keywords get successive occurrences. A keyword that is not
            // found gets Range(0,0), because a failed Match has Index 0 and Length 0.
            foreach (KeyWordMatchItem item in matchItems)
            {
                //重新生成range
                string pattern = Regex.Escape(item.KeyItem.KeyWordString);
                Match findMatch = Regex.Match(copyStr, pattern);
                item.Range = new Range(findMatch.Index, findMatch.Length);
                copyStr = item.StringReplace(copyStr, '#');
                item.SourceText = srcText;
            }
            rtnMatchItems = matchItems.ToList<KeyWordMatchItem>();
            return rtnMatchItems;
        }


        /// <summary>
        /// Pairs the occurrences of each name in the original text, with the key used unescaped as
        /// a pattern, against those of its escaped value in the changed text, index by index. A
        /// pair yields items only when both counts are equal. For example, two and two give two
        /// items, but two against three give none for that name.
        /// </summary>
        private List<StandardItem> CreateStandItemPairs(Dictionary<string, string> standPairs, string srcText, string changedText)
        {
            List<StandardItem> standItems = new List<StandardItem>();
            foreach (var item in standPairs)
            {
                MatchCollection srcMatch = Regex.Matches(srcText, item.Key);
                MatchCollection destMatch = Regex.Matches(changedText, Regex.Escape(item.Value));

                if (srcMatch.Count == destMatch.Count)
                {
                    
                    for (int index = 0; index < srcMatch.Count; index++)
                    {
                        var srcRange = new Range(srcMatch[index]);
                        var destRange = new Range(destMatch[index]);
                        StandardItem standardItem = new StandardItem(item.Value, destRange, item.Key, srcRange, srcText);
                        standItems.Add(standardItem);
                    }
                }
            }
            return standItems;
        }
    }
}
