namespace ELLEDEX.Business.Model.Line
{
    /// <summary>
    /// 两个节点之间的连线（关联线、流程线）
    /// </summary>
    public class LineData
    {
        public string StartNodeId { get; set; }
        public string EndNodeId { get; set; }
    }
}
