/*
 * Holds one string-to-string dictionary of bracket entries.
 */
using System.Collections.Generic;

namespace ELLEDEX.LatexAssociation.Model
{
    public class BracketModel
    {
        public Dictionary<string, string> BracketDictionary { get; set; }
    }
}
