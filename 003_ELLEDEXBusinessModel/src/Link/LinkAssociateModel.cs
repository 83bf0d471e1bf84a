/*
 * Pairs a node with a link path, a short form of that path and a level. It only holds values and
 * has no behavior.
 */
using ELLEDEX.Business.Model.Node;

namespace ELLEDEX.Business.Model.Link 
{
    public class LinkAssociateModel
    {
        public NodeModel NodeModel
        {
            get;
            set;
        }

        public string LinkPath
        {
            get;
            set;
        }

        public string BriefLinkPath
        {
            get; set;
        }

        public int level
        {
            get; set;
        }
    }
}
