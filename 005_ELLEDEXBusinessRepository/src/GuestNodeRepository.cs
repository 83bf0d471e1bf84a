/*
 * Stores, loads and edits mind-map nodes (NodeModel) in the node table through GuestNodeTebleDAL,
 * and rebuilds node trees from the rows. Edits that add, move, remove or delete a child keep
 * parallel collections on the parent in step: Children with ChildIds, and
 * LeftChildren/RightChildren with LeftNodeIDs/RightNodeIDs. Before changing a parent, these edits
 * take a snapshot of it for FileModifyCheckManager, and they save the affected rows afterwards.
 * Loading starts at a map's root node and walks ChildIds and bracket sub-node ids, setting Parent,
 * MapModel, side lists and attached content maps. Image bytes are cached as <id>.png in an Images
 * folder under roaming application data, and static helpers convert and JPEG-compress images to a
 * configured size. Most failures are logged and swallowed, while edit operations log and rethrow.
 */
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
using ELLEDEX.Business.Model.ContentMap;
using ELLEDEX.Business.Model.Formula;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ELLEDEX.Business.Model.Bracket;

namespace ELLEDEX.Business.Repository
{
    /// <summary>
    /// 游客模式/登录模式/访谈者模式
    /// </summary>
    public class GuestNodeRepository : BaseRepository<NodeModel>, IDisposable
    {
        #region delete

        /// <summary>
        /// 删除时隐形的子节点递归删除
        /// </summary>
        /// <param name="obj"></param>
        public override void DeleteByRecursion(NodeModel obj)
        {
            // Only the parent's ChildIds is updated here. Parent.Children still holds obj, so
            // callers that need Children kept in step, such as DeleteSubModel, remove it
            // themselves. Any exception is logged and not rethrown, so rows already deleted before
            // the failure stay deleted.
            try
            {
                if (obj.Parent != null)
                {
                    obj.Parent.ChildIds.Remove(obj.Identifier);
                }
                // Rows are found by walking Children, not ChildIds. A descendant's row is deleted
                // only if that descendant is loaded into its parent's Children.
                RemoveData(obj);
            }
            catch (Exception e)
            {
                Logger.LogException("递归删除节点时出错！", e);
            }
        }

        /// <summary>
        /// Deletes obj's own row first, then recurses depth-first into each child, creating a new
        /// DAL for every node visited. A two-level tree of root R with children A and B deletes R,
        /// then A with its subtree, then B with its subtree.
        /// </summary>
        private void RemoveData(NodeModel obj)
        {
            GuestNodeTebleDAL guestNodeTebleDAL = new GuestNodeTebleDAL(_databaseType);
            guestNodeTebleDAL.Delete(obj.Identifier);
            foreach (NodeModel model in obj.Children)
            {
                RemoveData(model);
            }
        }

        #endregion


        #region map

        public void DeleteNodeByMap(MapModel mapModel)
        {
            // Hands the map's Identifier to DeleteByFile, so the rows the DAL links to that map
            // are removed in one call. In-memory models and cached image files are left untouched.
            GuestNodeTebleDAL guestNodeTebleDAL = new GuestNodeTebleDAL(_databaseType);
            guestNodeTebleDAL.DeleteByFile(mapModel.Identifier);
        }

        #endregion


        #region other

        #region NodeModel

        public override List<NodeModel> GetAll()
        {
            try
            {
                GuestNodeTebleDAL guestNodeTebleDAL = new GuestNodeTebleDAL(_databaseType);
                // The DAL result is materialized with ToList before it is converted to models. Any
                // failure during the query or the conversion yields an empty list, so an empty
                // table and an error look the same to callers.
                return guestNodeTebleDAL.GetAll().ToList().ToModelList();
            }
            catch (Exception e)
            {
                Logger.LogException("从数据库获取所有节点列表时出错！", e);
                return new List<NodeModel>();
            }
        }
        public override void RollBack()
        {
            // A fresh DAL is created for the call. What RollBack undoes is decided entirely by
            // GuestNodeTebleDAL.
            GuestNodeTebleDAL GuestNodeTebleDAL = new GuestNodeTebleDAL(_databaseType);
            GuestNodeTebleDAL.RollBack();
        }

        #region 回调
        /// <summary>
        ///     保存到数据库
        /// </summary>
        /// <param name="obj">参数</param>
        /// <param name="callBack">回调函数</param>
        public override void SaveToDatabase(NodeModel obj, CallBack callBack = null)
        {
            // flag is true only when the DAL Save call returns true. If a callback is given, it
            // runs exactly once per call: with false when CanSave is off, false after an
            // exception, and otherwise with the DAL's result.
            bool flag = false;
            if (!obj.CanSave)
            {
                if (callBack != null)
                {
                    callBack(flag);
                }
                return;
            }
            try
            {
                // The image file is written before the row. SaveImage catches its own errors, so a
                // failed file write does not stop the row from being saved.
                SaveImage(obj);
                GuestNodeTebleDAL guestNodeTebleDAL = new GuestNodeTebleDAL(_databaseType);
                flag = guestNodeTebleDAL.Save(obj.ToTable());
            }
            catch (Exception e)
            {
                Logger.LogException("保存单个节点至数据库时出错！", e);
            }
            // The callback is invoked outside the try block, so an exception thrown by the
            // callback itself reaches the caller and is not logged here.
            if (callBack != null)
            {
                callBack(flag);
            }
        }

