/*
 * Merges one dictionary into another without overwriting: keys already present keep their values,
 * and a null collection throws ArgumentNullException.
 */
using System;
using System.Collections.Generic;

namespace ELLEDEX.Business.Model.Extension
{
    public static class SafeDictionaryExtension
    {
        public static void AddRange<T, S>(this Dictionary<T, S> source, Dictionary<T, S> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("Collection is null");
            }

            foreach (var item in collection)
            {
                if (!source.ContainsKey(item.Key))
                {
                    source.Add(item.Key, item.Value);
                }
            }
        }
    }
}
