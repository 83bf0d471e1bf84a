/*
 * Holds a list of regular expressions beside lists of string lists, whose inner lists have the
 * types AssociationItem takes for templates and locations.
 */
using System.Collections.Generic;

namespace ELLEDEX.LatexAssociation.Model
{
    public class AssociationModel
    {
        public List<List<string>> location { get; set; }
        public List<List<string>> latex { get; set; }
        public List<string> regularExpression { get; set; }
    }
}
