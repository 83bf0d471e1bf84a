using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using ELLEDEX.Business.Model.ContentMap;
using ELLEDEX.Business.Model.Formula;
using ELLEDEX.Business.Model.Link;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Table;
using MM.Constant.Enums;
using MM.DAL.Entity;
using Newtonsoft.Json;

namespace ELLEDEX.Business.Model.Node
{
    /// <summary>
    /// 导图中的节点
    /// </summary>
    public class NodeModel : MMMapBase
    {
        public string Identifier { get => identifier; set => identifier = value; }
        public string CreateTime { get => createTime; set => createTime = value; }
        public string ModifyTime { get => modifyTime; set => modifyTime = value; }

        public string SourceId { get; set; }
        public string ParentId { get; set; }
        public string MapId { get; set; }
        public MMNodeType NodeType { get; set; }
        public string Text { get; set; }
        public bool IsFolded { get; set; }
        public bool IsFloatingTheme { get; set; }
        public string FloatingThemePosition { get; set; }
        public string LabelNodePosition { get; set; }
        public Point CoordinatesAfterDragging { get; set; }
        public LineCapType FrontLineCap { get; set; }
        public LineCapType EndLineCap { get; set; }
        public string FontName { get; set; }
        public int FontSize { get; set; }
        public int FontStyle { get; set; }
        public string TextColor { get; set; }
        public string BackColor { get; set; }
        public string BorderColor { get; set; }
        public MMTextAlignment Alignment { get; set; }
        public int MainNodeColorNumber { get; set; }
        public string ImageUrl { get; set; }
        public KeyValuePair<int, int> ImageSize { get; set; }
        public byte[] ContentImage { get; set; }
        public bool NodeImageUploaded { get; set; }
        public string IconData { get; set; }
        public string comment { get; set; }
        public Dictionary<string, int> CustomWidth { get; set; }

        public ObservableCollection<string> ChildIds { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<string> LeftNodeIDs { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<string> RightNodeIDs { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<string> ContentMapIds { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<ContentMapInfo> ContentMapInfos { get; set; } = new ObservableCollection<ContentMapInfo>();
        public ObservableCollection<LinkModel> LinkModels { get; set; } = new ObservableCollection<LinkModel>();
        public ObservableCollection<FormulaModel> FormulaModels { get; set; }
        public List<TableInfo> TableInfos { get; set; }

        [JsonIgnore]
        public NodeModel Parent { get; set; }

        [JsonIgnore]
        public MapModel MapModel { get; set; }

        [JsonIgnore]
        public ObservableCollection<NodeModel> Children { get; set; } = new ObservableCollection<NodeModel>();

        [JsonIgnore]
        public ObservableCollection<NodeModel> LeftChildren { get; set; } = new ObservableCollection<NodeModel>();

        [JsonIgnore]
        public ObservableCollection<NodeModel> RightChildren { get; set; } = new ObservableCollection<NodeModel>();

        [JsonIgnore]
        public ObservableCollection<MapModel> ContentMapModels { get; set; } = new ObservableCollection<MapModel>();

        /// <summary>
        /// 把本节点及其全部子孙节点加入列表
        /// </summary>
        public void AddTreeTo(List<NodeModel> list)
        {
            list.Add(this);
            if (Children != null)
            {
                foreach (var child in Children)
                {
                    child.AddTreeTo(list);
                }
            }
        }

        public void CopyFrom(NodeTable table)
        {
            identifier = table.identifier;
            createTime = table.createTime;
            modifyTime = table.modifyTime;
        }

        public void CopyTo(NodeTable table)
        {
            table.identifier = identifier;
            table.createTime = createTime;
            table.modifyTime = modifyTime;
        }
    }
}
