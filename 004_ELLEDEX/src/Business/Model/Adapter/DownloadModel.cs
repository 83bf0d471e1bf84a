/*
 * Turns server file and node lists into local MapModel and NodeModel objects and writes both lists
 * in one transaction block. The target is PostgreSQL for ClientType.Auto and SQLite for any other
 * client type. SaveToDatabase only writes. SaveData writes and then calls RebuildRelationship,
 * which links the in-memory models to each other by matching identifiers and asks MapRepository
 * for the top-level maps. Both save methods log any failure and rethrow it to the awaiting caller.
 */
using ELLEDEX.Business.Model.Extension;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using MM.Constant.Enums;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ELLEDEX.Business.Model.Adapter
{
    public class DownloadModel
    {
        public String state { set; get; }
        public string token { get; set; }
        public String userId { get; set; }
        public String email { get; set; }

        //文件节点（含文件信息）
        public List<ServerMapModel> tfiles { set; get; }
        //文件所有节点
        public List<ServerNodeModel> tnodes { set; get; }

        //将fileNodes数据保存到本地数据库中
        public async Task SaveToDatabase(ClientType clientType)
        {
            // The whole conversion and save runs inside Task.Run, so an exception from inside the
            // task surfaces at this await and reaches the catch below.
            try
            {
                await Task.Run(() =>
                {
                    // With no file list nothing is written, and the node list is not saved either,
                    // even if it holds entries.
                    if (this.tfiles == null)
                    {
                        return;
                    }
                    // Only ClientType.Auto selects PostgreSQL; every other client type keeps the
                    // SQLite default.
                    DatabaseType databaseType = DatabaseType.SQLite;
                    if (clientType == ClientType.Auto)
                    {
                        databaseType = DatabaseType.PostgreSQL;
                    }
                    MapRepository mapRepository = new MapRepository(databaseType);
                    NodeRepository nodeRepository = new NodeRepository(databaseType);

                    List<NodeModel> nodeModels = new List<NodeModel>();
                    List<MapModel> mapModels = new List<MapModel>();

                    // All conversion is done before the transaction starts, so a failing ToModel
                    // call stops the method before anything is written.
                    foreach (ServerMapModel mmFile in this.tfiles)
                    {
                        mapModels.Add(mmFile.ToModel());
                    }
                    foreach (ServerNodeModel mmNode in tnodes)
                    {
                        nodeModels.Add(mmNode.ToModel());
                    }
                    //在事务块中完成数据保存
                    DataInstanceManager.DataTransactionChangeAction(() =>
                    {
                        mapRepository.SaveToDatabase(mapModels);
                        nodeRepository.SaveToDatabase(nodeModels);
                    }, null);
                });
            }
            catch (Exception ex)
            {
                Logger.LogException("downloaded data save error ！", ex);
                // A bare throw rethrows the same exception with its original stack after logging,
                // so callers still see the failure.
                throw;
            }
        }

        /// <summary>
        /// 后台解压后返回数据保存到本地数据库
        /// </summary>
        /// <param name="clientType"></param>
        /// <returns></returns>
        public async Task<List<MapModel>> SaveData(ClientType clientType)
        {
            // This check runs before any task is started; a missing file list yields an empty
            // list, not null.
            if (this.tfiles == null)
            {
                return new List<MapModel>();
            }
            try
            {
                return await Task.Run(() =>
                {
                    DatabaseType databaseType = DatabaseType.SQLite;
                    if (clientType == ClientType.Auto)
                    {
                        databaseType = DatabaseType.PostgreSQL;
                    }
                    MapRepository mapRepository = new MapRepository(databaseType);
                    NodeRepository nodeRepository = new NodeRepository(databaseType);

                    List<NodeModel> nodeModels = new List<NodeModel>();
                    List<MapModel> mapModels = new List<MapModel>();

                    foreach (ServerMapModel mmFile in this.tfiles)
                    {
                        mapModels.Add(mmFile.ToModel());
                    }
                    foreach (ServerNodeModel mmNode in tnodes)
                    {
                        nodeModels.Add(mmNode.ToModel());
                    }
                    //在事务块中完成数据保存
                    DataInstanceManager.DataTransactionChangeAction(() =>
                    {
                        mapRepository.SaveToDatabase(mapModels);
                        nodeRepository.SaveToDatabase(nodeModels);
                    }, null);

                    // Links are built on the same model instances that were just handed to the
                    // repositories, after the transaction block has run.
                    return RebuildRelationship(mapModels, nodeModels);
                });
            }
            catch (Exception ex)
            {
                Logger.LogException("downloaded data save error ！", ex);
                throw;
            }
        }

        /// <summary>
        /// 根据后台返回数据重构文件之间的关系
        /// </summary>
        /// <param name="maps"></param>
        /// <param name="nodes"></param>
        /// <returns></returns>
        public List<MapModel> RebuildRelationship(List<MapModel> maps, List<NodeModel> nodes)
        {
            // A null map list gives null back; the node list is not checked and is expected to be
            // non-null.
            if (maps == null)
            {
                return null;
            }
            // First pass, over nodes: each id in ChildIds is looked up in the node list by
            // Identifier. A found node is appended to Children and gets this node as Parent;
            // unknown ids are skipped. For example, if node A has ChildIds ["B","X"] and only B is
            // in the list, then A.Children gains B, B.Parent becomes A, and X is ignored.
            foreach (NodeModel node in nodes)
            {
                if (node == null)
                {
                    continue;
                }
                if (node.ChildIds != null)
                {
                    foreach (string subID in node.ChildIds)
                    {
                        NodeModel subModel = nodes.Find(s => s.Identifier.Equals(subID));
                        if (subModel != null)
                        {
                            // Children is appended to, not replaced, so any children already
                            // present on the node stay in the list.
                            node.Children.Add(subModel);
                            subModel.Parent = node;
                        }
                    }
                }

                // ContentMapIds are resolved against the map list. Each found map is added to the
                // node's ContentMapModels and records this node as its SourceNodeModel.
                if (node.ContentMapIds != null)
                {
                    foreach (string contentID in node.ContentMapIds)
                    {
                        MapModel contentMap = maps.Find(s => s.Identifier.Equals(contentID));
                        if (contentMap != null)
                        {
                            node.ContentMapModels.Add(contentMap);
                            contentMap.SourceNodeModel = node;
                        }
                    }
                }
            }

            //设置文件根节点/子文件等
            foreach (MapModel map in maps)
            {
                if (map == null)
                {
                    continue;
                }
                // Second pass, over maps: each id in ChildIds that matches a map becomes a child
                // file, and that child's ParentFileModel is set to this map.
                if (map.ChildIds != null)
                {
                    foreach (string childID in map.ChildIds)
                    {
                        MapModel childMap = maps.Find(s => s.Identifier.Equals(childID));
                        if (childMap != null)
                        {
                            map.ChildFileModels.Add(childMap);
                            childMap.ParentFileModel = map;
                        }
                    }
                }

                if (!String.IsNullOrEmpty(map.RootNodeId))
                {
                    // When RootNodeId names no node in the list, a fresh default node is created
                    // as the root. Its text is the map name, or "中心节点" when the name is null. This
                    // new node is neither added to the node list nor saved.
                    NodeModel rootNode = nodes.Find(s => s.Identifier.Equals(map.RootNodeId));
                    if (rootNode == null)//最外层父节点
                    {
                        rootNode = new NodeModel();
                        rootNode.Text = map.Name != null ? map.Name : "中心节点";
                        rootNode.NodeType = MMNodeType.Default;
                    }
                    rootNode.MapModel = map;
                    map.RootNodeModel = rootNode;
                }
            }

            // The top-level maps are picked by a repository created for SQLite, whatever client
            // type was used for the save.
            MapRepository mapRepository = new MapRepository(DatabaseType.SQLite);
            return mapRepository.GetTopMapModels(maps);
        }
	}
}
