/*
 * Tracks whether a locally stored node map has changed since a baseline. Callers record clones of
 * nodes before editing, and a later check compares those clones with the map's current nodes to
 * grade the change as a ModifyPriority. UpdateNodesModifyCheckPool and the GetPreModifiedNodeModel
 * helpers build a per-map baseline held in one shared instance. CheckFileModifyState grades that
 * baseline through CompareNodeWithModifiedNode, writes the grade and a timestamp onto the map,
 * pushes the state up the chain of parent maps and saves them through MapRepository. The pool must
 * be filled before the check runs, because a map with no recorded baseline is left untouched.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Model.Table;
using MM.Constant.Enums;
using MM.DAL;
using MM.DAL.Entity;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ELLEDEX.Business.Repository
{

    /// <summary>
    /// Reached only through GetInstance, so every caller reads and writes the same two pools.
    /// </summary>
    public class FileModifyCheckManager
    {
        /// <summary>
        /// Created on the first GetInstance call and never reset by this class.
        /// </summary>
        private static FileModifyCheckManager _instance;

        /// <summary>
        /// Per-map baseline: the node clones recorded before edits, one list per map. Lookups scan
        /// Keys and match on Identifier rather than using the dictionary's own key equality, so a
        /// different MapModel instance for the same map still finds its entry. The stored key is
        /// the instance passed when the entry was first created.
        /// </summary>
        private readonly Dictionary<MapModel, List<NodeModel>> NodeModifyInfo
          = new Dictionary<MapModel, List<NodeModel>>();

        /// <summary>
        /// Map-level counterpart that pairs a map with a snapshot of it; entries are matched by
        /// Identifier in the same way.
        /// </summary>
        private readonly Dictionary<MapModel, MapModel> MapModifyInfo
          = new Dictionary<MapModel, MapModel>();

        /// <summary>
        /// Private so the only instance is the one GetInstance hands out.
        /// </summary>
        private FileModifyCheckManager()
        { }

        public static FileModifyCheckManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new FileModifyCheckManager();
            }
            return _instance;
        }

        /// <summary>
        /// Merges pre-edit node snapshots into the map's baseline. A node already present with the
        /// same Identifier keeps its older snapshot, so the baseline reflects the state before the
        /// first recorded edit, not the latest one. Example: record node A while its text is "x",
        /// edit it, then record A again while it is "y"; the list still holds only the "x" clone,
        /// and the check compares against it. A null map is ignored; preModifiedNodes must not be
        /// null.
        /// </summary>
        public void UpdateNodesModifyCheckPool(MapModel mapModel, List<NodeModel> preModifiedNodes)
        {
            if (mapModel == null)
            {
                return;
            }
            // Identifier scan instead of a dictionary lookup, because the caller may hold a
            // different MapModel object for the same map.
            MapModel mapKey = NodeModifyInfo.Keys.FirstOrDefault(p => p.Identifier.Equals(mapModel.Identifier));
            if (mapKey != null)
            {
                // The key was just taken from Keys, so this lookup finds the list, which is then
                // extended in place.
                if (NodeModifyInfo.TryGetValue(mapKey, out List<NodeModel> preNodes))
                {
                    foreach (NodeModel nodeModel in preModifiedNodes)
                    {
                        // Linear search per incoming node; duplicates inside preModifiedNodes
                        // itself also collapse to their first occurrence.
                        if (preNodes.FirstOrDefault(p => p.Identifier.Equals(nodeModel.Identifier)) == null)
                        {
                            preNodes.Add(nodeModel);
                        }
                    }
                }
            }
            else
            {
                // Copies the references into a new list, so later merges never add to the list the
                // caller passed in.
                List<NodeModel> preNodeModels = new List<NodeModel>();
                preNodeModels.AddRange(preModifiedNodes);
                NodeModifyInfo.Add(mapModel, preNodeModels);
            }
        }

        /// <summary>
        /// Drops the map's baseline; until new snapshots are recorded, CheckFileModifyState does
        /// nothing for this map. mapModel must not be null.
        /// </summary>
        public void RemoveNodesFromModifiedCheckPool(MapModel mapModel)
        {
            MapModel mapKey = NodeModifyInfo.Keys.FirstOrDefault(p => p.Identifier.Equals(mapModel.Identifier));
            if (mapKey != null)
            {
                NodeModifyInfo.Remove(mapKey);
            }
        }

        /// <summary>
        /// Clones each node in input order through GetPreModifiedNodeModel; a null input yields an
        /// empty list, never null.
        /// </summary>
        public List<NodeModel> GetPreModifiedNodeModels(List<NodeModel> nodeModels)
        {
            List<NodeModel> preModifiedNodes = new List<NodeModel>();
            if (nodeModels == null)
            {
                return preModifiedNodes;
            }
            foreach (NodeModel nodeModel in nodeModels)
            {
                NodeModel preModifiedNode = GetPreModifiedNodeModel(nodeModel);
                preModifiedNodes.Add(preModifiedNode);
            }
            return preModifiedNodes;
        }

        /// <summary>
        /// Appends a clone of nodeModel and, when recursively is set, clones of its Children
        /// subtree in depth-first pre-order: a node first, then each child's whole subtree.
        /// Example: root R with children A (which has child A1) and B gives R, A, A1, B. Only
        /// Children are walked, not LeftChildren or RightChildren. A null node or null target list
        /// returns without adding anything.
        /// </summary>
        public void GetPreModifiedNodeModel(NodeModel nodeModel, List<NodeModel> nodeModels, bool recursively = false)
        {
            if (nodeModel == null || nodeModels == null)
            {
                return;
            }
            NodeModel preModifiedNode = GetPreModifiedNodeModel(nodeModel);
            nodeModels.Add(preModifiedNode);
            if (recursively)
            {
                foreach (NodeModel child in nodeModel.Children)
                {
                    GetPreModifiedNodeModel(child, nodeModels, recursively);
                }
            }
        }

        /// <summary>
        /// A snapshot is whatever NodeModel.Clone returns; the comparison reads the clone's lists
        /// and values later, so anything the clone shares with the live node would change along
        /// with it and hide edits.
        /// </summary>
        public NodeModel GetPreModifiedNodeModel(NodeModel nodeModel)
        {
            return nodeModel.Clone();
        }

        /// <summary>
        /// Grades how far the map's nodes have drifted from the recorded baseline and stores the
        /// result on the map. Only local maps with a baseline are processed; anything else returns
        /// silently. checkPriority is an early-exit threshold: the scan stops once the running
        /// maximum reaches it. So lowering checkPriority can store a lower grade than a full scan
        /// would, because snapshots after the stopping point are never compared.
        /// </summary>
        public void CheckFileModifyState(MapModel mapModel, DatabaseType databaseType,
          ModifyPriority checkPriority = ModifyPriority.MapModified)
        {
            // Non-local database types return before touching the map's priority, time or pool
            // entry.
            if (mapModel == null || databaseType != DatabaseType.Local)
            {
                return;
            }
            // Any exception is logged and swallowed. A throw while saving leaves the in-memory
            // priority and time changed but not persisted, and the caller gets no signal.
            try
            {
                MapModel mapKey = NodeModifyInfo.Keys.FirstOrDefault(p => p.Identifier.Equals(mapModel.Identifier));
                // A map without a baseline keeps its current ModifyPriority and ModifyTime.
                if (mapKey != null && NodeModifyInfo.TryGetValue(mapKey, out List<NodeModel> modifiedNodes))
                {
                    // 1. diff map and nodes
                    List<NodeModel> nodeModels = mapModel.GetNodeModels().ToList();
                    // Starts at NoModified and keeps the highest grade seen, using the enum's
                    // numeric order as the comparisons below do.
                    ModifyPriority modifyPriority = ModifyPriority.NoModified;
                    foreach (NodeModel modifiedNode in modifiedNodes)
                    {
                        // Snapshot nodes whose Identifier no longer appears in the map are
                        // skipped, so a deleted node raises nothing by itself. A deletion shows up
                        // only through its parent's child lists, and only when that parent was
                        // snapshotted too.
                        NodeModel nodeModel = nodeModels.FirstOrDefault(p => p.Identifier.Equals(modifiedNode.Identifier));
                        if (nodeModel != null)
                        {
                            ModifyPriority nodeModifyPriority = CompareNodeWithModifiedNode(nodeModel, modifiedNode);
                            if (modifyPriority < nodeModifyPriority)
                            {
                                modifyPriority = nodeModifyPriority;
                            }
                            // Example with the default MapModified threshold: snapshots A (graded
                            // ModifiedGeneralInfo), B (graded MapModified) and C. The loop breaks
                            // after B, and C is never compared.
                            if (modifyPriority >= checkPriority)
                            {
                                break;
                            }
                        }
                    }

                    // The map's FileModifyPriority acts as a floor. Example: every node compares
                    // as NoModified but FileModifyPriority is NodeModified, so the stored grade is
                    // NodeModified.
                    if (modifyPriority < mapModel.FileModifyPriority)
                    {
                        modifyPriority = mapModel.FileModifyPriority;
                    }
                    mapModel.ModifyPriority = modifyPriority;
                    // NoModified clears the time. Any other grade is stamped with the current time
                    // on every check, even when nothing changed since the previous check.
                    if (modifyPriority == ModifyPriority.NoModified)
                    {
                        mapModel.ModifyTime = null;
                    }
                    else
                    {
                        mapModel.ModifyTime = Utils.GetCurrentTimeStamp();
                    }
                    // Runs after the map's own fields are set, because the parent walk reads
                    // mapModel.ModifyPriority and copies mapModel.ModifyTime.
                    UpdateParentMapModifyState(mapModel);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(GetType().FullName, ex);
            }
        }

        /// <summary>
        /// Saves the map together with every ancestor whose state UpdateParentModifyState changed,
        /// in one DataTransactionChangeAction call with a local MapRepository. The map itself is
        /// always saved, even if its grade did not change. List order is the map first, then the
        /// changed ancestors, nearest first.
        /// </summary>
        public void UpdateParentMapModifyState(MapModel mapModel)
        {
            List<MapModel> needSaveMaps = UpdateParentModifyState(mapModel);
            List<MapModel> needSaveMapModels = new List<MapModel>();
            needSaveMapModels.Add(mapModel);
            needSaveMapModels.AddRange(needSaveMaps);
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                MapRepository mapRepository = new MapRepository(DatabaseType.Local);
                mapRepository.SaveToDatabase(needSaveMapModels, null);
            }, null, false);
        }

        /// <summary>
        /// Walks every ancestor through ParentFileModel up to the top and returns the ones it
        /// changed, nearest first. Each ancestor is judged against mapModel's own grade and time,
        /// not against the ancestor below it. The loop has no early stop, so every level is visited
        /// in both branches.
        /// </summary>
        public List<MapModel> UpdateParentModifyState(MapModel mapModel)
        {
            List<MapModel> needSaveMaps = new List<MapModel>();
            MapModel parent = mapModel.ParentFileModel;
            while (parent != null)
            {
                // At ModifiedGeneralInfo or above, the child marks its ancestors as changed; below
                // it, the child may clear them.
                if (mapModel.ModifyPriority >= ModifyPriority.ModifiedGeneralInfo)
                {
                    // Using <= means an ancestor already at the same grade is still restamped with
                    // the child's time and saved. Example: child and parent both at
                    // ModifiedGeneralInfo; the parent takes the child's newer ModifyTime and goes
                    // into the save list. An ancestor graded higher keeps its own grade and time.
                    if (parent.ModifyPriority <= mapModel.ModifyPriority)
                    {
                        parent.ModifyPriority = mapModel.ModifyPriority;
                        parent.ModifyTime = mapModel.ModifyTime;
                        needSaveMaps.Add(parent);
                    }
                    parent = parent.ParentFileModel;
                }
                else
                {
                    // Below the threshold the ancestor is reset only when nothing else still marks
                    // it. No map in the list from parent.GetAllMapModel() may be graded
                    // ModifiedGeneralInfo or higher, or carry a non-empty ModifyTime. mapModel's
                    // ModifyTime has already been cleared by CheckFileModifyState when its grade
                    // was NoModified, so it no longer counts.
                    List<MapModel> allParents = parent.GetAllMapModel();
                    // Excludes the parent itself, whose grade may have been raised earlier by this
                    // same child and would otherwise keep blocking its own reset.
                    allParents.Remove(parent);
                    if (allParents.FirstOrDefault(p => p.ModifyPriority >= ModifyPriority.ModifiedGeneralInfo || !string.IsNullOrEmpty(p.ModifyTime)) == null)
                    {
                        // An ancestor with its own file-level change at ModifiedGeneralInfo or
                        // above keeps its grade even when every map in its list is clean.
                        if (parent.FileModifyPriority < ModifyPriority.ModifiedGeneralInfo)
                        {
                            parent.ModifyPriority = ModifyPriority.NoModified;
                            parent.ModifyTime = null;
                            needSaveMaps.Add(parent);
                        }
                    }
                    parent = parent.ParentFileModel;
                }
            }
            return needSaveMaps;
        }

        /// <summary>
        /// Grades one node against its snapshot by running a fixed sequence of checks and returning
        /// at the first difference. All checks returning MapModified come first, then the one
        /// returning NodeModified, then those returning ModifiedGeneralInfo. A node with both a
        /// changed RelativeLocation and changed Text therefore returns MapModified, because the
        /// Text check is reached first. Placing a weaker check earlier would hide a stronger change
        /// from the caller's maximum.
        /// </summary>
        private ModifyPriority CompareNodeWithModifiedNode(NodeModel nodeModel, NodeModel modifiedNode)
        {
            // 1. basic info
            if (!string.IsNullOrEmpty(nodeModel.ParentId))
            {
                // This four-way pattern, repeated for many string fields below, treats null and
                // empty as the same value and otherwise compares with string.Equals, which is
                // ordinal and case-sensitive. "Red" against "red" counts as a change; null against
                // "" does not.
                if (string.IsNullOrEmpty(modifiedNode.ParentId))
                {
                    return ModifyPriority.MapModified;
                }
                if (!nodeModel.ParentId.Equals(modifiedNode.ParentId))
                {
                    return ModifyPriority.MapModified;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(modifiedNode.ParentId))
                {
                    return ModifyPriority.MapModified;
                }
            }
            // Also compares the Parent objects by Identifier, so a node attached to a different
            // parent object is caught even when ParentId matches.
            if (nodeModel.Parent != null)
            {
                if (modifiedNode.Parent == null)
                {
                    return ModifyPriority.MapModified;
                }
                if (!nodeModel.Parent.Identifier.Equals(modifiedNode.Parent.Identifier))
                {
                    return ModifyPriority.MapModified;
                }
            }
            else
            {
                if (modifiedNode.Parent != null)
                {
                    return ModifyPriority.MapModified;
                }
            }
            // Image nodes skip text, alignment, font, colour and formula checks; their changes are
            // found by the image-specific checks further down.
            if (nodeModel.NodeType != MMNodeType.Image)
            {
                if (!string.IsNullOrEmpty(nodeModel.Text))
                {
                    if (!string.IsNullOrEmpty(modifiedNode.Text))
                    {
                        if (!nodeModel.Text.Equals(modifiedNode.Text))
                        {
                            return ModifyPriority.MapModified;
                        }
                    }
                    else
                    {
                        return ModifyPriority.MapModified;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(modifiedNode.Text))
                    {
                        return ModifyPriority.MapModified;
                    }
                }
            }
            if (nodeModel.NodeType != MMNodeType.Image)
            {
                if (nodeModel.Alignment != modifiedNode.Alignment)
                {
                    return ModifyPriority.MapModified;
                }
            }
            if (nodeModel.NodeType != MMNodeType.Image)
            {
                if (!string.IsNullOrEmpty(nodeModel.FontName))
                {
                    if (!string.IsNullOrEmpty(modifiedNode.FontName))
                    {
                        if (!nodeModel.FontName.Equals(modifiedNode.FontName))
                        {
                            return ModifyPriority.MapModified;
                        }
                    }
                    else
                    {
                        return ModifyPriority.MapModified;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(modifiedNode.FontName))
                    {
                        return ModifyPriority.MapModified;
                    }
                }
                // Font style and size use the types' != operators. Any difference
                // HasHighWithModifiedNode reports is graded the same as a text change.
                if (nodeModel.FontStyle != modifiedNode.FontStyle)
                {
                    return ModifyPriority.MapModified;
                }
                if (nodeModel.FontSize != modifiedNode.FontSize)
                {
                    return ModifyPriority.MapModified;
                }
                if (nodeModel.HasHighWithModifiedNode(modifiedNode))
                {
                    return ModifyPriority.MapModified;
                }
            }
            if (nodeModel.NodeType != MMNodeType.Image)
            {
                // Background, text and border colours each follow the same null-equals-empty
                // string pattern.
                if (!string.IsNullOrEmpty(nodeModel.BackColor))
                {
                    if (!string.IsNullOrEmpty(modifiedNode.BackColor))
                    {
                        if (!nodeModel.BackColor.Equals(modifiedNode.BackColor))
                        {
                            return ModifyPriority.MapModified;
                        }
                    }
                    else
                    {
                        return ModifyPriority.MapModified;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(modifiedNode.BackColor))
                    {
                        return ModifyPriority.MapModified;
                    }
                }
                if (!string.IsNullOrEmpty(nodeModel.TextColor))
                {
                    if (!string.IsNullOrEmpty(modifiedNode.TextColor))
                    {
                        if (!nodeModel.TextColor.Equals(modifiedNode.TextColor))
                        {
                            return ModifyPriority.MapModified;
                        }
                    }
                    else
                    {
                        return ModifyPriority.MapModified;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(modifiedNode.TextColor))
                    {
                        return ModifyPriority.MapModified;
                    }
                }
                if (!string.IsNullOrEmpty(nodeModel.BorderColor))
                {
                    if (!string.IsNullOrEmpty(modifiedNode.BorderColor))
                    {
                        if (!nodeModel.BorderColor.Equals(modifiedNode.BorderColor))
                        {
                            return ModifyPriority.MapModified;
                        }
                    }
                    else
                    {
                        return ModifyPriority.MapModified;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(modifiedNode.BorderColor))
                    {
                        return ModifyPriority.MapModified;
                    }
                }
            }
            if (nodeModel.NodeType != MMNodeType.Image)
            {
                // Null-conditional counts make a null list and an empty list differ. Example:
                // current FormulaModels is null and the snapshot holds an empty list; null != 0 is
                // true, so the node is graded MapModified. The same holds for every ?.Count
                // comparison below.
                if (nodeModel.FormulaModels?.Count != modifiedNode.FormulaModels?.Count)
                {
                    return ModifyPriority.MapModified;
                }
                if (nodeModel.FormulaModels != null && modifiedNode.FormulaModels != null)
                {
                    // Counts already match here, so formulas are paired by index; reordering the
                    // same formulas counts as a change. Latex text, location and both base64
                    // strings are compared for each pair.
                    for (int i = 0; i < nodeModel.FormulaModels.Count; i++)
                    {
                        var x = nodeModel.FormulaModels[i];
                        var y = modifiedNode.FormulaModels[i];
                        if (!string.IsNullOrEmpty(x.formulaLatex))
                        {
                            if (!string.IsNullOrEmpty(y.formulaLatex))
                            {
                                if (!x.formulaLatex.Equals(y.formulaLatex))
                                {
                                    return ModifyPriority.MapModified;
                                }
                            }
                            else
                            {
                                return ModifyPriority.MapModified;
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(y.formulaLatex))
                            {
                                return ModifyPriority.MapModified;
                            }
                        }
                        if (x.formulaLocation != y.formulaLocation)
                        {
                            return ModifyPriority.MapModified;
                        }
                        if (!string.IsNullOrEmpty(x.formulaBase64))
                        {
                            if (!string.IsNullOrEmpty(y.formulaBase64))
                            {
                                if (!x.formulaBase64.Equals(y.formulaBase64))
                                {
                                    return ModifyPriority.MapModified;
                                }
                            }
                            else
                            {
                                return ModifyPriority.MapModified;
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(y.formulaBase64))
                            {
                                return ModifyPriority.MapModified;
                            }
                        }
                        if (!string.IsNullOrEmpty(x.formulaSvgBase64))
                        {
                            if (!string.IsNullOrEmpty(y.formulaSvgBase64))
                            {
                                if (!x.formulaSvgBase64.Equals(y.formulaSvgBase64))
                                {
                                    return ModifyPriority.MapModified;
                                }
                            }
                            else
                            {
                                return ModifyPriority.MapModified;
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(y.formulaSvgBase64))
                            {
                                return ModifyPriority.MapModified;
                            }
                        }
                    }
                }
            }
            // Tables are checked for every node type, images included; each pair is judged by
            // TableInfo.IsEqual.
            if (nodeModel.TableInfos?.Count != modifiedNode.TableInfos?.Count)
            {
                return ModifyPriority.MapModified;
            }
            if (nodeModel.TableInfos != null && modifiedNode.TableInfos != null)
            {
                List<TableInfo> tableInfos = nodeModel.TableInfos;
                List<TableInfo> modifiedTableInfos = modifiedNode.TableInfos;
                // The bound comes from the current list, which is safe to use for the snapshot
                // list because the counts were equal above.
                int modifiedCount = tableInfos.Count;
                for (int i = 0; i < modifiedCount; i++)
                {
                    if (!tableInfos[i].IsEqual(modifiedTableInfos[i]))
                    {
                        return ModifyPriority.MapModified;
                    }
                }
            }
            // Children are compared by Identifier in order, so adding, removing or reordering a
            // child is a change. A child's own content is not compared here; it is graded through
            // its own snapshot entry, if one was recorded.
            if (nodeModel.Children?.Count != modifiedNode.Children?.Count)
            {
                return ModifyPriority.MapModified;
            }
            if (nodeModel.Children != null && modifiedNode.Children != null)
            {
                for (int i = 0; i < nodeModel.Children.Count; i++)
                {
                    NodeModel child = nodeModel.Children[i];
                    NodeModel modifiedChild = modifiedNode.Children[i];
                    if (!child.Identifier.Equals(modifiedChild.Identifier))
                    {
                        return ModifyPriority.MapModified;
                    }
                }
            }
            // Left and right child lists get the same ordered Identifier comparison.
            if (nodeModel.LeftChildren?.Count != modifiedNode.LeftChildren?.Count)
            {
                return ModifyPriority.MapModified;
            }
            if (nodeModel.LeftChildren != null && modifiedNode.LeftChildren != null)
            {
                for (int i = 0; i < nodeModel.LeftChildren.Count; i++)
                {
                    NodeModel child = nodeModel.LeftChildren[i];
                    NodeModel modifiedChild = modifiedNode.LeftChildren[i];
                    if (!child.Identifier.Equals(modifiedChild.Identifier))
                    {
                        return ModifyPriority.MapModified;
                    }
                }
            }
            if (nodeModel.RightChildren?.Count != modifiedNode.RightChildren?.Count)
            {
                return ModifyPriority.MapModified;
            }
            if (nodeModel.RightChildren != null && modifiedNode.RightChildren != null)
            {
                for (int i = 0; i < nodeModel.RightChildren.Count; i++)
                {
                    NodeModel child = nodeModel.RightChildren[i];
                    NodeModel modifiedChild = modifiedNode.RightChildren[i];
                    if (!child.Identifier.Equals(modifiedChild.Identifier))
                    {
                        return ModifyPriority.MapModified;
                    }
                }
            }
            // Counts are checked before serializing, so lists of different length return without
            // the JSON cost.
            if (nodeModel.LinkModels?.Count != modifiedNode.LinkModels?.Count)
            {
                return ModifyPriority.MapModified;
            }
            if (nodeModel.LinkModels != null && modifiedNode.LinkModels != null)
            {
                // Both lists are serialized with Newtonsoft.Json and the texts compared, so a
                // difference in any serialized member, or in element order, counts. This runs for
                // each snapshot node on every check.
                string origin = JsonConvert.SerializeObject(nodeModel.LinkModels);
                string modified = JsonConvert.SerializeObject(modifiedNode.LinkModels);
                if (!origin.Equals(modified))
                {
                    return ModifyPriority.MapModified;
                }
            }
            // The same count-then-JSON comparison follows for TextAttributeModels, BgColorModels,
            // FgColorModels, MarkLineModels, FlowChartLineDatas, ConnectLineDatas and BracketData,
            // for every node type.
            if (nodeModel.TextAttributeModels?.Count != modifiedNode.TextAttributeModels?.Count)
            {
                return ModifyPriority.MapModified;
            }
            if (nodeModel.TextAttributeModels != null && modifiedNode.TextAttributeModels != null)
            {
                string origin = JsonConvert.SerializeObject(nodeModel.TextAttributeModels);
                string modified = JsonConvert.SerializeObject(modifiedNode.TextAttributeModels);
                if (!origin.Equals(modified))
                {
                    return ModifyPriority.MapModified;
                }
            }
            if (nodeModel.BgColorModels?.Count != modifiedNode.BgColorModels?.Count)
            {
                return ModifyPriority.MapModified;
            }
            if (nodeModel.BgColorModels != null && modifiedNode.BgColorModels != null)
            {
                string origin = JsonConvert.SerializeObject(nodeModel.BgColorModels);
                string modified = JsonConvert.SerializeObject(modifiedNode.BgColorModels);
                if (!origin.Equals(modified))
                {
                    return ModifyPriority.MapModified;
                }
            }
            if (nodeModel.FgColorModels?.Count != modifiedNode.FgColorModels?.Count)
            {
                return ModifyPriority.MapModified;
            }
            if (nodeModel.FgColorModels != null && modifiedNode.FgColorModels != null)
            {
                string origin = JsonConvert.SerializeObject(nodeModel.FgColorModels);
                string modified = JsonConvert.SerializeObject(modifiedNode.FgColorModels);
                if (!origin.Equals(modified))
                {
                    return ModifyPriority.MapModified;
                }
            }
            if (nodeModel.MarkLineModels?.Count != modifiedNode.MarkLineModels?.Count)
            {
                return ModifyPriority.MapModified;
            }
            if (nodeModel.MarkLineModels != null && modifiedNode.MarkLineModels != null)
            {
                string origin = JsonConvert.SerializeObject(nodeModel.MarkLineModels);
                string modified = JsonConvert.SerializeObject(modifiedNode.MarkLineModels);
                if (!origin.Equals(modified))
                {
                    return ModifyPriority.MapModified;
                }
            }
            if (nodeModel.FlowChartLineDatas?.Count != modifiedNode.FlowChartLineDatas?.Count)
            {
                return ModifyPriority.MapModified;
            }
            if (nodeModel.FlowChartLineDatas != null && modifiedNode.FlowChartLineDatas != null)
            {
                string origin = JsonConvert.SerializeObject(nodeModel.FlowChartLineDatas);
                string modified = JsonConvert.SerializeObject(modifiedNode.FlowChartLineDatas);
                if (!origin.Equals(modified))
                {
                    return ModifyPriority.MapModified;
                }
            }
            if (nodeModel.ConnectLineDatas?.Count != modifiedNode.ConnectLineDatas?.Count)
            {
                return ModifyPriority.MapModified;
            }
            if (nodeModel.ConnectLineDatas != null && modifiedNode.ConnectLineDatas != null)
            {
                string origin = JsonConvert.SerializeObject(nodeModel.ConnectLineDatas);
                string modified = JsonConvert.SerializeObject(modifiedNode.ConnectLineDatas);
                if (!origin.Equals(modified))
                {
                    return ModifyPriority.MapModified;
                }
            }
            if (nodeModel.BracketData?.Count != modifiedNode.BracketData?.Count)
            {
                return ModifyPriority.MapModified;
            }
            if (nodeModel.BracketData != null && modifiedNode.BracketData != null)
            {
                string origin = JsonConvert.SerializeObject(nodeModel.BracketData);
                string modified = JsonConvert.SerializeObject(modifiedNode.BracketData);
                if (!origin.Equals(modified))
                {
                    return ModifyPriority.MapModified;
                }
            }
            // Content map references are not compared for image or summary nodes; for other nodes
            // they are matched by Identifier, in order.
            if (nodeModel.NodeType != MMNodeType.Image && nodeModel.NodeType != MMNodeType.Summary)
            {
                if (nodeModel.ContentMapModels?.Count != modifiedNode.ContentMapModels?.Count)
                {
                    return ModifyPriority.MapModified;
                }
                if (nodeModel.ContentMapModels != null && modifiedNode.ContentMapModels != null)
                {
                    for (int i = 0; i < nodeModel.ContentMapModels.Count; i++)
                    {
                        MapModel contentMap = nodeModel.ContentMapModels[i];
                        MapModel modifiedContentMap = modifiedNode.ContentMapModels[i];
                        if (!contentMap.Identifier.Equals(modifiedContentMap.Identifier))
                        {
                            return ModifyPriority.MapModified;
                        }
                    }
                }
            }
            // Compared with the != operator of IconData's type.
            if (nodeModel.IconData != modifiedNode.IconData)
            {
                return ModifyPriority.MapModified;
            }
            if (nodeModel.NodeType == MMNodeType.Image)
            {
                // Looks only at the current node. An image node that has a resource file found
                // through ImageUtil.GetImageNodeResFile but is not marked NodeImageUploaded is
                // graded MapModified even when it matches its snapshot. It keeps the map flagged
                // until that flag is set.
                if (!string.IsNullOrEmpty(ImageUtil.GetImageNodeResFile(nodeModel.Identifier)))
                {
                    if (!nodeModel.NodeImageUploaded)
                    {
                        return ModifyPriority.MapModified;
                    }
                }
            }
            if (nodeModel.NodeType == MMNodeType.Image)
            {
                // Rotation is compared only for image nodes.
                if (nodeModel.ImgRotateAngle != modifiedNode.ImgRotateAngle)
                {
                    return ModifyPriority.MapModified;
                }
            }
            if (nodeModel.NodeType != MMNodeType.Image)
            {
                // For non-image nodes, a null CustomWidth and a non-null one differ; two non-null
                // maps must have the same count before their values are compared.
                if (nodeModel.CustomWidth != null)
                {
                    if (modifiedNode.CustomWidth == null)
                    {
                        return ModifyPriority.MapModified;
                    }
                    else
                    {
                        if (nodeModel.CustomWidth.Count != modifiedNode.CustomWidth.Count)
                        {
                            return ModifyPriority.MapModified;
                        }
                        foreach (var key in nodeModel.CustomWidth.Keys)
                        {
                            // The keys come from the current node, so r1 is true for each one. A
                            // key absent from the snapshot leaves v2 at 0, which reads as a change
                            // unless v1 is also 0.
                            var r1 = nodeModel.CustomWidth.TryGetValue(key, out int v1);
                            modifiedNode.CustomWidth.TryGetValue(key, out int v2);
                            if (r1 && v1 != v2)
                            {
                                return ModifyPriority.MapModified;
                            }
                        }
                    }
                }
                else
                {
                    if (modifiedNode.CustomWidth != null)
                    {
                        return ModifyPriority.MapModified;
                    }
                }
            }
            // Both parts of ImageSize are compared for every node type.
            if (nodeModel.ImageSize.Key != modifiedNode.ImageSize.Key)
            {
                return ModifyPriority.MapModified;
            }
            if (nodeModel.ImageSize.Value != modifiedNode.ImageSize.Value)
            {
                return ModifyPriority.MapModified;
            }
            if (nodeModel.NodeType != MMNodeType.Image)
            {
                // some gui change
                if (nodeModel.HasMediumWithModifiedNode(modifiedNode))
                {
                    // Differences reported by HasMediumWithModifiedNode give the middle grade,
                    // NodeModified, and are checked only for non-image nodes.
                    return ModifyPriority.NodeModified;
                }
            }
            // From here on, only position, the low-level differences from HasLowWithModifiedNode
            // and the fold state remain; each gives ModifiedGeneralInfo.
            if (nodeModel.RelativeLocation != modifiedNode.RelativeLocation)
            {
                return ModifyPriority.ModifiedGeneralInfo;
            }
            if (nodeModel.HasLowWithModifiedNode(modifiedNode))
            {
                return ModifyPriority.ModifiedGeneralInfo;
            }
            if (nodeModel.IsFolded != modifiedNode.IsFolded)
            {
                return ModifyPriority.ModifiedGeneralInfo;
            }
            // Reached only when every check above found no difference.
            return ModifyPriority.NoModified;
        }

        /// <summary>
        /// Empties the map-level pool in one step; the node-level pool is not affected.
        /// </summary>
        private void ClearAllMapsInModifiedCheckPool()
        {
            MapModifyInfo.Clear();
        }

        /// <summary>
        /// Removes the entry whose key has the same Identifier as mapModel, which must not be null.
        /// </summary>
        private void RemoveMapFromModifiedCheckPool(MapModel mapModel)
        {
            MapModel mapKey = MapModifyInfo.Keys.FirstOrDefault(p => p.Identifier.Equals(mapModel.Identifier));
            if (mapKey != null)
            {
                MapModifyInfo.Remove(mapKey);
            }
        }

        /// <summary>
        /// Grades a whole map against a map snapshot, in the same first-difference style as the
        /// node comparison. Layout, line type, skin, font, background, parent links, child file
        /// list, root node, source and conflict references give MapModified. A changed Name or
        /// Expanded flag gives NodeModified. mapModel.Name must not be null, since it is compared
        /// with Equals.
        /// </summary>
        private ModifyPriority CompareMapWithModifiedMap(MapModel mapModel, MapModel modifiedMap)
        {
            if (mapModel.LayoutType != modifiedMap.LayoutType)
            {
                return ModifyPriority.MapModified;
            }
            if (mapModel.LineType != modifiedMap.LineType)
            {
                return ModifyPriority.MapModified;
            }
            if (mapModel.SkinIndex != modifiedMap.SkinIndex)
            {
                return ModifyPriority.MapModified;
            }
            if (!string.IsNullOrEmpty(mapModel.FontName))
            {
                if (!string.IsNullOrEmpty(modifiedMap.FontName))
                {
                    if (!mapModel.FontName.Equals(modifiedMap.FontName))
                    {
                        return ModifyPriority.MapModified;
                    }
                }
                else
                {
                    return ModifyPriority.MapModified;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(modifiedMap.FontName))
                {
                    return ModifyPriority.MapModified;
                }
            }
            if (mapModel.FontStyle != modifiedMap.FontStyle)
            {
                return ModifyPriority.MapModified;
            }
            if (mapModel.FontSize != modifiedMap.FontSize)
            {
                return ModifyPriority.MapModified;
            }
            if (!string.IsNullOrEmpty(mapModel.BackColor))
            {
                if (!string.IsNullOrEmpty(modifiedMap.BackColor))
                {
                    if (!mapModel.BackColor.Equals(modifiedMap.BackColor))
                    {
                        return ModifyPriority.MapModified;
                    }
                }
                else
                {
                    return ModifyPriority.MapModified;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(modifiedMap.BackColor))
                {
                    return ModifyPriority.MapModified;
                }
            }
            if (!string.IsNullOrEmpty(mapModel.ParentId))
            {
                if (!string.IsNullOrEmpty(modifiedMap.ParentId))
                {
                    if (!mapModel.ParentId.Equals(modifiedMap.ParentId))
                    {
                        return ModifyPriority.MapModified;
                    }
                }
                else
                {
                    return ModifyPriority.MapModified;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(modifiedMap.ParentId))
                {
                    return ModifyPriority.MapModified;
                }
            }
            // For these object references: when both sides are set, their Identifiers are
            // compared; when only the snapshot has one, that counts as a change.
            if (mapModel.ParentFileModel != null)
            {
                if (modifiedMap.ParentFileModel != null)
                {
                    if (!mapModel.ParentFileModel.Identifier.Equals(modifiedMap.ParentFileModel.Identifier))
                    {
                        return ModifyPriority.MapModified;
                    }
                }
            }
            else
            {
                if (modifiedMap.ParentFileModel != null)
                {
                    return ModifyPriority.MapModified;
                }
            }
            // The child file list is compared by count and then by Identifier in order, so
            // reordering child files counts as a change.
            if (mapModel.ChildFileModels?.Count != modifiedMap.ChildFileModels?.Count)
            {
                return ModifyPriority.MapModified;
            }
            if (mapModel.ChildFileModels != null && modifiedMap.ChildFileModels != null)
            {
                for (int i = 0; i < mapModel.ChildFileModels.Count; i++)
                {
                    MapModel childMap = mapModel.ChildFileModels[i];
                    MapModel modifiedChildMap = modifiedMap.ChildFileModels[i];
                    if (!childMap.Identifier.Equals(modifiedChildMap.Identifier))
                    {
                        return ModifyPriority.MapModified;
                    }
                }
            }
            // RootNodeId, SourceId and ConflictFileId use the same ordinal, null-equals-empty
            // string comparison as the node fields.
            if (!string.IsNullOrEmpty(mapModel.RootNodeId))
            {
                if (!string.IsNullOrEmpty(modifiedMap.RootNodeId))
                {
                    if (!mapModel.RootNodeId.Equals(modifiedMap.RootNodeId))
                    {
                        return ModifyPriority.MapModified;
                    }
                }
                else
                {
                    return ModifyPriority.MapModified;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(modifiedMap.RootNodeId))
                {
                    return ModifyPriority.MapModified;
                }
            }
            if (mapModel.RootNodeModel != null)
            {
                if (modifiedMap.RootNodeModel != null)
                {
                    if (!mapModel.RootNodeModel.Identifier.Equals(modifiedMap.RootNodeModel.Identifier))
                    {
                        return ModifyPriority.MapModified;
                    }
                }
            }
            else
            {
                if (modifiedMap.RootNodeModel != null)
                {
                    return ModifyPriority.MapModified;
                }
            }
            if (!string.IsNullOrEmpty(mapModel.SourceId))
            {
                if (!string.IsNullOrEmpty(modifiedMap.SourceId))
                {
                    if (!mapModel.SourceId.Equals(modifiedMap.SourceId))
                    {
                        return ModifyPriority.MapModified;
                    }
                }
                else
                {
                    return ModifyPriority.MapModified;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(modifiedMap.SourceId))
                {
                    return ModifyPriority.MapModified;
                }
            }
            if (mapModel.SourceNodeModel != null)
            {
                if (modifiedMap.SourceNodeModel != null)
                {
                    if (!mapModel.SourceNodeModel.Identifier.Equals(modifiedMap.SourceNodeModel.Identifier))
                    {
                        return ModifyPriority.MapModified;
                    }
                }
            }
            else
            {
                if (modifiedMap.SourceNodeModel != null)
                {
                    return ModifyPriority.MapModified;
                }
            }
            if (!string.IsNullOrEmpty(mapModel.ConflictFileId))
            {
                if (!string.IsNullOrEmpty(modifiedMap.ConflictFileId))
                {
                    if (!mapModel.ConflictFileId.Equals(modifiedMap.ConflictFileId))
                    {
                        return ModifyPriority.MapModified;
                    }
                }
                else
                {
                    return ModifyPriority.MapModified;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(modifiedMap.ConflictFileId))
                {
                    return ModifyPriority.MapModified;
                }
            }
            if (mapModel.ConflictFile != null)
            {
                if (modifiedMap.ConflictFile != null)
                {
                    if (!mapModel.ConflictFile.Identifier.Equals(modifiedMap.ConflictFile.Identifier))
                    {
                        return ModifyPriority.MapModified;
                    }
                }
            }
            else
            {
                if (modifiedMap.ConflictFile != null)
                {
                    return ModifyPriority.MapModified;
                }
            }
            if (mapModel.ConflictOriginalFile != null)
            {
                if (modifiedMap.ConflictOriginalFile != null)
                {
                    if (!mapModel.ConflictOriginalFile.Identifier.Equals(modifiedMap.ConflictOriginalFile.Identifier))
                    {
                        return ModifyPriority.MapModified;
                    }
                }
            }
            else
            {
                if (modifiedMap.ConflictOriginalFile != null)
                {
                    return ModifyPriority.MapModified;
                }
            }
            // Renaming the map or toggling Expanded is checked last and gives the lower
            // NodeModified grade.
            if (!mapModel.Name.Equals(modifiedMap.Name))
            {
                return ModifyPriority.NodeModified;
            }
            if (mapModel.Expanded != modifiedMap.Expanded)
            {
                return ModifyPriority.NodeModified;
            }
            // No map-level property differed from the snapshot.
            return ModifyPriority.NoModified;
        }
    }
}
