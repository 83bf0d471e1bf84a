/*
 * Deep-copies a node subtree, giving every copied node a fresh GUID. It copies style and text
 * fields and clones the children recursively, keeping them in the same order. Left and right
 * branch id lists are remapped to the clones' ids, and each bracket gets its own cloned summary
 * node. When copySubMap is true, content maps are cloned through CloneMapModel, which in turn
 * clones that map's root tree, so the two clone methods recurse into each other. Link models are
 * copied with CopyedLinkModel. SourceId and, for image nodes, SourceImageID point back at the
 * earliest source.
 */
using ELLEDEX.Business.Model.Bracket;
using ELLEDEX.Business.Model.ContentMap;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using MM.Constant.Enums;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ELLEDEX.Business.Model.Adapter
{
    public static class NodeModelClone
    {
        /// <summary>
        /// copySubMap is passed unchanged to every recursive clone of children and bracket nodes.
        /// When it is false, no content maps are cloned and the clone keeps whatever
        /// ContentMapModels, ContentMapIds and ContentMapInfos a new NodeModel has.
        /// </summary>
        public static NodeModel CloneNodeModel(this NodeModel source, bool copySubMap = true)
        {
            try
            {
                NodeModel newModel = new NodeModel();
                // For image nodes, SourceImageID follows a fixed order. It is the source's
                // Identifier when that is an image name. Otherwise it is the source's
                // SourceImageID when that is an image name. In any other case it falls back to the
                // source's Identifier.
                if (source.NodeType == MMNodeType.Image)
                {
                    NodeRepository.GetContentImagePath(source);
                    if (NodeRepository.IsImageName(source.Identifier))
                    {
                        newModel.SourceImageID = (String)source.Identifier.Clone();
                    }
                    else if (!String.IsNullOrEmpty(source.SourceImageID) && NodeRepository.IsImageName(source.SourceImageID))//只有一种情况，克隆出来的是新文件下的图片节点的子文件的节点，对于图片名称如IMG111-NAME.png，截取其前半段
                    {
                        newModel.SourceImageID = source.SourceImageID;
                    }
                    else
                    {
                        newModel.SourceImageID = (String)source.Identifier.Clone();
                    }
                }
                // SourceId follows the same rule as for maps: it is inherited when set, otherwise
                // it takes the source's own identifier, so chains of clones point to the first
                // node.
                if (!String.IsNullOrEmpty(source.SourceId))
                {
                    newModel.SourceId = source.SourceId;
                }
                else
                {
                    newModel.SourceId = source.Identifier;
                }
                // MapId still names the source's map at this point; CloneMapModel overwrites it on
                // every cloned node afterwards.
                newModel.MapId = source.MapId;
                // The clone gets a new GUID here, and newModel.Identifier is read afterwards as
                // ParentId for children and attachedNodeId for brackets.
                source.CopyTo(newModel, Guid.NewGuid().ToString());

                newModel.NodeType = source.NodeType;
                newModel.Text = source.Text;
                newModel.FontName = source.FontName;
                newModel.FontSize = source.FontSize;
                newModel.FontStyle = source.FontStyle;
                newModel.TextColor = source.TextColor;
                newModel.BackColor = source.BackColor;
                newModel.BorderColor = source.BorderColor;
                newModel.ImageSize = source.ImageSize;
                newModel.Alignment = source.Alignment;
                newModel.ImageUrl = source.ImageUrl;
                newModel.IsFolded = source.IsFolded;
                // A new dictionary is built from the source's entries, so later width changes on
                // either node do not affect the other.
                newModel.CustomWidth = source.CustomWidth == null ? null : new Dictionary<string, int>(source.CustomWidth);
                // Still refers to the source's map; callers that place the clone in another map
                // have to reassign it, as CloneMapModel does.
                newModel.MapModel = source.MapModel;
                // Formula models come from the repository's CopyFormulaModels and are wrapped in a
                // new collection, not taken from the source's collection.
                newModel.FormulaModels = new ObservableCollection<Formula.FormulaModel>(new NodeRepository(DatabaseType.SQLite).CopyFormulaModels(source));
                newModel.CurrentBorderColor = source.CurrentBorderColor;
                newModel.CurrentBackColor = source.CurrentBackColor;
                newModel.CurrentFontName = source.CurrentFontName;
                newModel.CurrentFontSize = source.CurrentFontSize;
                newModel.CurrentFontStyle = source.CurrentFontStyle;
                newModel.CurrentTextColor = source.CurrentTextColor;
                if (source.ContentImage != null)
                {
                    newModel.ContentImage = source.ContentImage;
                }
                #region 复制节点
                // This branch is also entered when only ChildIds is filled. childIds, however, is
                // built from Children alone, so ids without loaded child objects are dropped and
                // the clone can end up with empty lists.
                if (source.Children.Count > 0 || (source.ChildIds != null && source.ChildIds.Any()))
                {
                    ObservableCollection<NodeModel> children = new ObservableCollection<NodeModel>();
                    List<string> childIds = new List<string>();
                    foreach (NodeModel cNode in source.Children)
                    {
                        // Each child is cloned recursively with the same copySubMap. children and
                        // childIds stay index-aligned with source.Children, which the left and
                        // right id mapping below relies on.
                        NodeModel childNode = cNode.CloneNodeModel(copySubMap);
                        childNode.ParentId = newModel.Identifier;
                        childNode.Parent = newModel;
                        children.Add(childNode);
                        childIds.Add(childNode.Identifier);
                    }

                    #region 辐射节点
                    if (source.LeftNodeIDs != null && source.LeftNodeIDs.Count > 0)
                    {
                        var leftNodeIDs = new List<string>();
                        var leftChildNodes = new ObservableCollection<NodeModel>();
                        foreach (var leftNodeID in source.LeftNodeIDs)
                        {
                            //每个标识对应的新标识：同位置克隆子节点的标识
                            int index = source.Children.IndexOf(source.Children.FirstOrDefault(p => p.Identifier == leftNodeID));
                            // The position of the old id in source.Children picks the clone's id.
                            // With Children [a, b, c] and LeftNodeIDs ["c"], index 2 maps to
                            // childIds[2]. An id not found among the children gets a new GUID that
                            // matches no clone, so nothing is added to LeftChildren for it.
                            var newIdForLeftNodeId = index >= 0 ? childIds[index] : Guid.NewGuid().ToString();
                            leftNodeIDs.Add(newIdForLeftNodeId);
                            foreach (NodeModel childModel in children)
                            {
                                if (childModel.Identifier.Equals(newIdForLeftNodeId))
                                {
                                    leftChildNodes.Add(childModel);
                                    break;
                                }
                            }
                        }
                        newModel.LeftNodeIDs = new ObservableCollection<string>(leftNodeIDs);
                        newModel.LeftChildren = leftChildNodes;
                    }

                    // Mirrors the left-side mapping: each right id is replaced by the id of the
                    // clone at the same child position, and the matching clone is collected into
                    // RightChildren.
                    if (source.RightNodeIDs != null && source.RightNodeIDs.Count > 0)
                    {
                        var rightNodeIDs = new List<string>();
                        var rightChildNodes = new ObservableCollection<NodeModel>();
                        foreach (var rightNodeID in source.RightNodeIDs)
                        {
                            //每个标识对应的新标识：同位置克隆子节点的标识
                            int index = source.Children.IndexOf(source.Children.FirstOrDefault(p => p.Identifier == rightNodeID));
                            var newIdForRightNodeId = index >= 0 ? childIds[index] : Guid.NewGuid().ToString();
                            rightNodeIDs.Add(newIdForRightNodeId);
                            foreach (NodeModel childModel in children)
                            {
                                if (childModel.Identifier.Equals(newIdForRightNodeId))
                                {
                                    rightChildNodes.Add(childModel);
                                    break;
                                }
                            }
                        }
                        newModel.RightNodeIDs = new ObservableCollection<string>(rightNodeIDs);
                        newModel.RightChildren = rightChildNodes;
                    }
                    #endregion

                    newModel.ChildIds = new ObservableCollection<String>(childIds);
                    newModel.Children = children;
                }
                #endregion

                #region 复制括号：概要节点各自克隆，不与源节点共用
                // Each bracket gets its own cloned SubNode and is attached to the new node. When
                // SubNode is null, the old subNodeId is kept. BracketDictionary is assigned from
                // the source bracket as is.
                if (source.BracketData != null)
                {
                    newModel.BracketData = new List<BracketModel>();
                    foreach (BracketModel bracket in source.BracketData)
                    {
                        NodeModel subNode = bracket.SubNode?.CloneNodeModel(copySubMap);
                        newModel.BracketData.Add(new BracketModel { subNodeId = subNode?.Identifier ?? bracket.subNodeId, attachedNodeId = newModel.Identifier, SubNode = subNode, BracketDictionary = bracket.BracketDictionary });
                    }
                }
                #endregion

                #region 克隆链接文件

                var contentMaps = source.ContentMapModels;
                // Content maps are cloned only when there is at least one and copySubMap is true.
                if (contentMaps != null && contentMaps.Count > 0 && copySubMap)
                {
                    ObservableCollection<MapModel> subMapModels = new ObservableCollection<MapModel>();
                    ObservableCollection<ContentMapInfo> contentMapInfos = new ObservableCollection<ContentMapInfo>();
                    List<string> contentIds = new List<string>();

                    foreach (MapModel contentMap in contentMaps)
                    {
                        // CloneMapModel clones the map's root tree with copySubMap true, so
                        // content maps nested deeper are cloned as well.
                        var subMap = contentMap.CloneMapModel();
                        subMapModels.Add(subMap);
                        contentIds.Add(subMap.Identifier);

                        subMap.SourceNodeModel = newModel;

                        //若存在外链关系
                        ContentMapInfo contentMapInfo = source.ContentMapInfos.FirstOrDefault(p => contentMap.identifier.Equals(p.ContentMapId));
                        // A content map without a matching ContentMapInfo is still added to the
                        // models and ids, but gets no info entry. When an info entry exists, its
                        // ParentPath is copied into a new list.
                        if (contentMapInfo != null)
                        {
                            ContentMapInfo newContentMapInfo = new ContentMapInfo(subMap.identifier, contentMapInfo.ContentMapType);
                            newContentMapInfo.ParentPath = new List<string>(contentMapInfo.ParentPath);
                            contentMapInfos.Add(newContentMapInfo);
                        }
                    }

                    newModel.ContentMapModels = subMapModels;
                    newModel.ContentMapIds = new ObservableCollection<string>(contentIds);
                    newModel.ContentMapInfos = contentMapInfos;
                }
                #endregion

                // Every link is copied through CopyedLinkModel into a new collection; with no
                // links, LinkModels keeps its default.
                if (source.LinkModels != null && source.LinkModels.Count > 0)
                {
                    var linkModels = new List<Link.LinkModel>();
                    foreach (var oldLinkModel in source.LinkModels)
                    {
                        var linkModel = oldLinkModel.CopyedLinkModel();
                        linkModels.Add(linkModel);
                    }
                    newModel.LinkModels = new ObservableCollection<Link.LinkModel>(linkModels);
                }

                return newModel;
            }
            catch (Exception ex)
            {
                // Failures anywhere in the subtree are logged and rethrown, so a partial clone is
                // never returned.
                Logger.LogException("复制节点模型时出错", ex);
                throw;
            }
        }
    }
}
