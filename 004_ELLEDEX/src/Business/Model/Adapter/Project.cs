namespace ELLEDEX.Business.Model.Adapter
{
    /// <summary>
    /// 存放项目列表内容项(对应后台返回的tprojs列表项)
    /// </summary>
    public class Project
    {
        /// <summary>
        /// 项目名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 唯一标识符（规使用文件架名称, 目前存储的为路径名称
        /// </summary>
        public string identifier { get; set; }
    }
}
