namespace MM.DAL.Entity
{
    /// <summary>
    /// Row of the file table: one map or folder.
    /// </summary>
    public class FileTable
    {
        public string identifier { get; set; }
        public string createTime { get; set; }
        public string modifyTime { get; set; }
        public string sourceId { get; set; }
        public int layoutType { get; set; }
        public int lineType { get; set; }
        public double theXAxisSpacingValue { get; set; }
        public double theYAxisSpacingValue { get; set; }
        public string name { get; set; }
        public string parentId { get; set; }
        public bool isRootFolder { get; set; }
        public string childIds { get; set; }
        public bool expanded { get; set; }
        public int fileType { get; set; }
        public int skinIndex { get; set; }
        public string rootNodeId { get; set; }
        public string backColor { get; set; }
        public string uploadTime { get; set; }
        public int modifyPriority { get; set; }
    }
}
