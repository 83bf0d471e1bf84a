/*
 * One cloud recycle entry: name, identifier, recycle time as a string, its file entries and an
 * integer type.
 */
using ELLEDEX.Business.Model.Map;
using System.Collections.Generic;

namespace ELLEDEX.Business.Model.Adapter.Server
{
    public class CloudRecycleItem
    {
        public string name { get; set; }
        public string identifier { get; set; }
        public string recycleTime { get; set; }
        //文件节点（含文件信息）
        public List<ServerMapModel> tfiles { set; get; }
        public int type { get; set; }
    }
}
