using ELLEDEX.Business.Model.Map;

namespace ELLEDEX.Business.Model.Node
{
    /// <summary>
    /// 网络api上传/获取的节点数据
    /// </summary>
    public class ServerNodeModel : MMMapBase
    {
        public string parentId { get; set; }
        public string mapId { get; set; }
        public int nodeType { get; set; }
        public bool isFolded { get; set; }
        public string text { get; set; }
        public string childIds { get; set; }
        public string contentMapIds { get; set; }
        public string contentMapInfos { get; set; }
        public string leftNodeIDs { get; set; }
        public string rightNodeIDs { get; set; }
        public string link { get; set; }
        public string font { get; set; }
        public string customWidth { get; set; }
        public string imageSize { get; set; }
        public string textColor { get; set; }
        public string backColor { get; set; }
        public string borderColor { get; set; }
        public int alignment { get; set; }
        public string imgUrl { get; set; }
        public string formulaStr { get; set; }

        /// <summary>
        /// 扩展字段（ExtendedFieldTable 的 json）
        /// </summary>
        public string strData { get; set; }
    }

    /// <summary>
    /// 节点扩展字段（浮动主题、标注、备注、图标）
    /// </summary>
    public class ExtendedFieldTable
    {
        public bool IsFloatingTheme { get; set; }
        public string FloatingThemePoint { get; set; }
        public string TaggingPoint { get; set; }
        public string NotesPoint { get; set; }
        public string Icon { get; set; }
    }
}
