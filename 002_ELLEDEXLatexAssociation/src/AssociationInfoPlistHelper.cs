/*
 * Reads a plist embedded in this assembly and turns its tree into plain .NET collections: arrays
 * become List<object>, dicts become Dictionary<string, object>, and strings stay strings. The
 * constructor resolves the resource name and loads the root. Callers then either walk root
 * themselves or call GetDictValueFromRoot, which recurses through the two mutually recursive
 * converters. Load exceptions are logged rather than thrown and leave root null.
 */
using ELLEDEX.Infrastructure.Log;
using PList;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace ELLEDEX.LatexAssociation
{
    internal class AssociationInfoPlistHelper
    {
        /// <summary>
        /// Stays null when the constructor returns early or PListRoot.Load throws; readers
        /// dereference it directly.
        /// </summary>
        public PListRoot root;

        public AssociationInfoPlistHelper(string resourceName, string assemblyName = null)
        {
            var assembly = Assembly.GetExecutingAssembly();

            if (assemblyName == null)
            {
                // FullName has the form "Name, Version=..., Culture=..., PublicKeyToken=...", so
                // the first comma-separated part is the simple name, which is the default prefix
                // of embedded resource names.
                var fullName = assembly.FullName.Split(',');
                if (fullName == null || fullName.Length == 0)
                {
                    Logger.LogError(string.Format("AssociationInfoPlistHelper({0},{1})，无法获取FullName。", resourceName, assemblyName), null);
                    return;
                }
                assemblyName = fullName[0];
            }

            // Example: resourceName "KeyWord" in assembly ELLEDEX.LatexAssociation gives
            // "ELLEDEX.LatexAssociation.Data.KeyWord.plist".
            resourceName = assemblyName + ".Data." + resourceName + ".plist";

            var plistDic = new PListArray();
            using Stream xmlStream = assembly.GetManifestResourceStream(resourceName);

            try
            {
                root = PListRoot.Load(xmlStream);
            }
            catch (System.Exception e)
            {
                Logger.LogException(string.Format("AssociationInfoPlistHelper({0},{1})", resourceName, assemblyName), e);
            }
			
        }

        /// <summary>
        /// Converts elements recursively and keeps their order. Elements of any other plist type
        /// (numbers, booleans, dates, data) are dropped, so the result can be shorter than the
        /// input.
        /// </summary>
        public List<object> GetListValueFromPListArray(PListArray pLists)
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

        /// <summary>
        /// Returns null rather than an empty dictionary when the root is an array or another
        /// non-dict element.
        /// </summary>
        public Dictionary<string, object> GetDictValueFromRoot()
        {
            if (root.Root is PListDict)
            {
                PListDict item = root.Root as PListDict;
                return GetDictValueFromPListDict(item);
            }
            return null;
        }

        private List<object> GetListValueFromRoot()
        {
            if (root.Root is PListArray)
            {
                PListArray item = root.Root as PListArray;
                return GetListValueFromPListArray(item);
            }
            return null;
        }

        /// <summary>
        /// Does the same conversion as the array version but keyed; a key whose value has an
        /// unsupported plist type is absent from the result.
        /// </summary>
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
    }
}
