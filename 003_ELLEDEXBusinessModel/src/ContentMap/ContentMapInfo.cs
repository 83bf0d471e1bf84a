using System.Collections.Generic;

namespace ELLEDEX.Business.Model.ContentMap
{
    /// <summary>
    /// 节点的子图信息
    /// </summary>
    public class ContentMapInfo
    {
        public string ContentMapId { get; set; }
        public ContentMapType ContentMapType { get; set; }
        public List<string> ParentPath { get; set; } = new List<string>();

        public ContentMapInfo()
        {
        }

        public ContentMapInfo(string contentMapId, ContentMapType contentMapType)
        {
            ContentMapId = contentMapId;
            ContentMapType = contentMapType;
        }
    }
}
