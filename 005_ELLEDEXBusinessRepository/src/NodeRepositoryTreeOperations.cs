/*
 * Deletes, saves, loads and deep-copies node trees, edits parent/child, left/right, bracket and
 * content-map links, and caches or compresses node images on disk. Each storage operation branches
 * on _databaseType: the File kind goes through DataInstanceManager.DataTransactionChangeAction and
 * its shared data source instance, any other kind through a fresh NodeTableDal. Tree edits hand a
 * snapshot of the parent to FileModifyCheckManager, change the in-memory collections, then save
 * and re-check the map's modify state. Copying threads an old-to-new id dictionary through the
 * recursion so line data, side lists and brackets can be remapped.
 */
using ELLEDEX.Business.Model.Bracket;
using ELLEDEX.Business.Model.ContentMap;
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
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace ELLEDEX.Business.Repository;

public partial class NodeRepository {
    /// <summary>
    /// Unlinks the node's id from its parent's ChildIds (the parent's Children, LeftChildren and
    /// RightChildren are left as they are), then deletes the node and its Children subtree from
    /// storage. Any exception is logged and swallowed, so callers get no failure signal.
    /// </summary>
    public override void DeleteByRecursion(NodeModel obj) {
        try {
            if (obj.Parent != null) {
                obj.Parent.ChildIds.Remove(obj.Identifier);
            }

            RemoveData(obj);
        }
        catch (Exception ex) {
            Logger.LogException("递归删除节点时出错！", ex);
        }
    }

    /// <summary>
    /// Deletes parent before children, depth first over Children only; bracket sub nodes are not
    /// visited. In the File branch each recursive call opens its own nested
    /// DataTransactionChangeAction, while the other branch issues one NodeTableDal.Delete per node.
    /// </summary>
    private void RemoveData(NodeModel obj) {
        if (_databaseType == DatabaseType.File) {
            DataInstanceManager.DataTransactionChangeAction(delegate {
                DataInstanceManager.GetInstance().DeleteDataSource(obj);
                foreach (NodeModel child in obj.Children) {
                    RemoveData(child);
                }
            });
        }
        else {
            new NodeTableDal(_databaseType).Delete(obj.Identifier);
            foreach (NodeModel child in obj.Children) {
                RemoveData(child);
            }
        }
    }

    /// <summary>
    /// Deletes nodes keyed by the map's identifier in a single call, either in the shared data
    /// source or through NodeTableDal.DeleteByFile.
    /// </summary>
    public void DeleteNodeByMap(MapModel mapModel) {
        if (_databaseType == DatabaseType.File) {
            DataInstanceManager.DataTransactionChangeAction(delegate { DataInstanceManager.GetInstance().DeleteNodeByMapID(mapModel.Identifier); });
        }
        else {
            new NodeTableDal(_databaseType).DeleteByFile(mapModel.Identifier);
        }
    }

    /// <summary>
    /// Converts the rows returned by the data layer into models; on failure the error is logged and
    /// an empty list is returned, so empty can mean no nodes or an error.
    /// </summary>
    public override List<NodeModel> GetAll() {
        try {
            return new NodeTableDal(_databaseType).GetAll().ToList().ToModelList();
        }
        catch (Exception ex) {
            Logger.LogException("从数据库获取所有节点列表时出错！", ex);
            return new List<NodeModel>();
        }
    }

    /// <summary>
    /// Delegates to NodeTableDal.RollBack for the current storage kind.
    /// </summary>
    public override void RollBack() {
        new NodeTableDal(_databaseType).RollBack();
    }

    /// <summary>
    /// Nodes whose CanSave is false are reported as not saved without touching storage. Otherwise
    /// the image file is written first, then the node goes to the data source (File) or a
    /// NodeTableDal row; the callback receives the completion flag or the DAL result, and false if
    /// anything throws.
    /// </summary>
    public override void SaveToDatabase(NodeModel obj, CallBack callBack = null) {
        if (!obj.CanSave) {
            callBack?.Invoke(false);
        }
        else {
            try {
                SaveImage(obj);
                if (_databaseType == DatabaseType.File) {
                    DataInstanceManager.DataTransactionChangeAction(delegate {
                        DataInstanceManager.GetInstance().UpdateDataSource(obj);
                    }, delegate (bool finished) {
                        callBack?.Invoke(finished);
                    });
                }
                else {
                    bool save = new NodeTableDal(_databaseType).Save(obj.ToTable());
                    callBack?.Invoke(save);
                }
            }
            catch (Exception ex) {
                Logger.LogException("保存单个节点至数据库时出错！", ex);
                callBack?.Invoke(false);
            }
        }
    }

