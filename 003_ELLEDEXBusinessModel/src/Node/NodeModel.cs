using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using ELLEDEX.Business.Model.Bracket;
using ELLEDEX.Business.Model.ContentMap;
using ELLEDEX.Business.Model.Font;
using ELLEDEX.Business.Model.Formula;
using ELLEDEX.Business.Model.Line;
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
        public ObservableCollection<FormulaModel> FormulaModels { get; set; } = new ObservableCollection<FormulaModel>();
        public List<TableInfo> TableInfos { get; set; }

        public string SourceImageID { get; set; }
        public int ImgRotateAngle { get; set; }
        public Point RelativeLocation { get; set; }
        public bool isBracketNode { get; set; }
        public List<TextAttributeModel> TextAttributeModels { get; set; }
        public List<FgColorModel> FgColorModels { get; set; }
        public List<BgColorModel> BgColorModels { get; set; }
        public List<MarkLineModel> MarkLineModels { get; set; }
        public List<LineData> ConnectLineDatas { get; set; }
        public List<LineData> FlowChartLineDatas { get; set; }

        /// <summary>
        /// 界面上生效的字体与颜色
        /// </summary>
        public string CurrentFontName { get; set; }
        public int CurrentFontSize { get; set; }
        public int CurrentFontStyle { get; set; }
        public string CurrentTextColor { get; set; }
        public string CurrentBackColor { get; set; }
        public string CurrentBorderColor { get; set; }

        [JsonIgnore]
        public bool CanSave { get; set; } = true;

        [JsonIgnore]
        public string mapId { get => MapId; set => MapId = value; }

        [JsonIgnore]
        public string imgUrl { get => ImageUrl; set => ImageUrl = value; }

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
        /// 把本节点及其全部子孙节点（含括号的概要节点）加入列表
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
            foreach (var bracket in BracketData ?? new List<BracketModel>())
            {
                bracket.SubNode?.AddTreeTo(list);
            }
        }

        /// <summary>
        /// 本节点及其全部子孙节点
        /// </summary>
        public List<NodeModel> GetAllNodes()
        {
            var list = new List<NodeModel>();
            AddTreeTo(list);
            return list;
        }

        /// <summary>
        /// 修改前的副本：属性相同，集合各自独立
        /// </summary>
        public NodeModel Clone()
        {
            var copy = (NodeModel)MemberwiseClone();
            copy.ChildIds = new ObservableCollection<string>(ChildIds);
            copy.LeftNodeIDs = new ObservableCollection<string>(LeftNodeIDs);
            copy.RightNodeIDs = new ObservableCollection<string>(RightNodeIDs);
            copy.ContentMapIds = new ObservableCollection<string>(ContentMapIds);
            copy.Children = new ObservableCollection<NodeModel>(Children);
            copy.LeftChildren = new ObservableCollection<NodeModel>(LeftChildren);
            copy.RightChildren = new ObservableCollection<NodeModel>(RightChildren);
            copy.ContentMapModels = new ObservableCollection<MapModel>(ContentMapModels);
            copy.LinkModels = new ObservableCollection<LinkModel>(LinkModels.Select(p => p.CopyedLinkModel()));
            copy.FormulaModels = FormulaModels == null ? null : new ObservableCollection<FormulaModel>(FormulaModels);
            copy.BracketData = BracketData?.ToList();
            copy.CustomWidth = CustomWidth == null ? null : new Dictionary<string, int>(CustomWidth);
            return copy;
        }

        public void CopyFromNode(NodeModel source, string newIdentifier)
        {
            CopyFrom(source, newIdentifier);
        }

        /// <summary>
        /// 内容有变化（文字以外的内容）
        /// </summary>
        public bool HasHighWithModifiedNode(NodeModel modified)
        {
            return comment != modified.comment || ImageUrl != modified.ImageUrl || SourceId != modified.SourceId
                || !ContentMapIds.SequenceEqual(modified.ContentMapIds);
        }

        /// <summary>
        /// 界面样式有变化
        /// </summary>
        public bool HasMediumWithModifiedNode(NodeModel modified)
        {
            return FrontLineCap != modified.FrontLineCap || EndLineCap != modified.EndLineCap || MainNodeColorNumber != modified.MainNodeColorNumber
                || IsFloatingTheme != modified.IsFloatingTheme || LabelNodePosition != modified.LabelNodePosition;
        }

        /// <summary>
        /// 只有位置变化
        /// </summary>
        public bool HasLowWithModifiedNode(NodeModel modified)
        {
            return FloatingThemePosition != modified.FloatingThemePosition || CoordinatesAfterDragging != modified.CoordinatesAfterDragging;
        }

        public void RemoveBracketModelbyId(string subNodeId)
        {
            BracketData?.RemoveAll(p => p.subNodeId == subNodeId);
        }

        /// <summary>
        /// 连线两端的节点标识按 旧标识 -> 新标识 替换
        /// </summary>
        public void UpdateLineDataId(Dictionary<string, string> idPairs)
        {
            UpdateLineDataId(id => idPairs.TryGetValue(id, out var newId) ? newId : id);
        }

        public void UpdateLineDataIDWithPrefix(string prefix)
        {
            UpdateLineDataId(id => prefix + id);
        }

        private void UpdateLineDataId(System.Func<string, string> newId)
        {
            foreach (var line in (ConnectLineDatas ?? new List<LineData>()).Concat(FlowChartLineDatas ?? new List<LineData>()))
            {
                if (line.StartNodeId != null) line.StartNodeId = newId(line.StartNodeId);
                if (line.EndNodeId != null) line.EndNodeId = newId(line.EndNodeId);
            }
        }

        public void CopyFrom(NodeTable table)
        {
            identifier = table.identifier;
            createTime = table.createTime;
            modifyTime = table.modifyTime;
            bracketData = table.bracketData;
            DeserializeObject();
        }

        public void CopyTo(NodeTable table)
        {
            table.identifier = identifier;
            table.createTime = createTime;
            table.modifyTime = modifyTime;
            SerializeObject();
            table.bracketData = bracketData;
        }
    }
}
