namespace MM.DAL.Entity
{
    /// <summary>
    /// Row of the node table: one node of a map.
    /// </summary>
    public class NodeTable
    {
        public string identifier { get; set; }
        public string createTime { get; set; }
        public string modifyTime { get; set; }
        public string sourceId { get; set; }
        public string parentId { get; set; }
        public string mapId { get; set; }
        public int nodeType { get; set; }
        public bool isFolded { get; set; }
        public bool isFloatingTheme { get; set; }
        public string floatingThemePosition { get; set; }
        public string labelNodePosition { get; set; }
        public string coordinatesAfterDragging { get; set; }
        public int frontLineCap { get; set; }
        public int endLineCap { get; set; }
        public string text { get; set; }
        public string childIds { get; set; }
        public string contentMapInfos { get; set; }
        public string contentMapIds { get; set; }
        public string font { get; set; }
        public string leftNodeIDs { get; set; }
        public string rightNodeIDs { get; set; }
        public string link { get; set; }
        public string customWidth { get; set; }
        public string imageSize { get; set; }
        public string imageUrl { get; set; }
        public string borderColor { get; set; }
        public string backColor { get; set; }
        public string textColor { get; set; }
        public int alignment { get; set; }
        public int mainNodeColorNumber { get; set; }
        public string formulaStr { get; set; }
        public string tableString { get; set; }
        public bool nodeImageUploaded { get; set; }
        public string bracketData { get; set; }
    }
}
