/*
 * Loads, saves, copies and reshapes a tree of map models held in the guest file table, and keeps
 * the in-memory links in step with the rows written through GuestFileTableDAL. Each operation
 * builds a fresh GuestFileTableDAL or GuestNodeRepository on the _databaseType passed to the base
 * class, so no connection object is kept between calls. Structural edits (add, insert, remove,
 * delete) change ChildFileModels, ChildIds and ParentFileModel together. They then restamp
 * ModifyTime and priority up the ancestor chain through UpdateParentPathModifyTime, and can save
 * every touched model as one batch. Many operations log a failure and return null, an empty list
 * or nothing, while Delete, CopyMapModel and InsertSubModel log and rethrow. Node work such as
 * image loading, node copying and keyword search goes to GuestNodeRepository.
 */
namespace ELLEDEX.Business.Repository
{
    using ELLEDEX.Business.Model.Basic;
    using ELLEDEX.Business.Model.Extension;
    using ELLEDEX.Business.Model.Map;
    using ELLEDEX.Business.Model.Node;
    using MM.Constant;
    using MM.Constant.Enums;
    using MM.DAL;
    using MM.DAL.Entity;
    using ELLEDEX.Infrastructure;
    using ELLEDEX.Infrastructure.Log;
    using Microsoft.Practices.Prism;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// 访客仓库
    /// </summary>
    public class GuestMapRepository : BaseRepository<MapModel>, IDisposable
    {
        /// <summary>
        /// The database type goes to the base class, which keeps it as _databaseType; every DAL and
        /// node repository built below uses it.
        /// </summary>
        public GuestMapRepository(DatabaseType database) : base(database)
        {

        }

        public override MapModel GetModel(string identifier)
        {
            // Any exception from the lookup or the conversion is logged, and the caller gets null
            // instead of an exception.
            try
            {
                return new GuestFileTableDAL(_databaseType).GetModel(identifier).ToModel();
            }
            catch (Exception ex)
            {
                Logger.LogException("获取指定id的Map时出错！", ex);
                return null;
            }
        }

        public override void RollBack()
        {
            new GuestFileTableDAL(_databaseType).RollBack();
        }

        /// <summary>
        /// The callback always runs, with false when Save threw or reported failure, so callers
        /// cannot tell the two cases apart.
        /// </summary>
        public override void SaveToDatabase(List<MapModel> list, CallBack callBack = null)
        {
            bool result = false;
            try
            {
                result = new GuestFileTableDAL(_databaseType).Save(list.ToTableList());
            }
            catch (Exception ex)
            {
                Logger.LogException("批量保存Map至数据库时出错！", ex);
            }

            if (callBack != null)
            {
                callBack(result);
            }
        }

        /// <summary>
        /// Same as the other batch overload, except that the models are stamped with uploadTime
        /// first; this changes the caller's objects in place.
        /// </summary>
        public override void SaveToDatabase(List<MapModel> list, string uploadTime, CallBack callBack = null)
        {
            bool result = false;
            try
            {
                // Stamping happens only for the EDS database and only when both the list and the
                // upload time are non-empty; otherwise the models are saved unchanged.
                if (list != null && list.Any() && !String.IsNullOrEmpty(uploadTime) && _databaseType == DatabaseType.EDS)
                {
                    list.ForEach(mapModel => mapModel.UploadTime = uploadTime);
                }
                result = new GuestFileTableDAL(_databaseType).Save(list.ToTableList());
            }
            catch (Exception ex)
            {
                Logger.LogException("批量保存Map至数据库时出错！", ex);
            }

            if (callBack != null)
            {
                callBack(result);
            }
        }

        /// <summary>
        /// Returns models in the order of idlist, not in the order the DAL returned rows; ids with
        /// no row are skipped, and a repeated id gives a second model built from the same row.
        /// </summary>
        public override List<MapModel> GetListByIdList(List<string> idlist)
        {
            try
            {
                GuestFileTableDAL fileTableDAL = new GuestFileTableDAL(_databaseType);
                List<MapModel> list = new List<MapModel>();

                // One query fetches all rows, and the loop below matches them by identifier. Rows
                // are reordered this way instead of being queried one at a time.
                List<FileTable> fileTables = fileTableDAL.GetListByIdList(idlist);
                foreach (string id in idlist)
                {
                    FileTable table = fileTables.FirstOrDefault(p => p.identifier == id);
                    if (table != null)
                    {
                        list.Add(table.ToModel());
                    }
                }
                return list;
            }
            catch (Exception ex)
            {
                Logger.LogException("从数据库查询指定id的Map列表时出错！", ex);
                // A null idlist or a DAL failure ends here, so callers always receive a list.
                return new List<MapModel>();
            }
        }

        /// <summary>
        /// Despite the shared name, this overload takes a single identifier and returns the models
        /// built from GetListByParentId rows, in DAL order.
        /// </summary>
        public List<MapModel> GetListByIdList(string identifier)
        {
            try
            {
                GuestFileTableDAL fileTableDAL = new GuestFileTableDAL(_databaseType);
                List<MapModel> list = new List<MapModel>();

                List<FileTable> fileTables = fileTableDAL.GetListByParentId(identifier);
                foreach (FileTable table in fileTables)
                {
                    list.Add(table.ToModel());
                }
                return list;
            }
            catch (Exception ex)
            {
                Logger.LogException("从数据库查询指定id下Map以及其所有子Map时出错！", ex);
                return new List<MapModel>();
            }
        }

