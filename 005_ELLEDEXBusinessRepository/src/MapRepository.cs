namespace ELLEDEX.Business.Repository
{
    using ELLEDEX.Business.Model.Extension;
    using ELLEDEX.Business.Model.Map;
    using ELLEDEX.Business.Model.Node;
    using MM.Constant.Enums;
    using MM.DAL;
    using MM.DAL.Entity;
    using ELLEDEX.Infrastructure;
    using ELLEDEX.Infrastructure.Log;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// 登录用户的导图仓库：与访客仓库相同的操作，节点经 NodeRepository 读写，File 类型经 DataInstanceManager 提交
    /// </summary>
    public class MapRepository : GuestMapRepository
    {
        public MapRepository(DatabaseType database = DatabaseType.Local) : base(database)
        {
        }

        public override void SaveToDatabase(MapModel obj, CallBack callBack = null)
        {
            if (_databaseType != DatabaseType.File)
            {
                base.SaveToDatabase(obj, callBack);
                return;
            }
            SaveToDatabase(new List<MapModel> { obj }, callBack);
        }

        public override void SaveToDatabase(List<MapModel> list, CallBack callBack = null)
        {
            if (_databaseType != DatabaseType.File)
            {
                base.SaveToDatabase(list, callBack);
                return;
            }
            DataInstanceManager.DataTransactionChangeAction(delegate
            {
                DataInstanceManager.GetInstance().UpdateDataSource(list.Where(p => p.CanSave).ToList());
            }, delegate (bool finished)
            {
                callBack?.Invoke(finished);
            });
        }

        /// <summary>
        /// 从数据库读出全部文件并重建文件树，返回根文件夹
        /// </summary>
        public MapModel LoadAllData(bool ignoreNodes)
        {
            return LoadAllData(out _, out _, ignoreNodes);
        }

        public MapModel LoadAllData(out List<FileTable> fileTables, out List<NodeTable> nodeTables, bool ignoreNodes)
        {
            fileTables = new FileTableDal(_databaseType).GetAll();
            nodeTables = new NodeTableDal(_databaseType).GetAll();
            List<NodeModel> nodes = ignoreNodes ? new List<NodeModel>() : nodeTables.ToModelList();
            return ORMDataManager.RebuildRelationship(null, fileTables.ToModelList(), nodes, ignoreNodes);
        }

        /// <summary>
        /// 最外层的文件：既无父文件，也不是节点的子图
        /// </summary>
        public List<MapModel> GetTopMapModels(List<MapModel> maps)
        {
            return maps.FindAll(p => p != null && p.ParentFileModel == null && p.SourceNodeModel == null);
        }

        /// <summary>
        /// 递归保存导图及其子图、节点
        /// </summary>
        public new void SaveData(MapModel obj)
        {
            SaveData(new List<MapModel> { obj });
        }

        public void SaveData(List<MapModel> mapModels)
        {
            try
            {
                List<MapModel> maps = mapModels.Where(p => p.CanSave).SelectMany(p => p.GetAllMapModel()).ToList();
                SaveToDatabase(maps);
                new NodeRepository(_databaseType).SaveToDatabase(maps.SelectMany(p => p.NodeModels).ToList());
            }
            catch (Exception ex)
            {
                Logger.LogException("递归保存指定Map时出错！", ex);
            }
        }

        /// <summary>
        /// 复制导图（含子图、节点），buildNewId 为 false 时保留原标识
        /// </summary>
        public MapModel CopyMapModel(MapModel mapModel, bool saveToDatabase = false, bool buildNewId = true)
        {
            var model = new MapModel
            {
                Name = mapModel.Name,
                FileType = mapModel.FileType,
                Expanded = mapModel.Expanded,
                LineType = mapModel.LineType,
                LayoutType = mapModel.LayoutType,
                SkinIndex = mapModel.SkinIndex,
                FontName = mapModel.FontName,
                FontStyle = mapModel.FontStyle,
                FontSize = mapModel.FontSize,
                BackColor = mapModel.BackColor,
                SourceId = string.IsNullOrEmpty(mapModel.SourceId) ? mapModel.Identifier : mapModel.SourceId,
            };
            mapModel.CopyTo(model, buildNewId ? Guid.NewGuid().ToString() : null);
            model.ModifyPriority = ModifyPriority.Normal;
            model.FileModifyPriority = ModifyPriority.Normal;
            model.ModifyTime = Utils.GetCurrentTimeStamp();

            var nodeRepository = new NodeRepository(_databaseType);
            List<MapModel> contentMaps = nodeRepository.GetAllChildMapModels(mapModel.RootNodeModel);
            foreach (var childFileModel in mapModel.ChildFileModels.ToList())
            {
                if (contentMaps.Find(m => m.Identifier.Equals(childFileModel.Identifier)) == null)
                {
                    AddSubModel(CopyMapModel(childFileModel, saveToDatabase, buildNewId), false, model);
                }
            }
            if (mapModel.RootNodeModel != null)
            {
                mapModel.RootNodeModel.MapModel = mapModel;
                NodeModel rootNodeModel = nodeRepository.CopyNodeModel(mapModel.RootNodeModel, saveToDatabase, true, buildNewId);
                foreach (NodeModel nodeModel in rootNodeModel.GetAllNodes())
                {
                    nodeModel.MapModel = model;
                    nodeModel.MapId = model.Identifier;
                }
                model.RootNodeModel = rootNodeModel;
                model.RootNodeId = rootNodeModel.Identifier;
                foreach (MapModel childModel in nodeRepository.GetAllChildMapModels(rootNodeModel))
                {
                    AddSubModel(childModel, false, model);
                }
            }
            if (saveToDatabase)
            {
                SaveData(model);
            }
            return model;
        }

        /// <summary>
        /// 复制或加前缀后，把指向本导图内旧节点的链接改指向新节点
        /// </summary>
        public void RebuildHyperlinksInMap(MapModel mapModel)
        {
            List<NodeModel> nodes = mapModel.GetAllMapModel().SelectMany(p => p.NodeModels).ToList();
            var newIds = new Dictionary<string, string>();
            foreach (NodeModel node in nodes)
            {
                foreach (string oldId in new[] { node.SourceImageID, node.SourceId })
                {
                    if (!string.IsNullOrEmpty(oldId) && !newIds.ContainsKey(oldId))
                    {
                        newIds.Add(oldId, node.Identifier);
                    }
                }
            }
            foreach (var link in nodes.SelectMany(p => p.LinkModels))
            {
                if (string.IsNullOrEmpty(link.LinkUri) && link.LinkNodeId != null
                    && !nodes.Exists(p => p.Identifier == link.LinkNodeId) && newIds.TryGetValue(link.LinkNodeId, out string newId))
                {
                    link.LinkNodeId = newId;
                }
            }
        }

        /// <summary>
        /// 给导图、子图及其全部节点的标识加上前缀（放入回收站时与原数据区分）
        /// </summary>
        public static MapModel AddPrefixForMapModelRecursion(MapModel mapModel, string prefix)
        {
            mapModel.Identifier = prefix + mapModel.Identifier;
            if (!string.IsNullOrEmpty(mapModel.ParentId))
            {
                mapModel.ParentId = prefix + mapModel.ParentId;
            }
            if (!string.IsNullOrEmpty(mapModel.RootNodeId))
            {
                mapModel.RootNodeId = prefix + mapModel.RootNodeId;
            }
            List<string> childIds = mapModel.ChildIds.Select(id => prefix + id).ToList();
            mapModel.ChildIds.Clear();
            childIds.ForEach(mapModel.ChildIds.Add);
            if (mapModel.RootNodeModel != null)
            {
                NodeRepository.AddPrefixForNodeModel(mapModel.RootNodeModel, prefix);
            }
            foreach (MapModel child in mapModel.ChildFileModels)
            {
                AddPrefixForMapModelRecursion(child, prefix);
            }
            return mapModel;
        }

        public static string GeneratePrefix()
        {
            return Utils.GetCurrentTimeStamp() + "_";
        }
    }
}
