using System.Collections.Generic;

namespace ELLEDEX.Business.Model.Adapter
{
    /// <summary>
    /// 更新内容类（更新日志）(对应后台返回的data字段)
    /// </summary>
    public class UpdateContent
    {
        /// <summary>
        /// 日志列表
        /// </summary>
        public List<string> update_logs { get; set; }
        /// <summary>
        /// 版本唯一标识码(非版本号)
        /// </summary>
        public string version_code { get; set; }
        /// <summary>
        /// 版本名称
        /// </summary>
        public string version_name { get; set; }

        /// <summary>
        /// 升级方式：
        ///          1：需要强制升级
        ///          2：提示需要升级 但来了不用必须升级
        /// </summary>
        public int update_policy { get; set; }

        public string download_url { get; set; }
        public string filePath { get; set; }
    }
}
