namespace ELLEDEX.Business.Model.Sync
{
    /// <summary>
    /// 删除记录的类型
    /// </summary>
    public enum DelType
    {
        /// <summary>
        /// 云端
        /// </summary>
        Cloud = 0,

        /// <summary>
        /// 本地
        /// </summary>
        Local = 1
    }
}
