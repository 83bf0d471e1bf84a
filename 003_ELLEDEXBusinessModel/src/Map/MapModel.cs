using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.IO;
using ELLEDEX.Infrastructure;
using ELLEDEX.Business.Model.Node;
using MM.Constant.Enums;
using MM.DAL.Entity;
using Newtonsoft.Json;

namespace ELLEDEX.Business.Model.Map
{
    /// <summary>
    /// 导图（文件或文件夹）
    /// </summary>
    public class MapModel : MMMapBase
    {
        public string Identifier { get => identifier; set => identifier = value; }
        public string CreateTime { get => createTime; set => createTime = value; }
        public string ModifyTime { get => modifyTime; set => modifyTime = value; }

        public string Name { get; set; }
        public string SourceId { get; set; }
        public string ParentId { get; set; }
        public bool IsRootFolder { get; set; }
        public bool Expanded { get; set; }
        public MMMapType FileType { get; set; }
        public PageLayoutType LayoutType { get; set; }
        public MMLineType LineType { get; set; }
        public double TheXAxisSpacingValue { get; set; }
        public double TheYAxisSpacingValue { get; set; }
        public int SkinIndex { get; set; }
        public string RootNodeId { get; set; }
        public string BackColor { get; set; }
        public string UploadTime { get; set; }
        public string ConflictFileId { get; set; }
        public string DeviceCode { get; set; }
        public string CloudHightPriorityModifyTime { get; set; }
        public ModifyPriority ModifyPriority { get; set; }
        public ModifyPriority FileModifyPriority { get; set; }
        public int FontSize { get; set; }
        public int FontStyle { get; set; }

        public string FontName { get; set; }
        public MMItemType ItemType { get; set; }

        public ObservableCollection<string> ChildIds { get; set; } = new ObservableCollection<string>();

        [JsonIgnore]
        public ObservableCollection<MapModel> ChildFileModels { get; set; } = new ObservableCollection<MapModel>();

        [JsonIgnore]
        public MapModel ParentFileModel { get; set; }

        [JsonIgnore]
        public NodeModel RootNodeModel { get; set; }

        [JsonIgnore]
        public bool CanSave { get; set; } = true;

        /// <summary>
        /// 内容导图所在的节点
        /// </summary>
        [JsonIgnore]
        public NodeModel SourceNodeModel { get; set; }

        /// <summary>
        /// 冲突副本与其原文件
        /// </summary>
        [JsonIgnore]
        public MapModel ConflictFile { get; set; }

        [JsonIgnore]
        public MapModel ConflictOriginalFile { get; set; }

        /// <summary>
        /// 最上层的文件
        /// </summary>
        [JsonIgnore]
        public MapModel RootFileModel => ParentFileModel == null ? this : ParentFileModel.RootFileModel;

        /// <summary>
        /// 根节点下的全部节点
        /// </summary>
        [JsonIgnore]
        public List<NodeModel> NodeModels
        {
            get
            {
                var list = new List<NodeModel>();
                if (RootNodeModel != null)
                {
                    RootNodeModel.AddTreeTo(list);
                }
                return list;
            }
        }

        public List<NodeModel> GetNodeModels()
        {
            return NodeModels;
        }

        /// <summary>
        /// 本导图及其全部子孙导图
        /// </summary>
        public List<MapModel> GetAllMapModel()
        {
            var list = new List<MapModel> { this };
            foreach (var child in ChildFileModels)
            {
                list.AddRange(child.GetAllMapModel());
            }
            return list;
        }

        /// <summary>
        /// 把各导图图片节点的图片写到本地（由内容或源图片复制）
        /// </summary>
        public void SaveImage()
        {
            foreach (var node in GetAllMapModel().SelectMany(p => p.NodeModels))
            {
                string path = ImageUtil.GetImageNodeResFile(node.Identifier);
                if (node.NodeType != MMNodeType.Image || File.Exists(path))
                {
                    continue;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                string source = string.IsNullOrEmpty(node.SourceImageID) ? null : ImageUtil.GetImageNodeResFile(node.SourceImageID);
                if (node.ContentImage != null)
                {
                    File.WriteAllBytes(path, node.ContentImage);
                }
                else if (source != null && File.Exists(source))
                {
                    File.Copy(source, path);
                }
            }
        }

        public void CopyFromTable(FileTable table)
        {
            identifier = table.identifier;
            createTime = table.createTime;
            modifyTime = table.modifyTime;
        }

        public void CopyToTable(FileTable table)
        {
            table.identifier = identifier;
            table.createTime = createTime;
            table.modifyTime = modifyTime;
        }
    }
}
