using System.Collections.Generic;

namespace ELLEDEX.LatexAssociation.Model
{
    /// <summary>
    /// Holds one string-to-string dictionary of trigonometric words.
    /// </summary>
    public class TrigonModel
    {
        public Dictionary<string, string> TrigonWordList { get; set; }
    }
}
