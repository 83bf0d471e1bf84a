namespace ELLEDEX.Business.Model.Map
{
    /// <summary>
    /// 网络api上传/获取文件中元数据
    /// </summary>
    public class ServerMapModel : MMMapBase
    {
        /// <summary>
        /// 父ID
        /// </summary>
        public string parentId { get; set; }

        /// <summary>
        /// 节点树中的根节点id 
        /// </summary>
        public string rootNodeId { get; set; }

        /// <summary>
        /// 目录名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 皮肤version 
        /// </summary>
        public int skinIndex { get; set; }

        /// <summary>
        /// 是否折叠数据
        /// </summary>
        public bool isFolded { get; set; }

        /// <summary>
        /// MapFileTypeEnum.Chart|MapFileTypeEnum.Mind
        /// </summary>
        public int fileType { get; set; }

        /// <summary>
        ///布局类型
        /// </summary>
        public int layoutType { get; set; }

        /// <summary>
        ///联系线类型
        /// </summary>
        public int lineType { get; set; }

        /// <summary>
        /// 子元素Id列表
        /// </summary>
        public string childIds { get; set; }

        /// <summary>
        /// 上传时间
        /// </summary>
        public string uploadTime { get; set; }

        /// <summary>
        /// 修改优先级
        /// </summary>
        public string modifyPriority { get; set; }

        /// <summary>
        /// 优先级
        /// </summary>
        public bool priority { get; set; }

        /// <summary>
        /// 用户设备标识
        /// </summary>
        public string deviceCode { get; set; }
        
        /// <summary>
        /// 文件冲突Id
        /// </summary>
        public string conflictFileId { get; set; }

        /// <summary>
        /// 导图布局X轴
        /// </summary>
        public double theXAxisSpacingValue { get; set; }

        /// <summary>
        /// 导图布局Y轴
        /// </summary>
        public double theYAxisSpacingValue { get; set; }
    }
}