        /// <summary>
        /// Loads one map and, if its children are known only by id, builds the whole subtree
        /// beneath it while filling mapModels with every loaded descendant.
        /// </summary>
        public MapModel GetMapModel(string id, List<MapModel> mapModels)
        {
            try
            {
                MapModel result = GetModel(id);
                // The check on ChildFileModels stops the children from being appended a second
                // time to a map whose subtree is already attached. If GetModel returned null, the
                // access here throws, and the catch returns null.
                if (result.ChildIds.Any() && !result.ChildFileModels.Any())
                {
                    GetListByIdList(result.ChildIds.ToList(), mapModels, result);
                }
                return result;
            }
            catch (Exception ex)
            {
                Logger.LogException(GetType().FullName, ex);
                return null;
            }
        }

        /// <summary>
        /// Recursive subtree builder: loads the models for idlist, links each one to parentModel,
        /// descends into their own ChildIds, then attaches them to the parent and appends them to
        /// the flat list.
        /// </summary>
        private void GetListByIdList(List<string> idlist, List<MapModel> list, MapModel parentModel)
        {
            try
            {
                List<MapModel> resultList = GetListByIdList(idlist);
                foreach (MapModel tempModel in resultList)
                {
                    if (parentModel != null)
                        tempModel.ParentFileModel = parentModel;
                    // Recursion happens only when at least one child id is non-empty; empty ids
                    // that are passed along simply find no row.
                    if (tempModel.ChildIds.Any(p => !string.IsNullOrEmpty(p)))
                    {
                        GetListByIdList(tempModel.ChildIds.ToList(), list, tempModel);
                    }
                }
                // The models are re-collected in idlist order so that the parent's ChildFileModels
                // keeps the stored child order.
                List<MapModel> models = new List<MapModel>();
                foreach (string id in idlist)
                {
                    MapModel model = resultList.FirstOrDefault(p => p.Identifier == id);
                    if (model != null)
                    {
                        models.Add(model);
                    }
                }
                if (parentModel != null)
                    parentModel.ChildFileModels.AddRange(models);
                // Descendants are appended during recursion before this level is appended. For a
                // parent whose children are [a, b], with c under a, the list grows as [c, a, b].
                list.AddRange(models);
            }
            catch (Exception ex)
            {
                Logger.LogException("获取指定id列表中Map列表并与指定父Map组建关系过程中出错！", ex);
            }
        }

        /// <summary>
        /// Rebuilds parentModel.ChildIds from the database and returns all descendants. Each
        /// level's direct children come first, followed by each child's descendants. For a with
        /// children [b, c] and d under b, the result is [b, c, d].
        /// </summary>
        public List<MapModel> GetAllChildren(MapModel parentModel)
        {
            try
            {
                List<MapModel> models = new List<MapModel>();

                List<MapModel> list = GetListByIdList(parentModel.Identifier);
                models.AddRange(list);
                // ChildIds is replaced, not cleared, so only ids found by the parent query remain.
                // ChildFileModels is not touched here.
                parentModel.ChildIds = new ObservableCollection<string>();
                foreach (MapModel model in list)
                {
                    if (parentModel != null)
                    {
                        model.ParentFileModel = parentModel;
                        parentModel.ChildIds.Add(model.Identifier);
                    }
                    // The recursion also resets each child's ChildIds, so the whole subtree's id
                    // lists are rebuilt from the stored parent links.
                    models.AddRange(GetAllChildren(model));
                }
                return models;
            }
            catch (Exception ex)
            {
                Logger.LogException("获取指定Map的所有子Map时出错！", ex);
                return new List<MapModel>();
            }
        }

