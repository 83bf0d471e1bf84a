using System.Collections.Generic;
using ELLEDEX.Business.Model.ContentMap;
using ELLEDEX.Business.Model.Formula;
using ELLEDEX.Business.Model.Link;
using ELLEDEX.Business.Model.Map;

namespace ELLEDEX.Business.Model.Node
{
    /// <summary>
    /// 导出文件中的节点
    /// </summary>
    public class MMNodeExportModel : MMMapBase
    {
        public string parentId { get; set; }
        public string mapId { get; set; }
        public int nodeType { get; set; }
        public string text { get; set; }
        public string imgUrl { get; set; }
        public bool isFolded { get; set; }
        public string labelNodePosition { get; set; }
        public bool isFloatingTheme { get; set; }
        public string floatingThemePosition { get; set; }
        public string iconData { get; set; }
        public List<string> childIds { get; set; }
        public Dictionary<string, string> font { get; set; }
        public List<double> textColor { get; set; }
        public List<double> borderColor { get; set; }
        public List<double> contentColor { get; set; }
        public List<double> imageSize { get; set; }
        public List<string> contentmapIds { get; set; }
        public List<ContentMapInfo> contentMapInfos { get; set; }
        public List<string> leftNodeIDs { get; set; }
        public List<string> rightNodeIDs { get; set; }
        public Dictionary<string, int> customContentWidth { get; set; }
        public int alignment { get; set; }
        public List<MMNodeExportModel> children { get; set; }
        public List<FormulaModel> formulaString { get; set; }
        public List<MMNodeExportModel> bracketNodes { get; set; }
        public List<LinkModel> linkModels { get; set; }
    }
}
