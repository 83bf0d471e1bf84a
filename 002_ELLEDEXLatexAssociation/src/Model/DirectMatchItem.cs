/*
 * DirectMatchItem pairs a LaTeX key with the words that map to it and a score. KeywordLatex
 * records one such hit in the text, with its own range and a score raised by an extra amount.
 */
using System;
using System.Collections.Generic;

using ELLEDEX.Business.Model.Basic;

namespace ELLEDEX.LatexAssociation.Model
{
    public class DirectMatchItem
    {
        public string Key { get; set; }
        public List<string> Values { get; set; }
        public int Score { get; set; }

        public DirectMatchItem(string key,List<string> values,int score)
        {
            this.Key = key;
            this.Values = values;
            this.Score = score;
        }

        /// <summary>
        /// Returns the index of the first value that String.CompareTo, a culture-sensitive
        /// comparison, rates equal to keyWord, or -1.
        /// </summary>
        public int Contains(string keyWord)
        {
            for (int i = 0; i < this.Values.Count; i++)
            {
                if (Values[i].CompareTo(keyWord) == 0) return i;
            }
            return -1;
        }

        public override string ToString()
        {
            return string.Format("DirectMatchItem(Key:{0},Score:{1})", Key,Score);
        }
    }

    public class KeywordLatex
    {
        public string Keyword { get; set; }

        public string Latex { get; set; }

        public Range KeyWordRange { get; set; }

        public int Score { get; set; }

        public KeywordLatex(DirectMatchItem item,string Keyword,Range range,int extScore)
        {
            this.Keyword = Keyword;
            this.Latex = string.Copy(item.Key);
            this.KeyWordRange = new Range(range.Location,range.Length);
            // Example: an item score of 5 with extScore 2 gives 7.
            this.Score = item.Score;
            this.Score += extScore;
        }
    }
}
