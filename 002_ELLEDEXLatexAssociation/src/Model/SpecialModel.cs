/*
 * Maps each special word key to a list of strings.
 */
using System.Collections.Generic;

namespace ELLEDEX.LatexAssociation.Model
{
    public class SpecialModel
    {
        public Dictionary<string, List<string>> SpecialWordDictionary { get; set; }
    }
}