        private bool DateEquals(DateTime dateTime1, DateTime dateTime2)
        {
            // Only the Days, Hours, Minutes and Seconds parts are compared, so sub-second
            // differences count as equal. 10:00:00.200 against 10:00:00.900 gives 700 ms, every
            // checked part is zero, and the result is true. A gap of 1.5 s has Seconds = 1 and
            // returns false.
            TimeSpan timeSpan = dateTime1 - dateTime2;
            if (Math.Abs(timeSpan.Days) > 0 ||
                Math.Abs(timeSpan.Hours) > 0 ||
                Math.Abs(timeSpan.Minutes) > 0 ||
                Math.Abs(timeSpan.Seconds) > 0)
            {
                return false;
            }
            return true;
        }
        private void SaveImage(NodeModel obj)
        {
            try
            {
                // Only image nodes that carry bytes in memory are written. Other node types, and
                // image nodes whose ContentImage is null, leave the disk unchanged.
                if (obj.NodeType == MMNodeType.Image && obj.ContentImage != null)
                {
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MindMaker\1.0.0.0\Images";
                    string name = obj.Identifier + ".png";
                    // The Images folder is created on first use. The file name is the node
                    // Identifier plus .png.
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    string fileName = Path.Combine(path, name);
                    // An existing file is never overwritten. Once <Identifier>.png exists, later
                    // changes to ContentImage for the same identifier are not written by this
                    // method. SaveImageToLocal, however, does write compressed bytes back to the
                    // cached file itself.
                    if (!File.Exists(fileName))
                    {
                        File.WriteAllBytes(fileName, obj.ContentImage);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException("存储指定节点图片时出错！", e);
            }
        }
        public bool SaveData(NodeModel obj)
        {
            // A node that cannot be saved is treated as nothing to do and reports success. Its
            // subtree is not visited either.
            if (!obj.CanSave)
            {
                return true;
            }
            try
            {
                List<NodeModel> list = new List<NodeModel>();
                // Everything GetAllNodes returns for obj goes into one batch. CanSave is checked
                // only on obj itself and not on each collected node.
                list.AddRange(obj.GetAllNodes());
                SaveToDatabase(list);
                // The batch overload catches its own exceptions and its DAL result is not
                // inspected here. A true result therefore means only that no exception escaped
                // while the nodes were being collected.
                return true;
            }
            catch (Exception e)
            {
                Logger.LogException("递归保存节点数据时出错！", e);
                return false;
            }
        }
        public void DeleteImage(NodeModel nodeModel)
        {
            // Only image nodes are handled. The file path comes from ImageUtil.GetImageNodeResFile
            // for the identifier, and a missing file is simply skipped.
            if (nodeModel.NodeType == MMNodeType.Image)
            {
                try
                {
                    string file = ImageUtil.GetImageNodeResFile(nodeModel.Identifier);
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
                catch (Exception e)
                {
                    // A failed delete, for example a locked file, is logged and swallowed. The
                    // node itself is not affected.
                    Logger.LogException("删除指定节点图片时出错！", e);
                }
            }
        }
        public NodeModel CopyNodeModel(NodeModel source, bool saveToDatabase, bool copySubMap = true)
        {
            try
            {
                // Builds a new node, copies properties across, recursively copies children and, if
                // copySubMap is set, attached content maps. It can optionally save each copy. The
                // copy gets a fresh GUID string through CopyTo, and children are re-linked to it.
                NodeModel target = new NodeModel();
                #region CopyImageSourceId
                if (source.NodeType == MMNodeType.Image)
                {
                    // The returned path is discarded. The call is kept for its side effect of
                    // creating the Images folder when it is missing.
                    GetContentImagePath(source);
                    
                    // SourceImageID names the cached file the copy should show. If
                    // <source.Identifier>.png exists, that name is used. Otherwise an existing
                    // <SourceImageID>.png is used. Otherwise the value falls back to
                    // source.Identifier even though no such file exists yet.
                    if (IsImageName(source.Identifier))
                    {
                        target.SourceImageID = source.Identifier.Clone() as string;
                    }
                    else if (!string.IsNullOrEmpty(source.SourceImageID)&&IsImageName(source.SourceImageID))
                    {
                        target.SourceImageID = source.SourceImageID;
                    }
                    else
                    {
                        target.SourceImageID = source.Identifier.Clone() as string;
                    }
                }
                // SourceId always points at the first node in a copy chain. Copying A gives B with
                // SourceId = A, and copying B gives C whose SourceId is also A, because B's
                // SourceId is already set.
                if (!string.IsNullOrEmpty(source.SourceId))
                {
                    target.SourceId = source.SourceId;
                }
                else
                {
                    target.SourceId = source.Identifier;
                }
                #endregion
                target.MapId = source.MapId;
                // CopyTo receives the new GUID string. The explicit assignments that follow then
                // set display properties directly from source.
                source.CopyTo(target, Guid.NewGuid().ToString());
                target.NodeType = source.NodeType;
                target.Text = source.Text;
                target.FontName = source.FontName;
                target.FontSize = source.FontSize;
                target.FontStyle = source.FontStyle;
                target.TextColor = source.TextColor;
                target.BackColor = source.BackColor;
                target.BorderColor = source.BorderColor;
                target.ImageSize = source.ImageSize;
                target.Alignment = source.Alignment;
                target.ImageUrl = source.ImageUrl;
                target.IsFolded = source.IsFolded;
                // A new dictionary is built so that later width changes on the copy do not alter
                // the source's CustomWidth. A null source dictionary stays null.
                target.CustomWidth = source.CustomWidth == null ? null : new Dictionary<string, int>(source.CustomWidth);
                // The copy shares the same MapModel instance as the source and is not re-pointed
                // to any copied map.
                target.MapModel = source.MapModel;
                // CopyFormulaModels builds new FormulaModel objects, so editing a formula on the
                // copy leaves the source's formulas unchanged.
                target.FormulaModels = new ObservableCollection<FormulaModel>(CopyFormulaModels(source));
                target.CurrentBorderColor = source.CurrentBorderColor;
                target.CurrentBackColor = source.CurrentBackColor;
                target.CurrentFontName = source.CurrentFontName;
                target.CurrentFontSize = source.CurrentFontSize;
                target.CurrentFontStyle = source.CurrentFontStyle;
                target.CurrentTextColor = source.CurrentTextColor;
                if (source.ContentImage != null)
                {
                    // Arrays are reference types, so the copy shares the same byte array as the
                    // source rather than holding its own bytes.
                    target.ContentImage = source.ContentImage;
                }
                // The branch runs when either Children or ChildIds is non-empty. If ChildIds lists
                // ids but Children is empty, the copy ends up with empty Children and ChildIds.
                if (source.Children.Count > 0 || (source.ChildIds != null && source.ChildIds.Any()))
                {
                    List<string> list1 = new List<string>();
                    ObservableCollection<NodeModel> list = new ObservableCollection<NodeModel>();
                    foreach (NodeModel sourceSubModel in source.Children)
                    {
                        // Children are always copied with copySubMap at its default of true,
                        // whatever the caller passed. Each child is saved inside its own recursive
                        // call, before the parent copy is saved.
                        NodeModel childCopy = CopyNodeModel(sourceSubModel, saveToDatabase);
                        childCopy.ParentId = target.Identifier;
                        childCopy.Parent = target;
                        list.Add(childCopy);
                        list1.Add(childCopy.Identifier);
                    }

                    // Side lists are mapped by position. list is built in the same order as
                    // source.Children, so the copy of the child at index i is list[i]. With
                    // Children [X, Y, Z] and LeftNodeIDs [Z], index 2 gives the copy of Z.
                    if (source.LeftNodeIDs != null && source.LeftNodeIDs.Count > 0)
                    {
                        List<string> ID = new List<string>();
                        ObservableCollection<NodeModel> childs = new ObservableCollection<NodeModel>();
                        foreach (string id in source.LeftNodeIDs)
                        {
                            // An id with no matching child makes FirstOrDefault return null, and
                            // IndexOf(null) returns -1. That id is then skipped rather than added.
                            int index = source.Children.IndexOf(source.Children.FirstOrDefault(p => p.Identifier.Equals(id)));
                            if (index >= 0 && index < list.Count)
                            {
                                ID.Add(list[index].Identifier);
                                childs.Add(list[index]);
                            }
                        }

                        target.LeftNodeIDs = new ObservableCollection<string>(ID);
                        target.LeftChildren = childs;
                    }
                    if (source.RightNodeIDs != null && source.RightNodeIDs.Count > 0)
                    {
                        List<string> ID = new List<string>();
                        ObservableCollection<NodeModel> childs = new ObservableCollection<NodeModel>();
                        foreach (string id in source.RightNodeIDs)
                        {
                            int index = source.Children.IndexOf(source.Children.FirstOrDefault(p => p.Identifier.Equals(id)));
                            if (index >= 0 && index < list.Count)
                            {
                                ID.Add(list[index].Identifier);
                                childs.Add(list[index]);
                            }
                        }
                        target.RightNodeIDs = new ObservableCollection<string>(ID);
                        target.RightChildren = childs;
                    }

                    // ChildIds and Children are replaced together, so the copy's id list matches
                    // its child objects one to one.
                    target.ChildIds = new ObservableCollection<string>(list1);
                    target.Children = list;
                }
                #region 关联地图
                // Content maps are copied only when the caller allows it. Each copied map is
                // re-linked to the new node through SourceNodeModel.
                if (source.ContentMapModels != null &&
                    source.ContentMapModels.Count > 0 && copySubMap)
                {
                    ObservableCollection<MapModel> contentMaps = new ObservableCollection<MapModel>();
                    ObservableCollection<ContentMapInfo> contentMapPaths = new ObservableCollection<ContentMapInfo>();
                    List<string> list1 = new List<string>();
                    foreach (MapModel contentMap in source.ContentMapModels)
                    {
                        GuestMapRepository mapRepository = new GuestMapRepository(_databaseType);
                        // GuestMapRepository.CopyMapModel produces the new map and, when
                        // saveToDatabase is set, may save it. A new repository is created for each
                        // map.
                        MapModel newMap = mapRepository.CopyMapModel(contentMap, saveToDatabase);
                        contentMaps.Add(newMap);
                        list1.Add(newMap.Identifier);
                        newMap.SourceNodeModel = target;
                        // The entry is looked up by the old map's identifier. When no entry
                        // matches, the map is still copied but no ContentMapInfo is recorded for
                        // it.
                        ContentMapInfo contentMapInfo = source.ContentMapInfos.FirstOrDefault(p => contentMap.identifier.Equals(p.ContentMapId));
                        if (contentMapInfo != null)
                        {
                            ContentMapInfo info = new ContentMapInfo(newMap.identifier, contentMapInfo.ContentMapType);
                            // ParentPath is copied into a new list, so changing the copy's path
                            // leaves the source's path untouched.
                            info.ParentPath = new List<string>(contentMapInfo.ParentPath);
                            contentMapPaths.Add(info);
                        }
                    }
                    // The lookup above reads source.ContentMapInfos directly, so whenever
                    // ContentMapModels is non-empty, ContentMapInfos is expected to be non-null.
                    target.ContentMapModels = contentMaps;
                    target.ContentMapIds = new ObservableCollection<string>(list1);
                    target.ContentMapInfos = contentMapPaths;
                }
                #endregion
                // The copy is saved last, after all its child copies, which were saved inside
                // their own recursive calls.
                if (saveToDatabase)
                {
                    SaveToDatabase(target);
                }
                return target;
            }
            catch (Exception e)
            {
                Logger.LogException("复制节点模型时出错！", e);
                // Unlike most read helpers in this class, a failed copy is logged and then
                // rethrown to the caller.
                throw;
            }
        }

        /// <summary>
        /// 获取节点下的所有子地图
        /// </summary>
        /// <returns></returns>
        public List<MapModel> GetAllChildMapModels(NodeModel node)
        {
            // A null node gives an empty list. Otherwise the node's own content maps come first,
            // followed depth-first by those of each child in Children order.
            List<MapModel> mapModels = new List<MapModel>();
            if (node == null)
            {
                return mapModels;
            }
            if (node.ContentMapModels != null && node.ContentMapModels.Count > 0)
            {
                mapModels.AddRange(node.ContentMapModels);
            }
            foreach (NodeModel child in node.Children)
            {
                mapModels.AddRange(GetAllChildMapModels(child));
            }
            return mapModels;
        }

        public List<string> GetAllChildMapModelIds(NodeModel node)
        {
            List<string> mapIds = new List<string>();
            // The count is taken from ContentMapModels, but the ids come from ContentMapIds, so
            // the two are expected to be filled together. Unlike GetAllChildMapModels, a null node
            // is not handled.
            if (node.ContentMapModels != null && node.ContentMapModels.Count > 0)
            {
                mapIds.AddRange(node.ContentMapIds);
            }
            foreach (NodeModel child in node.Children)
            {
                mapIds.AddRange(GetAllChildMapModelIds(child));
            }
            return mapIds;
        }

        /// <summary>
        /// 获取指定id的数据
        /// </summary>
        /// <param name="identifier"></param>
        /// <returns></returns>
        public override NodeModel GetModel(string identifier)
        {
            // Loads a single row by identifier and converts it with ToModel. No exception handling
            // is done here.
            GuestNodeTebleDAL nodeTebleDal = new GuestNodeTebleDAL(_databaseType);
            return nodeTebleDal.GetModel(identifier).ToModel();
        }

        #endregion

        #region List<NodeModel>

        /// <summary>
        /// 以列表方式保存到数据
        /// </summary>
        /// <param name="list"></param>
        /// <param name="callBack"></param>
        public override void SaveToDatabase(List<NodeModel> list, CallBack callBack = null)
        {
            // All image files are written first, then every row is sent to the DAL in a single
            // Save call. The callback receives the DAL's result, or false after an exception.
            bool flag = false;
            try
            {
                foreach (NodeModel model in list)
                {
                    SaveImage(model);
                }
                GuestNodeTebleDAL guestNodeTebleDAL = new GuestNodeTebleDAL(_databaseType);
                flag = guestNodeTebleDAL.Save(list.ToTableList());
            }
            catch (Exception e)
            {
                Logger.LogException("批量保存节点至数据库时出错！", e);
            }
            if (callBack != null)
            {
                callBack(flag);
            }
        }

        public override void SaveToDatabase(List<NodeModel> list, string uploadTime, CallBack callBack = null)
        {
            bool flag = false;
            try
            {
                // Works the same way as the overload above: all image files first, then one batch
                // Save, then the callback.
                foreach (NodeModel model in list)
                {
                    SaveImage(model);
                }
                GuestNodeTebleDAL guestNodeTebleDAL = new GuestNodeTebleDAL(_databaseType);
                flag = guestNodeTebleDAL.Save(list.ToTableList());
            }
            catch (Exception e)
            {
                Logger.LogException("批量保存节点至数据库时出错！", e);
            }

            if (callBack != null)
            {
                callBack(flag);
            }
        }

        /// <summary>
        /// 以列表方式从数据库获取数据
        /// </summary>
        /// <param name="idlist"></param>
        /// <returns></returns>
        public override List<NodeModel> GetListByIdList(List<string> idlist)
        {
            // Fetches all rows in one query, then walks idlist so that results follow the caller's
            // order. Ids with no row are skipped, and a repeated id is converted and added once
            // for each occurrence. For example, ids [b, a, x] with rows for a and b return [b, a].
            GuestNodeTebleDAL guestNodeTebleDAL = new GuestNodeTebleDAL(_databaseType);
            List<NodeModel> result = new List<NodeModel>();
            List<NodeTable> source = guestNodeTebleDAL.GetListByIdList(idlist);
            foreach (var id in idlist)
            {
                var table = source.FirstOrDefault(p => p.identifier == id);
                if (table != null)
                {
                    var model = table.ToModel();
                    result.Add(model);
                }
            }
            return result;
        }
        /// <summary>
        /// 处理节点下的节点里面有牵手节点
        /// </summary>
        /// <param name="nodeModel"></param>
        /// <param name="list"></param>
        /// <param name="mapModel"></param>
        /// <returns></returns>
        private List<NodeModel> GetBracketNodeForNode(NodeModel nodeModel, List<NodeModel> list, MapModel mapModel)
        {
            // Resolves the nodes linked through a node's BracketData. Each linked node is loaded
            // from the table, marked as a bracket node, given mapModel, and stored back on its
            // BracketModel.SubNode.
            List<NodeModel> nodeList = new List<NodeModel>();
            if (nodeModel == null)
            {
                return nodeList;
            }
            List<BracketModel> bracketDatas = nodeModel.BracketData;
            if (bracketDatas != null && bracketDatas.Any())
            {
                GuestNodeTebleDAL guestNodeTebleDal = new GuestNodeTebleDAL(_databaseType);
                foreach (BracketModel bracketData in bracketDatas)
                {
                    string identifier = bracketData.subNodeId;
                    // A missing row is skipped, which leaves that BracketModel's SubNode unset.
                    var source = guestNodeTebleDal.GetModel(identifier);
                    if (source != null)
                    {
                        var model = source.ToModel();
                        model.isBracketNode = true;
                        model.MapModel = mapModel;
                        bracketData.SubNode = model;
                        // The loaded bracket node's own brackets and children are resolved before
                        // it is added. The shared list therefore receives its descendants ahead of
                        // the node itself.
                        GetBracketNodeForNode(model, list, mapModel);
                        // ChildIds is read without a null check, so it is expected to be non-null
                        // on every loaded model.
                        GetListByIdList(model.ChildIds.ToList(),list, model, mapModel);
                        nodeList.Add(model);
                        list.Add(model);
                    }
                }
            }
            return nodeList;
        }
        /// <summary>
        /// A lighter tree builder that only sets Parent and MapModel and fills Children
        /// recursively. It does not resolve brackets, side lists or content maps.
        /// </summary>
        private void GetListByIdList(List<string> idlist, NodeModel parentModel)
        {
            List<NodeModel> nodelist = GetListByIdList(idlist);
            foreach (var model in nodelist)
            {
                model.Parent = parentModel;
                model.MapModel = parentModel.MapModel;
                if (model.ChildIds.Any())
                {
                    GetListByIdList(model.ChildIds.ToList(), model);
                }
            }
            // Children are appended only after each child's subtree is built. Nothing is cleared
            // first, so calling this twice on the same parent duplicates the entries.
            parentModel.Children.AddRange(nodelist);
        }

        public List<NodeModel> GetListByIdList(string identifier) 
        {
            try
            {
                GuestNodeTebleDAL guestNodeTebleDAL = new GuestNodeTebleDAL(_databaseType);
                List<NodeModel> result = new List<NodeModel>();
                // Returns the rows whose parent id matches identifier, in the order the DAL
                // returns them. Any failure is logged and yields an empty list.
                List<NodeTable> source = guestNodeTebleDAL.GetListByParentId(identifier);

                foreach (var table in source)
                {
                    var model = table.ToModel();
                    result.Add(model);
                }
                return result;
            }
            catch (Exception ex)
            {
                Logger.LogException("获取指定id节点及其所有子节点时出错！", ex);
                return new List<NodeModel>();
            }
        }

        /// <summary>
        /// The full loader used by GetNodeModelsByMap. For each level it resolves brackets, links
        /// parents, recurses into children, builds side lists and content maps, and collects every
        /// loaded node into the shared list.
        /// </summary>
        private void GetListByIdList(List<string> idlist, List<NodeModel> list, NodeModel parentModel, MapModel mapModel)
        {
            List<NodeModel> nodelist = GetListByIdList(idlist);
            foreach (var model in nodelist)
            {
                // Brackets are resolved before the parent links are set, so bracket nodes reach
                // the list ahead of the child that owns them.
                GetBracketNodeForNode(model, list, mapModel);
                model.Parent = parentModel;
                // MapModel is copied from parentModel, not from the mapModel argument. Both are
                // the same map when loading starts from GetNodeModelsByMap.
                model.MapModel = parentModel.MapModel;
                // A node with children gets its side lists built when the recursive call handles
                // it as parentModel. A leaf gets them built directly here. Either way, each node
                // is processed exactly once.
                if (model.ChildIds.Any())
                {
                    GetListByIdList(model.ChildIds.ToList(), list, model, mapModel);
                }
                else
                {
                    relateLeftAndRightChild(model, mapModel);
                }
            }
            parentModel.Children.AddRange(nodelist);

            // Side lists can only be built after the parent's Children is filled, because
            // relateLeftAndRightChild looks each id up in Children.
            relateLeftAndRightChild(parentModel, mapModel);
            // The nodes of this level are appended after their descendants, which were added
            // during the recursion above.
            list.AddRange(nodelist);
        }
        /// <summary>
        /// 校正模型的左右子节点
        /// </summary>
        /// <param name="node"></param>
        /// <param name="mapModel"></param>
        private void relateLeftAndRightChild(NodeModel node, MapModel mapModel)
        {
            // Appends to LeftChildren and RightChildren without clearing them, following the order
            // of the id lists and skipping ids that have no loaded child. LeftNodeIDs and
            // RightNodeIDs are called with Any() directly, so both must be non-null.
            if (node.LeftNodeIDs.Any())
            {
                foreach (string leftNodeId in node.LeftNodeIDs)
                {
                    foreach (NodeModel childModel in node.Children)
                    {
                        if (childModel.Identifier == leftNodeId)
                        {
                            node.LeftChildren.Add(childModel);
                            break;
                        }
                    }
                }
            }

            if (node.RightNodeIDs.Any())
            {
                foreach (string rightNodeId in node.RightNodeIDs)
                {
                    foreach (NodeModel childModel in node.Children)
                    {
                        if (childModel.Identifier == rightNodeId)
                        {
                            node.RightChildren.Add(childModel);
                            break;
                        }
                    }
                }
            }

            // Content maps are attached by matching ContentMapIds against
            // mapModel.ChildFileModels. Ids with no matching map are skipped. ContentMapModels
            // must be non-null whenever ids are present.
            if (node.ContentMapIds != null && node.ContentMapIds.Count > 0)
            {
                foreach (var subMapId in node.ContentMapIds)
                {
                    foreach (MapModel childMapModel in mapModel.ChildFileModels)
                    {
                        if (childMapModel.Identifier.Equals(subMapId))
                        {
                            node.ContentMapModels.Add(childMapModel);
                            childMapModel.SourceNodeModel = node;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads descendants by querying the parent id level by level. It sets Parent and MapModel
        /// and rebuilds each parent's ChildIds in the order the DAL returns, but it never fills
        /// Children.
        /// </summary>
        public List<NodeModel> GetAllChildren(NodeModel parentModel)
        {
            try
            {
                List<NodeModel> list = new List<NodeModel>();
                List<NodeModel> nodes = GetListByIdList(parentModel.Identifier);
                list.AddRange(nodes);
                // Any existing ChildIds on parentModel is replaced, so stored order is overwritten
                // by whatever the query returns.
                parentModel.ChildIds = new ObservableCollection<string>();
                foreach (var model in nodes)
                {
                    if (parentModel != null)
                    {
                        model.Parent = parentModel;
                        model.MapModel = parentModel.MapModel;
                        parentModel.ChildIds.Add(model.Identifier);
                    }
                    // The result lists a node's direct children before any grandchildren. Root
                    // children A and B, with A1 under A, give [A, B, A1].
                    list.AddRange(GetAllChildren(model));
                }
                return list;
            }
            catch (Exception e)
            {
                Logger.LogException("获取指定节点的所有子节点时出错！", e);
                return new List<NodeModel>();
            }
        }
        #endregion

        public NodeModel CopySelf(NodeModel nodeModel)
        {
            // Copies one node without its children, content maps, MapId, SourceId, ImageUrl or
            // IsFolded. Nothing is saved, and the copy gets a fresh GUID string through CopyTo.
            NodeModel model = new NodeModel();
            nodeModel.CopyTo(model, Guid.NewGuid().ToString());
            // Unlike CopyNodeModel, no file checks are made. An existing SourceImageID is kept,
            // and otherwise the source's Identifier is used.
            if (nodeModel.NodeType == MMNodeType.Image)
            {
                if (!string.IsNullOrEmpty(nodeModel.SourceImageID))
                {
                    model.SourceImageID = nodeModel.SourceImageID;
                }
                else
                {
                    model.SourceImageID = nodeModel.Identifier;
                }

            }
            model.NodeType = nodeModel.NodeType;
            model.Text = nodeModel.Text;
            model.FontName = nodeModel.FontName;
            model.FontSize = nodeModel.FontSize;
            model.FontStyle = nodeModel.FontStyle;
            model.TextColor = nodeModel.TextColor;
            model.BackColor = nodeModel.BackColor;
            model.BorderColor = nodeModel.BorderColor;
            model.ImageSize = nodeModel.ImageSize;
            model.Alignment = nodeModel.Alignment;
            // The formula list starts empty and receives new FormulaModel copies only when the
            // source has a list.
            model.FormulaModels = new ObservableCollection<FormulaModel>();

            if (nodeModel.FormulaModels != null)
            {
                model.FormulaModels.AddRange(CopyFormulaModels(nodeModel));
            }
            model.CustomWidth = nodeModel.CustomWidth == null ? null : new Dictionary<string, int>(nodeModel.CustomWidth);
            model.CurrentBorderColor = nodeModel.CurrentBorderColor;
            model.CurrentBackColor = nodeModel.CurrentBackColor;
            model.CurrentFontName = nodeModel.CurrentFontName;
            model.CurrentFontSize = nodeModel.CurrentFontSize;
            model.CurrentFontStyle = nodeModel.CurrentFontStyle;
            model.CurrentTextColor = nodeModel.CurrentTextColor;
            if (nodeModel.ContentImage != null)
            {
                model.ContentImage = nodeModel.ContentImage;
            }
            return model;
        }

        /// <summary>
        /// 删除指定子节点
        /// </summary>
        /// <param name="subModel"></param>
        private void DeleteSubModel(NodeModel subModel, NodeModel source)
        {
            try
            {
                // A null parent makes this a no-op. Any exception after logging is rethrown.
                if (source != null)
                {
                    //位置变化修正
                    NodeModel preModel = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(source);
                    FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(source?.MapModel, new List<NodeModel>() { preModel });

                    #region 修正位置
                    // The child is removed from only one side, right being checked first. It is
                    // then removed from Children and ChildIds separately.
                    if (source.RightChildren.Contains(subModel))
                    {
                        source.RightChildren.Remove(subModel);
                        source.RightNodeIDs.Remove(subModel.Identifier);
                    }
                    else if (source.LeftChildren.Contains(subModel))
                    {
                        source.LeftChildren.Remove(subModel);
                        source.LeftNodeIDs.Remove(subModel.Identifier);
                    }
                    #endregion

                    //移除children
                    if (source.Children.Contains(subModel))
                    {
                        source.Children.Remove(subModel);
                        source.ChildIds.Remove(subModel.Identifier);
                    }

                    // The subtree rows are deleted, then the parent is saved with its trimmed
                    // lists, then the map's modify state is rechecked.
                    DeleteByRecursion(subModel);

                    SaveToDatabase(source);

                    MapModel mapModel = source.MapModel;
                    if (mapModel != null)
                    {
                        FileModifyCheckManager.GetInstance().CheckFileModifyState(mapModel, _databaseType);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException("删除子节点时出错！", e);
                throw;
            }
        }

        /// <summary>
        /// 删除指定子节点
        /// </summary>
        /// <param name="parentNodeModel"></param>
        /// <param name="preDeleteModel"></param>
        public void Delete(NodeModel parentNodeModel, NodeModel preDeleteModel)
        {
            // The arguments are passed to DeleteSubModel in reverse order, because that method
            // takes the child first.
            DeleteSubModel(preDeleteModel, parentNodeModel);
        }

        /// <summary>
        /// 向传入的节点插入指定节点
        /// </summary>
        /// <param name="subModel"></param>
        /// <param name="source"></param>
        public void AddSubModel(NodeModel subModel, NodeModel source)
        {
            // Convenience overload: no position is given, so the side is chosen by the balancing
            // rule and the data is saved.
            AddSubModel(subModel, null, source);
        }

        /// <summary>
        /// 向传入的节点插入指定节点
        /// </summary>
        /// <param name="subModel"></param>
        /// <param name="nodeIndex"></param>
        /// <param name="source"></param>
        public void AddSubModel(NodeModel subModel, NodeIndex nodeIndex, NodeModel source)
        {
            // Convenience overload that always saves.
            AddSubModel(subModel, nodeIndex, true, source);
        }

        /// <summary>
        /// 向传入的节点插入指定节点
        /// </summary>
        /// <param name="subModel"></param>
        /// <param name="nodeIndex"></param>
        /// <param name="saveData"></param>
        /// <param name="source"></param>
        public void AddSubModel(NodeModel subModel, NodeIndex nodeIndex, bool saveData, NodeModel source)
        {
            try
            {
                // The snapshot is taken before the parent changes, so the modify-check pool can
                // compare against the earlier state.
                NodeModel preModel = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(source);
                FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(source?.MapModel, new List<NodeModel>() { preModel });
                //插入新节点
                if (subModel.Parent != null && subModel.Parent.Children != null && subModel.Parent.Children.Contains(subModel))
                {
                    // A node already under a parent is detached first, which also saves both rows.
                    // This covers re-inserting under the same parent, which would otherwise leave
                    // a duplicate entry.
                    NodeModel subSource = subModel.Parent;
                    RemoveSubModel(subModel, subSource);
                }
                // Each side's child list and id list are created together, so they stay paired.
                if (source.LeftChildren == null)
                {
                    source.LeftChildren = new ObservableCollection<NodeModel>();
                    source.LeftNodeIDs = new ObservableCollection<string>();
                }
                if (source.RightChildren == null)
                {
                    source.RightChildren = new ObservableCollection<NodeModel>();
                    source.RightNodeIDs= new ObservableCollection<string>();
                }
                if (nodeIndex != null)
                {
                    // A negative TotalIndex leaves Children and ChildIds untouched. LeftIndex
                    // takes priority over RightIndex, and the right side is used only when
                    // LeftIndex is negative.
                    int totalIndex = nodeIndex.TotalIndex;
                    int leftIndex = nodeIndex.LeftIndex;
                    int rightIndex = nodeIndex.RightIndex;
                    if (totalIndex >= 0)
                    {
                        // An index at or past the end appends. With 3 children, TotalIndex 5
                        // places the node at position 3.
                        if (totalIndex < source.Children.Count)
                        {
                            source.Children.Insert(totalIndex, subModel);
                            source.ChildIds.Insert(totalIndex, subModel.Identifier);
                        }
                        else
                        {
                            source.Children.Add(subModel);
                            source.ChildIds.Add(subModel.Identifier);
                        }
                    }
                    if (leftIndex >= 0)
                    {
                        if (source.LeftChildren == null)
                        {
                            source.LeftChildren = new ObservableCollection<NodeModel>();
                            source.LeftNodeIDs = new ObservableCollection<string>();
                        }
                        if (source.LeftChildren.Count > leftIndex)
                        {
                            source.LeftChildren.Insert(leftIndex, subModel);
                            source.LeftNodeIDs.Insert(leftIndex, subModel.Identifier);
                        }
                        else
                        {
                            source.LeftChildren.Add(subModel);
                            source.LeftNodeIDs.Add(subModel.Identifier);
                        }
                    }
                    else if (rightIndex >= 0)
                    {
                        if (source.RightChildren == null)
                        {
                            source.RightChildren = new ObservableCollection<NodeModel>();
                            source.RightNodeIDs = new ObservableCollection<string>();
                        }
                        if (source.RightChildren.Count > rightIndex)
                        {
                            source.RightChildren.Insert(rightIndex, subModel);
                            source.RightNodeIDs.Insert(rightIndex, subModel.Identifier);
                        }
                        else
                        {
                            source.RightChildren.Add(subModel);
                            source.RightNodeIDs.Add(subModel.Identifier);
                        }
                    }
                }

                else
                {
                    // Balancing rule without a position: the node goes left only when the right
                    // side has at least 2 ids and more ids than the left. Right 2 with left 1 goes
                    // left, right 1 with left 0 goes right, and right 2 with left 2 goes right.
                    source.Children.Add(subModel);
                    source.ChildIds.Add(subModel.Identifier);
                    
                    if (source.RightNodeIDs.Count>=2&&source.RightNodeIDs.Count > source.LeftNodeIDs.Count)
                    {
                        source.LeftNodeIDs.Add(subModel.Identifier);
                        source.LeftChildren.Add(subModel);
                    }
                    else
                    {
                        source.RightNodeIDs.Add(subModel.Identifier);
                        source.RightChildren.Add(subModel);
                    }
                }
                // The child takes its parent's id, MapId and MapModel, so the subtree save below
                // records the new placement.
                subModel.ParentId = source.Identifier;
                subModel.MapId = source.MapId;
                subModel.Parent = source;
                subModel.MapModel = source.MapModel;
                //保存节点到数据库
                MapModel tempParentMap = source.MapModel;
                List<MapModel> tempMaps = new List<MapModel>();
                if (saveData)
                {
                    // The child's whole subtree is saved, then the parent with its new lists.
                    // Finally the parent map is checked and saved, and list holds only that map
                    // when it is non-null.
                    SaveData(subModel);
                    SaveToDatabase(source);
                    List<MapModel> list = new List<MapModel>();
                    GuestMapRepository mapRepository = new GuestMapRepository(_databaseType);
                    if (tempParentMap != null)
                    {
                        list.Add(tempParentMap);
                        FileModifyCheckManager.GetInstance().CheckFileModifyState(tempParentMap, _databaseType);
                    }

                    list.AddRange(tempMaps);
                    if (list.Count > 0)
                    {
                        mapRepository.SaveToDatabase(list);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException("在给指定节点插入子节点时出错！", e);
                throw;
            }
        }

        /// <summary>
        /// 移除传入节点的指定子节点
        /// </summary>
        /// <param name="subModel"></param>
        /// <param name="source"></param>
        public void RemoveSubModel(NodeModel subModel, NodeModel source)
        {
            try
            {
                // Detaches the child from Children and ChildIds and from whichever side list holds
                // it, then saves both rows.
                source.Children.Remove(subModel);
                source.ChildIds.Remove(subModel.Identifier);
                if (source.RightChildren.Contains(subModel))
                {
                    source.RightChildren.Remove(subModel);
                    source.RightNodeIDs.Remove(subModel.Identifier);
                }
                else if (source.LeftChildren.Contains(subModel))
                {
                    source.LeftChildren.Remove(subModel);
                    source.LeftNodeIDs.Remove(subModel.Identifier);
                }
                // The child's Parent and ParentId are not changed here, so its saved row still
                // carries the old parent id until a caller updates it.
                SaveToDatabase(subModel);
                SaveToDatabase(source);
            }
            catch (Exception e)
            {
                Logger.LogException("移除子节点时出错！", e);
                throw;
            }
        }

        /// <summary>
        /// 移动节点
        /// </summary>
        /// <param name="parentModel"></param>
        /// <param name="nodeIndex"></param>
        /// <param name="saveData"></param>
        /// <param name="source"></param>
        public void MoveToParentModel(NodeModel parentModel, NodeIndex nodeIndex, bool saveData, NodeModel source)
        {
            try
            {
                // When the parent changes, the node is detached from the old parent, which is
                // saved again. Parent and ParentId are then re-pointed. source.Parent must be
                // non-null in this case, and MapId and MapModel are left as they were.
                if (source.Parent != parentModel)
                {
                    RemoveSubModel(source, source.Parent);
                    SaveToDatabase(source.Parent);
                    source.Parent = parentModel;
                    source.ParentId = parentModel.Identifier;
                }
                if (parentModel.Children == null)
                {
                    parentModel.Children = new ObservableCollection<NodeModel>();
                }

                if (parentModel.ChildIds == null)
                {
                    parentModel.ChildIds = new ObservableCollection<string>();
                }
                // Any existing entry under the new parent is removed first. This lets the method
                // reorder a node within the same parent without creating duplicates.
                parentModel.Children.Remove(source);
                parentModel.ChildIds.Remove(source.Identifier);

                if (parentModel.LeftNodeIDs != null && parentModel.LeftNodeIDs.Contains(source.Identifier))
                {
                    parentModel.LeftNodeIDs.Remove(source.Identifier);
                    parentModel.LeftChildren.Remove(source);
                }
                if (parentModel.RightNodeIDs != null && parentModel.RightNodeIDs.Contains(source.Identifier))
                {
                    parentModel.RightNodeIDs.Remove(source.Identifier);
                    parentModel.RightChildren.Remove(source);
                }
                if (nodeIndex != null)
                {
                    if (nodeIndex.TotalIndex >= 0)
                    {
                        if (nodeIndex.TotalIndex < parentModel.Children.Count)
                        {
                            parentModel.Children.Insert(nodeIndex.TotalIndex, source);
                            parentModel.ChildIds.Insert(nodeIndex.TotalIndex, source.Identifier);
                        }
                        else
                        {
                            parentModel.Children.Add(source);
                            parentModel.ChildIds.Add(source.Identifier);
                        }
                    }
                    // The left and right positions are applied independently here, unlike
                    // AddSubModel. If both are non-negative, the node is placed on both sides.
                    if (nodeIndex.LeftIndex >= 0)
                    {
                        if (nodeIndex.LeftIndex < parentModel.LeftChildren.Count)
                        {
                            parentModel.LeftChildren.Insert(nodeIndex.LeftIndex, source);
                            parentModel.LeftNodeIDs.Insert(nodeIndex.LeftIndex, source.Identifier);
                        }
                        else
                        {
                            parentModel.LeftChildren.Add(source);
                            parentModel.LeftNodeIDs.Add(source.Identifier);
                        }
                    }
                    if (nodeIndex.RightIndex >= 0)
                    {
                        if (nodeIndex.RightIndex < parentModel.RightChildren.Count)
                        {
                            parentModel.RightChildren.Insert(nodeIndex.RightIndex, source);
                            parentModel.RightNodeIDs.Insert(nodeIndex.RightIndex, source.Identifier);
                        }
                        else
                        {
                            parentModel.RightChildren.Add(source);
                            parentModel.RightNodeIDs.Add(source.Identifier);
                        }
                    }
                }
                else
                {
                    parentModel.Children.Add(source);
                    parentModel.ChildIds.Add(source.Identifier);
                    // This balancing rule compares child object counts, whereas AddSubModel
                    // compares id counts. The two agree while the paired lists stay in step.
                    if (parentModel.RightChildren.Count >= 2 && parentModel.RightChildren.Count > parentModel.LeftChildren.Count)
                    {
                        parentModel.LeftChildren.Add(source);
                        parentModel.LeftNodeIDs.Add(source.Identifier);
                    }
                    else
                    {
                        parentModel.RightChildren.Add(source);
                        parentModel.RightNodeIDs.Add(source.Identifier);
                    }
                }
                // Both rows are saved only on request, and nothing here triggers a map modify
                // check.
                if (saveData)
                {
                    SaveToDatabase(parentModel);
                    SaveToDatabase(source);
                }
            }
            catch (Exception e)
            {
                Logger.LogException("节点移动时出错！", e);
                throw;
            }
        }

        /// <summary>
        /// 添加节点内容关联地图model
        /// </summary>
        /// <param name="contentMapModel"></param>
        /// <param name="source"></param>
        /// <param name="contentMapType"></param>
        /// <param name="oldParentMap"></param>
        public void AddContentMapModel(MapModel contentMapModel, NodeModel source,ContentMapType contentMapType, MapModel oldParentMap)
        {
            // A null map is ignored. The three content-map collections are created together when
            // ContentMapIds is null.
            if (contentMapModel == null)
            {
                return;
            }
            if (source.ContentMapIds == null)
            {
                source.ContentMapIds = new ObservableCollection<string>();
                source.ContentMapModels = new ObservableCollection<MapModel>();
                source.ContentMapInfos = new ObservableCollection<ContentMapInfo>();
            }
            // The id and model are appended without checking for duplicates, whereas the
            // ContentMapInfo entry for the same map is replaced.
            source.ContentMapIds.Add(contentMapModel.Identifier);
            source.ContentMapModels.Add(contentMapModel);
            contentMapModel.SourceNodeModel = source;
            ContentMapInfo info = new ContentMapInfo(contentMapModel.identifier, contentMapType);
            List<string> tempList = new List<string>();
            // The path is built by walking ParentFileModel upwards and inserting at the front, so
            // it reads from the outermost ancestor down. C, under B, under A gives [A, B, C]. A
            // null oldParentMap gives an empty path.
            for (MapModel fileModel = oldParentMap; fileModel != null; fileModel = fileModel.ParentFileModel)
            {
                tempList.Insert(0, fileModel.identifier);
            }
            info.ParentPath = tempList;
            ContentMapInfo tempMapInfo = source.ContentMapInfos.FirstOrDefault(p => contentMapModel.identifier.Equals(p.ContentMapId));
            if (tempMapInfo != null)
            {
                source.ContentMapInfos.Remove(tempMapInfo);
            }
            source.ContentMapInfos.Add(info);
            // The node row is saved after the change.
            SaveToDatabase(source);
        }

        /// <summary>
        /// 移除map关联
        /// </summary>
        /// <param name="contentMapModel"></param>
        /// <param name="source"></param>
        public void RemoveContentMapModel(MapModel contentMapModel, NodeModel source)
        {
            if (contentMapModel == null)
            {
                return;
            }
            // Nothing happens unless the id is listed. The change stays in memory, because this
            // method makes no database call.
            if (source.ContentMapIds.Contains(contentMapModel.Identifier))
            {
                source.ContentMapIds.Remove(contentMapModel.Identifier);
                source.ContentMapModels.Remove(contentMapModel);
                ContentMapInfo tempMapInfo = source.ContentMapInfos.FirstOrDefault(p => contentMapModel.identifier.Equals(p.ContentMapId));
                if (tempMapInfo != null)
                {
                    source.ContentMapInfos.Remove(tempMapInfo);
                }
            }
        }

        /// <summary>
        /// 加载节点数据
        /// </summary>
        /// <param name="map"></param>
        /// <returns></returns>
        public List<NodeModel> GetNodeModelsByMap(MapModel map)
        {
            // An empty RootNodeId gives an empty list. Otherwise the root comes first, followed by
            // its bracket nodes and then descendants in the order the full loader adds them.
            List<NodeModel> list = new List<NodeModel>();
            if (!string.IsNullOrEmpty(map.RootNodeId))
            {
                var model = GetModel(map.RootNodeId);
                if (model != null)
                {
                    model.MapModel = map;
                    // The map and its root are linked both ways before loading continues, so
                    // children can copy MapModel from the root.
                    map.RootNodeModel = model;
                    list.Add(model);
                    GetBracketNodeForNode(model, list, map);
                    GetListByIdList(model.ChildIds.ToList(), list, model, map);
                }
            }
            return list;
        }
        /// <summary>
        /// 加载图片
        /// </summary>
        /// <param name="node"></param>
        /// <param name="filePath"></param>
        public void LoadImage(NodeModel node, string filePath)
        {
            // Reads the whole file into ContentImage. A missing path leaves ContentImage
            // unchanged.
            if (File.Exists(filePath))
            {
                FileStream fs = new FileStream(filePath, FileMode.Open);
                byte[] byteImg = new byte[fs.Length];
                fs.Read(byteImg, 0, byteImg.Length);
                fs.Close();
                node.ContentImage = byteImg;
            }
        }

        /// <summary>
        /// 保存图片至本地
        /// </summary>
        /// <param name="node"></param>
        /// <param name="filePath"></param>
        public void SaveImageToLocal(NodeModel node, string filePath)
        {
            // Non-image nodes are ignored. When there are no bytes in memory, they are loaded from
            // the cached file found by GetContentImagePath.
            if (node.NodeType != MMNodeType.Image)
            {
                return;
            }
            string contentImagePath = GetContentImagePath(node);
            if (node.ContentImage == null || node.ContentImage.Length == 0)
            {
                if (!string.IsNullOrEmpty(contentImagePath))
                {
                    using (Bitmap bitmap = new Bitmap(contentImagePath))
                    {
                        node.ContentImage = BitmapToByte(bitmap);
                    }
                }
            }
            if (node.ContentImage != null && node.ContentImage.Length != 0)
            {
                // The limit in bytes is the configured value times 1024 times 1024. A configured
                // value of 2 gives 2097152 bytes.
                int size = Convert.ToInt32(ConfigHelper.GetImageMaxSize());
                int length = 1024 * 1024 * size;
                if (node.ContentImage.Length > length)
                {
                    // If compression returns null, the original bytes are kept. The compressed
                    // bytes also replace the cached file, so later loads read the smaller version.
                    node.ContentImage = CompressBytesToLessThanOneMB(node.ContentImage) ?? node.ContentImage;
                    if (!string.IsNullOrEmpty(contentImagePath))
                    {
                        File.WriteAllBytes(contentImagePath, node.ContentImage);
                    }
                }
                // The bytes are written to the requested path whether or not they were compressed.
                File.WriteAllBytes(filePath, node.ContentImage);

            }
        }

        /// <summary>
        /// 压缩图片
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="quality"></param>
        /// <returns></returns>
        public static byte[] CompressImage(Bitmap bitmap, long quality)
        {
            try
            {
                // Works on a copy of the bitmap and encodes it as JPEG at the given quality, where
                // the Quality parameter runs from 0 to 100. Any failure is logged and returns
                // null.
                using (Bitmap bmp = new Bitmap(bitmap))
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        EncoderParameter encoderParameter = new EncoderParameter(Encoder.Quality, quality);
                        ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().FirstOrDefault(o => o.FormatID == ImageFormat.Jpeg.Guid);
                        EncoderParameters encoderParameters = new EncoderParameters(1);
                        encoderParameters.Param[0] = encoderParameter;
                        bmp.Save(stream, codec, encoderParameters);
                        return stream.ToArray();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException("压缩Bitmap时出错！", e);
                return null;
            }
        }

        public static Bitmap CompressBitmapToLessThanOneMB(Bitmap bitmap)
        {
            try
            {
                // The size is measured by converting with BitmapToByte. If BitmapToByte returns
                // null, reading Length throws, and the catch returns null.
                byte[] bytes = BitmapToByte(bitmap);
                int size = Convert.ToInt32(ConfigHelper.GetImageMaxSize());
                int length = 1024 * 1024 * size;
                if (bytes.Length > length)
                {
                    int quality = length * 100 / bytes.Length;
                    return ByteToBitmap(CompressImage(bitmap, quality));
                }
                // Under the limit, the same instance is returned rather than a copy.
                return bitmap;
            }
            catch (Exception e)
            {
                Logger.LogException("压缩Bitmap时出错！", e);
                return null;
            }
        }
        public static byte[] CompressBytesToLessThanOneMB(byte[] bytes)
        {
            try
            {
                // Quality is scaled by how far the input exceeds the limit. With a 1 MB limit of
                // 1048576 bytes and a 4194304-byte input, quality = 1048576 * 100 / 4194304 = 25.
                // The encoding is done once, and the result is returned without being measured
                // again.
                int size = Convert.ToInt32(ConfigHelper.GetImageMaxSize());
                int length = 1024 * 1024 * size;
                if (bytes.Length > length)
                {
                    int quality = length * 100 / bytes.Length;
                    return CompressImage(ByteToBitmap(bytes), quality);
                }
                return bytes;
            }
            catch (Exception e)
            {
                Logger.LogException("压缩Byte[]时出错！", e);
                return null;
            }
        }
        /// <summary>
        /// 将Bitmap转成Byte[]
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static byte[] BitmapToByte(Bitmap bitmap)
        {
            try
            {
                // The conversion runs on a copy, so the caller's bitmap is neither modified nor
                // disposed. Any failure returns null.
                using (Bitmap bmp = new Bitmap(bitmap))
                {
                    ImageConverter converter = new ImageConverter();//创建转换图片格式的对象
                    byte[] buffer = (byte[])converter.ConvertTo(bmp, typeof(byte[]));//转换成byte[]
                    return buffer;
                }
            }
            catch (Exception e)
            {
                Logger.LogException("Bitmap转Byte[]时出错！", e);
                return null;
            }
        }
        /// <summary>
        /// 将Byte[]转成Bitmap
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static Bitmap ByteToBitmap(byte[] bytes)
        {
            try
            {
                // GDI+ needs the source stream to stay open for the lifetime of a bitmap loaded
                // from it. Returning a clone lets the memory stream and the original bitmap be
                // released here. Any failure returns null.
                Bitmap result;
                using (MemoryStream ms = new MemoryStream(bytes))
                {
                    Bitmap bmp = new Bitmap(ms);
                    result = (Bitmap)bmp.Clone();
                    bmp.Dispose();
                    ms.Close();
                }
                return result;
            }
            catch (Exception e)
            {
                Logger.LogException("Byte[]转Bitmap时出错！", e);
                return null;
            }
        }

        /// <summary>
        /// 获取图片路径
        /// </summary>
        /// <returns></returns>
        public string GetContentImagePath(NodeModel node)
        {
            // Looks for <Identifier>.png first, then <SourceImageID>.png, and returns null if
            // neither exists. The Images folder is created as a side effect.
            string imagePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MindMaker\1.0.0.0\Images";
            string name = node.Identifier + ".png";
            if (!Directory.Exists(imagePath))
            {
                Directory.CreateDirectory(imagePath);
            }
            string fileName = Path.Combine(imagePath, name);
            if (File.Exists(fileName))
            {
                return fileName;
            }
            // When SourceImageID is empty, the name is unchanged, so the second check repeats the
            // first and returns null.
            if (!string.IsNullOrEmpty(node.SourceImageID))
            {
                name = node.SourceImageID + ".png";
            }
            fileName = Path.Combine(imagePath, name);
            if (File.Exists(fileName))
            {
                return fileName;
            }
            return null;
        }

        public bool IsImageName(string id)
        {
            // Returns true only if <id>.png exists in the Images folder, which is created if
            // missing.
            string imagePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MindMaker\1.0.0.0\Images";
            string name = id + ".png";
            if (!Directory.Exists(imagePath))
            {
                Directory.CreateDirectory(imagePath);
            }
            string fileName = Path.Combine(imagePath, name);
            if (File.Exists(fileName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 读取图片
        /// </summary>
        /// <param name="imagePath"></param>
        /// <returns></returns>
        public static byte[] ReadFileToByte(string imagePath)
        {
            FileStream fs = null;
            // Returns an empty array rather than null when the read fails. The stream is closed in
            // finally on both paths.
            byte[] bt = new byte[0];
            try
            {
                fs = new FileStream(imagePath, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(fs);
                br.BaseStream.Seek(0, SeekOrigin.Begin);
                bt = br.ReadBytes((int)br.BaseStream.Length);
            }
            catch (Exception e)
            {
                Logger.LogException("从指定目录读取图片时出错！", e);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
            return bt;
        }

        /// <summary>
        /// 搜索指定节点下是否有包含传入的关键字
        /// </summary>
        /// <param name="key"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public List<NodeModel> SearchResultForNodeWithKey(string key, NodeModel source)
        {
            // Case-insensitive match using the current culture's lower-casing. Results come in
            // pre-order: the node first, then each child's matches in turn. An empty key matches
            // every node with non-empty Text.
            List<NodeModel> resultList = new List<NodeModel>();
            try
            {
                //匹配当前节点
                if (!string.IsNullOrEmpty(source.Text) && source.Text.ToLower().Contains(key.ToLower()))
                {
                    resultList.Add(source);
                }
                //匹配子节点
                if (source.Children != null)
                {
                    foreach (NodeModel subNode in source.Children)
                    {
                        // Each child's matches are collected recursively and appended in Children
                        // order.
                        List<NodeModel> list = SearchResultForNodeWithKey(key, subNode);
                        if (list.Count > 0)
                        {
                            resultList.AddRange(list);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException("搜索指定节点时出错！", e);
                throw;
            }
            return resultList;
        }
        public void ValidateChildModel(NodeModel nodeModel)
        {
            try
            {
                // intact turns false whenever the side lists are changed, and only then is the
                // node saved. Nothing is done for nodes without loaded children.
                bool intact = true;
                if (nodeModel.Children != null && nodeModel.Children.Count > 0)
                {
                    if (nodeModel.LeftNodeIDs == null)
                    {
                        nodeModel.LeftNodeIDs = new ObservableCollection<string>();
                    }
                    if (nodeModel.RightNodeIDs == null)
                    {
                        nodeModel.RightNodeIDs = new ObservableCollection<string>();
                    }
                    List<string> list = new List<string>();
                    // ChildIds drives the check, so it must be non-null whenever Children is
                    // non-empty.
                    foreach (string childID in nodeModel.ChildIds)
                    {
                        bool findIt = nodeModel.LeftNodeIDs.Contains(childID);
                        if (nodeModel.RightNodeIDs.Contains(childID))
                        {
                            // A child listed on both sides keeps its left entry and is removed
                            // from the right. A child on neither side is queued to be placed
                            // below.
                            if (findIt)
                            {
                                nodeModel.RightNodeIDs.Remove(childID);
                                List<NodeModel> temp = new List<NodeModel>();
                                // The loop runs over a snapshot of RightChildren because removing
                                // items from a collection while enumerating it would throw.
                                temp.AddRange(nodeModel.RightChildren);
                                foreach (var rightChild in temp)
                                {
                                    if (rightChild.Identifier.Equals(childID))
                                    {
                                        nodeModel.RightChildren.Remove(rightChild);
                                        intact = false;
                                    }
                                }

                            }
                            else
                            {
                                findIt = true;
                            }
                        }
                        if (findIt == false)
                        {
                            list.Add(childID);
                            intact = false;
                        }
                    }
                    foreach (string id in list)
                    {
                        // Queued ids are placed one by one using the same balancing rule as
                        // AddSubModel. For example, ChildIds [a, b, c] with Left [a] and Right [a]
                        // ends as Left [a] and Right [b, c]: a is dropped from the right, then b
                        // and c each go right because the right side has fewer than 2 ids.
                        if (nodeModel.RightNodeIDs.Count>=2&&nodeModel.RightNodeIDs.Count > nodeModel.LeftNodeIDs.Count)
                        {
                            nodeModel.LeftNodeIDs.Add(id);
                            foreach (NodeModel child in nodeModel.Children)
                            {
                                if (child.Identifier.Equals(id))
                                {
                                    nodeModel.LeftChildren.Add(child);
                                }
                            }
                        }
                        else
                        {
                            nodeModel.RightNodeIDs.Add(id);
                            foreach (NodeModel child in nodeModel.Children)
                            {
                                if (child.Identifier.Equals(id))
                                {
                                    nodeModel.RightChildren.Add(child);
                                }
                            }
                        }
                    }
                }
                if (!intact)
                {
                    SaveToDatabase(nodeModel);
                }
            }
            catch (Exception e)
            {
                Logger.LogException("ValidateChildModel出错！", e);
                throw;
            }
        }
        public void ConfigLeftAndRightModel(NodeModel node)
        {
            // Each side list is rebuilt from its ids in id order, skipping ids with no matching
            // child. A side with no ids keeps whatever LeftChildren or RightChildren it already
            // had.
            if (node.LeftNodeIDs != null && node.LeftNodeIDs.Count > 0)
            {
                node.LeftChildren = new ObservableCollection<NodeModel>();
                foreach (string subID in node.LeftNodeIDs)
                {
                    NodeModel temp = node.Children.FirstOrDefault(p => p.Identifier.Equals(subID));
                    if (temp != null)
                    {
                        node.LeftChildren.Add(temp);
                    }
                }
            }
            if (node.RightNodeIDs != null && node.RightNodeIDs.Count > 0)
            {
                node.RightChildren = new ObservableCollection<NodeModel>();
                foreach (string subID in node.RightNodeIDs)
                {
                    NodeModel temp = node.Children.FirstOrDefault(p => p.Identifier.Equals(subID));
                    if (temp != null)
                    {
                        node.RightChildren.Add(temp);
                    }
                }
            }
        }

        public List<FormulaModel> CopyFormulaModels(NodeModel model)
        {
            // Copies the five formula fields into new objects. A null or empty list gives an empty
            // result.
            List<FormulaModel> list = new List<FormulaModel>();
            if (model.FormulaModels != null && model.FormulaModels.Count > 0)
            {
                foreach (FormulaModel formula in model.FormulaModels)
                {
                    FormulaModel copy = new FormulaModel();
                    copy.formulaLatex = formula.formulaLatex;
                    copy.formulaId = formula.formulaId;
                    copy.formulaLocation = formula.formulaLocation;
                    copy.formulaBase64 = formula.formulaBase64;
                    copy.formulaSvgBase64 = formula.formulaSvgBase64;
                    list.Add(copy);
                }
            }
            return list;
        }

        public void DeleteNodeByMapId(string id)
        {
            // Same as DeleteNodeByMap, but takes the map id directly.
            GuestNodeTebleDAL guestNodeTebleDAL = new GuestNodeTebleDAL(_databaseType);
            guestNodeTebleDAL.DeleteByFile(id);
        }
        /// <summary>
        /// 清除指定节点的颜色和字体设置
        /// </summary>
        /// <param name="model"></param>
        public void ClearColorAndFont(NodeModel model, bool needSave = false)
        {
            // The check is against string.Empty, so null colours also count as set and are
            // normalized to empty. Font size and style are left unchanged, and the row is saved
            // only when requested.
            if (model.BorderColor != string.Empty || model.BackColor != string.Empty || model.TextColor != string.Empty || !string.IsNullOrEmpty(model.FontName))
            {
                model.BorderColor = string.Empty;
                model.BackColor = string.Empty;
                model.TextColor = string.Empty;
                model.FontName = string.Empty;
                if (needSave)
                {
                    SaveToDatabase(model);
                }
            }
        }
        /// <summary>
        /// 更新节点的公式
        /// </summary>
        /// <param name="formulaCode"></param>
        /// <param name="imageID"></param>
        /// <param name="location"></param>
        /// <param name="image"></param>
        /// <param name="nodeModel"></param>
        public void UpdateFormulaModel(string formulaCode, string imageID, int location, string image, NodeModel nodeModel)
        {
            // With no formula list, the formula is added instead. Otherwise only the first entry
            // with a matching formulaId is updated, and an unmatched id changes nothing.
            // formulaSvgBase64 is left as it was, and nothing is saved.
            if (nodeModel.FormulaModels == null)
            {
                AddFormulaModel(formulaCode, imageID, location, image, nodeModel);
                return;
            }
            foreach (FormulaModel temp in nodeModel.FormulaModels)
            {
                if (temp.formulaId.Equals(imageID))
                {
                    temp.formulaLatex = formulaCode;
                    temp.formulaLocation = location;
                    temp.formulaBase64 = image;
                    break;
                }
            }
        }

        public void AddFormulaModel(string formulaCode, string imageID, int location, string image, NodeModel nodeModel)
        {
            // The formula is appended without checking whether its id already exists.
            if (nodeModel.FormulaModels == null)
            {
                nodeModel.FormulaModels = new ObservableCollection<FormulaModel>();
            }
            FormulaModel formula = new FormulaModel();
            formula.formulaLatex = formulaCode;
            formula.formulaId = imageID;
            formula.formulaLocation = location;
            formula.formulaBase64 = image;
            nodeModel.FormulaModels.Add(formula);
        }

        /// <summary>
        /// 创建根节点
        /// </summary>
        /// <param name="mapModel"></param>
        /// <param name="isSave"></param>
        /// <returns></returns>
        public NodeModel CreateRootModel(MapModel mapModel, bool isSave)
        {
            // The root text comes from the localized CenterNode string, and its current font
            // settings come from the map. The map and root are linked both ways.
            NodeModel rootModel = new NodeModel();
            rootModel.NodeType = MMNodeType.Root;
            rootModel.Text = LanguageHelper.GetValue("CenterNode");
            rootModel.CopyFrom(null, Guid.NewGuid().ToString());
            rootModel.Alignment = MMTextAlignment.Center;
            // The creation time is formatted with the G pattern in the current culture.
            rootModel.CreateTime = DateTime.Now.ToString("G");
            rootModel.MapModel = mapModel;
            rootModel.MapId = mapModel.Identifier;
            rootModel.CurrentFontName = mapModel.FontName;
            rootModel.CurrentFontSize = mapModel.FontSize;
            rootModel.CurrentFontStyle = mapModel.FontStyle;
            mapModel.RootNodeModel = rootModel;
            // RootNodeId is read from the root's Identifier after CopyFrom has run with the new
            // GUID string.
            mapModel.RootNodeId = rootModel.Identifier;
            if (isSave)
            {
                SaveToDatabase(rootModel);
            }

            return rootModel;
        }

        /// <summary>
        /// 保存布局页面的宽度
        /// </summary>
        /// <param name="layoutName"></param>
        /// <param name="width"></param>
        /// <param name="model"></param>
        public void AddCustomContentWidth(string layoutName, int width, NodeModel model)
        {
            // An empty layout name is ignored. Otherwise the width is added, or an existing entry
            // is overwritten. CustomWidth must be non-null.
            if (string.IsNullOrEmpty(layoutName))
            {
                return;
            }
            if (!model.CustomWidth.ContainsKey(layoutName))
            {
                model.CustomWidth.Add(layoutName, width);
                return;
            }
            model.CustomWidth[layoutName] = width;
        }
        #endregion

        #endregion

        #region Dispose

        /// <summary>
        /// 注销
        /// </summary>
        public void Dispose()
        {
            // Only suppresses finalization, because the class keeps no DAL or file handles between
            // calls.
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Construct

        public GuestNodeRepository(DatabaseType database) : base(DatabaseType.LocalFileSqlite)
        {
            // The base constructor always receives LocalFileSqlite, and _databaseType is then set
            // to the argument. Every DAL, map repository and modify check created in this class
            // uses _databaseType.
            _databaseType = database;
        }
        #endregion

    }
}
