namespace ELLEDEX.Business.Model.Table
{
    /// <summary>
    /// 水平对齐方式
    /// </summary>
    public enum CellHorizontalAlignment
    {
        /// <summary>
        /// 默认
        /// </summary>
        Default,

        /// <summary>
        /// 左对齐
        /// </summary>
        Left,

        /// <summary>
        /// 居中对齐
        /// </summary>
        Center,

        /// <summary>
        /// 右对齐
        /// </summary>
        Right,
    }

    /// <summary>
    /// 垂直对齐方式
    /// </summary>
    public enum CellVerticalAlignment
    {
        /// <summary>
        /// 默认
        /// </summary>
        Default,

        /// <summary>
        /// 顶部对齐
        /// </summary>
        Top,

        /// <summary>
        /// 中间对齐
        /// </summary>
        Center,

        /// <summary>
        /// 底部对齐
        /// </summary>
        Bottom,
    }
}
