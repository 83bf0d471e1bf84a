/*
 * Holds all association tables in one lazily created, process-wide instance. The private
 * constructor reads each embedded plist through AssociationInfoPlistHelper and converts it into
 * typed items or string dictionaries: pattern-based association items, keywords, trigonometric
 * words, special words, Greek letters, direct matches and brackets. Several loaders round-trip the
 * converted dictionary through Newtonsoft JSON so that the model classes receive it as typed
 * properties. All loading happens during the first ShareInstance call, so that call carries the
 * whole startup cost.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.LatexAssociation.Model;
using PList;
using System;
using System.Collections.Generic;

namespace ELLEDEX.LatexAssociation
{
    public class AssociateLibrary
    {
        private static readonly object locker=new object();
        private static AssociateLibrary uniqueInstance;
        public List<AssociationItem> AssociationItems { get; set; }
        public List<KeyWordItem> KeyWordItems { get; set; }
        public Dictionary<string,string> TrigonDictionary { get; set; }
        /// <summary>
        /// Concatenation of all trigonometric keys, filled as a side effect of GetTrigonometryItems
        /// in the dictionary's enumeration order; for example, keys "sin" and "cos" give "sincos".
        /// </summary>
        public string trigGreek { get; set; }
        public Dictionary<string,string> SpecialDictionary { get; set; }
        public Dictionary<string, string> BracketDictionary { get; set; }
        public Dictionary<string, string> GreekAlphabet { get; set; }
        public List<ContextMatchItem> ContextItems { get; set; }
        public List<DirectMatchItem> DirectMatchItems { get; set; }

        /// <summary>
        /// Each loader reads its own plist and sets one property; only GetTrigonometryItems also
        /// writes trigGreek.
        /// </summary>
        private AssociateLibrary()
        {
            AssociationItems = GetAssociationItems();
            KeyWordItems = GetKeyWordItems();
            TrigonDictionary = GetTrigonometryItems();
            SpecialDictionary = GetSpecialItems();
            GreekAlphabet = GetGreekAlphabet();
            DirectMatchItems = GetDirectMatchItems();
            BracketDictionary = GetBracketItems();
        }

        /// <summary>
        /// Double-checked locking: the outer check skips the lock once the instance exists, and the
        /// inner check stops a thread that waited on the lock from building a second instance.
        /// </summary>
        public static AssociateLibrary ShareInstance()
        {
            if (uniqueInstance == null)
            {
                lock (locker)
                {
                    if (uniqueInstance == null)
                    {
                        uniqueInstance = new AssociateLibrary();
                    }
                }
            }
            return uniqueInstance;
        }

        private List<AssociationItem> GetAssociationItems()
        {
            List<AssociationItem> associationItems = new List<AssociationItem>();
            AssociationInfoPlistHelper associationInfoPlistHelper = new AssociationInfoPlistHelper("AssociationInfo");
            // The AssociationInfo root is read as an array of dicts, and each dict becomes one
            // AssociationItem.
            PListArray array = associationInfoPlistHelper.root.Root as PListArray;
            for (int i = 0; i < array.Count; i++)
            {
                PListDict dic = array[i] as PListDict;
                // Defaults used when a key is absent: empty pattern and exclusion, null lists and
                // score 0. Unknown keys are ignored.
                string reg = "";
                List<string> location = null;
                List<string> latex = null;
                int score = 0;
                string latexExclude = "";
                foreach (var key in dic.Keys)
                {
                    if (key == "regularExpression")
                    {
                        reg = (dic[key] as PListString).Value;
                    }
                    else if (key == "location")
                    {
                        PListArray value = dic[key] as PListArray;
                        location = PListString2List(value);
                    }
                    else if (key == "latex")
                    {
                        PListArray value = dic[key] as PListArray;
                        latex = PListString2List(value);
                    }
                    else if (key == "score")
                    {
                        // Parsed as UInt16, so only 0 to 65535 is accepted. For example, "12"
                        // gives 12, while "-1" or "abc" throws.
                        score = System.Convert.ToUInt16((dic[key] as PListString).Value);
                    }
                    else if (key == "latexExclude")
                    {
                        latexExclude = (dic[key] as PListString).Value;
                    }
                }
                AssociationItem item = new AssociationItem(reg, latex, location, score, latexExclude);
                associationItems.Add(item);
            }
            return associationItems;
        }

        private List<KeyWordItem> GetKeyWordItems()
        {
            AssociationInfoPlistHelper helper = new AssociationInfoPlistHelper("KeyWord");
            List<KeyWordItem> keyWordItems = new List<KeyWordItem>();
            // Serializing the plain dictionary to JSON and reading it back as KeyWordModel maps
            // plist keys onto model properties by name, using Newtonsoft's default
            // case-insensitive matching.
            Dictionary<string,object> data = helper.GetDictValueFromRoot();
            if (data.Count > 0)
            {
                string content = string.Empty;
                content = Newtonsoft.Json.JsonConvert.SerializeObject(data);
                KeyWordModel root = Newtonsoft.Json.JsonConvert.DeserializeObject<KeyWordModel>(content);
                for (int i = 0; i < root.KeyWordList.Count; i++)
                {
                    KeyWordItem item = new KeyWordItem(root.KeyWordList[i]);
                    keyWordItems.Add(item);
                }
            }
            return keyWordItems;
        }

        private Dictionary<string, string> GetTrigonometryItems()
        {
            AssociationInfoPlistHelper trigonHelper = new AssociationInfoPlistHelper("TrigonWord");
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            Dictionary<string, object> trigon_data = trigonHelper.GetDictValueFromRoot();
            if (trigon_data.Count > 0)
            {
                string content = string.Empty;
                content = Newtonsoft.Json.JsonConvert.SerializeObject(trigon_data);
                TrigonModel trigonWordListRoot = Newtonsoft.Json.JsonConvert.DeserializeObject<TrigonModel>(content);

                foreach(var key in trigonWordListRoot.TrigonWordList.Keys)
                {
                    trigGreek += key;
                }

                // The empty default is replaced only when the plist supplied data.
                dictionary = trigonWordListRoot.TrigonWordList;
            }
            return dictionary;
        }

        private Dictionary<string, string> GetSpecialItems()
        {
            AssociationInfoPlistHelper specialHelper = new AssociationInfoPlistHelper("SpecialWord");
            Dictionary<string, string> specialDictionary = new Dictionary<string, string>();
            Dictionary<string, object> special_data = specialHelper.GetDictValueFromRoot();
            if (special_data.Count > 0)
            {
                string content = string.Empty;
                content = Newtonsoft.Json.JsonConvert.SerializeObject(special_data);
                SpecialModel specialWordListRoot = Newtonsoft.Json.JsonConvert.DeserializeObject<SpecialModel>(content);

                // Inverts the plist: each key lists several words, and the result maps every word
                // back to its key. For example, {"K": ["a","b"]} gives a→K and b→K.
                foreach (var key in specialWordListRoot.SpecialWordDictionary.Keys)
                {
                    foreach (string item in specialWordListRoot.SpecialWordDictionary[key])
                    {
                        // A word listed under two keys makes Add throw; the error is logged and
                        // the first mapping is kept.
                        try
                        {
                            specialDictionary.Add(item, key);
                        }
                        catch (Exception e)
                        {
                            ELLEDEX.Infrastructure.Log.Logger.LogException("SpecialWord plist is wrong when adding key", e);
                        }
                    }
                }
            }
            return specialDictionary;
        }

        private Dictionary<string, string> GetGreekAlphabet()
        {
            AssociationInfoPlistHelper LatexToUTFHelper = new AssociationInfoPlistHelper("LatexToUTF");
            Dictionary<string, string> greekDict = new Dictionary<string, string>();
            Dictionary<string, object> utf_data = LatexToUTFHelper.GetDictValueFromRoot();
            if (utf_data.Count > 0)
            {
                // Uses the same JSON round trip as the other loaders and keeps only the model's
                // GreekDictionary property.
                greekDict = Newtonsoft.Json.JsonConvert.DeserializeObject<GreekModel>(Newtonsoft.Json.JsonConvert.SerializeObject(utf_data)).GreekDictionary;
            }
            return greekDict;
        }

        private Dictionary<string, string> GetBracketItems()
        {
            AssociationInfoPlistHelper bracketHelper = new AssociationInfoPlistHelper("Brackets");
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            Dictionary<string, object> bracket_data = bracketHelper.GetDictValueFromRoot();
            if (bracket_data.Count > 0)
            {
                string content = string.Empty;

                content = Newtonsoft.Json.JsonConvert.SerializeObject(bracket_data);

                BracketModel bracketModel = null;

                try
                {
                    bracketModel = Newtonsoft.Json.JsonConvert.DeserializeObject<BracketModel>(content);
                }
                catch (Exception)
                { }

                dictionary = bracketModel.BracketDictionary;
            }
            return dictionary;
        }

        private List<DirectMatchItem> GetDirectMatchItems()
        {
            var directMatchItems = new List<DirectMatchItem>();
            var associationInfoPlistHelper = new AssociationInfoPlistHelper("latex");
            // The latex plist root is read as a dict from a LaTeX key to an array of strings: the
            // words that match it, optionally followed by a numeric score.
            PListDict dict = associationInfoPlistHelper.root.Root as PListDict;
            int score = -1;
            foreach (var item in dict.Keys)
            {
                score = 0;
                var value = dict[item] as PListArray;
                var subWords = PListString2List(value);
                if (subWords.Count > 0)
                {
                    // A trailing all-digit entry is a score, not a word. For example,
                    // ["frac","fraction","5"] gives words ["frac","fraction"] and score 5; without
                    // such an entry the score is 0.
                    var lastWord = subWords[subWords.Count - 1];
                    if (IsDigitsOnly(lastWord))
                    {
                        subWords.RemoveAt(subWords.Count - 1);
                        score = System.Convert.ToUInt16(lastWord);
                    }
                }
                var directMatch = new DirectMatchItem(item, subWords, score);
                directMatchItems.Add(directMatch);
            }

            return directMatchItems;
        }

        /// <summary>
        /// Every element is expected to be a PListString; for any other type the as-cast yields
        /// null and reading Value throws.
        /// </summary>
        private List<string> PListString2List(PListArray array)
        {
            List<string> list = new List<string>();
            foreach (var item in array)
            {
                PListString pValue = item as PListString;
                list.Add(pValue.Value);
            }
            return list;
        }

        /// <summary>
        /// Accepts only ASCII 0 to 9, unlike char.IsDigit, which also admits other Unicode digits.
        /// An empty string returns true because the loop never runs.
        /// </summary>
        private bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }
            return true;
        }
    }
}
