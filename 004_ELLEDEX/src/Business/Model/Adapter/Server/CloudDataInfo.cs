/*
 * Server reply with the request token, a state, a priority result from comparing server and client
 * data, and file entries; tfiles starts as an empty list.
 */
using ELLEDEX.Business.Model.Map;
using System.Collections.Generic;

namespace ELLEDEX.Business.Model.Adapter.Server
{
    /// <summary>
    /// 云文件列表数据定义
    /// </summary>
    public class CloudDataInfo
    {
        //请求此数据的token
        public string token { get; set; }
        //数据状态 成功返回1 失败返回0
        public string state { get; set; }
        //文件优先级 服务器返回与客户端数据比对结果，以此作为优先级基础提示用户下一步操作
        public string modifyPriority { get; set; }
        /// <summary>
        /// 云文件头节点包含的子文件数据及其下级子文件
        /// </summary>
        public List<ServerMapModel> tfiles { get; set; }
        public CloudDataInfo()
        {
            tfiles = new List<ServerMapModel>();
        }
    }
}
