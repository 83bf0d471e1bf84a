/*
 * Treats two nodes as equal when their Identifier strings match, so hash sets and Distinct keep
 * one node per identifier.
 */
using System.Collections.Generic;

namespace ELLEDEX.Business.Model.Node
{
    public class NodeComparer : IEqualityComparer<NodeModel>
    {
        public bool Equals(NodeModel x, NodeModel y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            return x.Identifier == y.Identifier;
        }

        /// <summary>
        /// Null nodes and nodes with a null Identifier all hash to 0. This agrees with Equals,
        /// where two null identifiers compare equal.
        /// </summary>
        public int GetHashCode(NodeModel obj)
        {
            if (obj == null)
            {
                return 0;
            }

            if (obj.Identifier != null)
            {
                return obj.Identifier.GetHashCode();
            }

            return 0;
        }
    }
}