        /// <summary>
        /// A map without a parent is handled as a top-level map: every model from GetAllMapModel is
        /// deleted row by row. A child map goes through DeleteSubModel, which also detaches it and
        /// saves its ancestors.
        /// </summary>
        public override void DeleteByRecursion(MapModel obj)
        {
            try
            {
                if (obj.ParentFileModel == null)
                {
                    List<MapModel> list = obj.GetAllMapModel();
                    foreach (MapModel model in list)
                    {
                        Delete(model);
                    }
                }
                else
                {
                    DeleteSubModel(obj, true, obj.ParentFileModel);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("删除指定Map以及其所有子Map时出错！", ex);
            }

        }

        /// <summary>
        /// Walks the map and its ChildFileModels depth-first, asking the node repository to delete
        /// the image of every node in each map's NodeModels.
        /// </summary>
        public void DeleteAllImage(MapModel map)
        {
            GuestNodeRepository nodeRepository = new GuestNodeRepository(_databaseType);
            foreach (var node in map.NodeModels)
            {
                nodeRepository.DeleteImage(node);
            }
            foreach (MapModel childMap in map.ChildFileModels)
            {
                DeleteAllImage(childMap);
            }
        }

        /// <summary>
        /// Always works against the SQLite database, whatever type the caller's own repository
        /// uses.
        /// </summary>
        public static void DeleteAllImages(MapModel map)
        {
            GuestMapRepository mapRepository = new GuestMapRepository(DatabaseType.SQLite);
            mapRepository.DeleteAllImage(map);
        }

        public override List<MapModel> GetAll()
        {
            try
            {
                return new GuestFileTableDAL(_databaseType).GetAll().ToList().ToModelList();
            }
            catch (Exception ex)
            {
                Logger.LogException("从数据库中获取所有Map时出错！", ex);
                return new List<MapModel>();
            }
        }

        /// <summary>
        /// Saves a single model only when CanSave is true. Save errors are logged and not passed
        /// on.
        /// </summary>
        public override void SaveToDatabase(MapModel obj, CallBack callBack = null)
        {
            if (!obj.CanSave)
            {
                return;
            }
            try
            {
                GuestFileTableDAL tempFileTableDAL = new GuestFileTableDAL(_databaseType);
                FileTable model = obj.ToTable();
                tempFileTableDAL.Save(model);
            }
            catch (Exception ex)
            {
                Logger.LogException("保存到数据库出错！", ex);
            }
        }

        /// <summary>
        /// Compares the two times by the Days, Hours, Minutes and Seconds parts of their
        /// difference, so any gap under one whole second counts as equal. For example, 10:00:00.200
        /// and 10:00:00.900 differ by 0.7 s, every part is zero, and the result is true.
        /// </summary>
        private bool DateEquals(DateTime dateTime1, DateTime dateTime2)
        {
            TimeSpan timeSpan = dateTime1 - dateTime2;
            if (Math.Abs(timeSpan.Days) > 0
                || Math.Abs(timeSpan.Hours) > 0
                || Math.Abs(timeSpan.Minutes) > 0
                || Math.Abs(timeSpan.Seconds) > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves a map tree in two batches: all maps from GetAllMapModel first, then all nodes
        /// under each map's root node. Only the top map's CanSave is checked; the maps beneath it
        /// are saved through the batch overload, which has no such check.
        /// </summary>
        public void SaveData(MapModel obj)
        {
            if (!obj.CanSave)
            {
                return;
            }
            try
            {
                List<MapModel> mapList = new List<MapModel>();
                mapList.AddRange(obj.GetAllMapModel());
                List<NodeModel> nodeList = new List<NodeModel>();
                foreach (MapModel model in mapList)
                {
                    if (model.RootNodeModel != null)
                        nodeList.AddRange(model.RootNodeModel.GetAllNodes());
                }
                GuestNodeRepository nodeRepository = new GuestNodeRepository(_databaseType);
                SaveToDatabase(mapList, null);
                nodeRepository.SaveToDatabase(nodeList, null);
            }
            catch (Exception ex)
            {
                Logger.LogException("递归保存指定Map时出错！", ex);
            }
        }

        /// <summary>
        /// Deep-copies a map, its child maps and its node tree into new models. When saveToDatabase
        /// is true, the copied tree is also written through SaveData. Failures are logged and
        /// rethrown.
        /// </summary>
        public MapModel CopyMapModel(MapModel mapModel, bool saveToDatabase)
        {
            try
            {
                var model = new MapModel();
                model.Name = mapModel.Name;
                model.FileType = mapModel.FileType;
                model.Expanded = mapModel.Expanded;
                model.LineType = mapModel.LineType;
                model.LayoutType = mapModel.LayoutType;
                model.SkinIndex = mapModel.SkinIndex;
                model.FontName = mapModel.FontName;
                model.FontStyle = mapModel.FontStyle;
                model.FontSize = mapModel.FontSize;
                model.BackColor = mapModel.BackColor;
                // SourceId always points at the first original. Copying A (no SourceId) gives B
                // with SourceId A; copying B gives C with SourceId A as well, not B.
                if (!string.IsNullOrEmpty(mapModel.SourceId))
                {
                    model.SourceId = mapModel.SourceId;
                }
                else
                {
                    model.SourceId = mapModel.Identifier;
                }

                mapModel.CopyTo(model, Guid.NewGuid().ToString());

                model.ModifyPriority = ModifyPriority.Normal;
                model.FileModifyPriority = ModifyPriority.Normal;
                model.ModifyTime = Utils.GetCurrentTimeStamp();

                var nodeRepository = new GuestNodeRepository(_databaseType);
                // Child maps reachable from the root node's tree are collected here so that the
                // loop below skips them. They are attached again after the node tree is copied,
                // which keeps them from being copied twice.
                List<MapModel> models = nodeRepository.GetAllChildMapModels(mapModel.RootNodeModel);
                foreach (var childFileModel in mapModel.ChildFileModels)
                {
                    if (models.Find(m => m.Identifier.Equals(childFileModel.Identifier)) == null)
                    {
                        var childModel = CopyMapModel(childFileModel, saveToDatabase);
                        // saveData is false because the new parent is not yet saved; the whole
                        // tree is written at the end by SaveData when requested.
                        AddSubModel(childModel, false, model);
                    }
                }

                var rootModel = mapModel.RootNodeModel;
                if (rootModel != null)
                {
                    // The original root node is pointed back at its own map before copying,
                    // because CopyNodeModel receives only the node.
                    rootModel.MapModel = mapModel;
                    var rootNodeModel = nodeRepository.CopyNodeModel(rootModel, saveToDatabase, true);
                    // Every copied node is moved to the new map, both by reference and by MapId,
                    // so none stays tied to the source map.
                    foreach (NodeModel nodeModel in rootNodeModel.GetAllNodes())
                    {
                        nodeModel.MapModel = model;
                        nodeModel.MapId = model.Identifier;
                    }
                    model.RootNodeModel = rootNodeModel;
                    model.RootNodeId = rootNodeModel.Identifier;
                    foreach (MapModel childModel in nodeRepository.GetAllChildMapModels(model.RootNodeModel))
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
            catch (Exception ex)
            {
                Logger.LogException("复制指定Map时出错！", ex);
                throw;
            }
        }

        /// <summary>
        /// Moves or adds subModel under sourceModel. If it is still listed under an old parent, it
        /// is detached first, and both the old and new parent chains are restamped with the same
        /// time.
        /// </summary>
        public void AddSubModel(MapModel subModel, bool saveData, MapModel sourceModel)
        {
            string modifyTime = Utils.GetCurrentTimeStamp();
            List<MapModel> list = new List<MapModel>();
            //先从旧的集合中移除.此处一定是先移除再添加
            if (subModel.ParentFileModel != null
                && subModel.ParentFileModel.ChildFileModels != null
                && subModel.ParentFileModel.ChildFileModels.Contains(subModel))
            {
                MapModel oldParentModel = subModel.ParentFileModel;
                // With saveData true, RemoveModel already saves the old side once; that side is
                // then saved again in the final batch.
                RemoveModel(subModel, saveData, oldParentModel);
                oldParentModel.ModifyPriority = ModifyPriority.Normal;
                oldParentModel.FileModifyPriority = ModifyPriority.Normal;
                oldParentModel.ModifyTime = modifyTime;
                list.Add(oldParentModel);
                //更新当前所在Map路径上所有父模型ModifyTime
                List<MapModel> parentModels1 = UpdateParentPathModifyTime(oldParentModel);
                list.AddRange(parentModels1);
            }

            //下面是标准添加过程
            sourceModel.ChildFileModels.Add(subModel);
            sourceModel.ChildIds.Add(subModel.Identifier);
            subModel.ParentFileModel = sourceModel;
            subModel.ParentId = sourceModel.Identifier;
            subModel.ModifyPriority = ModifyPriority.Normal;
            subModel.FileModifyPriority = ModifyPriority.Normal;
            subModel.ModifyTime = modifyTime;
            sourceModel.ModifyPriority = ModifyPriority.Normal;
            sourceModel.FileModifyPriority = ModifyPriority.Normal;
            sourceModel.ModifyTime = modifyTime;
            list.Add(subModel);
            list.Add(sourceModel);
            //更新当前所在Map路径上所有父模型ModifyTime
            List<MapModel> parentModels2 = UpdateParentPathModifyTime(sourceModel);
            list.AddRange(parentModels2);
            // The old and new ancestor chains can share maps, for example a common root.
            // MapComparer drops repeats so that each model is saved once.
            list = list.Distinct(new MapComparer()).ToList();
            if (saveData)
            {
                SaveToDatabase(list);
            }
        }

        /// <summary>
        /// Deletes only this map's row and, if it has a root node, its nodes. The in-memory links
        /// and child maps are left to the caller. Errors are logged and rethrown.
        /// </summary>
        public void Delete(MapModel mapModel)
        {
            try
            {
                GuestFileTableDAL tempFileTableDAL = new GuestFileTableDAL(_databaseType);
                tempFileTableDAL.Delete(mapModel.Identifier);
                if (mapModel.RootNodeModel != null)
                {
                    GuestNodeRepository repository = new GuestNodeRepository(_databaseType);
                    repository.DeleteNodeByMap(mapModel);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("删除指定Map时出错！", ex);
                throw;
            }
        }

        /// <summary>
        /// Detaches subModel from mapModel in memory, stamps both with one time, and pushes that
        /// time up mapModel's ancestors. There is no exception handling here, so failures reach the
        /// caller.
        /// </summary>
        public void RemoveModel(MapModel subModel, bool saveData, MapModel mapModel)
        {
            mapModel.ChildFileModels.Remove(subModel);
            mapModel.ChildIds.Remove(subModel.Identifier);
            subModel.ParentId = null;
            subModel.ParentFileModel = null;
            var modifyTime = Utils.GetCurrentTimeStamp();
            subModel.ModifyPriority = ModifyPriority.Normal;
            subModel.FileModifyPriority = ModifyPriority.Normal;
            subModel.ModifyTime = modifyTime;
            mapModel.ModifyPriority = ModifyPriority.Normal;
            mapModel.FileModifyPriority = ModifyPriority.Normal;
            mapModel.ModifyTime = modifyTime;
            List<MapModel> parentModels = UpdateParentPathModifyTime(mapModel);
            // This list is not de-duplicated, unlike the one in AddSubModel; it holds the child,
            // the old parent and that parent's ancestors.
            List<MapModel> list = new List<MapModel> { subModel, mapModel };
            list.AddRange(parentModels);
            if (saveData)
            {
                SaveToDatabase(list);
            }
        }

        /// <summary>
        /// Returns mapModel's ancestors, nearest first, without mapModel itself. For C under B
        /// under A, the result is [B, A]. Each ancestor gets C's ModifyTime, and its priority is
        /// raised, never lowered, to C's. A null mapModel gives an empty list.
        /// </summary>
        public List<MapModel> UpdateParentPathModifyTime(MapModel mapModel)
        {
            List<MapModel> list = new List<MapModel>();
            MapModel parentModel = mapModel?.ParentFileModel;
            while (parentModel != null)
            {
                parentModel.ModifyTime = mapModel.ModifyTime;
                if (parentModel.ModifyPriority < mapModel.ModifyPriority)
                {
                    parentModel.ModifyPriority = mapModel.ModifyPriority;
                    parentModel.FileModifyPriority = mapModel.ModifyPriority;
                }
                list.Add(parentModel);
                parentModel = parentModel.ParentFileModel;
            }
            return list;
        }

        /// <summary>
        /// Like AddSubModel, but places subModel at an index. Errors are logged and rethrown.
        /// </summary>
        public void InsertSubModel(MapModel subModel, int index, bool isSave, MapModel source)
        {
            try
            {
                // When the two collections disagree in length, ChildIds is cut down to the ids
                // that have a loaded model, so that index positions match in both. For ids [a, b,
                // c] with models [a, c], the ids become [a, c].
                if (source.ChildFileModels.Count != source.ChildIds.Count)
                {
                    ObservableCollection<string> ids = new ObservableCollection<string>();
                    // The loop reads the original ChildIds and removes entries from this copy, so
                    // the collection being enumerated is never changed.
                    ids.AddRange(source.ChildIds);
                    foreach (var id in source.ChildIds)
                    {
                        bool existsFlag = false;
                        foreach (var model in source.ChildFileModels)
                        {
                            if (model.Identifier.Equals(id))
                            {
                                existsFlag = true;
                            }
                        }
                        if (!existsFlag)
                        {
                            ids.Remove(id);
                        }
                    }
                    source.ChildIds = ids;
                }
                string modifyTime = Utils.GetCurrentTimeStamp();
                List<MapModel> list = new List<MapModel>();
                if (subModel.ParentFileModel != null
                    && subModel.ParentFileModel.ChildFileModels != null
                    && subModel.ParentFileModel.ChildFileModels.Contains(subModel))
                {
                    MapModel oldParentModel = subModel.ParentFileModel;
                    // When moving within the same parent, removal happens first, so the index
                    // applies to the shorter list. Moving x in [x, y, z] to index 2 leaves [y, z],
                    // and 2 is not less than 2, so x is appended: [y, z, x].
                    RemoveModel(subModel, isSave, oldParentModel);
                    oldParentModel.ModifyPriority = ModifyPriority.Normal;
                    oldParentModel.FileModifyPriority = ModifyPriority.Normal;
                    oldParentModel.ModifyTime = modifyTime;
                    list.Add(oldParentModel);
                    var parentModels = UpdateParentPathModifyTime(oldParentModel);
                    list.AddRange(parentModels);
                }

                // An index at or past the end appends. The id is added only if missing, which
                // keeps ChildIds free of duplicates.
                if (index < source.ChildFileModels.Count)
                {
                    source.ChildFileModels.Insert(index, subModel);
                    if (!source.ChildIds.Contains(subModel.Identifier))
                    {
                        source.ChildIds.Insert(index, subModel.Identifier);
                    }
                }
                else
                {
                    source.ChildFileModels.Add(subModel);
                    if (!source.ChildIds.Contains(subModel.Identifier))
                    {
                        source.ChildIds.Add(subModel.Identifier);
                    }
                }
                subModel.ParentFileModel = source;
                subModel.ParentId = source.Identifier;
                source.ModifyPriority = ModifyPriority.Normal;
                source.FileModifyPriority = ModifyPriority.Normal;
                source.ModifyTime = modifyTime;
                subModel.ModifyPriority = ModifyPriority.Normal;
                subModel.FileModifyPriority = ModifyPriority.Normal;
                subModel.ModifyTime = modifyTime;
                list.Add(subModel);
                list.Add(source);
                //更新当前Source中所有父模型ModifyTime
                List<MapModel> parentModels1 = UpdateParentPathModifyTime(source);
                list.AddRange(parentModels1);
                list = list.Distinct(new MapComparer()).ToList();
                if (isSave)
                {
                    SaveToDatabase(list);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("在向指定Map的子Map列表中插入子Map时出错！", ex);
                throw;
            }
        }

        /// <summary>
        /// Builds a node tree recursively from stored nodes, starting at identifier. Each level
        /// runs in Task.Run and blocks on Result, so the call is synchronous for the caller.
        /// </summary>
        public NodeModel CreateNodeTreeFromDB(string identifier, MapModel source)
        {
            try
            {
                // An exception inside the task comes out of Result wrapped, is caught below, and
                // that branch yields null. A parent call then skips the null child, so one failed
                // node drops only its own subtree.
                return Task.Run<NodeModel>(() =>
                {
                    var nodeRepository = new GuestNodeRepository(_databaseType);
                    var result = nodeRepository.GetModel(identifier);
                    if (result != null)
                    {
                        foreach (string id in result.ChildIds)
                        {
                            var node = CreateNodeTreeFromDB(id, source);
                            if (node != null)
                            {
                                node.Parent = result;
                                result.Children.Add(node);
                            }
                        }
                        // Content maps are looked up only among the direct ChildFileModels of
                        // source. The filtered sequence is enumerated twice, once to add the
                        // models and once to link them back to the node.
                        var contentMapModels = source.ChildFileModels.Where(s => result.ContentMapIds.Contains(s.Identifier));
                        result.ContentMapModels.AddRange(contentMapModels);
                        foreach (var contentMapModel in contentMapModels)
                        {
                            contentMapModel.SourceNodeModel = result;
                        }

                        result.MapModel = source;
                    }
                    return result;
                }).Result;
            }
            catch (Exception ex)
            {
                Logger.LogException("创建节点模型时出错！", ex);
                return null;
            }
        }

        /// <summary>
        /// Builds an unsaved, expanded top-level map with a new identifier; the caller decides
        /// whether to save it.
        /// </summary>
        public MapModel CreateRootModel()
        {
            return new MapModel()
            {
                Identifier = Guid.NewGuid().ToString(),
                Name = "新建文件夹",
                Expanded = true,
                BackColor = "#FFFFFF"
            };
        }

        /// <summary>
        /// Shortcut that always clears the deleted map's entries from its source node.
        /// </summary>
        private void DeleteSubModel(MapModel subModel, bool saveData, MapModel source)
        {
            DeleteSubModel(subModel, true, saveData, source);
        }

        /// <summary>
        /// Deletes subModel and its whole ChildFileModels subtree from memory and storage, clears
        /// its links from the node that holds it as content, then restamps and optionally saves
        /// source and source's ancestors.
        /// </summary>
        public void DeleteSubModel(MapModel subModel, bool deleteFromSourceNode, bool saveData, MapModel source)
        {
            try
            {
                // Detaching happens only if subModel has a parent and source lists it; otherwise
                // the collections are left as they are, but the row is still deleted.
                if (subModel.ParentFileModel != null && source.ChildFileModels.Contains(subModel))
                {
                    source.ChildFileModels.Remove(subModel);
                    source.ChildIds.Remove(subModel.Identifier);
                }
                //递归删除子模型
                if (subModel.ChildFileModels.Count > 0)
                {
                    // The children are copied first because each recursive call removes its item
                    // from subModel.ChildFileModels, which would break enumeration of the live
                    // collection.
                    List<MapModel> children = new List<MapModel>();
                    children.AddRange(subModel.ChildFileModels);
                    foreach (var item in children)
                    {
                        // The recursive calls go through the shortcut overload and pass true for
                        // saveData, so each nested deletion saves its parent chain regardless of
                        // the outer saveData.
                        DeleteSubModel(item, true, subModel);
                    }
                }
                //删除记录内容图片的节点中对应的数据
                if (deleteFromSourceNode && subModel.SourceNodeModel != null)
                {
                    if (subModel.SourceNodeModel.ContentMapModels.Count > 0)
                    {
                        subModel.SourceNodeModel.ContentMapModels.Remove(subModel);
                    }
                    if (subModel.SourceNodeModel != null)
                    {
                        if (subModel.SourceNodeModel.ContentMapIds.Count > 0)
                        {
                            subModel.SourceNodeModel.ContentMapIds.Remove(subModel.Identifier);
                            // The matching ContentMapInfos entry is removed along with the id, so
                            // the node keeps no record of a deleted content map.
                            var contentMapInfo = subModel.SourceNodeModel.ContentMapInfos.FirstOrDefault(p => subModel.identifier.Equals(p.ContentMapId));
                            if (contentMapInfo != null)
                            {
                                subModel.SourceNodeModel.ContentMapInfos.Remove(contentMapInfo);
                            }
                        }
                    }
                }
                //移除后删除数据
                Delete(subModel);

                // The source is restamped after the row is deleted, so the saved parent carries
                // the time of the change.
                source.ModifyPriority = ModifyPriority.Normal;
                source.FileModifyPriority = ModifyPriority.Normal;
                source.ModifyTime = Utils.GetCurrentTimeStamp();
                //更新当前所在模型路径上所有父模型ModifyTime
                List<MapModel> parentModels = UpdateParentPathModifyTime(source);

                List<MapModel> list = new List<MapModel> { source };
                list.AddRange(parentModels);
                if (saveData)
                {
                    SaveToDatabase(list);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("从指定Map的子Map列表中删除指定子Map时出错！", ex);
            }

        }

        /// <summary>
        /// Creates a child map under parentModel that starts from parentModel's copied settings and
        /// then gets new style values. A null parent returns null, and errors are logged with a
        /// null result.
        /// </summary>
        public MapModel AddNewMapModelFromMap(MapModel parentModel, int skinIndex, PageLayoutType layoutType, MMLineType lineType, MMMapType mapType, bool isSave)
        {
            if (parentModel == null)
            {
                return null;
            }

            try
            {
                MapModel model = new MapModel();
                // Because null is passed as the identifier to CopyTo, the new model's Identifier
                // depends on CopyTo; the ChildIds entry below uses whatever value it set.
                parentModel.CopyTo(model, null);
                model.ParentId = parentModel.Identifier;
                model.Name = LanguageHelper.GetValue("NewFile");
                model.SkinIndex = skinIndex;
                model.LayoutType = layoutType;
                model.LineType = lineType;
                model.FileType = mapType;
                model.Expanded = false;
                model.FontName = "宋体";
                model.FontSize = 14;
                model.FontStyle = 0;
                model.BackColor = parentModel.BackColor;
                model.ParentFileModel = parentModel;
                parentModel.ChildIds.Add(model.Identifier);
                parentModel.ChildFileModels.Add(model);
                // The save happens before a slide map gets its root node, so that node is added to
                // NodeModels only in memory.
                if (isSave)
                {
                    SaveToDatabase(model);
                }
                if (mapType == MMMapType.SlideMap)
                {
                    GuestNodeRepository tempNodeRepository = new GuestNodeRepository(_databaseType);
                    NodeModel slideNodeModel = tempNodeRepository.CreateRootModel(model, true);
                    model.NodeModels.Add(slideNodeModel);
                }
                return model;
            }
            catch (Exception ex)
            {
                Logger.LogException("在指定Map上创建子Map时出错！", ex);
                return null;
            }
        }

        /// <summary>
        /// Builds a detached, unsaved map with a new identifier; only SlideMap maps get a root
        /// node, created through the node repository.
        /// </summary>
        public MapModel CreateNewMapModel(int skinIndex, PageLayoutType layoutType, MMLineType lineType, MMMapType mapType)
        {
            try
            {
                MapModel model = new MapModel();
                model.Identifier = Guid.NewGuid().ToString();
                model.Name = LanguageHelper.GetValue("NewFile");
                model.SkinIndex = skinIndex;
                model.LayoutType = layoutType;
                model.LineType = lineType;
                model.FileType = mapType;
                model.Expanded = false;
                model.FontName = "宋体";
                model.FontSize = 14;
                model.FontStyle = 0;
                if (mapType == MMMapType.SlideMap)
                {
                    GuestNodeRepository tempNodeRepository = new GuestNodeRepository(_databaseType);
                    NodeModel slideNodeModel = tempNodeRepository.CreateRootModel(model, true);
                    model.NodeModels.Add(slideNodeModel);
                }
                return model;
            }
            catch (Exception ex)
            {
                Logger.LogException("创建Map时出错！", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the map itself first, followed by every descendant loaded through the recursive
        /// builder. An unknown id gives an empty list, because GetModel already turns failures into
        /// null.
        /// </summary>
        public List<MapModel> GetAllChildrenMapModels(string mapID)
        {
            MapModel mapModel = GetModel(mapID);
            List<MapModel> models = new List<MapModel>();
            try
            {
                if (mapModel != null)
                {
                    models.Add(mapModel);
                    if (mapModel.ChildIds.Any())
                    {
                        GetListByIdList(mapModel.ChildIds.ToList(), models, mapModel);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("获取指定项目下所有Map时出错!", ex);
            }
            return models;
        }

        /// <summary>
        /// Lists the SlideMap maps in source's subtree that could hold content for the node,
        /// excluding the node's own map subtree and every ancestor of the node's map.
        /// </summary>
        public List<MapModel> SearchFitContentMapForNodeModel(Model.Node.NodeModel nodeModel, MapModel source)
        {
            // Returning null ends the search of the node's own map and everything beneath it; the
            // caller's null check treats it as no results.
            if (nodeModel.MapModel.Equals(source))
                return null;

            List<MapModel> results = new List<MapModel>();
            try
            {
                if (source.ChildFileModels != null && source.ChildFileModels.Count > 0)
                {
                    foreach (var childModel in source.ChildFileModels)
                    {
                        var models = SearchFitContentMapForNodeModel(nodeModel, childModel);
                        if (models != null && models.Count > 0)
                        {
                            results.AddRange(models);
                        }
                    }
                }
                if (source.FileType == MMMapType.SlideMap)
                {
                    bool flag = false;
                    var parentModel = nodeModel.MapModel.ParentFileModel;
                    // A SlideMap that is an ancestor of the node's map is excluded. For a slide
                    // map R that contains the node's map M, R is skipped, while a sibling slide
                    // map S under R is listed.
                    while (parentModel != null)
                    {
                        if (parentModel.Equals(source))
                        {
                            flag = true;
                            break;
                        }
                        parentModel = parentModel.ParentFileModel;
                    }

                    if (!flag)
                    {
                        results.Add(source);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("根据节点搜索指定Map时出错！", ex);
            }
            return results;
        }

        /// <summary>
        /// Searches source and its child maps for nodes matching key and returns one SearchResult
        /// per matching map, with the parent before its children.
        /// </summary>
        public List<SearchResult> SearchResultForNodeWithKey(string key, MapModel source)
        {
            List<SearchResult> results = new List<SearchResult>();
            try
            {
                // Maps without a root node, or of type Normal, are not searched themselves, but
                // their child maps still are.
                if (source.RootNodeModel != null && source.FileType != MMMapType.Normal)
                {
                    GuestNodeRepository nodeRepository = new GuestNodeRepository(_databaseType);
                    List<NodeModel> matchNodes = nodeRepository.SearchResultForNodeWithKey(key, source.RootNodeModel);
                    if (matchNodes.Count > 0)
                    {
                        SearchResult searchResult = new SearchResult(source, matchNodes);
                        results.Add(searchResult);
                    }
                }
                if (source.ChildFileModels != null)
                {
                    foreach (var childModel in source.ChildFileModels)
                    {
                        var models = SearchResultForNodeWithKey(key, childModel);
                        if (models.Count > 0)
                        {
                            results.AddRange(models);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("搜索内容命中指定关键字的节点时出错！", ex);
            }
            return results;
        }

        /// <summary>
        /// Walks the children backwards because each DeleteSubModel call removes the current child
        /// from ChildFileModels; the lower indices stay valid as the list shrinks.
        /// </summary>
        private void ClearChildModels(MapModel model)
        {
            try
            {
                if (model.ChildFileModels != null)
                {
                    for (int i = model.ChildFileModels.Count - 1; i >= 0; i--)
                    {
                        DeleteSubModel(model.ChildFileModels[i], true, model);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("清空指定Map下所有子Map时出错！", ex);
            }
        }

        /// <summary>
        /// Creates a named child map that takes its font and colour from model. It is saved before
        /// it is attached, and missing child collections on model are created first. There is no
        /// exception handling here.
        /// </summary>
        public MapModel CreateMapModel(MMMapType type, string name, PageLayoutType layoutType, int skinIndex, MMLineType lineType, MapModel model)
        {
            MapModel childModel = new MapModel();
            childModel.Identifier = Guid.NewGuid().ToString();
            childModel.Name = name;
            childModel.SkinIndex = skinIndex;
            childModel.LayoutType = layoutType;
            childModel.ParentFileModel = model;
            childModel.ParentId = model.Identifier;
            childModel.LineType = lineType;
            childModel.FontName = model.FontName;
            childModel.FontStyle = model.FontStyle;
            childModel.FontSize = model.FontSize;
            childModel.BackColor = model.BackColor;
            SaveToDatabase(childModel);
            if (model.ChildFileModels == null)
            {
                model.ChildFileModels = new ObservableCollection<MapModel>();
            }
            model.ChildFileModels.Add(childModel);
            if (model.ChildIds == null)
            {
                model.ChildIds = new ObservableCollection<string>();
            }
            model.ChildIds.Add(childModel.Identifier);

            return childModel;
        }

        /// <summary>
        /// For every map in the tree, loads the image of each ContentImageNode from
        /// rootPath/image/{node identifier}. For example, root "root" and node "n1" give
        /// root\image\n1.
        /// </summary>
        public void LoadAllImageForContentImageNode(MapModel mapModel, string rootPath)
        {
            try
            {
                if (mapModel == null)
                {
                    return;
                }
                List<MapModel> list = mapModel.GetAllMapModel();
                GuestNodeRepository nodeRepository = new GuestNodeRepository(_databaseType);
                foreach (var map in list)
                {
                    if (map.RootNodeModel != null)
                    {
                        ObservableCollection<NodeModel> nodeModels = new ObservableCollection<NodeModel>(map.RootNodeModel.GetAllNodes().Where(s => s.NodeType == MMNodeType.ContentImageNode));
                        foreach (NodeModel node in nodeModels)
                        {
                            string imagePath = Path.Combine(rootPath, "image", node.Identifier);
                            nodeRepository.LoadImage(node, imagePath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("加载指定Map下所有节点图片时出错", ex);
            }
        }

        /// <summary>
        /// Works like the image loader above, but writes to rootPath/{node identifier} with no
        /// image folder, so the two paths differ for the same root.
        /// </summary>
        public void SaveAllImageToLocal(MapModel mapModel, string rootPath)
        {
            try
            {
                if (mapModel == null)
                {
                    return;
                }
                List<MapModel> list = mapModel.GetAllMapModel();
                GuestNodeRepository nodeRepository = new GuestNodeRepository(_databaseType);
                foreach (var map in list)
                {
                    if (map.RootNodeModel != null)
                    {
                        ObservableCollection<NodeModel> nodeModels = new ObservableCollection<NodeModel>(map.RootNodeModel.GetAllNodes().Where(s => s.NodeType == MMNodeType.ContentImageNode));
                        foreach (NodeModel node in nodeModels)
                        {
                            string imagePath = Path.Combine(rootPath, node.Identifier);
                            nodeRepository.SaveImageToLocal(node, imagePath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("保存指定Map下所有节点图片至本地时出错", ex);
            }
        }

        /// <summary>
        /// Only suppresses finalization. The repository keeps no DAL or connection of its own,
        /// because each method builds its own.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
