/*
 * Records a node's position as a left index, a right index and an overall index. EqualsTo compares
 * only the overall index unless the isRoot flag asks for all three, and ToString prints the three
 * values.
 */
namespace ELLEDEX.Business.Model.Node
{
    /// <summary>
    /// 节点的index信息
    /// </summary>
    public class NodeIndex
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="leftIndex"></param>
        /// <param name="rightIndex"></param>
        /// <param name="subIndex"></param>    
        public NodeIndex(int leftIndex, int rightIndex, int subIndex)
        {
            this.LeftIndex = leftIndex;
            this.RightIndex = rightIndex;
            // The subIndex argument is stored as TotalIndex.
            this.TotalIndex = subIndex;
        }

        /// <summary>
        /// 左侧index
        /// </summary>
        public int LeftIndex { get; set; }

        public int RightIndex { get; set; }

        public int TotalIndex { get; set; }
 
        /// <summary>
        /// 比较
        /// </summary>
        /// <param name="nodeIndex"></param>
        /// <returns></returns>
        public bool EqualsTo(NodeIndex nodeIndex)
        {
            // Defaults to the non-root comparison, so only TotalIndex is compared.
            return EqualsTo(nodeIndex, false);
        }

        public bool EqualsTo(NodeIndex nodeIndex, bool isRoot)
        {
            // The root comparison requires all three indexes to match. Otherwise two indexes with
            // TotalIndex 3 are equal even when one has LeftIndex 1 and the other LeftIndex 2.
            if (isRoot)
            {
                return nodeIndex.TotalIndex == this.TotalIndex &&
                               nodeIndex.LeftIndex == this.LeftIndex &&
                               nodeIndex.RightIndex == this.RightIndex;
            }
            else
            {
                return nodeIndex.TotalIndex == this.TotalIndex;

            }
        }

        public override string ToString()
        {
            // Example: new NodeIndex(1, 2, 3) prints "Total:3,Left:1,Right:2".
            return string.Format(@"Total:{0},Left:{1},Right:{2}", TotalIndex, LeftIndex, RightIndex);
        }
    }
}
