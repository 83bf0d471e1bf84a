/*
 * Plain data holder for one recoverable item: a numeric id, a project name and identifier, expire
 * and recycle times held as strings, an integer type and the id of the owning user.
 */
using System;

namespace ELLEDEX.Business.Model.Adapter
{
    /// <summary>
    /// 数据恢复(旧版本中为回收列表项：存储相关项目的数据)
    /// </summary>
    public class DataRecycleListItemInfo
    {
        public int id { get; set; }
        /// <summary>
        /// 项目名称
        /// </summary>
        public String name { get; set; }
        /// <summary>
        /// 项目标识
        /// </summary>
        public String identifier { get; set; }

        public String expireTime { get; set; }

        public String recycleTime { get; set; }

        public int type { get; set; }

        /// <summary>
        /// 项目所属用户的userId
        /// </summary>
        public String userId { get; set; }
    }
}
