/*
 * Reads keyword rows of the form [keyword, type name] into KeyWordItem, and wraps each hit in the
 * text as a KeyWordMatchItem with its range. The type name must match a KeyWordType member other
 * than None exactly, including case. A bad name is logged and leaves Type at the enum's default
 * value. The dump helpers print items to the console, each titled with its index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Infrastructure.Log;
using RangeY = ELLEDEX.Business.Model.Basic.Range;

namespace ELLEDEX.LatexAssociation.Model
{
    public class KeyWordItem
    {
        public KeyWordItem(List<String> keyWordList)
        {
            // A null row leaves KeyWordString null and Type at its default; a row with fewer than
            // two entries throws when indexed.
            if (keyWordList == null)
                return;
            string strKeyWord = keyWordList[0].Trim();
            this.KeyWordString = strKeyWord;
            string strWordType = keyWordList[1].Trim();
            bool result = this.CheckType(strWordType);
            if (result)
            {
                // CheckType has already run, so Parse only sees a known name.
                this.Type = (KeyWordType)Enum.Parse(typeof(KeyWordType), strWordType);
            }
            else
            {
                Logger.LogError("KeyWord Plist exist wrong item，please check!", null);
            }
        }

        public string KeyWordString { get; set; }
        public KeyWordType Type { get; set; }

        protected bool CheckType(string targetType)
        {
            foreach (KeyWordType item in Enum.GetValues(typeof(KeyWordType)))
            {
                string strItem = Enum.GetName(typeof(KeyWordType),item);
                // None is skipped, so a row that names it is rejected.
                if (strItem == KeyWordType.None.ToString()) continue;
                if (strItem == targetType) return true;
            }
            return false;
        }

        public override string ToString()
        {
            return string.Format("[{0},{1}]", this.KeyWordString,Type);
        }
    }

    public class KeyWordMatchItem:MatchItemBase
    {
        public KeyWordItem KeyItem { get; set; }
        /// <summary>
        /// Null when no KeyItem is attached.
        /// </summary>
        public string KeyWord
        {
            get
            {
                if (KeyItem != null)
                {
                    return KeyItem.KeyWordString;
                }
                return null;
            }
        }
        /// <summary>
        /// 一些字符特定匹配,如物理符号是单个字母时候，物理符号匹配直接加入关键字匹配库，并带上权重
        /// </summary>
        /// <param name="keyWordItem">\\theta</param>
        /// <param name="range">值所在位置</param>
        /// <param name="sourceText">源文本</param>
        public KeyWordMatchItem(KeyWordItem keyWordItem,RangeY range,string sourceText)
        {
            this.KeyItem = keyWordItem;
            this.Range = range;
            this.SourceText = sourceText;
        }

        public override void dump(string strTitle)
        {
            if (!string.IsNullOrEmpty(strTitle))
            {
                Console.WriteLine(strTitle);
            }
            Console.WriteLine(string.Format("\tKeyItem:{0}", KeyItem));
            // The title was already printed here, so the base dump gets null.
            base.dump(null);
        }

        public static void dumpKeyWordMatchItemList(List<KeyWordMatchItem> listData, string strTitle)
        {
            if (!string.IsNullOrEmpty(strTitle))
            {
                // The header appears only when a title is given.
                Console.WriteLine(string.Format("-----------------{0},Count:{1}-----------------", strTitle,listData.Count));
            }
            int count = 0;
            foreach (var item in listData)
            {
                // {1} is the type name and {0} the running index, giving titles such as
                // "KeyWordMatchItem - [2]" for the third item.
                item.dump(string.Format("{1} - [{0}]", count,item.GetType().Name));
                count += 1;
            }
        }
    }
}
