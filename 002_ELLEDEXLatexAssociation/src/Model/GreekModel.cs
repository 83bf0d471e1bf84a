/*
 * Holds one string-to-string dictionary of Greek entries.
 */
using System.Collections.Generic;

namespace ELLEDEX.LatexAssociation.Model
{
    public class GreekModel
    {
        public Dictionary<string, string> GreekDictionary { get; set; }
    }
}
