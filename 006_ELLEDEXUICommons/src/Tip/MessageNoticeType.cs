namespace ELLEDEX.UI.Commons.Tip
{
    /// <summary>
    /// 提示的种类，决定提示窗的图标
    /// </summary>
    public enum MessageNoticeType
    {
        Info,
        Success,
        Fail,
        Warning
    }
}
