using System.Collections.Generic;
using ELLEDEX.Business.Model.Node;

namespace ELLEDEX.Business.Model.Map
{
    /// <summary>
    /// 导出文件中的导图
    /// </summary>
    public class MMMapExportModel : MMMapBase
    {
        public string parentId { get; set; }
        public List<string> childsIdentifiers { get; set; }
        public string rootNodeId { get; set; }
        public string name { get; set; }
        public int skinIndex { get; set; }
        public bool isFolded { get; set; }
        public int fileType { get; set; }
        public int layoutType { get; set; }
        public int lineType { get; set; }
        public double theXAxisSpacingValue { get; set; }
        public double theYAxisSpacingValue { get; set; }
        public List<MMMapExportModel> childFileModels { get; set; }
        public MMNodeExportModel rootNodeModel { get; set; }
    }
}
