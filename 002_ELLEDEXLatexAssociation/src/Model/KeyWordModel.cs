/*
 * Holds keyword rows as string lists, in the form KeyWordItem reads: keyword first, type name
 * second.
 */
using System.Collections.Generic;

namespace ELLEDEX.LatexAssociation.Model
{
    //支持AS产品经理添加联想
    public class KeyWordModel
    {
        public List<List<string>> KeyWordList { get; set; }
    }
}
