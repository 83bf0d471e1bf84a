using ELLEDEX.Business.Model.Map;

namespace ELLEDEX.Business.Model.ContentMap
{
    /// <summary>
    /// 主题地图类型
    /// </summary>
    public enum ContentMapType
    {
        /// <summary>
        /// 迁移自知识地图的
        /// </summary>
        Migrated,

        /// <summary>
        /// 创建的新的
        /// </summary>
        Created,

        /// <summary>
        /// 由主题新增的
        /// </summary>
        Added
    }
}
