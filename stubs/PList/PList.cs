// Stand-in for the PList library: the plist element tree (root, dict, array, string) that the
// latex association loaders read; parsing is handed to plist-cil.
using System.Collections.Generic;
using System.IO;
using Claunia.PropertyList;

namespace PList
{
    public interface IPListElement { }

    public class PListString : IPListElement
    {
        public string Value { get; set; }
    }

    public class PListArray : List<IPListElement>, IPListElement { }

    public class PListDict : Dictionary<string, IPListElement>, IPListElement { }

    public class PListRoot
    {
        public IPListElement Root { get; set; }

        public static PListRoot Load(Stream stream)
        {
            return new PListRoot { Root = Convert(PropertyListParser.Parse(stream)) };
        }

        // Dicts, arrays and strings are kept; other plist types become null.
        private static IPListElement Convert(NSObject obj)
        {
            if (obj is NSDictionary dict)
            {
                var result = new PListDict();
                foreach (var pair in dict) result.Add(pair.Key, Convert(pair.Value));
                return result;
            }
            if (obj is NSArray array)
            {
                var result = new PListArray();
                foreach (var item in array) result.Add(Convert(item));
                return result;
            }
            if (obj is NSString str) return new PListString { Value = str.Content };
            return null;
        }
    }
}
