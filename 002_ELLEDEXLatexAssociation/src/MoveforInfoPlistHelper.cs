/*
 * Loads the embedded moveforList plist, a dict of keyword strings to numeric strings, and exposes
 * it as MoveforItem records that pair each keyword with a cursor offset. The constructor loads
 * eagerly into the public dictionary. GetMoveforItems converts that dictionary lazily and caches
 * the result. The private converters repeat the recursive plist-to-collection walk of
 * AssociationInfoPlistHelper.
 */
using PList;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ELLEDEX.LatexAssociation
{
    public class MoveforInfoPlistHelper
    {
        /// <summary>
        /// Cache filled by the first GetMoveforItems call that finds data; it is never cleared.
        /// </summary>
        private List<MoveforItem> moveforItems = new List<MoveforItem>();

        public Dictionary<string, object> dictionary;

        /// <summary>
        /// The resource name is fixed and nothing here catches exceptions, so anything thrown by
        /// PListRoot.Load propagates out of construction.
        /// </summary>
        public MoveforInfoPlistHelper()
        {
            dictionary = new Dictionary<string, object>();
            var plistDic = new PListArray();

            string resouce_name = "ELLEDEX.LatexAssociation.Data.moveforList.plist";
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resouce_name);

            var root = PListRoot.Load(stream);
            PListDict item = root.Root as PListDict;
            dictionary = GetDictValueFromPListDict(item);
        }

        /// <summary>
        /// Keeps only arrays, dicts and strings; elements of other plist types are dropped.
        /// </summary>
        private List<object> GetListValueFromPListArray(PListArray pLists)
        {
            List<object> array = new List<object>();

            if (pLists.Count > 0)
            {
                foreach (IPListElement item in pLists)
                {
                    if (item is PListArray)
                    {
                        List<object> value = GetListValueFromPListArray(item as PListArray);
                        array.Add(value);
                    }
                    else if (item is PListDict)
                    {
                        Dictionary<string, object> dic = GetDictValueFromPListDict(item as PListDict);
                        array.Add(dic);
                    }
                    else if (item is PListString)
                    {
                        string value = (item as PListString).Value;
                        array.Add(value);
                    }
                }
            }

            return array;
        }

        private Dictionary<string, object> GetDictValueFromPListDict(PListDict plistDic)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            if (plistDic.Count > 0)
            {
                foreach (var key in plistDic.Keys)
                {
                    IPListElement iValue = plistDic[key];
                    if (iValue is PListArray)
                    {
                        List<object> value = GetListValueFromPListArray(iValue as PListArray);
                        dic.Add(key, value);
                    }
                    else if (iValue is PListDict)
                    {
                        Dictionary<string, object> value = GetDictValueFromPListDict(iValue as PListDict);
                        dic.Add(key, value);
                    }
                    else if (iValue is PListString)
                    {
                        string value = (iValue as PListString).Value;
                        dic.Add(key, value);
                    }
                }
            }
            return dic;
        }

        /// <summary>
        /// Builds the list on first use and returns the same instance afterwards, so a caller that
        /// modifies it changes the cache. When the dictionary is empty, an empty list is returned
        /// and the build is attempted again on the next call.
        /// </summary>
        public List<MoveforItem> GetMoveforItems()
        {
            if (moveforItems.Any())
                return moveforItems;
            if (dictionary.Any())
            {
                foreach (var item in dictionary)
                {
                    var moveforItem = new MoveforItem();
                    moveforItem.keyword = item.Key;
                    // Each value must be a numeric string within the Int16 range. For example,
                    // "-2" becomes -2, while text throws FormatException and a nested list or
                    // dictionary throws InvalidCastException.
                    moveforItem.movefor = System.Convert.ToInt16(item.Value);
                    moveforItems.Add(moveforItem);
                }
            }

            return moveforItems;

        }
    }

    public class MoveforItem
    {
        public string keyword { get; set; }
        public int movefor { get; set; }

    }
}
