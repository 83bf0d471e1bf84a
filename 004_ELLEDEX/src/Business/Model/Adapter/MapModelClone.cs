/*
 * Deep-clones a MapModel into a new map with a fresh GUID identity. Display, sync and priority
 * fields are copied as they are, while SourceId is made to point at the earliest source. Child
 * files are cloned recursively unless they are among the maps GetAllChildMapModels returns for the
 * source root node. The root node tree is then cloned with CloneNodeModel, re-pointed at the new
 * map, and the maps found under it are attached as child files. AddSubModel and RemoveModel keep
 * the object links and the id lists of parent and child in step.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using MM.Constant.Enums;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Collections.Generic;

namespace ELLEDEX.Business.Model.Adapter
{
    public static class MapModelClone
    {
        public static MapModel CloneMapModel(this MapModel mapModel)
        {
            try
            {
                var newMap = new MapModel();
                // The new map receives a newly generated GUID string through CopyTo, and
                // newMap.Identifier is used from here on as the parent id for attached children.
                mapModel.CopyTo(newMap, Guid.NewGuid().ToString());

                newMap.Name = mapModel.Name;
                newMap.FileType = mapModel.FileType;
                newMap.Expanded = mapModel.Expanded;
                newMap.LineType = mapModel.LineType;
                newMap.LayoutType = mapModel.LayoutType;
                newMap.SkinIndex = mapModel.SkinIndex;
                newMap.FontName = mapModel.FontName;
                newMap.FontStyle = mapModel.FontStyle;
                newMap.FontSize = mapModel.FontSize;
                newMap.BackColor = mapModel.BackColor;

                var nodeRepository = new NodeRepository(DatabaseType.SQLite);
                // Keeps the first ancestor's id across repeated clones. If A has no SourceId, its
                // clone B gets A's identifier; cloning B then gives C the same id, because
                // B.SourceId is already set.
                if (!String.IsNullOrEmpty(mapModel.SourceId))
                {
                    newMap.SourceId = mapModel.SourceId;
                }
                else
                {
                    newMap.SourceId = mapModel.Identifier;
                }
                newMap.ModifyPriority = mapModel.ModifyPriority;
                newMap.FileModifyPriority = mapModel.FileModifyPriority;
                newMap.ModifyTime = mapModel.ModifyTime;
                newMap.UploadTime = mapModel.UploadTime;
                newMap.DeviceCode = mapModel.DeviceCode;
                newMap.ConflictFileId = mapModel.ConflictFileId;
                newMap.CloudHightPriorityModifyTime = mapModel.CloudHightPriorityModifyTime;

                #region 复制子文件
                //新文件的子文件不包含所有已经存在父文件中的子文件
                var existChildMapModels = nodeRepository.GetAllChildMapModels(mapModel.RootNodeModel);
                // Child files that appear in the maps returned for the source root node are
                // skipped here. Each remaining child is cloned recursively and attached to the new
                // map with AddSubModel.
                foreach (var childFileModel in mapModel.ChildFileModels)
                {
                    if (existChildMapModels.Find(m => m.Identifier.Equals(childFileModel.Identifier)) == null)
                    {
                        AddSubModel(CloneMapModel(childFileModel), newMap);
                    }
                }
                #endregion

                #region Clone 根节点

                var sourceRootNodeModel = mapModel.RootNodeModel;
                if (sourceRootNodeModel != null)
                {
                    // The source root node is pointed at the source map before cloning, because
                    // CloneNodeModel copies MapModel onto each clone; the loop below then
                    // overwrites it on every cloned node.
                    sourceRootNodeModel.MapModel = mapModel;
                    var rootNodeModel = sourceRootNodeModel.CloneNodeModel(true);
                    foreach (NodeModel nodeModel in rootNodeModel.GetAllNodes())
                    {
                        nodeModel.MapModel = newMap;
                        nodeModel.MapId = newMap.Identifier;
                    }
                    newMap.RootNodeModel = rootNodeModel;
                    newMap.RootNodeId = rootNodeModel.Identifier;

                    //上层文件包含的外链, 需要关联到新创建的文件下
                    var contentMaps = nodeRepository.GetAllChildMapModels(newMap.RootNodeModel);
                    // Each map returned for the cloned root tree is attached as a child file of
                    // the new map; AddSubModel first detaches it from any parent that still lists
                    // it.
                    foreach (var contentMap in contentMaps)
                    {
                        AddSubModel(contentMap, newMap);
                    }
                }
                #endregion

                return newMap;
            }
            catch (Exception ex)
            {
                // Failures are logged and rethrown; the partly built map is not returned.
                Logger.LogException("克隆指定Map时出错！", ex);
                throw;
            }
        }

        /// <summary>
        /// Detaches subModel only when its current parent's ChildFileModels actually contains it.
        /// It then appends to the new parent's ChildFileModels and ChildIds without a duplicate
        /// check and sets both the parent reference and ParentId.
        /// </summary>
        public static void AddSubModel(MapModel subModel, MapModel sourceModel)
        {
            // 当前文件是其他文件的子文件，需要在子文件列表中删除
            if (subModel.ParentFileModel != null)
            {
                if (subModel.ParentFileModel.ChildFileModels != null && subModel.ParentFileModel.ChildFileModels.Contains(subModel))
                {
                    var parentMap = subModel.ParentFileModel;
                    RemoveModel(subModel, parentMap);
                }
            }

            sourceModel.ChildFileModels.Add(subModel);
            sourceModel.ChildIds.Add(subModel.Identifier);
            subModel.ParentFileModel = sourceModel;
            subModel.ParentId = sourceModel.Identifier;
        }

        /// <summary>
        /// Removes the child from both the object list and the id list, then clears the child's
        /// ParentId and ParentFileModel so neither side still refers to the other.
        /// </summary>
        public static void RemoveModel(MapModel subModel, MapModel mapModel)
        {
            mapModel.ChildFileModels.Remove(subModel);
            mapModel.ChildIds.Remove(subModel.Identifier);
            subModel.ParentId = null;
            subModel.ParentFileModel = null;
        }
    }
}