    private bool DateEquals(DateTime dateTime1, DateTime dateTime2) {
        TimeSpan timeSpan = dateTime1 - dateTime2;
        if (Math.Abs(timeSpan.Days) > 0 || Math.Abs(timeSpan.Hours) > 0 || Math.Abs(timeSpan.Minutes) > 0 || Math.Abs(timeSpan.Seconds) > 0) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Writes the cached png of an Image node into the Images folder under ApplicationData, named
    /// after the node's Identifier, and never overwrites an existing file. Without ContentImage
    /// bytes the file is copied from the resolved resource path, but only when that path came from
    /// SourceImageID because the node's own resource file was missing; otherwise nothing is
    /// written. Errors are logged, not rethrown, so a save continues without its image.
    /// </summary>
    private void SaveImage(NodeModel obj) {
        try {
            if (obj.NodeType == MMNodeType.Image) {
                string imageResFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\MindMaker\\1.0.0.0\\Images";
                string fileName = obj.Identifier + ".png";
                if (!Directory.Exists(imageResFolder)) {
                    Directory.CreateDirectory(imageResFolder);
                }

                string path = Path.Combine(imageResFolder, fileName);
                if (!File.Exists(path)) {
                    if (obj.ContentImage != null) {
                        File.WriteAllBytes(path, obj.ContentImage);
                        count++;
                    }
                    else {
                        string imageResPath = GetImageResPath(obj, out var isSourcePath);
                        if (File.Exists(imageResPath) && isSourcePath) {
                            File.Copy(imageResPath, path);
                        }
                    }
                }
            }
        }
        catch (Exception ex) {
            Logger.LogException("存储指定节点图片时出错！", ex);
        }
    }

    /// <summary>
    /// Returns the node's own resource file; if that file does not exist and SourceImageID is set,
    /// returns the source image's file instead and sets isSourcePath. The fallback path is not
    /// checked for existence here, so callers test it again.
    /// </summary>
    public static string GetImageResPath(NodeModel nodeModel, out bool isSourcePath) {
        isSourcePath = false;
        string imageNodeResFile = ImageUtil.GetImageNodeResFile(nodeModel.Identifier);
        if (!File.Exists(imageNodeResFile) && !string.IsNullOrEmpty(nodeModel.SourceImageID)) {
            imageNodeResFile = ImageUtil.GetImageNodeResFile(nodeModel.SourceImageID);
            isSourcePath = true;
        }

        return imageNodeResFile;
    }

    /// <summary>
    /// Saves the node together with every node GetAllNodes yields for it in one batch. A node that
    /// cannot be saved returns true, meaning nothing needed saving. The batch overload logs and
    /// swallows its own errors, so false here only comes from failures while building the list.
    /// </summary>
    public bool SaveData(NodeModel obj) {
        if (!obj.CanSave) {
            return true;
        }

        try {
            List<NodeModel> list = new List<NodeModel>();
            list.AddRange(obj.GetAllNodes());
            SaveToDatabase(list);
            return true;
        }
        catch (Exception ex) {
            Logger.LogException("递归保存节点数据时出错！", ex);
            return false;
        }
    }

    /// <summary>
    /// Deletes only the node's own resource file; a file reached through SourceImageID stays.
    /// Non-image nodes are ignored and delete errors are logged.
    /// </summary>
    public void DeleteImage(NodeModel nodeModel) {
        if (nodeModel.NodeType != MMNodeType.Image) {
            return;
        }

        try {
            string imageNodeResFile = ImageUtil.GetImageNodeResFile(nodeModel.Identifier);
            if (File.Exists(imageNodeResFile)) {
                File.Delete(imageNodeResFile);
            }
        }
        catch (Exception ex) {
            Logger.LogException("删除指定节点图片时出错！", ex);
        }
    }

    /// <summary>
    /// Copies several roots without saving, using a caller-owned id map that keeps accumulating
    /// old-to-new ids across calls. Line ids are remapped only after all roots are copied, so a
    /// line from one copied root to another finds its target. Null or empty input returns null, not
    /// an empty list.
    /// </summary>
    public List<NodeModel> CopyNodeModelsWithoutSave(List<NodeModel> nodeModels, ref Dictionary<string, string> idPairs, bool copySubMap = true, bool buildNewId = true) {
        if (nodeModels != null && nodeModels.Count > 0) {
            List<NodeModel> copies = new List<NodeModel>();
            foreach (NodeModel nodeModel in nodeModels) {
                NodeModel copy = CopyNodeModel(nodeModel, ref idPairs, saveToDatabase: false, copySubMap, buildNewId);
                copies.Add(copy);
            }

            foreach (NodeModel copy in copies) {
                UpdateNodeModelLineIDs(copy, idPairs);
            }

            return copies;
        }

        return null;
    }

    /// <summary>
    /// Same two-pass copy as CopyNodeModelsWithoutSave, but with a fresh id map inside one
    /// DataTransactionChangeAction and, when saveToDatabase is set, a save of each copy's subtree
    /// through SaveData after its line ids are remapped. The per-node copy always runs with
    /// saveToDatabase false, so nodes are not also saved one by one during copying. Returns null
    /// for null or empty input.
    /// </summary>
    public List<NodeModel> CopyNodeModels(List<NodeModel> nodeModels, bool saveToDatabase, bool copySubMap = true, bool buildNewId = true) {
        if (nodeModels != null && nodeModels.Count > 0) {
            List<NodeModel> newNodeModels = new List<NodeModel>();
            DataInstanceManager.DataTransactionChangeAction(delegate {
                Dictionary<string, string> idPairs = new Dictionary<string, string>();
                foreach (NodeModel nodeModel in nodeModels) {
                    NodeModel copy = CopyNodeModel(nodeModel, ref idPairs, saveToDatabase: false, copySubMap, buildNewId);
                    newNodeModels.Add(copy);
                }

                foreach (NodeModel newNodeModel in newNodeModels) {
                    UpdateNodeModelLineIDs(newNodeModel, idPairs);
                    if (saveToDatabase) {
                        SaveData(newNodeModel);
                    }
                }
            });
            return newNodeModels;
        }

        return null;
    }

    /// <summary>
    /// Rewrites the line ids of the node and of every node under it through Children using the
    /// old-to-new map; bracket sub nodes are not walked by this method. A null map or node does
    /// nothing, and errors are logged, not rethrown.
    /// </summary>
    private void UpdateNodeModelLineIDs(NodeModel nodeModel, Dictionary<string, string> idPairs) {
        try {
            if (idPairs != null && nodeModel != null) {
                nodeModel.UpdateLineDataId(idPairs);
                foreach (NodeModel child in nodeModel.Children) {
                    UpdateNodeModelLineIDs(child, idPairs);
                }
            }
        }
        catch (Exception ex) {
            Logger.LogException("更新连线eid信息出错！", ex);
        }
    }

    /// <summary>
    /// Single-node wrapper over CopyNodeModels; returns the copy, or null when source is null.
    /// </summary>
    public NodeModel CopyNodeModel(NodeModel source, bool saveToDatabase, bool copySubMap = true, bool buildNewId = true) {
        if (source != null) {
            List<NodeModel> sources = new List<NodeModel> { source };
            List<NodeModel> copies = CopyNodeModels(sources, saveToDatabase, copySubMap, buildNewId);
            if (copies != null && copies.Count > 0) {
                return copies[0];
            }
        }

        return null;
    }

    /// <summary>
    /// Deep-copies one node and everything hanging off it. A ref parameter cannot be captured by
    /// the lambda, so the map is copied to tempIDPairs, filled inside the delegate and written back
    /// to idPairs afterwards; entries added by recursive calls reach the caller because the
    /// dictionary instance is shared. Exceptions are logged and rethrown.
    /// </summary>
    private NodeModel CopyNodeModel(NodeModel source, ref Dictionary<string, string> idPairs, bool saveToDatabase, bool copySubMap = true, bool buildNewId = true) {
        try {
            NodeModel newNodeModel = new NodeModel();
            Dictionary<string, string> tempIDPairs = idPairs;
            DataInstanceManager.DataTransactionChangeAction(delegate {
                // Chooses which png the copy reuses: the source's Identifier if a file with that
                // name exists in the Images folder, else an existing SourceImageID file, else the
                // source Identifier anyway. For example, source id B with SourceImageID A and only
                // A.png on disk gives the copy SourceImageID A.
                if (source.NodeType == MMNodeType.Image) {
                    GetContentImagePath(source);
                    if (IsImageName(source.Identifier)) {
                        newNodeModel.SourceImageID = (string)source.Identifier.Clone();
                    }
                    else if (!string.IsNullOrEmpty(source.SourceImageID) && IsImageName(source.SourceImageID)) {
                        newNodeModel.SourceImageID = source.SourceImageID;
                    }
                    else {
                        newNodeModel.SourceImageID = (string)source.Identifier.Clone();
                    }
                }

                // Copying a copy passes the inherited SourceId on rather than the copy's own
                // Identifier.
                if (!string.IsNullOrEmpty(source.SourceId)) {
                    newNodeModel.SourceId = source.SourceId;
                }
                else {
                    newNodeModel.SourceId = source.Identifier;
                }

                newNodeModel.MapId = source.MapId;
                string newId = null;
                if (buildNewId) {
                    newId = Guid.NewGuid().ToString();
                }

                source.CopyTo(newNodeModel, newId);
                // The mapping is recorded right after CopyTo so that children copied below, and
                // the later line remapping, can translate this node's old id; a source id already
                // in the map keeps its first mapping.
                if (tempIDPairs != null && source.identifier != null && !tempIDPairs.ContainsKey(source.identifier)) {
                    tempIDPairs.Add(source.identifier, newNodeModel.identifier);
                }

                newNodeModel.NodeType = source.NodeType;
                newNodeModel.Text = source.Text;
                newNodeModel.FontName = source.FontName;
                newNodeModel.FontSize = source.FontSize;
                newNodeModel.FontStyle = source.FontStyle;
                newNodeModel.TextColor = source.TextColor;
                newNodeModel.BackColor = source.BackColor;
                newNodeModel.BorderColor = source.BorderColor;
                newNodeModel.ImageSize = source.ImageSize;
                newNodeModel.Alignment = source.Alignment;
                newNodeModel.ImageUrl = source.ImageUrl;
                newNodeModel.IsFolded = source.IsFolded;
                // CustomWidth and FormulaModels get new collections so edits to the copy leave the
                // source alone; MapModel, ContentImage and the other values are assigned as the
                // same references.
                newNodeModel.CustomWidth = source.CustomWidth == null ? null : new Dictionary<string, int>(source.CustomWidth);
                newNodeModel.MapModel = source.MapModel;
                newNodeModel.FormulaModels = new ObservableCollection<Model.Formula.FormulaModel>(CopyFormulaModels(source));
                newNodeModel.CurrentBorderColor = source.CurrentBorderColor;
                newNodeModel.CurrentBackColor = source.CurrentBackColor;
                newNodeModel.CurrentFontName = source.CurrentFontName;
                newNodeModel.CurrentFontSize = source.CurrentFontSize;
                newNodeModel.CurrentFontStyle = source.CurrentFontStyle;
                newNodeModel.CurrentTextColor = source.CurrentTextColor;
                if (source.ContentImage != null) {
                    newNodeModel.ContentImage = source.ContentImage;
                }

                // Children are copied before the side lists are rebuilt because those lists are
                // translated through tempIDPairs, which only holds child ids once their copies
                // exist. A side id without a mapping is dropped; a mapped id whose copy is not
                // among the new children stays in the id list but adds no child. Example: children
                // X, Y with LeftNodeIDs [Y] give copies X2, Y2 and LeftNodeIDs [Y2], LeftChildren
                // [Y2]. With ChildIds set but Children empty, the copy gets empty ChildIds and
                // Children.
                if (source.Children.Count > 0 || (source.ChildIds != null && source.ChildIds.Any())) {
                    ObservableCollection<NodeModel> children = new ObservableCollection<NodeModel>();
                    List<string> childIds = new List<string>();
                    foreach (NodeModel child in source.Children) {
                        NodeModel childCopy = CopyNodeModel(child, ref tempIDPairs, saveToDatabase, copySubMap, buildNewId);
                        childCopy.ParentId = newNodeModel.Identifier;
                        childCopy.Parent = newNodeModel;
                        children.Add(childCopy);
                        childIds.Add(childCopy.Identifier);
                    }

                    if (source.LeftNodeIDs != null && source.LeftNodeIDs.Count > 0) {
                        List<string> leftNodeIds = new List<string>();
                        ObservableCollection<NodeModel> leftChildren = new ObservableCollection<NodeModel>();
                        foreach (string leftNodeID in source.LeftNodeIDs) {
                            if (tempIDPairs.TryGetValue(leftNodeID, out var copyId)) {
                                leftNodeIds.Add(copyId);
                                foreach (NodeModel childCopy in children) {
                                    if (childCopy.Identifier.Equals(copyId)) {
                                        leftChildren.Add(childCopy);
                                        break;
                                    }
                                }
                            }
                        }

                        newNodeModel.LeftNodeIDs = new ObservableCollection<string>(leftNodeIds);
                        newNodeModel.LeftChildren = leftChildren;
                    }

                    if (source.RightNodeIDs != null && source.RightNodeIDs.Count > 0) {
                        List<string> rightNodeIds = new List<string>();
                        ObservableCollection<NodeModel> rightChildren = new ObservableCollection<NodeModel>();
                        foreach (string rightNodeID in source.RightNodeIDs) {
                            if (tempIDPairs.TryGetValue(rightNodeID, out var copyId)) {
                                rightNodeIds.Add(copyId);
                                foreach (NodeModel childCopy in children) {
                                    if (childCopy.Identifier.Equals(copyId)) {
                                        rightChildren.Add(childCopy);
                                        break;
                                    }
                                }
                            }
                        }

                        newNodeModel.RightNodeIDs = new ObservableCollection<string>(rightNodeIds);
                        newNodeModel.RightChildren = rightChildren;
                    }

                    newNodeModel.ChildIds = new ObservableCollection<string>(childIds);
                    newNodeModel.Children = children;
                }

                // Bracket entries are rebuilt as new BracketModel objects, sharing
                // BracketDictionary by reference; each sub node is deep-copied with the same id
                // map and its entry is pointed at the copy and at this node's new identifier. Null
                // entries stay null. Line ids are remapped after all sub nodes exist so lines to
                // them resolve.
                if (source.BracketData != null && source.BracketData.Any()) {
                    List<BracketModel> bracketData = source.BracketData.Select(p => p == null ? null : new BracketModel { subNodeId = p.subNodeId, attachedNodeId = p.attachedNodeId, SubNode = p.SubNode, BracketDictionary = p.BracketDictionary }).ToList();
                    foreach (BracketModel bracket in bracketData) {
                        NodeModel subNode = bracket?.SubNode;
                        if (subNode != null) {
                            NodeModel subNodeCopy = CopyNodeModel(subNode, ref tempIDPairs, saveToDatabase, copySubMap, buildNewId);
                            bracket.subNodeId = subNodeCopy.identifier;
                            bracket.SubNode = subNodeCopy;
                            bracket.attachedNodeId = newNodeModel.identifier;
                        }
                    }

                    newNodeModel.BracketData = bracketData;
                    newNodeModel.UpdateLineDataId(tempIDPairs);
                }

                // Content maps are copied only when copySubMap is set, each through a new
                // MapRepository of the same storage kind. A copied map's ContentMapInfo is
                // recreated with the new map id and a copy of ParentPath; a map with no matching
                // info in the source gets none.
                if (source.ContentMapModels != null && source.ContentMapModels.Count > 0 && copySubMap) {
                    ObservableCollection<MapModel> contentMaps = new ObservableCollection<MapModel>();
                    ObservableCollection<ContentMapInfo> contentMapInfos = new ObservableCollection<ContentMapInfo>();
                    List<string> contentMapIds = new List<string>();
                    foreach (MapModel contentMapModel in source.ContentMapModels) {
                        MapRepository mapRepository = new MapRepository(_databaseType);
                        MapModel mapModel = mapRepository.CopyMapModel(contentMapModel, saveToDatabase, buildNewId);
                        contentMaps.Add(mapModel);
                        contentMapIds.Add(mapModel.Identifier);
                        mapModel.SourceNodeModel = newNodeModel;
                        ContentMapInfo contentMapInfo = source.ContentMapInfos.FirstOrDefault((ContentMapInfo p) => contentMapModel.identifier.Equals(p.ContentMapId));
                        if (contentMapInfo != null) {
                            ContentMapInfo newContentMapInfo = new ContentMapInfo(mapModel.identifier, contentMapInfo.ContentMapType);
                            newContentMapInfo.ParentPath = new List<string>(contentMapInfo.ParentPath);
                            contentMapInfos.Add(newContentMapInfo);
                        }
                    }

                    newNodeModel.ContentMapModels = contentMaps;
                    newNodeModel.ContentMapIds = new ObservableCollection<string>(contentMapIds);
                    newNodeModel.ContentMapInfos = contentMapInfos;
                }

                // Links are copied one by one with CopyedLinkModel; saveToDatabase then saves only
                // this node through the single-node SaveToDatabase.
                if (source.LinkModels != null && source.LinkModels.Count > 0) {
                    List<Model.Link.LinkModel> linkModels = new List<Model.Link.LinkModel>();
                    foreach (Model.Link.LinkModel linkModel in source.LinkModels) {
                        Model.Link.LinkModel linkCopy = linkModel.CopyedLinkModel();
                        linkModels.Add(linkCopy);
                    }

                    newNodeModel.LinkModels = new ObservableCollection<Model.Link.LinkModel>(linkModels);
                }

                if (saveToDatabase) {
                    SaveToDatabase(newNodeModel);
                }
            });
            idPairs = tempIDPairs;
            return newNodeModel;
        }
        catch (Exception ex) {
            Logger.LogException("复制节点模型时出错！", ex);
            throw;
        }
    }

    /// <summary>
    /// Collects content maps depth first: the node's own maps, then those under each child, then
    /// those under bracket sub nodes. A null node yields an empty list, and a map reachable twice
    /// appears twice.
    /// </summary>
    public List<MapModel> GetAllChildMapModels(NodeModel node) {
        List<MapModel> list = new List<MapModel>();
        if (node == null) {
            return list;
        }

        if (node.ContentMapModels != null && node.ContentMapModels.Count > 0) {
            list.AddRange(node.ContentMapModels);
        }

        foreach (NodeModel child in node.Children) {
            list.AddRange(GetAllChildMapModels(child));
        }

        foreach (BracketModel bracketDatum in node.BracketData ?? new List<BracketModel>()) {
            if (bracketDatum != null && bracketDatum.SubNode != null) {
                list.AddRange(GetAllChildMapModels(bracketDatum.SubNode));
            }
        }

        return list;
    }

    /// <summary>
    /// Gathers ids instead of models and walks Children only, not bracket sub nodes; a node's
    /// ContentMapIds are taken only when its ContentMapModels list is non-empty. Throws on a null
    /// node, unlike GetAllChildMapModels.
    /// </summary>
    public List<string> GetAllChildMapModelIds(NodeModel node) {
        List<string> list = new List<string>();
        if (node.ContentMapModels != null && node.ContentMapModels.Count > 0) {
            list.AddRange(node.ContentMapIds);
        }

        foreach (NodeModel child in node.Children) {
            list.AddRange(GetAllChildMapModelIds(child));
        }

        return list;
    }

    /// <summary>
    /// Prefixes, in place, every id the node stores about itself and its relations, recurses into
    /// children and bracket sub nodes, and returns the same instance. SourceImageID is set to the
    /// unprefixed id first so image files saved under the old id are still found. Example with
    /// prefix p_: identifier a1, ParentId r and ChildIds [c] become p_a1, p_r and [p_c], with
    /// SourceImageID a1. Empty ParentId and MapId stay empty, and running it twice prefixes twice.
    /// </summary>
    public static NodeModel AddPrefixForNodeModel(NodeModel nodeModel, string prefix) {
        if (!string.IsNullOrEmpty(nodeModel.ParentId)) {
            nodeModel.ParentId = prefix + nodeModel.ParentId;
        }

        if (!string.IsNullOrEmpty(nodeModel.MapId)) {
            nodeModel.MapId = prefix + nodeModel.MapId;
        }

        nodeModel.SourceImageID = nodeModel.identifier;
        nodeModel.identifier = prefix + nodeModel.identifier;
        if (nodeModel.ContentMapIds != null && nodeModel.ContentMapIds.Count > 0) {
            List<string> prefixedIds = new List<string>();
            foreach (string contentMapId in nodeModel.ContentMapIds) {
                string prefixedId = prefix + contentMapId;
                prefixedIds.Add(prefixedId);
            }

            nodeModel.ContentMapIds.Clear();
            nodeModel.ContentMapIds.AddRange(prefixedIds);
        }

        if (nodeModel.ContentMapInfos != null && nodeModel.ContentMapInfos.Count > 0) {
            foreach (ContentMapInfo contentMapInfo in nodeModel.ContentMapInfos) {
                string prefixedMapId = prefix + contentMapInfo.ContentMapId;
                contentMapInfo.ContentMapId = prefixedMapId;
                List<string> parentPath = new List<string>();
                foreach (string parentId in contentMapInfo.ParentPath) {
                    string prefixedId = prefix + parentId;
                    parentPath.Add(prefixedId);
                }

                contentMapInfo.ParentPath = parentPath;
            }
        }

        if (nodeModel.LeftNodeIDs != null && nodeModel.LeftNodeIDs.Any()) {
            List<string> prefixedIds = new List<string>();
            foreach (string leftNodeID in nodeModel.LeftNodeIDs) {
                string prefixedId = prefix + leftNodeID;
                prefixedIds.Add(prefixedId);
            }

            nodeModel.LeftNodeIDs.Clear();
            nodeModel.LeftNodeIDs.AddRange(prefixedIds);
        }

        if (nodeModel.RightNodeIDs != null && nodeModel.RightNodeIDs.Any()) {
            List<string> prefixedIds = new List<string>();
            foreach (string rightNodeID in nodeModel.RightNodeIDs) {
                string prefixedId = prefix + rightNodeID;
                prefixedIds.Add(prefixedId);
            }

            nodeModel.RightNodeIDs.Clear();
            nodeModel.RightNodeIDs.AddRange(prefixedIds);
        }

        if (nodeModel.ChildIds != null && nodeModel.ChildIds.Count > 0) {
            List<string> prefixedIds = new List<string>();
            foreach (string childId in nodeModel.ChildIds) {
                string prefixedId = prefix + childId;
                prefixedIds.Add(prefixedId);
            }

            nodeModel.ChildIds.Clear();
            nodeModel.ChildIds.AddRange(prefixedIds);
        }

        nodeModel.UpdateLineDataIDWithPrefix(prefix);
        if (nodeModel.Children != null && nodeModel.Children.Count > 0) {
            foreach (NodeModel child in nodeModel.Children) {
                AddPrefixForNodeModel(child, prefix);
            }
        }

        // Each bracket's sub node is prefixed first so subNodeId can be read back from its new
        // identifier; attachedNodeId takes this node's already-prefixed identifier.
        if (nodeModel.BracketData != null && nodeModel.BracketData.Any()) {
            List<BracketModel> bracketData = nodeModel.BracketData;
            foreach (BracketModel bracket in bracketData) {
                if (bracket == null) {
                    break;
                }

                if (bracket.SubNode == null) {
                    break;
                }

                AddPrefixForNodeModel(bracket.SubNode, prefix);
                bracket.subNodeId = bracket.SubNode.identifier;
                bracket.attachedNodeId = nodeModel.identifier;
            }

            nodeModel.BracketData = bracketData;
        }
        return nodeModel;
    }

    /// <summary>
    /// Loads one row by id and converts it; errors are logged and give null.
    /// </summary>
    public override NodeModel GetModel(string identifier) {
        try {
            NodeTableDal nodeTableDal = new NodeTableDal(_databaseType);
            return nodeTableDal.GetModel(identifier).ToModel();
        }
        catch (Exception ex) {
            Logger.LogException("获取指定id的Node时出错！", ex);
            return null;
        }
    }

    /// <summary>
    /// Also hands back the raw row; nodeTable starts as an empty NodeTable so it is assigned even
    /// when the call fails, and holds the DAL result otherwise.
    /// </summary>
    public NodeModel GetModel(string identifier, out NodeTable nodeTable) {
        nodeTable = new NodeTable();
        try {
            NodeTableDal nodeTableDal = new NodeTableDal(_databaseType);
            nodeTable = nodeTableDal.GetModel(identifier);
            return nodeTable.ToModel();
        }
        catch (Exception ex) {
            Logger.LogException("获取指定id的Node时出错！", ex);
            return null;
        }
    }

    /// <summary>
    /// Writes image files for the items before storing the batch, then stores all nodes in one
    /// data-source update (File) or one DAL save; CanSave is not checked per item. The callback
    /// gets the completion flag, the DAL result, or false on an exception.
    /// </summary>
    public override void SaveToDatabase(List<NodeModel> list, CallBack callBack = null) {
        try {
            foreach (NodeModel item in list) {
                SaveImage(item);
            }

            if (_databaseType == DatabaseType.File) {
                DataInstanceManager.DataTransactionChangeAction(delegate {
                    DataInstanceManager.GetInstance().UpdateDataSource(list);
                }, delegate (bool finished) {
                    callBack?.Invoke(finished);
                });
            }
            else {
                bool save = new NodeTableDal(_databaseType).Save(list.ToTableList());
                callBack?.Invoke(save);
            }
        }
        catch (Exception ex) {
            Logger.LogException("批量保存节点至数据库时出错！", ex);
            callBack?.Invoke(false);
        }
    }

    public override void SaveToDatabase(List<NodeModel> list, string uploadTime, CallBack callBack = null) {
        SaveToDatabase(list, callBack);
    }

    /// <summary>
    /// Fetches rows in one DAL call, then emits models in the order of idlist, skipping ids with no
    /// row. A duplicated id yields two separate models built from the same row. Each lookup scans
    /// the fetched rows, so cost grows with idlist size times row count.
    /// </summary>
    public override List<NodeModel> GetListByIdList(List<string> idlist) {
        NodeTableDal nodeTableDal = new NodeTableDal(_databaseType);
        List<NodeModel> list = new List<NodeModel>();
        List<NodeTable> tables = nodeTableDal.GetListByIdList(idlist);
        foreach (string id in idlist) {
            NodeTable nodeTable = tables.FirstOrDefault((NodeTable p) => p.identifier == id);
            if (nodeTable != null) {
                NodeModel item = nodeTable.ToModel();
                list.Add(item);
            }
        }

        return list;
    }

    /// <summary>
    /// For each bracket on the node, loads its sub node by subNodeId, marks it as a bracket node,
    /// ties it to the map and the bracket, then loads that sub node's own brackets and child
    /// subtree before adding it to list, so descendants enter list before their bracket sub node. A
    /// bracket whose row is missing keeps its previous SubNode. Callers rely on the filled list;
    /// the returned list holds only this level's sub nodes.
    /// </summary>
    private List<NodeModel> GetBracketNodeForNode(NodeModel nodeModel, List<NodeModel> list, MapModel mapModel) {
        List<NodeModel> bracketNodes = new List<NodeModel>();
        if (nodeModel == null) {
            return bracketNodes;
        }

        List<BracketModel> bracketData = nodeModel.BracketData;
        if (bracketData != null && bracketData.Any()) {
            NodeTableDal nodeTableDal = new NodeTableDal(_databaseType);
            foreach (BracketModel bracket in bracketData) {
                NodeTable nodeTable = nodeTableDal.GetModel(bracket.subNodeId);
                if (nodeTable != null) {
                    NodeModel subNode = nodeTable.ToModel();
                    subNode.isBracketNode = true;
                    subNode.MapModel = mapModel;
                    bracket.SubNode = subNode;
                    GetBracketNodeForNode(subNode, list, mapModel);
                    GetListByIdList(subNode.ChildIds.ToList(), list, subNode, mapModel);
                    bracketNodes.Add(subNode);
                    list.Add(subNode);
                }
            }
        }

        return bracketNodes;
    }

    /// <summary>
    /// Same ordering as the plain id-list overload, and also returns all fetched rows as the DAL
    /// gave them.
    /// </summary>
    public List<NodeModel> GetListByIdList(List<string> idlist, out List<NodeTable> nodeTables) {
        nodeTables = new List<NodeTable>();
        NodeTableDal nodeTableDal = new NodeTableDal(_databaseType);
        List<NodeModel> list = new List<NodeModel>();
        List<NodeTable> tables = nodeTableDal.GetListByIdList(idlist);
        nodeTables.AddRange(tables);
        foreach (string id in idlist) {
            NodeTable nodeTable = tables.FirstOrDefault((NodeTable p) => p.identifier == id);
            if (nodeTable != null) {
                NodeModel item = nodeTable.ToModel();
                list.Add(item);
            }
        }

        return list;
    }

    /// <summary>
    /// Loads the direct children by parent id rather than by id list; errors are logged and give an
    /// empty list.
    /// </summary>
    public List<NodeModel> GetListByIdList(string identifier) {
        try {
            NodeTableDal nodeTableDal = new NodeTableDal(_databaseType);
            List<NodeModel> list = new List<NodeModel>();
            foreach (NodeTable item in nodeTableDal.GetListByParentId(identifier)) {
                list.Add(item.ToModel());
            }

            return list;
        }
        catch (Exception ex) {
            Logger.LogException("批量保存节点至数据库时出错！", ex);
            return new List<NodeModel>();
        }
    }

    /// <summary>
    /// Builds a subtree from child ids, setting Parent and MapModel and appending to Children; this
    /// overload loads no brackets, fills no side lists and collects nothing.
    /// </summary>
    private void GetListByIdList(List<string> idlist, NodeModel parentModel) {
        List<NodeModel> children = GetListByIdList(idlist);
        foreach (NodeModel child in children) {
            child.Parent = parentModel;
            child.MapModel = parentModel.MapModel;
            if (child.ChildIds.Any()) {
                GetListByIdList(child.ChildIds.ToList(), child);
            }
        }

        parentModel.Children.AddRange(children);
    }

    /// <summary>
    /// Recursive loader used when opening a map. Each loaded child gets its bracket sub nodes,
    /// Parent and MapModel (inherited from the parent, not the mapModel argument), then its own
    /// children. A leaf is linked to its side lists right away; a node with children is linked at
    /// the end of its own recursive call, once its Children are filled. Children enter list after
    /// their descendants, so list is not in top-down order.
    /// </summary>
    private void GetListByIdList(List<string> idlist, List<NodeModel> list, NodeModel parentModel, MapModel mapModel) {
        List<NodeModel> children = GetListByIdList(idlist);
        foreach (NodeModel child in children) {
            GetBracketNodeForNode(child, list, mapModel);
            child.Parent = parentModel;
            child.MapModel = parentModel.MapModel;
            if (child.ChildIds.Any()) {
                GetListByIdList(child.ChildIds.ToList(), list, child, mapModel);
            }
            else {
                relateLeftAndRightChild(child, mapModel);
            }
        }

        parentModel.Children.AddRange(children);
        relateLeftAndRightChild(parentModel, mapModel);
        list.AddRange(children);
    }

    /// <summary>
    /// Same walk as the four-argument overload while collecting each level's raw rows into
    /// nodetables. Bracket sub nodes and their subtrees go through GetBracketNodeForNode, which
    /// uses the four-argument overload, so their rows are not collected.
    /// </summary>
    private void GetListByIdList(List<string> idlist, List<NodeModel> list, NodeModel parentModel, MapModel mapModel, ref List<NodeTable> nodetables) {
        List<NodeModel> children = GetListByIdList(idlist, out List<NodeTable> childTables);
        nodetables.AddRange(childTables);
        foreach (NodeModel child in children) {
            GetBracketNodeForNode(child, list, mapModel);
            child.Parent = parentModel;
            child.MapModel = parentModel.MapModel;
            if (child.ChildIds.Any()) {
                GetListByIdList(child.ChildIds.ToList(), list, child, mapModel, ref nodetables);
            }
            else {
                relateLeftAndRightChild(child, mapModel);
            }
        }

        parentModel.Children.AddRange(children);
        relateLeftAndRightChild(parentModel, mapModel);
        list.AddRange(children);
    }

    /// <summary>
    /// Fills LeftChildren and RightChildren from the id lists by matching Children, in id-list
    /// order, and attaches content maps found in mapModel.ChildFileModels, setting their
    /// SourceNodeModel. It only appends, so it expects empty target collections and non-null id
    /// lists; running it twice duplicates entries. Ids with no matching child or map are skipped.
    /// </summary>
    private void relateLeftAndRightChild(NodeModel node, MapModel mapModel) {
        if (node.LeftNodeIDs.Any()) {
            foreach (string leftNodeID in node.LeftNodeIDs) {
                foreach (NodeModel child in node.Children) {
                    if (child.Identifier == leftNodeID) {
                        node.LeftChildren.Add(child);
                        break;
                    }
                }
            }
        }

        if (node.RightNodeIDs.Any()) {
            foreach (string rightNodeID in node.RightNodeIDs) {
                foreach (NodeModel child in node.Children) {
                    if (child.Identifier == rightNodeID) {
                        node.RightChildren.Add(child);
                        break;
                    }
                }
            }
        }

        if (node.ContentMapIds != null && node.ContentMapIds.Count > 0) {
            foreach (string contentMapId in node.ContentMapIds) {
                foreach (MapModel childFileModel in mapModel.ChildFileModels) {
                    if (childFileModel.Identifier.Equals(contentMapId)) {
                        node.ContentMapModels.Add(childFileModel);
                        childFileModel.SourceNodeModel = node;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Loads every descendant by parent id: the direct children first, then each child's
    /// descendants in turn. parentModel.ChildIds is replaced with the ids in the order the DAL
    /// returns children, while Children is not filled. Errors are logged and give an empty list.
    /// </summary>
    public List<NodeModel> GetAllChildren(NodeModel parentModel) {
        try {
            List<NodeModel> list = new List<NodeModel>();
            List<NodeModel> children = GetListByIdList(parentModel.Identifier);
            list.AddRange(children);
            parentModel.ChildIds = new ObservableCollection<string>();
            foreach (NodeModel child in children) {
                if (parentModel != null) {
                    child.Parent = parentModel;
                    child.MapModel = parentModel.MapModel;
                    parentModel.ChildIds.Add(child.Identifier);
                }

                list.AddRange(GetAllChildren(child));
            }

            return list;
        }
        catch (Exception ex) {
            Logger.LogException("获取指定节点的所有子节点时出错！", ex);
            return new List<NodeModel>();
        }
    }

    /// <summary>
    /// Copies the node under a new GUID via CopyTo and then sets display values one by one; unlike
    /// CopyNodeModel it copies no children, brackets, links or content maps itself and records no
    /// id mapping. For images, SourceImageID keeps the existing SourceImageID if set, otherwise
    /// takes the source's Identifier.
    /// </summary>
    public NodeModel CopySelf(NodeModel nodeModel) {
        NodeModel copy = new NodeModel();
        nodeModel.CopyTo(copy, Guid.NewGuid().ToString());
        if (nodeModel.NodeType == MMNodeType.Image) {
            if (!string.IsNullOrEmpty(nodeModel.SourceImageID)) {
                copy.SourceImageID = nodeModel.SourceImageID;
            }
            else {
                copy.SourceImageID = nodeModel.Identifier;
            }
        }

        copy.NodeType = nodeModel.NodeType;
        copy.Text = nodeModel.Text;
        copy.FontName = nodeModel.FontName;
        copy.FontSize = nodeModel.FontSize;
        copy.FontStyle = nodeModel.FontStyle;
        copy.TextColor = nodeModel.TextColor;
        copy.BackColor = nodeModel.BackColor;
        copy.BorderColor = nodeModel.BorderColor;
        copy.ImageSize = nodeModel.ImageSize;
        copy.Alignment = nodeModel.Alignment;
        copy.FormulaModels = new ObservableCollection<Model.Formula.FormulaModel>();
        if (nodeModel.FormulaModels != null) {
            copy.FormulaModels.AddRange(CopyFormulaModels(nodeModel));
        }

        copy.CustomWidth = nodeModel.CustomWidth == null ? null : new Dictionary<string, int>(nodeModel.CustomWidth);
        copy.CurrentBorderColor = nodeModel.CurrentBorderColor;
        copy.CurrentBackColor = nodeModel.CurrentBackColor;
        copy.CurrentFontName = nodeModel.CurrentFontName;
        copy.CurrentFontSize = nodeModel.CurrentFontSize;
        copy.CurrentFontStyle = nodeModel.CurrentFontStyle;
        copy.CurrentTextColor = nodeModel.CurrentTextColor;
        if (nodeModel.ContentImage != null) {
            copy.ContentImage = nodeModel.ContentImage;
        }
        return copy;
    }

    /// <summary>
    /// Detaches subModel from source and deletes it with its subtree. A snapshot of source goes to
    /// FileModifyCheckManager before anything changes, then the child is removed from RightChildren
    /// or else LeftChildren, and from Children, together with the matching id lists. Only source
    /// itself is saved afterwards, then the map's modify state is checked. A null source does
    /// nothing; errors are logged and rethrown.
    /// </summary>
    private void DeleteSubModel(NodeModel subModel, NodeModel source) {
        try {
            DataInstanceManager.DataTransactionChangeAction(delegate {
                if (source != null) {
                    NodeModel preModifiedNodeModel = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(source);
                    FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(source?.MapModel, new List<NodeModel> { preModifiedNodeModel });
                    if (source.RightChildren.Contains(subModel)) {
                        source.RightChildren.Remove(subModel);
                        source.RightNodeIDs.Remove(subModel.Identifier);
                    }
                    else if (source.LeftChildren.Contains(subModel)) {
                        source.LeftChildren.Remove(subModel);
                        source.LeftNodeIDs.Remove(subModel.Identifier);
                    }

                    if (source.Children.Contains(subModel)) {
                        source.Children.Remove(subModel);
                        source.ChildIds.Remove(subModel.Identifier);
                    }

                    DeleteByRecursion(subModel);
                    SaveToDatabase(source);
                    MapModel mapModel = source.MapModel;
                    if (mapModel != null) {
                        FileModifyCheckManager.GetInstance().CheckFileModifyState(mapModel, _databaseType);
                    }
                }
            });
        }
        catch (Exception ex) {
            Logger.LogException("删除子节点时出错！", ex);
            throw;
        }
    }

    /// <summary>
    /// Argument order differs: parent first here, child first in DeleteSubModel.
    /// </summary>
    public void Delete(NodeModel parentNodeModel, NodeModel preDeleteModel) {
        DeleteSubModel(preDeleteModel, parentNodeModel);
    }

    /// <summary>
    /// Removes the bracket whose subNodeId matches, deletes its sub node tree if one is given, and
    /// saves source through SaveData, which also stores every node under source. Follows the same
    /// snapshot, change, save, modify-check order as DeleteSubModel.
    /// </summary>
    public void DeleteBracketforAttachNode(NodeModel source, BracketModel preDeleteModel, NodeModel subModel) {
        try {
            DataInstanceManager.DataTransactionChangeAction(delegate {
                if (source != null) {
                    NodeModel preModifiedNodeModel = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(source);
                    FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(source?.MapModel, new List<NodeModel> { preModifiedNodeModel });
                    source.RemoveBracketModelbyId(preDeleteModel.subNodeId);
                    if (subModel != null) {
                        DeleteByRecursion(subModel);
                    }

                    SaveData(source);
                    MapModel mapModel = source.MapModel;
                    if (mapModel != null) {
                        FileModifyCheckManager.GetInstance().CheckFileModifyState(mapModel, _databaseType);
                    }
                }
            });
        }
        catch (Exception ex) {
            Logger.LogException("删除子节点时出错！", ex);
            throw;
        }
    }

    /// <summary>
    /// Defaults to no position, so the side rule of the main overload applies, and to saving.
    /// </summary>
    public void AddSubModel(NodeModel subModel, NodeModel source) {
        AddSubModel(subModel, null, source);
    }

    public void AddSubModel(NodeModel subModel, NodeIndex nodeIndex, NodeModel source) {
        AddSubModel(subModel, nodeIndex, saveData: true, source);
    }

    /// <summary>
    /// Inserts subModel under source inside one DataTransactionChangeAction. It first snapshots
    /// source for FileModifyCheckManager and, when subModel is still in its old parent's Children,
    /// detaches it there through RemoveSubModel, which saves both. With saveData the subModel tree,
    /// source and source's map are stored and the map's modify state checked; without it only the
    /// in-memory trees change.
    /// </summary>
    public void AddSubModel(NodeModel subModel, NodeIndex nodeIndex, bool saveData, NodeModel source) {
        try {
            DataInstanceManager.DataTransactionChangeAction(delegate {
                NodeModel preModifiedNodeModel = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(source);
                FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(source?.MapModel, new List<NodeModel> { preModifiedNodeModel });
                if (subModel.Parent != null && subModel.Parent.Children != null && subModel.Parent.Children.Contains(subModel)) {
                    NodeModel oldParent = subModel.Parent;
                    RemoveSubModel(subModel, oldParent);
                }

                // A missing side list is created together with a new id list, replacing any
                // existing id list, so each pair stays in step.
                if (source.LeftChildren == null) {
                    source.LeftChildren = new ObservableCollection<NodeModel>();
                    source.LeftNodeIDs = new ObservableCollection<string>();
                }

                if (source.RightChildren == null) {
                    source.RightChildren = new ObservableCollection<NodeModel>();
                    source.RightNodeIDs = new ObservableCollection<string>();
                }

                // An index at or past the end appends; a negative TotalIndex leaves the node out
                // of Children entirely. LeftIndex wins over RightIndex, which is looked at only
                // when LeftIndex is negative. Example: TotalIndex 1, LeftIndex -1, RightIndex 5
                // with three right children inserts at Children[1] and appends on the right.
                if (nodeIndex != null) {
                    int totalIndex = nodeIndex.TotalIndex;
                    int leftIndex = nodeIndex.LeftIndex;
                    int rightIndex = nodeIndex.RightIndex;
                    if (totalIndex >= 0) {
                        if (totalIndex < source.Children.Count) {
                            source.Children.Insert(totalIndex, subModel);
                            source.ChildIds.Insert(totalIndex, subModel.Identifier);
                        }
                        else {
                            source.Children.Add(subModel);
                            source.ChildIds.Add(subModel.Identifier);
                        }
                    }

                    if (leftIndex >= 0) {
                        if (source.LeftChildren == null) {
                            source.LeftChildren = new ObservableCollection<NodeModel>();
                            source.LeftNodeIDs = new ObservableCollection<string>();
                        }

                        if (source.LeftChildren.Count > leftIndex) {
                            source.LeftChildren.Insert(leftIndex, subModel);
                            source.LeftNodeIDs.Insert(leftIndex, subModel.Identifier);
                        }
                        else {
                            source.LeftChildren.Add(subModel);
                            source.LeftNodeIDs.Add(subModel.Identifier);
                        }
                    }
                    else if (rightIndex >= 0) {
                        if (source.RightChildren == null) {
                            source.RightChildren = new ObservableCollection<NodeModel>();
                            source.RightNodeIDs = new ObservableCollection<string>();
                        }

                        if (source.RightChildren.Count > rightIndex) {
                            source.RightChildren.Insert(rightIndex, subModel);
                            source.RightNodeIDs.Insert(rightIndex, subModel.Identifier);
                        }
                        else {
                            source.RightChildren.Add(subModel);
                            source.RightNodeIDs.Add(subModel.Identifier);
                        }
                    }
                }
                else {
                    // Without a position the child is appended and a side is chosen: left only
                    // while the right side has at least two entries and more than the left.
                    // Starting empty, children 1 and 2 go right, 3 and 4 left, 5 right, 6 left.
                    source.Children.Add(subModel);
                    source.ChildIds.Add(subModel.Identifier);
                    if (source.RightNodeIDs.Count >= 2 && source.RightNodeIDs.Count > source.LeftNodeIDs.Count) {
                        source.LeftNodeIDs.Add(subModel.Identifier);
                        source.LeftChildren.Add(subModel);
                    }
                    else {
                        source.RightNodeIDs.Add(subModel.Identifier);
                        source.RightChildren.Add(subModel);
                    }
                }

                // Parent links and map ids are set only after placement, for the whole subtree
                // through UpdateNodesMapInfoRecursively, using source.mapId when source has no
                // MapModel.
                subModel.Parent = source;
                subModel.ParentId = source.Identifier;
                if (source.MapModel != null) {
                    UpdateNodesMapInfoRecursively(subModel, source.MapModel);
                }
                else {
                    UpdateNodesMapInfoRecursively(subModel, source.mapId);
                }

                MapModel mapModel = source.MapModel;
                List<MapModel> tempMaps = new List<MapModel>();
                if (saveData) {
                    SaveData(subModel);
                    SaveToDatabase(source);
                    List<MapModel> mapsToSave = new List<MapModel>();
                    MapRepository mapRepository = new MapRepository(_databaseType);
                    if (mapModel != null) {
                        mapsToSave.Add(mapModel);
                        FileModifyCheckManager.GetInstance().CheckFileModifyState(mapModel, _databaseType);
                    }

                    mapsToSave.AddRange(tempMaps);
                    if (mapsToSave.Count > 0) {
                        mapRepository.SaveToDatabase(mapsToSave);
                    }
                }
            });
        }
        catch (Exception ex) {
            Logger.LogException("在给指定节点插入子节点时出错！", ex);
            throw;
        }
    }

    /// <summary>
    /// Saving is enabled by default.
    /// </summary>
    public void AddBracketModel(NodeModel source, BracketModel bracketModel, NodeModel bracketNodeModel) {
        AddBracketModel(source, bracketModel, bracketNodeModel, saveData: true);
    }

    /// <summary>
    /// Attaches bracketModel to source, replacing an earlier entry with the same subNodeId so one
    /// sub node has at most one bracket on a node. The bracket node's tree takes source's map, and
    /// with saveData the bracket tree, source and the map are stored and the modify state checked.
    /// A null bracketModel only records the snapshot.
    /// </summary>
    public void AddBracketModel(NodeModel source, BracketModel bracketModel, NodeModel bracketNodeModel, bool saveData) {
        try {
            DataInstanceManager.DataTransactionChangeAction(delegate {
                NodeModel preModifiedNodeModel = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(source);
                FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(source?.MapModel, new List<NodeModel> { preModifiedNodeModel });
                if (bracketModel != null) {
                    if (source.BracketData == null) {
                        source.BracketData = new List<BracketModel>();
                    }

                    BracketModel oldBracketModel = source.BracketData.Find((BracketModel p) => p.subNodeId == bracketModel.subNodeId);
                    if (oldBracketModel != null) {
                        source.BracketData.Remove(oldBracketModel);
                    }

                    source.BracketData.Add(bracketModel);
                    bracketModel.attachedNodeId = source.identifier;
                    if (source.MapModel != null) {
                        UpdateNodesMapInfoRecursively(bracketNodeModel, source.MapModel);
                    }
                    else {
                        UpdateNodesMapInfoRecursively(bracketNodeModel, source.mapId);
                    }

                    MapModel mapModel = source.MapModel;
                    List<MapModel> tempMaps = new List<MapModel>();
                    if (saveData) {
                        SaveData(bracketNodeModel);
                        SaveToDatabase(source);
                        List<MapModel> mapsToSave = new List<MapModel>();
                        MapRepository mapRepository = new MapRepository(_databaseType);
                        if (mapModel != null) {
                            mapsToSave.Add(mapModel);
                            FileModifyCheckManager.GetInstance().CheckFileModifyState(mapModel, _databaseType);
                        }

                        mapsToSave.AddRange(tempMaps);
                        if (mapsToSave.Count > 0) {
                            mapRepository.SaveToDatabase(mapsToSave);
                        }
                    }
                }
            });
        }
        catch (Exception ex) {
            Logger.LogException("在给指定节点插入子节点时出错！", ex);
            throw;
        }
    }

    /// <summary>
    /// Takes subModel out of source's Children and out of one side list, right checked first, then
    /// saves both nodes. subModel's Parent and ParentId are not cleared here; callers that move the
    /// node set them. Expects non-null side lists.
    /// </summary>
    public void RemoveSubModel(NodeModel subModel, NodeModel source) {
        try {
            DataInstanceManager.DataTransactionChangeAction(delegate {
                source.Children.Remove(subModel);
                source.ChildIds.Remove(subModel.Identifier);
                if (source.RightChildren.Contains(subModel)) {
                    source.RightChildren.Remove(subModel);
                    source.RightNodeIDs.Remove(subModel.Identifier);
                }
                else if (source.LeftChildren.Contains(subModel)) {
                    source.LeftChildren.Remove(subModel);
                    source.LeftNodeIDs.Remove(subModel.Identifier);
                }

                SaveToDatabase(subModel);
                SaveToDatabase(source);
            });
        }
        catch (Exception ex) {
            Logger.LogException("移除子节点时出错！", ex);
            throw;
        }
    }

    /// <summary>
    /// Moves source under parentModel at an optional position. A different parent first detaches
    /// source there, saved immediately whatever saveData says, and relinks it. source is then
    /// removed from parentModel's lists so reordering under the same parent does not duplicate it
    /// and indexes refer to the list without it: moving the first of four children to TotalIndex 2
    /// leaves it third. Unlike AddSubModel the three indexes apply independently, and the default
    /// side rule counts RightChildren instead of RightNodeIDs.
    /// </summary>
    public void MoveToParentModel(NodeModel parentModel, NodeIndex nodeIndex, bool saveData, NodeModel source) {
        try {
            DataInstanceManager.DataTransactionChangeAction(delegate {
                if (source.Parent != parentModel) {
                    RemoveSubModel(source, source.Parent);
                    SaveToDatabase(source.Parent);
                    source.Parent = parentModel;
                    source.ParentId = parentModel.Identifier;
                }

                if (parentModel.Children == null) {
                    parentModel.Children = new ObservableCollection<NodeModel>();
                }

                if (parentModel.ChildIds == null) {
                    parentModel.ChildIds = new ObservableCollection<string>();
                }

                parentModel.Children.Remove(source);
                parentModel.ChildIds.Remove(source.Identifier);
                if (parentModel.LeftNodeIDs != null && parentModel.LeftNodeIDs.Contains(source.Identifier)) {
                    parentModel.LeftNodeIDs.Remove(source.Identifier);
                    parentModel.LeftChildren.Remove(source);
                }

                if (parentModel.RightNodeIDs != null && parentModel.RightNodeIDs.Contains(source.Identifier)) {
                    parentModel.RightNodeIDs.Remove(source.Identifier);
                    parentModel.RightChildren.Remove(source);
                }

                if (nodeIndex != null) {
                    if (nodeIndex.TotalIndex >= 0) {
                        if (nodeIndex.TotalIndex < parentModel.Children.Count) {
                            parentModel.Children.Insert(nodeIndex.TotalIndex, source);
                            parentModel.ChildIds.Insert(nodeIndex.TotalIndex, source.Identifier);
                        }
                        else {
                            parentModel.Children.Add(source);
                            parentModel.ChildIds.Add(source.Identifier);
                        }
                    }

                    if (nodeIndex.LeftIndex >= 0) {
                        if (nodeIndex.LeftIndex < parentModel.LeftChildren.Count) {
                            parentModel.LeftChildren.Insert(nodeIndex.LeftIndex, source);
                            parentModel.LeftNodeIDs.Insert(nodeIndex.LeftIndex, source.Identifier);
                        }
                        else {
                            parentModel.LeftChildren.Add(source);
                            parentModel.LeftNodeIDs.Add(source.Identifier);
                        }
                    }

                    if (nodeIndex.RightIndex >= 0) {
                        if (nodeIndex.RightIndex < parentModel.RightChildren.Count) {
                            parentModel.RightChildren.Insert(nodeIndex.RightIndex, source);
                            parentModel.RightNodeIDs.Insert(nodeIndex.RightIndex, source.Identifier);
                        }
                        else {
                            parentModel.RightChildren.Add(source);
                            parentModel.RightNodeIDs.Add(source.Identifier);
                        }
                    }
                }
                else {
                    parentModel.Children.Add(source);
                    parentModel.ChildIds.Add(source.Identifier);
                    if (parentModel.RightChildren.Count >= 2 && parentModel.RightChildren.Count > parentModel.LeftChildren.Count) {
                        parentModel.LeftChildren.Add(source);
                        parentModel.LeftNodeIDs.Add(source.Identifier);
                    }
                    else {
                        parentModel.RightChildren.Add(source);
                        parentModel.RightNodeIDs.Add(source.Identifier);
                    }
                }

                if (saveData) {
                    SaveToDatabase(parentModel);
                    SaveToDatabase(source);
                }
            });
        }
        catch (Exception ex) {
            Logger.LogException("节点移动时出错！", ex);
            throw;
        }
    }

    /// <summary>
    /// Attaches a content map to source and records where it came from. A null map does nothing;
    /// when ContentMapIds is null all three content-map collections are created. ParentPath is
    /// built by walking ParentFileModel up from oldParentMap and inserting at the front, so maps R,
    /// A, B nested in that order with oldParentMap B give [R, A, B]. An existing info for the same
    /// map is replaced, but the id and model are appended without a duplicate check. source is
    /// saved at the end.
    /// </summary>
    public void AddContentMapModel(MapModel contentMapModel, NodeModel source, ContentMapType contentMapType, MapModel oldParentMap) {
        if (contentMapModel == null) {
            return;
        }

        if (source.ContentMapIds == null) {
            source.ContentMapIds = new ObservableCollection<string>();
            source.ContentMapModels = new ObservableCollection<MapModel>();
            source.ContentMapInfos = new ObservableCollection<ContentMapInfo>();
        }

        source.ContentMapIds.Add(contentMapModel.Identifier);
        source.ContentMapModels.Add(contentMapModel);
        contentMapModel.SourceNodeModel = source;
        ContentMapInfo contentMapInfo = new ContentMapInfo(contentMapModel.identifier, contentMapType);
        List<string> parentPath = new List<string>();
        for (MapModel mapModel = oldParentMap; mapModel != null; mapModel = mapModel.ParentFileModel) {
            parentPath.Insert(0, mapModel.identifier);
        }

        contentMapInfo.ParentPath = parentPath;
        ContentMapInfo oldContentMapInfo = source.ContentMapInfos.FirstOrDefault((ContentMapInfo p) => contentMapModel.identifier.Equals(p.ContentMapId));
        if (oldContentMapInfo != null) {
            source.ContentMapInfos.Remove(oldContentMapInfo);
        }

        source.ContentMapInfos.Add(contentMapInfo);
        SaveToDatabase(source);
    }

    /// <summary>
    /// Removes the map id, model and info from source in memory only; nothing is saved here, so the
    /// caller must save source. Expects ContentMapIds to be non-null.
    /// </summary>
    public void RemoveContentMapModel(MapModel contentMapModel, NodeModel source) {
        if (source.ContentMapIds.Contains(contentMapModel.Identifier)) {
            source.ContentMapIds.Remove(contentMapModel.Identifier);
            source.ContentMapModels.Remove(contentMapModel);
        }

        if (source.ContentMapInfos != null) {
            ContentMapInfo contentMapInfo = source.ContentMapInfos.FirstOrDefault((ContentMapInfo p) => contentMapModel.identifier.Equals(p.ContentMapId));
            if (contentMapInfo != null) {
                source.ContentMapInfos.Remove(contentMapInfo);
            }
        }
    }

    /// <summary>
    /// Loads a map's node tree from RootNodeId: the root comes first in the result, followed by
    /// bracket sub nodes and descendants in the loader's order, and the root is set as
    /// map.RootNodeModel. An empty RootNodeId or a missing root gives an empty list.
    /// </summary>
    public List<NodeModel> GetNodeModelsByMap(MapModel map) {
        List<NodeModel> list = new List<NodeModel>();
        if (!string.IsNullOrEmpty(map.RootNodeId)) {
            NodeModel model = GetModel(map.RootNodeId);
            if (model != null) {
                model.MapModel = map;
                map.RootNodeModel = model;
                list.Add(model);
                GetBracketNodeForNode(model, list, map);
                GetListByIdList(model.ChildIds.ToList(), list, model, map);
            }
        }

        return list;
    }

    /// <summary>
    /// Reloads the node from storage as a new instance and attaches its subtree through Children;
    /// only that reloaded node is in the result, and no brackets or side lists are loaded.
    /// </summary>
    public List<NodeModel> GetNodeModelsByNode(NodeModel nodeModel) {
        List<NodeModel> list = new List<NodeModel>();
        if (!string.IsNullOrEmpty(nodeModel.Identifier)) {
            NodeModel model = GetModel(nodeModel.Identifier);
            if (model != null) {
                list.Add(model);
                GetListByIdList(model.ChildIds.ToList(), model);
            }
        }

        return list;
    }

    /// <summary>
    /// Map loader that also collects raw rows: the root row is added when not null, then each child
    /// level's rows.
    /// </summary>
    public List<NodeModel> GetNodeModelsByMap(MapModel map, ref List<NodeTable> nodeTables) {
        List<NodeModel> list = new List<NodeModel>();
        if (!string.IsNullOrEmpty(map.RootNodeId)) {
            NodeTable nodeTable;
            NodeModel model = GetModel(map.RootNodeId, out nodeTable);
            if (nodeTable != null) {
                nodeTables.Add(nodeTable);
            }

            if (model != null) {
                model.MapModel = map;
                map.RootNodeModel = model;
                list.Add(model);
                GetBracketNodeForNode(model, list, map);
                GetListByIdList(model.ChildIds.ToList(), list, model, map, ref nodeTables);
            }
        }

        return list;
    }

    /// <summary>
    /// Reads the whole file into ContentImage; a missing file leaves the node unchanged, and errors
    /// are shown in a message box rather than logged.
    /// </summary>
    public void LoadImage(NodeModel node, string filePath) {
        try {
            if (File.Exists(filePath)) {
                FileStream fileStream = new FileStream(filePath, FileMode.Open);
                byte[] bytes = new byte[fileStream.Length];
                fileStream.Read(bytes, 0, bytes.Length);
                fileStream.Close();
                node.ContentImage = bytes;
            }
        }
        catch (Exception ex) {
            MessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// Exports an Image node's picture to filePath. Bytes come from ContentImage or, if it is
    /// empty, from the cached png. When they exceed the configured limit in megabytes, e.g. 5
    /// giving 5 × 1048576 = 5,242,880 bytes, they are recompressed, stored back on the node and
    /// written over the cached file before the export.
    /// </summary>
    public void SaveImageToLocal(NodeModel node, string filePath) {
        if (node.NodeType != MMNodeType.Image) {
            return;
        }

        string contentImagePath = GetContentImagePath(node);
        if ((node.ContentImage == null || node.ContentImage.Length == 0) && !string.IsNullOrEmpty(contentImagePath)) {
            using Bitmap bitmap = new Bitmap(contentImagePath);
            node.ContentImage = BitmapToByte(bitmap);
        }

        if (node.ContentImage != null && node.ContentImage.Length != 0) {
            int maxSizeMB = Convert.ToInt32(ConfigHelper.GetImageMaxSize());
            long maxBytes = 1048576 * maxSizeMB;
            if (node.ContentImage.Length > maxBytes) {
                node.ContentImage = CompressBytesToLessNumMB(node.ContentImage, maxSizeMB);
                File.WriteAllBytes(contentImagePath, node.ContentImage);
            }

            File.WriteAllBytes(filePath, node.ContentImage);
        }
    }

    /// <summary>
    /// Stores a BitmapSource at imagePath, capped near 2097152 bytes. quality stays 100 unless the
    /// encoded bitmap is larger, when it becomes maxBytes × 100 / length, so a 3,145,728-byte
    /// bitmap gives 66. At 100 the bytes from BitmapToByte are written as they are; below that the
    /// image is re-encoded as JPEG at that quality whatever the file extension. Exceptions are
    /// swallowed silently.
    /// </summary>
    public static void SaveCompressedBitmapSource2Local(BitmapSource bitmapSource, string imagePath, ImageImportQuality importQuality) {
        if (bitmapSource == null || string.IsNullOrEmpty(imagePath)) {
            return;
        }

        int maxBytes = 2097152;
        long quality = 100L;
        try {
            Bitmap bitmap = ToBitmap(bitmapSource);
            byte[] bytes = BitmapToByte(bitmap);
            long length = bytes.Length;
            if ((long)((float)length * quality * 1f / 100f) > maxBytes) {
                quality = maxBytes * 100 / length;
            }

            if (quality >= 100) {
                using (FileStream fileStream = new FileStream(imagePath, FileMode.Create)) {
                    fileStream.Write(bytes, 0, bytes.Length);
                    fileStream.Dispose();
                }

                return;
            }

            using Bitmap image = new Bitmap(bitmap);
            using MemoryStream memoryStream = new MemoryStream();
            EncoderParameter encoderParameter = new EncoderParameter(Encoder.Quality, quality);
            ImageCodecInfo encoder = ImageCodecInfo.GetImageEncoders().FirstOrDefault((ImageCodecInfo o) => o.FormatID == ImageFormat.Jpeg.Guid);
            EncoderParameters encoderParameters = new EncoderParameters(1);
            encoderParameters.Param[0] = encoderParameter;
            image.Save(memoryStream, encoder, encoderParameters);
            byte[] buffer = memoryStream.GetBuffer();
            using FileStream outputStream = new FileStream(imagePath, FileMode.Create);
            outputStream.Write(buffer, 0, buffer.Length);
            outputStream.Dispose();
        }
        catch (Exception) {
        }
    }

    /// <summary>
    /// Loads an image for display, shrinking large files. High returns the file as is; Low starts
    /// at quality 30, anything else at 100. The file size is tested as length × quality / 100
    /// against 2097152 and, if larger, quality becomes 2097152 × 100 / length. Low with 5,000,000
    /// bytes gives 1,500,000, under the cap, so quality stays 30; Low with 10,000,000 bytes gives
    /// quality 20. Quality 100 loads the file unchanged, lower values re-encode as JPEG. A missing
    /// file or any error returns null.
    /// </summary>
    public static BitmapSource GetCompressedBitmapSource(string imagePath, ImageImportQuality importQuality) {
        try {
            FileInfo fileInfo = new FileInfo(imagePath);
            if (!fileInfo.Exists) {
                return null;
            }

            long length = fileInfo.Length;
            if (importQuality == ImageImportQuality.High) {
                return new BitmapImage(new Uri(imagePath));
            }

            int maxBytes = 2097152;
            long quality = 100L;
            if (importQuality == ImageImportQuality.Low) {
                quality = 30L;
            }

            if ((long)((float)length * quality * 1f / 100f) > maxBytes) {
                quality = maxBytes * 100 / length;
            }

            if (quality >= 100) {
                return new BitmapImage(new Uri(imagePath));
            }

            return CompressImage2BitmapSource(imagePath, quality);
        }
        catch (Exception) {
            return null;
        }
    }

    /// <summary>
    /// Same quality rule as GetCompressedBitmapSource, but length is measured by re-encoding the
    /// loaded image through BitmapToByte rather than from the file size, and compression goes
    /// through CompressImage and back to a BitmapSource. Under High the decoded image is returned
    /// unchanged, though the measurement still runs first.
    /// </summary>
    public static BitmapSource CompressImageForImagePath(string imagePath, ImageImportQuality importQuality) {
        try {
            if (!new FileInfo(imagePath).Exists) {
                return null;
            }

            BitmapImage bitmapImage = new BitmapImage(new Uri(imagePath));
            Bitmap bitmap = ToBitmap(bitmapImage);
            long length = BitmapToByte(bitmap).Length;
            if (importQuality == ImageImportQuality.High) {
                return bitmapImage;
            }

            int maxBytes = 2097152;
            long quality = 100L;
            if (importQuality == ImageImportQuality.Low) {
                quality = 30L;
            }

            if ((long)((float)length * quality * 1f / 100f) > maxBytes) {
                quality = maxBytes * 100 / length;
            }

            if (quality >= 100) {
                return bitmapImage;
            }

            return ToBitmapSource(ByteToBitmap(CompressImage(bitmap, quality)));
        }
        catch (Exception) {
            return null;
        }
    }

    /// <summary>
    /// Re-encodes the file as JPEG at the given quality and decodes the result into a BitmapImage;
    /// Freeze makes it read-only so it can be used from other threads. Errors are logged and give
    /// null.
    /// </summary>
    public static BitmapSource CompressImage2BitmapSource(string imagePath, long quality) {
        try {
            using Bitmap bitmap = new Bitmap(imagePath);
            using MemoryStream memoryStream = new MemoryStream();
            EncoderParameter encoderParameter = new EncoderParameter(Encoder.Quality, quality);
            ImageCodecInfo encoder = ImageCodecInfo.GetImageEncoders().FirstOrDefault((ImageCodecInfo o) => o.FormatID == ImageFormat.Jpeg.Guid);
            EncoderParameters encoderParameters = new EncoderParameters(1);
            encoderParameters.Param[0] = encoderParameter;
            bitmap.Save(memoryStream, encoder, encoderParameters);
            byte[] buffer = memoryStream.GetBuffer();
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = new MemoryStream(buffer);
            bitmapImage.EndInit();
            bitmapImage.Freeze();
            return bitmapImage;
        }
        catch (Exception ex) {
            Logger.LogException("压缩Bitmap时出错！", ex);
            return null;
        }
    }

    /// <summary>
    /// JPEG-encodes a copy of the bitmap at the given quality and returns the stream's buffer;
    /// errors are logged and give null.
    /// </summary>
    public static byte[] CompressImage(Bitmap bitmap, long quality) {
        try {
            using Bitmap image = new Bitmap(bitmap);
            using MemoryStream memoryStream = new MemoryStream();
            EncoderParameter encoderParameter = new EncoderParameter(Encoder.Quality, quality);
            ImageCodecInfo encoder = ImageCodecInfo.GetImageEncoders().FirstOrDefault((ImageCodecInfo o) => o.FormatID == ImageFormat.Jpeg.Guid);
            EncoderParameters encoderParameters = new EncoderParameters(1);
            encoderParameters.Param[0] = encoderParameter;
            image.Save(memoryStream, encoder, encoderParameters);
            return memoryStream.GetBuffer();
        }
        catch (Exception ex) {
            Logger.LogException("压缩Bitmap时出错！", ex);
            return null;
        }
    }

    /// <summary>
    /// Shrinks a bitmap whose encoded size exceeds numMB megabytes; zero or less means 2. quality
    /// is scaled by the overshoot, e.g. numMB 2 and 8,388,608 bytes give 2097152 × 100 / 8388608 =
    /// 25. The output size is not checked against the limit afterwards. A bitmap within the limit
    /// is returned as the same instance.
    /// </summary>
    public static Bitmap CompressBitmapToLessNumMB(Bitmap bitmap, int numMB) {
        try {
            if (numMB <= 0) {
                numMB = 2;
            }

            byte[] bytes = BitmapToByte(bitmap);
            long maxBytes = 1048576 * numMB;
            if (bytes.Length > maxBytes) {
                int quality = (int)(maxBytes * 100 / bytes.Length);
                return ByteToBitmap(CompressImage(bitmap, quality));
            }

            return bitmap;
        }
        catch (Exception ex) {
            Logger.LogException("压缩Btimap时出错！", ex);
            return null;
        }
    }

    /// <summary>
    /// Like CompressBitmapToLessNumMB but takes a BitmapSource and returns JPEG bytes; within the
    /// limit it returns null, so null means either nothing to compress or an error.
    /// </summary>
    public static byte[] CompressBitmapSourceToLessNumMB(BitmapSource bitmap, int numMB) {
        try {
            if (numMB <= 0) {
                numMB = 2;
            }

            Bitmap image = ToBitmap(bitmap);
            byte[] bytes = BitmapToByte(image);
            long maxBytes = 1048576 * numMB;
            if (bytes.Length > maxBytes) {
                int quality = (int)(maxBytes * 100 / bytes.Length);
                return CompressImage(image, quality);
            }

            return null;
        }
        catch (Exception ex) {
            Logger.LogException("压缩Btimap时出错！", ex);
            return null;
        }
    }

    /// <summary>
    /// Byte-array form of the same rule; within the limit the input array itself is returned, and
    /// errors give null.
    /// </summary>
    public static byte[] CompressBytesToLessNumMB(byte[] bytes, int numMB) {
        try {
            if (numMB <= 0) {
                numMB = 2;
            }

            long maxBytes = 1048576 * numMB;
            if (bytes.Length > maxBytes) {
                int quality = (int)(maxBytes * 100 / bytes.Length);
                return CompressImage(ByteToBitmap(bytes), quality);
            }

            return bytes;
        }
        catch (Exception ex) {
            Logger.LogException("压缩Byte[]时出错！", ex);
            return null;
        }
    }

    /// <summary>
    /// GetHbitmap creates a GDI bitmap handle that the garbage collector does not release, so it is
    /// freed through this gdi32 import.
    /// </summary>
    [DllImport("gdi32.dll")]
    private static extern bool DeleteObject(IntPtr hObject);

    /// <summary>
    /// The finally block releases the handle even when creating the BitmapSource throws.
    /// </summary>
    public static BitmapSource ToBitmapSource(Bitmap bitmap) {
        IntPtr hBitmap = bitmap.GetHbitmap();
        try {
            return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
        }
        finally {
            DeleteObject(hBitmap);
        }
    }

    /// <summary>
    /// Converts by encoding the source as BMP into memory and constructing a GDI+ Bitmap from that
    /// stream.
    /// </summary>
    public static Bitmap ToBitmap(BitmapSource source) {
        using MemoryStream stream = new MemoryStream();
        BmpBitmapEncoder bmpBitmapEncoder = new BmpBitmapEncoder();
        bmpBitmapEncoder.Frames.Add(BitmapFrame.Create(source));
        bmpBitmapEncoder.Save(stream);
        return new Bitmap(stream);
    }

    /// <summary>
    /// Any failure, including in the conversion, returns null.
    /// </summary>
    public static byte[] BitmapToByte(BitmapSource bitmapSource) {
        try {
            return BitmapToByte(ToBitmap(bitmapSource));
        }
        catch (Exception) {
            return null;
        }
    }

    /// <summary>
    /// Serialises a copy of the bitmap with ImageConverter; errors are logged and give null.
    /// </summary>
    public static byte[] BitmapToByte(Bitmap bitmap) {
        try {
            using Bitmap image = new Bitmap(bitmap);
            ImageConverter imageConverter = new ImageConverter();
            return (byte[])imageConverter.ConvertTo(image, typeof(byte[]));
        }
        catch (Exception ex) {
            Logger.LogException("Bitmap转Byte[]时出错！", ex);
            return null;
        }
    }

    /// <summary>
    /// Returns a clone of the decoded bitmap, so the caller owns an instance separate from the one
    /// disposed with the stream; errors are logged and give null.
    /// </summary>
    public static Bitmap ByteToBitmap(byte[] bytes) {
        try {
            using MemoryStream stream = new MemoryStream(bytes);
            using Bitmap bitmap = new Bitmap(stream);
            Bitmap result = (Bitmap)bitmap.Clone();
            bitmap.Dispose();
            stream.Close();
            return result;
        }
        catch (Exception ex) {
            Logger.LogException("Byte[]转Bitmap时出错！", ex);
            return null;
        }
    }

    /// <summary>
    /// Finds the cached png for a node in the Images folder under ApplicationData, creating the
    /// folder if needed. It tries the Identifier plus .png, then the SourceImageID plus .png, and
    /// returns null when neither exists; with no SourceImageID the second check repeats the first.
    /// </summary>
    public static string GetContentImagePath(NodeModel node) {
        string imageResFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\MindMaker\\1.0.0.0\\Images";
        string fileName = node.Identifier + ".png";
        if (!Directory.Exists(imageResFolder)) {
            Directory.CreateDirectory(imageResFolder);
        }

        string path = Path.Combine(imageResFolder, fileName);
        if (File.Exists(path)) {
            return path;
        }

        if (!string.IsNullOrEmpty(node.SourceImageID)) {
            fileName = node.SourceImageID + ".png";
        }

        path = Path.Combine(imageResFolder, fileName);
        if (File.Exists(path)) {
            return path;
        }

        return null;
    }

    /// <summary>
    /// True when a png named after id exists in the same Images folder; creates the folder as a
    /// side effect.
    /// </summary>
    public static bool IsImageName(string id) {
        string imageResFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\MindMaker\\1.0.0.0\\Images";
        string fileName = id + ".png";
        if (!Directory.Exists(imageResFolder)) {
            Directory.CreateDirectory(imageResFolder);
        }

        if (File.Exists(Path.Combine(imageResFolder, fileName))) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the file's bytes, or an empty array when opening or reading fails; the stream is
    /// closed in finally either way.
    /// </summary>
    public static byte[] ReadFileToByte(string imagePath) {
        FileStream fileStream = null;
        byte[] bytes = new byte[0];
        try {
            fileStream = new FileStream(imagePath, FileMode.Open, FileAccess.Read);
            BinaryReader binaryReader = new BinaryReader(fileStream);
            binaryReader.BaseStream.Seek(0L, SeekOrigin.Begin);
            return binaryReader.ReadBytes((int)binaryReader.BaseStream.Length);
        }
        catch (Exception ex) {
            Logger.LogException("从指定目录读取图片时出错！", ex);
            return bytes;
        }
        finally {
            fileStream?.Close();
        }
    }

    /// <summary>
    /// Sets MapModel on this node only, then hands the map's identifier to the string overload for
    /// the mapId of the whole subtree. A null mapModel clears MapModel but leaves every mapId as it
    /// was.
    /// </summary>
    public static void UpdateNodesMapInfoRecursively(NodeModel nodeModel, MapModel mapModel, bool recursively = true) {
        nodeModel.MapModel = mapModel;
        UpdateNodesMapInfoRecursively(nodeModel, mapModel?.identifier, recursively);
    }

    /// <summary>
    /// An empty id changes nothing. With recursively, the other nodes from GetAllNodes get the same
    /// mapId, and each of those calls uses the default recursively true and walks its own
    /// descendants again.
    /// </summary>
    public static void UpdateNodesMapInfoRecursively(NodeModel nodeModel, string mapId, bool recursively = true) {
        if (string.IsNullOrEmpty(mapId)) {
            return;
        }

        nodeModel.mapId = mapId;
        if (recursively) {
            List<NodeModel> list = nodeModel.GetAllNodes().ToList();
            list.Remove(nodeModel);
            foreach (NodeModel item in list) {
                UpdateNodesMapInfoRecursively(item, mapId);
            }
        }
    }

    /// <summary>
    /// Case-insensitive substring search over Text in pre-order: the node, then each child's
    /// matches in turn. Only Children are searched, not bracket sub nodes. Errors are logged and
    /// rethrown.
    /// </summary>
    public List<NodeModel> SearchResultForNodeWithKey(string key, NodeModel source) {
        List<NodeModel> list = new List<NodeModel>();
        try {
            if (!string.IsNullOrEmpty(source.Text) && source.Text.ToLower().Contains(key.ToLower())) {
                list.Add(source);
            }

            if (source.Children != null) {
                foreach (NodeModel child in source.Children) {
                    List<NodeModel> childMatches = SearchResultForNodeWithKey(key, child);
                    if (childMatches.Count > 0) {
                        list.AddRange(childMatches);
                    }
                }
            }
        }
        catch (Exception ex) {
            Logger.LogException("搜索指定节点时出错！", ex);
            throw;
        }

        return list;
    }

    /// <summary>
    /// Repairs the side lists so each id in ChildIds sits on exactly one side. An id on both sides
    /// is removed from the right, keeping it left; an id on neither is collected and then placed by
    /// AddSubModel's default rule. The node is saved only if something changed. Example: ChildIds
    /// [a, b, c], Left [a], Right [a, b] ends with Left [a], Right [b, c].
    /// </summary>
    public void ValidateChildModel(NodeModel nodeModel) {
        try {
            bool intact = true;
            if (nodeModel.Children != null && nodeModel.Children.Count > 0) {
                if (nodeModel.LeftNodeIDs == null) {
                    nodeModel.LeftNodeIDs = new ObservableCollection<string>();
                }

                if (nodeModel.RightNodeIDs == null) {
                    nodeModel.RightNodeIDs = new ObservableCollection<string>();
                }

                List<string> unplacedIds = new List<string>();
                foreach (string childId in nodeModel.ChildIds) {
                    bool found = nodeModel.LeftNodeIDs.Contains(childId);
                    if (nodeModel.RightNodeIDs.Contains(childId)) {
                        if (found) {
                            nodeModel.RightNodeIDs.Remove(childId);
                            List<NodeModel> rightChildren = new List<NodeModel>();
                            rightChildren.AddRange(nodeModel.RightChildren);
                            foreach (NodeModel rightChild in rightChildren) {
                                if (rightChild.Identifier.Equals(childId)) {
                                    nodeModel.RightChildren.Remove(rightChild);
                                    intact = false;
                                }
                            }

                            continue;
                        }

                        found = true;
                    }

                    if (!found) {
                        unplacedIds.Add(childId);
                        intact = false;
                    }
                }

                foreach (string id in unplacedIds) {
                    if (nodeModel.RightNodeIDs.Count >= 2 && nodeModel.RightNodeIDs.Count > nodeModel.LeftNodeIDs.Count) {
                        nodeModel.LeftNodeIDs.Add(id);
                        foreach (NodeModel child in nodeModel.Children) {
                            if (child.Identifier.Equals(id)) {
                                nodeModel.LeftChildren.Add(child);
                            }
                        }
                    }
                    else {
                        nodeModel.RightNodeIDs.Add(id);
                        foreach (NodeModel child in nodeModel.Children) {
                            if (child.Identifier.Equals(id)) {
                                nodeModel.RightChildren.Add(child);
                            }
                        }
                    }
                }
            }

            if (!intact) {
                SaveToDatabase(nodeModel);
            }
        }
        catch (Exception ex) {
            Logger.LogException(GetType().FullName, ex);
            throw;
        }
    }

    /// <summary>
    /// Rebuilds LeftChildren and RightChildren from the id lists in id order, matching against
    /// Children and skipping ids without a child. A side whose id list is null or empty keeps its
    /// current children collection.
    /// </summary>
    public void ConfigLeftAndRightModel(NodeModel node) {
        if (node.LeftNodeIDs != null && node.LeftNodeIDs.Count > 0) {
            node.LeftChildren = new ObservableCollection<NodeModel>();
            foreach (string subID in node.LeftNodeIDs) {
                NodeModel nodeModel = node.Children.FirstOrDefault((NodeModel p) => p.Identifier.Equals(subID));
                if (nodeModel != null) {
                    node.LeftChildren.Add(nodeModel);
                }
            }
        }

        if (node.RightNodeIDs == null || node.RightNodeIDs.Count <= 0) {
            return;
        }

        node.RightChildren = new ObservableCollection<NodeModel>();
        foreach (string subID in node.RightNodeIDs) {
            NodeModel nodeModel = node.Children.FirstOrDefault((NodeModel p) => p.Identifier.Equals(subID));
            if (nodeModel != null) {
                node.RightChildren.Add(nodeModel);
            }
        }
    }

    /// <summary>
    /// Copies five fields of each formula into new objects so copies can be edited separately;
    /// returns an empty list when there are none.
    /// </summary>
    public List<Model.Formula.FormulaModel> CopyFormulaModels(NodeModel model) {
        List<Model.Formula.FormulaModel> list = new List<Model.Formula.FormulaModel>();
        if (model.FormulaModels != null && model.FormulaModels.Count > 0) {
            foreach (Model.Formula.FormulaModel formulaModel in model.FormulaModels) {
                Model.Formula.FormulaModel copy = new Model.Formula.FormulaModel {
                    formulaLatex = formulaModel.formulaLatex,
                    formulaId = formulaModel.formulaId,
                    formulaLocation = formulaModel.formulaLocation,
                    formulaBase64 = formulaModel.formulaBase64,
                    formulaSvgBase64 = formulaModel.formulaSvgBase64
                };
                list.Add(copy);
            }
        }

        return list;
    }

    /// <summary>
    /// Same deletion as DeleteNodeByMap, keyed by a map id instead of a MapModel.
    /// </summary>
    public void DeleteNodeByMapId(string id) {
        if (_databaseType == DatabaseType.File) {
            DataInstanceManager.DataTransactionChangeAction(delegate { DataInstanceManager.GetInstance().DeleteNodeByMapID(id); });
        }
        else {
            new NodeTableDal(_databaseType).DeleteByFile(id);
        }
    }

    /// <summary>
    /// Resets border, back and text colour and font name. Colours are compared with string.Empty,
    /// so a null colour also counts as set and becomes an empty string. Font size and style are
    /// untouched, and saving happens only with needSave and only when something was cleared.
    /// </summary>
    public void ClearColorAndFont(NodeModel model, bool needSave = false) {
        if (model.BorderColor != string.Empty || model.BackColor != string.Empty || model.TextColor != string.Empty || !string.IsNullOrEmpty(model.FontName)) {
            model.BorderColor = string.Empty;
            model.BackColor = string.Empty;
            model.TextColor = string.Empty;
            model.FontName = string.Empty;
            if (needSave) {
                SaveToDatabase(model);
            }
        }
    }

    /// <summary>
    /// Updates the first formula whose formulaId equals imageID. When FormulaModels is null a new
    /// formula is added instead, but when the collection exists and nothing matches, nothing is
    /// added. formulaSvgBase64 is not changed.
    /// </summary>
    public void UpdateFormulaModel(string formulaCode, string imageID, int location, string image, NodeModel nodeModel) {
        if (nodeModel.FormulaModels == null) {
            AddFormulaModel(formulaCode, imageID, location, image, nodeModel);
            return;
        }

        foreach (Model.Formula.FormulaModel formulaModel in nodeModel.FormulaModels) {
            if (formulaModel.formulaId.Equals(imageID)) {
                formulaModel.formulaLatex = formulaCode;
                formulaModel.formulaLocation = location;
                formulaModel.formulaBase64 = image;
                break;
            }
        }
    }

    /// <summary>
    /// Appends without checking for an existing formulaId, so calling it twice with one id gives
    /// two entries.
    /// </summary>
    public void AddFormulaModel(string formulaCode, string imageID, int location, string image, NodeModel nodeModel) {
        if (nodeModel.FormulaModels == null) {
            nodeModel.FormulaModels = new ObservableCollection<Model.Formula.FormulaModel>();
        }

        Model.Formula.FormulaModel formulaModel = new Model.Formula.FormulaModel();
        formulaModel.formulaLatex = formulaCode;
        formulaModel.formulaId = imageID;
        formulaModel.formulaLocation = location;
        formulaModel.formulaBase64 = image;
        nodeModel.FormulaModels.Add(formulaModel);
    }

    /// <summary>
    /// Creates a root node, registers it as the map's root, and optionally builds default children.
    /// With a text, two Branch nodes titled from the localized Theme value are added, each with one
    /// Topic child; without, a single Branch with no text set. Children are added with saveData
    /// false, so nothing is stored unless isSave, when SaveData stores the root and every node
    /// under it. By the side rule both default branches land on the right.
    /// </summary>
    public NodeModel CreateRootModel(MapModel mapModel, bool isSave, bool needCreateDefaultChild = false, string text = null) {
        NodeModel nodeModel = CreateNodeModel(mapModel);
        nodeModel.NodeType = MMNodeType.Root;
        nodeModel.Text = (string.IsNullOrEmpty(text) ? LanguageHelper.GetValue("CenterNode") : text);
        mapModel.RootNodeModel = nodeModel;
        mapModel.RootNodeId = nodeModel.Identifier;
        if (needCreateDefaultChild) {
            if (!string.IsNullOrEmpty(text)) {
                string themeText = LanguageHelper.GetValue("Theme");
                string childThemeText = LanguageHelper.GetValue("ChildTheme");
                for (int i = 0; i < 2; i++) {
                    NodeModel branch = CreateNodeModel(mapModel);
                    branch.NodeType = MMNodeType.Branch;
                    branch.Text = themeText;
                    AddSubModel(branch, null, saveData: false, nodeModel);
                    NodeModel topic = CreateNodeModel(mapModel);
                    topic.NodeType = MMNodeType.Topic;
                    topic.Text = childThemeText;
                    AddSubModel(topic, null, saveData: false, branch);
                }
            }
            else {
                NodeModel branch = CreateNodeModel(mapModel);
                branch.NodeType = MMNodeType.Branch;
                AddSubModel(branch, null, saveData: false, nodeModel);
            }
        }

        if (isSave) {
            SaveData(nodeModel);
        }

        return nodeModel;
    }

    /// <summary>
    /// New nodes get a GUID through CopyFromNode, centred text, a creation time in the current
    /// culture's general date format and the map's font as their current font; Outline maps also
    /// set FrontLineCap None and EndLineCap OpenArrow.
    /// </summary>
    private NodeModel CreateNodeModel(MapModel mapModel) {
        NodeModel nodeModel = new NodeModel();
        nodeModel.CopyFromNode(null, Guid.NewGuid().ToString());
        nodeModel.Alignment = MMTextAlignment.Center;
        nodeModel.CreateTime = DateTime.Now.ToString("G");
        nodeModel.MapModel = mapModel;
        nodeModel.MapId = mapModel.Identifier;
        nodeModel.CurrentFontName = mapModel.FontName;
        nodeModel.CurrentFontSize = mapModel.FontSize;
        nodeModel.CurrentFontStyle = mapModel.FontStyle;
        if (mapModel.ItemType == MMItemType.Outline) {
            nodeModel.FrontLineCap = LineCapType.None;
            nodeModel.EndLineCap = LineCapType.OpenArrow;
        }
        return nodeModel;
    }

    /// <summary>
    /// Adds or overwrites the width for a layout name; an empty name is ignored, and CustomWidth
    /// must already exist.
    /// </summary>
    public void AddCustomWidth(string layoutName, int width, NodeModel model) {
        if (string.IsNullOrEmpty(layoutName)) {
            return;
        }

        if (!model.CustomWidth.ContainsKey(layoutName)) {
            model.CustomWidth.Add(layoutName, width);
        }
        else {
            model.CustomWidth[layoutName] = width;
        }
    }
}
