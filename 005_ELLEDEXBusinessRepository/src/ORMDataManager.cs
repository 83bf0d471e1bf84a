/*
 * Keeps an in-memory cache of map rows (FileTable) and node rows (NodeTable) keyed by identifier.
 * It writes changes to the local database through one background worker and rebuilds the linked
 * file and node tree from that cache. LoadLocalData fills the cache and RootMapModel from
 * MapRepository on a thread-pool task. LocalChange and CloudChange stage converted batches under
 * lockObject, and commit applies them to the dictionaries before queuing a transactional write
 * with RunTask. The worker started in the constructor runs queued actions in order and reports
 * each outcome through its TaskResult. GetORMMapModel converts the cached rows to models and
 * RebuildRelationship links parents, children, conflict files, nodes and content maps.
 */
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
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace ELLEDEX.Business.Repository
{
    /// <summary>
    /// Singleton reached through GetInstance; its constructor starts the worker loop, so creating
    /// the instance also begins polling taskInfos.
    /// </summary>
    public class ORMDataManager
    {
        /// <summary>
        /// Created lazily by GetInstance on first access.
        /// </summary>
        private static ORMDataManager dataInstance;
        /// <summary>
        /// Assigned in the constructor rather than at declaration; guards ChangedDatas and both
        /// dictionaries in LocalChange, CloudChange, commit and GetORMMapModel.
        /// </summary>
        private static object lockObject;
        private static readonly object loadQueueLock = new object();
        /// <summary>
        /// Pending local load requests; GetLocalLoadTask moves the head of this queue into
        /// loadPool. Each collection's lock object is used both for explicit locking and as its WPF
        /// collection synchronization lock.
        /// </summary>
        private static readonly ObservableCollection<LocalLoadTask> loadQueue = new ObservableCollection<LocalLoadTask>();
        private static readonly object loadPoolLock = new object();
        private static readonly ObservableCollection<LocalLoadTask> loadPool = new ObservableCollection<LocalLoadTask>();
        /// <summary>
        /// Staging list filled by LocalChange and CloudChange and emptied by commit once its
        /// entries have been applied to the cache.
        /// </summary>
        private List<ORMDataInfo> ChangedDatas;
        /// <summary>
        /// Map rows by identifier. LoadData keeps the first row seen for a key, while commit
        /// overwrites, so the latest committed change wins.
        /// </summary>
        private Dictionary<string, FileTable> MapDictionary;
        private Dictionary<string, NodeTable> NodeDictionary;

        /// <summary>
        /// 数据处理任务
        /// </summary>
        public Task task;
        public string UserAccount;
        /// <summary>
        /// Work queue read in order by the worker. Each element is a dictionary with exactly one
        /// callback/action pair, built by RunTask, and stays in the list until its action and
        /// callback have both run.
        /// </summary>
        public ObservableList<Dictionary<TaskResult, Action>> taskInfos;

        /// <summary>
        /// 数据任务都完成了
        /// </summary>
        public DataTaskCompleteEventHandler DataTaskCompleteEvent;

        /// <summary>
        /// 数据源地图全部缓存。不可为null
        /// </summary>
        public MapModel RootMapModel { get; set; }  

        private const int MaxConcurrentTasks = 4;

        /// <summary>
        /// 从本地或者云端获取数据的委托方法
        /// </summary>
        /// <param name="mapmodel"></param>
        public delegate void GetDataCallBack(MapModel mapmodel);
        public delegate void LocalLoadSucceedCallback(List<FileTable> fileTables, List<NodeTable> nodeTables);
        public delegate void LocalLoadFailedCallback(List<FileTable> fileTables, List<NodeTable> nodeTables);

        /// <summary>
        /// Receives true when the queued action finished without throwing and false otherwise.
        /// </summary>
        public delegate void TaskResult(bool finished);
        public delegate void DataTaskCompleteEventHandler();

        /// <summary>
        /// Returns the shared instance, constructing it (and starting its worker) on the first
        /// call.
        /// </summary>
        public static ORMDataManager GetInstance()
        {
            if (dataInstance == null)
            {
                dataInstance = new ORMDataManager();
            }
            return dataInstance;
        }

        /// <summary>
        /// Sets up the caches and the queue, then starts the worker. The removeAction hook must
        /// exist before any task is queued so that completion can be signalled.
        /// </summary>
        private ORMDataManager()
        {
            lockObject = new object();
            NodeDictionary = new Dictionary<string, NodeTable>();
            MapDictionary = new Dictionary<string, FileTable>();

            // After each removal from taskInfos, DataTaskCompleteEvent fires once the list has
            // become empty. A burst of three queued writes therefore raises it once, after the
            // third is removed.
            taskInfos = new ObservableList<Dictionary<TaskResult, Action>>()
            {
                removeAction = (taskInfo) =>
                {
                    if (taskInfos.Count == 0)
                    {
                        DataTaskCompleteEvent?.Invoke();
                    }
                }
            };
            ChangedDatas = new List<ORMDataInfo>();

            // Registers both load collections for WPF cross-thread binding under their own locks;
            // the call goes through WpfCall.IfPresent.
            WpfCall.IfPresent(() =>
            {
                BindingOperations.EnableCollectionSynchronization(loadQueue, loadQueueLock);
                BindingOperations.EnableCollectionSynchronization(loadPool, loadPoolLock);
            });

            // Worker loop that does not exit. It processes the head of taskInfos one entry at a
            // time, so queued writes never overlap, and it sleeps 10 ms between polls while the
            // queue is empty.
            task = new Task(() =>
            {
                while (true)
                {
                    TaskResult customTaskInfo = null;
                    try
                    {
                        if (taskInfos.Count > 0)
                        {
                            // 从集合中取出第一个元素
                            Dictionary<TaskResult, Action> taskInfo = taskInfos[0];
                            if (taskInfo?.Count > 0)
                            {
                                // RunTask stores a single key per dictionary, so Last returns that
                                // key.
                                TaskResult taskResult = taskInfo.Keys.Last();
                                customTaskInfo = taskResult;
                                Action action = taskInfo[taskResult];
                                // An exception thrown by the action is caught here and turns into
                                // a false result rather than stopping the loop.
                                bool finished = true;
                                try
                                {
                                    action.Invoke();
                                }
                                catch (Exception)
                                {
                                    finished = false;
                                }
                                // The callback runs before the entry is removed. While it runs,
                                // IsDataTaskComplete still returns false and DataTaskCompleteEvent
                                // has not yet fired.
                                taskResult.Invoke(finished);
                                // Cleared so that a failure in Remove is not reported to a
                                // callback that already ran.
                                customTaskInfo = null;
                                taskInfos.Remove(taskInfo);
                            }
                        }
                        else
                        {
                            Thread.Sleep(10);
                        }
                    }
                    catch (Exception)
                    {
                        // Reached with customTaskInfo still set only when the callback itself
                        // threw, so that callback is invoked a second time with false.
                        if (customTaskInfo != null)
                        {
                            customTaskInfo.Invoke(false);
                        }
                    }
                }
            });
            task.Start();
        }

        /// <summary>
        /// True only once every queued entry has been executed and removed, because an entry is
        /// removed only after its callback returns.
        /// </summary>
        public bool IsDataTaskComplete()
        {
            return taskInfos.Count <= 0;
        }

        /// <summary>
        /// After this, GetORMMapModel returns null until the cache is filled again, because it
        /// rebuilds only when MapDictionary has values.
        /// </summary>
        public void ClearDataCatch()
        {
            RootMapModel = null;
            MapDictionary.Clear();
            NodeDictionary.Clear();
        }

        #region 本地数据档案地图加载

        /// <summary>
        /// 加载地图数据
        /// </summary>
        /// <param name="dataCallBack"></param>
        /// <param name="ignoreNodes">是否忽略节点信息</param>
        public void LoadLocalData(GetDataCallBack dataCallBack, bool ignoreNodes = false)
        {
            // Returns at once; loading runs on the thread pool and dataCallBack is invoked on that
            // thread. If the repository throws, the exception is rethrown inside the task and
            // dataCallBack is not called.
            Task.Run(() =>
            {
                try
                {
                    MapRepository mapRepository = new MapRepository();
                    List<FileTable> fileTables;
                    List<NodeTable> nodeTables;
                    MapModel mapModel = mapRepository.LoadAllData(out fileTables, out nodeTables, ignoreNodes);
                    // The cache and RootMapModel are updated only when a model came back; the
                    // callback still receives null otherwise. LoadData adds to the existing
                    // dictionaries without clearing them.
                    if (mapModel != null)
                    {
                        RootMapModel = mapModel;
                        LoadData(fileTables, nodeTables);
                    }
                    dataCallBack?.Invoke(mapModel);
                }
                catch (Exception)
                {
                    throw;
                }
            });
        }

        /// <summary>
        /// Takes the head of loadQueue, or returns null when the queue is empty. The task is added
        /// to loadPool before it leaves loadQueue, so it is in at least one of the two collections
        /// at every moment.
        /// </summary>
        private LocalLoadTask GetLocalLoadTask()
        {
            LocalLoadTask task = loadQueue.FirstOrDefault();
            if (task != null)
            {
                lock (loadPoolLock)
                {
                    if (!loadPool.Contains(task))
                    {
                        loadPool.Add(task);
                    }
                }
                lock (loadQueueLock)
                {
                    if (loadQueue.Contains(task))
                    {
                        loadQueue.Remove(task);
                    }
                }
            }
            return task;
        }

        /// <summary>
        /// Adds rows whose identifier is not yet cached, skipping null identifiers. For example,
        /// two FileTables with identifier "a" leave the first one in MapDictionary.
        /// </summary>
        private void LoadData(List<FileTable> fileTables, List<NodeTable> nodeTables)
        {
            if (fileTables != null)
            {
                foreach (FileTable model in fileTables)
                {
                    string identifier = model.identifier;
                    if (identifier != null && !MapDictionary.ContainsKey(identifier))
                    {
                        MapDictionary.Add(identifier, model);
                    }
                }
            }

            if (nodeTables != null)
            {
                foreach (NodeTable model in nodeTables)
                {
                    string identifier = model.identifier;
                    if (identifier != null && !NodeDictionary.ContainsKey(identifier))
                    {
                        NodeDictionary.Add(identifier, model);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// 本地多人协作端口 保存数据到本地数据库。
        /// </summary>
        /// <param name="dataInfos"></param>
        public bool LocalChange(List<DataInfo> dataInfos, TaskResult taskResult)
        {
            // Each DataInfo is converted by the ORMDataInfo constructor. If a conversion throws,
            // the exception leaves this method before commit, and the batches added before it
            // remain staged for the next commit.
            lock (lockObject)
            {
                foreach (DataInfo dataInfo in dataInfos)
                {
                    ChangedDatas.Add(new ORMDataInfo(dataInfo));//转换为ORM实体并保存
                }
            }
            // commit returns true whether or not the database write later succeeds; the real
            // outcome reaches taskResult.
            return commit(taskResult);
        }

        /// <summary>
        /// 验证云端端口 保存数据到本地数据库。
        /// </summary>
        /// <param name="dataInfos"></param>
        public bool CloudChange(List<DataInfo> dataInfos, TaskResult taskResult)
        {
            // Same staging as LocalChange. Both methods share ChangedDatas, so one call's commit
            // also flushes anything the other staged.
            lock (lockObject)
            {
                foreach (DataInfo dataInfo in dataInfos)
                {
                    ChangedDatas.Add(new ORMDataInfo(dataInfo));//转换为ORM实体并保存
                }
            }
            return commit(taskResult);
        }

        /// <summary>
        /// Works in two phases. Under the lock it applies every staged batch to the dictionaries
        /// and keeps the batches that carry changes; outside the lock it queues one transactional
        /// database write for them. The cache therefore reflects a change before it is stored.
        /// </summary>
        private bool commit(TaskResult taskResult)
        {
            List<ORMDataInfo> tempDataInfos;
            lock (lockObject)
            {
                tempDataInfos = new List<ORMDataInfo>();
                try
                {
                    if (ChangedDatas.Any())
                    {
                        foreach (ORMDataInfo changedData in ChangedDatas)
                        {
                            bool isAdded = false;
                            #region NodeTables
                            if (changedData.NodeTables != null && changedData.NodeTables.Any())
                            {
                                isAdded = true;
                                // Any DataType other than InsertOrReplace is handled as removal of
                                // the listed rows, here and in the database phase.
                                if (changedData.DataType == DataInfoType.InsertOrReplace)
                                {
                                    foreach (NodeTable nodeTable in changedData.NodeTables)
                                    {
                                        // Upsert by identifier: an existing key is replaced with
                                        // the new row and a missing key is added.
                                        if (NodeDictionary.Keys.Contains(nodeTable.identifier))
                                        {
                                            NodeDictionary[nodeTable.identifier] = nodeTable;
                                        }
                                        else
                                        {
                                            NodeDictionary.Add(nodeTable.identifier, nodeTable);
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (NodeTable nodeTable in changedData.NodeTables)
                                    {
                                        if (NodeDictionary.Keys.Contains(nodeTable.identifier))
                                        {
                                            NodeDictionary.Remove(nodeTable.identifier);
                                        }
                                    }
                                }
                            }
                            #endregion

                            #region MapTables
                            if (changedData.MapTables != null && changedData.MapTables.Any())
                            {
                                isAdded = true;
                                if (changedData.DataType == DataInfoType.InsertOrReplace)
                                {
                                    foreach (FileTable mapTable in changedData.MapTables)
                                    {
                                        if (MapDictionary.Keys.Contains(mapTable.identifier))
                                        {
                                            MapDictionary[mapTable.identifier] = mapTable;
                                        }
                                        else
                                        {
                                            MapDictionary.Add(mapTable.identifier, mapTable);
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (FileTable mapTable in changedData.MapTables)
                                    {
                                        if (MapDictionary.Keys.Contains(mapTable.identifier))
                                        {
                                            MapDictionary.Remove(mapTable.identifier);
                                        }
                                    }
                                }
                            }
                            #endregion                                
                            // The delete-by-ID lists do not change the cache here; they only make
                            // a batch without table rows count as a change.
                            if (changedData.DeleteMapBySpaceIDs != null && changedData.DeleteMapBySpaceIDs.Any())
                            {
                                isAdded = true;
                            }
                            if (changedData.DeleteNodeByMapIDs != null && changedData.DeleteNodeByMapIDs.Any())
                            {
                                isAdded = true;
                            }
                            if (isAdded)
                            {
                                tempDataInfos.Add(changedData);
                            }
                        }
                        // If the loop throws, the empty catch skips this Clear. Every staged entry
                        // is then applied to the cache again on the next commit, while entries
                        // already moved into tempDataInfos are still written now.
                        ChangedDatas.Clear();
                    }
                }
                catch (Exception)
                {
                }
            }

            if (tempDataInfos != null && tempDataInfos.Any())
            {
                // The write runs later on the worker, in order behind earlier queued work. Any
                // exception escaping this action makes the worker call taskResult with false.
                RunTask(taskResult, new Action(() =>
                {
                    try
                    {
                        NodeTableDal nodeTableDal = new NodeTableDal();
                        FileTableDal fileTableDal = new FileTableDal();
                        // Inside one transaction the writes go in this order for each batch: node
                        // rows, then map rows, then node deletions by map ID.
                        bool transactinResult = TransactionManager.ExecuteTransaction(() =>
                        {
                            if (tempDataInfos != null && tempDataInfos.Any())
                            {
                                foreach (ORMDataInfo changedData in tempDataInfos)
                                {
                                    #region NodeTables
                                    if (changedData.NodeTables != null && changedData.NodeTables.Any())
                                    {
                                        if (changedData.DataType == DataInfoType.InsertOrReplace)
                                        {
                                            nodeTableDal.Save(changedData.NodeTables);
                                        }
                                        else
                                        {
                                            foreach (NodeTable nodeTable in changedData.NodeTables)
                                            {
                                                nodeTableDal.Delete(nodeTable.identifier);
                                            }
                                        }
                                    }
                                    #endregion
                                    #region FileTables
                                    if (changedData.MapTables != null && changedData.MapTables.Any())
                                    {
                                        if (changedData.DataType == DataInfoType.InsertOrReplace)
                                        {
                                            fileTableDal.Save(changedData.MapTables);
                                        }
                                        else
                                        {
                                            foreach (FileTable mapTable in changedData.MapTables)
                                            {
                                                fileTableDal.Delete(mapTable.identifier);
                                            }
                                        }
                                    }
                                    #endregion

                                    if (changedData.DeleteNodeByMapIDs != null && changedData.DeleteNodeByMapIDs.Any())
                                    {
                                        foreach (string mapId in changedData.DeleteNodeByMapIDs)
                                        {
                                            nodeTableDal.DeleteByFile(mapId);
                                        }
                                    }
                                }
                            }
                        });
                        //判断是否执行事务成功
                        if (!transactinResult)
                        {
                            // Turns a false transaction result into an exception so that it is
                            // logged below and reported to the caller as false.
                            throw new Exception("保存失败");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException("在数据层模型中组建文件关系时出错!", ex);
                        // Rethrown after logging so that the worker's catch marks the task as
                        // unfinished.
                        throw;
                    }
                }));
            }
            else
            {
                // With nothing to write, the callback runs immediately on the caller's thread with
                // true and nothing is queued.
                taskResult.Invoke(true);
            }
            return true;
        }

        /// <summary>
        /// Describes one local load request: whether to skip nodes and which callbacks to use.
        /// Cancel signals the token source only if one has been assigned.
        /// </summary>
        public class LocalLoadTask
        {
            public bool IgnoreNodes { get; set; }
            public LocalLoadSucceedCallback SucceedCallback { get; set; }
            public LocalLoadFailedCallback FailedCallback { get; set; }
            private CancellationTokenSource cancelTokenSource;
            public void Cancel()
            {
                if (cancelTokenSource != null)
                {
                    cancelTokenSource.Cancel();
                }
            }
        }

        /// <summary>
        /// 保存到数据库后的数据。
        /// </summary>
        public class ORMDataInfo
        {
            public List<FileTable> MapTables;
            public List<NodeTable> NodeTables;
            public List<string> DeleteNodeByMapIDs;
            public List<string> DeleteMapBySpaceIDs;
            public DataInfoType DataType;
            /// <summary>
            /// The default batch has empty lists and InsertOrReplace, so the null checks in commit
            /// pass on a fresh instance.
            /// </summary>
            public ORMDataInfo()
            {
                initData();
            }
            private void initData()
            {
                MapTables = new List<FileTable>();
                NodeTables = new List<NodeTable>();
                DeleteNodeByMapIDs = new List<string>();
                DeleteMapBySpaceIDs = new List<string>();
                DataType = DataInfoType.InsertOrReplace;
            }
            /// <summary>
            /// Calls initData first so that every list is non-null even when a source list is
            /// empty. MapTables and NodeTables are replaced by the converted lists, and the ID
            /// lists are copied. A null list on dataInfo makes Any throw, and the catch rethrows
            /// that exception.
            /// </summary>
            public ORMDataInfo(DataInfo dataInfo)
            {
                initData();
                DataType = dataInfo.DataType;
                try
                {
                    if (dataInfo.MapModels.Any())
                    {
                        MapTables = dataInfo.MapModels.ToTableList();
                    }
                    if (dataInfo.NodeModels.Any())
                    {
                        NodeTables = dataInfo.NodeModels.ToTableList();
                    }
                    if (dataInfo.DeleteNodeByMapIDs.Any())
                    {
                        DeleteNodeByMapIDs.AddRange(dataInfo.DeleteNodeByMapIDs);
                    }
                    if (dataInfo.DeleteMapBySpaceIDs.Any())
                    {
                        DeleteMapBySpaceIDs.AddRange(dataInfo.DeleteMapBySpaceIDs);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        #region ORM  关系型数据库专区

        /// <summary>
        /// 只是数据库实体。模型建立在ORM外边
        /// </summary>
        /// <returns></returns>
        public MapModel GetORMMapModel(bool ignoreNodes = true)
        {
            try
            {
                RootMapModel = null;
                lock (lockObject)
                {
                    if (MapDictionary != null && MapDictionary.Values.Count > 0)
                    {
                        // Works on fresh lists, so the removals made during the rebuild do not
                        // touch the dictionaries.
                        List<FileTable> fileTables = MapDictionary.Values.ToList();
                        List<NodeTable> nodeTables = NodeDictionary.Values.ToList();

                        List<MapModel> allMaps = fileTables.ToModelList();
                        List<NodeModel> allNodeModels = new List<NodeModel>();
                        if (!ignoreNodes)
                        {
                            allNodeModels = nodeTables.ToModelList();
                        }

                        RootMapModel = RebuildRelationship(null, allMaps, allNodeModels, ignoreNodes);
                    }
                }
                return RootMapModel;
            }
            catch (Exception)
            {
                return RootMapModel;
            }
        }        

        /// <summary>
        /// 重建文件结构关系
        /// </summary>
        public static MapModel RebuildRelationship(MapModel rootMap, List<MapModel> allMapModels, List<NodeModel> allNodeModels, bool ignoreNodes = true)
        {
            try
            {
                if (rootMap == null)
                {
                    rootMap = allMapModels.Find(s => s.IsRootFolder);
                }
                if (rootMap == null)
                {
                    return null;
                }
                // Must run first: the file walk removes attached children from allMapModels, and
                // this pass needs the full list.
                RebuildConflictRelationshipForFiles(allMapModels);
                RebuildRelatonshipBetweenFiles(allMapModels, null, allNodeModels, rootMap, ignoreNodes);
            }
            catch (Exception ex)
            {
                Logger.LogException("在数据层模型中组建文件关系时出错!", ex);
                rootMap = null;
            }
            return rootMap;
        }

        /// <summary>
        /// 根据子文件Id从所有文件列表中将子文件创建联系
        /// </summary>
        /// <param name="allMatchMaps">全部查询到的文件</param>
        /// <param name="suggestedMatchMaps">建议匹配文件集合（子文件集合为空时使用）</param>
        /// <param name="parentMap">父文件模型</param>
        private static void RebuildRelatonshipBetweenFiles(List<MapModel> allMatchMaps, List<MapModel> suggestedMatchMaps, List<NodeModel> allMatchNodes, MapModel parentMap, bool ignoreNodes = true)
        {
            try
            {
                if (suggestedMatchMaps == null)
                {
                    suggestedMatchMaps = new List<MapModel>();
                }
                // A parent without ChildIds gets no children, no node tree and no recursion.
                if (parentMap != null &&
                    parentMap.ChildIds != null)
                {
                    List<MapModel> suggestedParentChildMatchMaps = new List<MapModel>();
                    try
                    {
                        // If a suggested map has a null ParentId, Equals throws, the catch
                        // swallows it, and the list stays empty.
                        suggestedParentChildMatchMaps = suggestedMatchMaps?.FindAll(p => p.ParentId.Equals(parentMap.Identifier));
                    }
                    catch (Exception)
                    {
                    }
                    if (suggestedParentChildMatchMaps == null)
                    {
                        suggestedParentChildMatchMaps = new List<MapModel>();
                    }

                    //在缓存中匹配
                    foreach (string childFileId in parentMap.ChildIds)
                    {
                        MapModel childMapModel = suggestedParentChildMatchMaps.FirstOrDefault(p => p.Identifier.Equals(childFileId));
                        if (childMapModel != null)
                        {
                            suggestedParentChildMatchMaps.Remove(childMapModel);
                            suggestedMatchMaps.Remove(childMapModel); //从建议匹配集合中移除该文件信息
                        }
                        else
                        {
                            //根据子文件ID建议匹配中查找该文件
                            childMapModel = suggestedMatchMaps.FirstOrDefault(p => p.Identifier.Equals(childFileId));
                            if (childMapModel != null)
                            {
                                suggestedMatchMaps.Remove(childMapModel); //从建议匹配集合中移除该文件信息
                            }
                            else
                            {
                                //未找到的情况，从全部文件集合中查找文件
                                childMapModel = allMatchMaps.FirstOrDefault(p => p.Identifier.Equals(childFileId));
                            }
                        }

                        // Removing the attached child from allMatchMaps means each map gets at
                        // most one parent. If two parents list child "c", the one visited first
                        // depth-first receives it.
                        if (childMapModel != null)
                        {
                            childMapModel.ParentFileModel = parentMap;
                            parentMap.ChildFileModels.Add(childMapModel);//以上的关系构建为一对多。

                            allMatchMaps.Remove(childMapModel); //全部匹配到的文件中移除该文件信息
                        }
                    }
                    //从分类文件中找到冲突文件对应的父子文件关系
                    RebuildRelationshipForConflictFile(allMatchMaps, parentMap);

                    //从最外层文件获取根节点对象Identifier，与子节点比较，构建关系
                    if (!ignoreNodes)
                    {
                        // Links the map's root node, then builds its subtree from the nodes whose
                        // MapId equals this map. A node with a null Identifier or MapId makes
                        // these lookups throw. The outer catch logs it, and the child-file
                        // recursion below is skipped for this parent.
                        NodeModel rootNodeModel = allMatchNodes.FirstOrDefault(p => p.Identifier.Equals(parentMap.RootNodeId));
                        if (rootNodeModel != null)
                        {
                            rootNodeModel.MapId = parentMap.Identifier;
                            rootNodeModel.MapModel = parentMap;
                            parentMap.RootNodeModel = rootNodeModel;
                            List<NodeModel> suggestedNodeModels = allMatchNodes.FindAll(p => p.MapId.Equals(parentMap.Identifier));
                            RebuildRelationshipBetweenNodes(allMatchNodes, suggestedNodeModels, rootNodeModel);
                        }
                    }

                    // Children are attached (and added to ChildFileModels) before the nodes are
                    // linked, because RebuildRelationshipForContentMap resolves content maps from
                    // ChildFileModels. Then the walk recurses depth-first.
                    if (parentMap.ChildFileModels.Count > 0)
                    {
                        //找File的父子关系
                        foreach (MapModel childMap in parentMap.ChildFileModels)
                        {
                            RebuildRelatonshipBetweenFiles(allMatchMaps, suggestedMatchMaps, allMatchNodes, childMap, ignoreNodes);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("在数据层模型中组建文件关系时出错！", ex);
            }
        }

        /// <summary>
        /// 迭代递归从文件模型中构建文件节点间的关系
        /// </summary>
        /// <param name="parentNodeModel"></param>
        private static void RebuildRelationshipBetweenNodes(List<NodeModel> allMatchNodes, List<NodeModel> suggestedMatchNodes, NodeModel parentNodeModel)
        {
            try
            {
                if (parentNodeModel != null && parentNodeModel.ChildIds != null && parentNodeModel.ChildIds.Count > 0)
                {
                    List<NodeModel> nodeModels = suggestedMatchNodes.FindAll(p => parentNodeModel.Identifier.Equals(p.ParentId));
                    foreach (string subNodeId in parentNodeModel.ChildIds)
                    {
                        NodeModel nodeModel = nodeModels.FirstOrDefault(p => p.Identifier.Equals(subNodeId));
                        if (nodeModel != null)
                        {
                            nodeModels.Remove(nodeModel);
                            suggestedMatchNodes.Remove(nodeModel);
                        }
                        else
                        {
                            nodeModel = suggestedMatchNodes.FirstOrDefault(p => p.Identifier.Equals(subNodeId));
                            if (nodeModel != null)
                            {
                                suggestedMatchNodes.Remove(nodeModel);
                            }
                            else
                            {
                                nodeModel = allMatchNodes.FirstOrDefault(p => p.Identifier.Equals(subNodeId));
                            }
                        }
                        if (nodeModel != null)
                        {
                            // The child takes the parent's MapId and MapModel, so a node found
                            // only in allMatchNodes joins this map.
                            nodeModel.ParentId = parentNodeModel.Identifier;
                            nodeModel.Parent = parentNodeModel;
                            nodeModel.MapId = parentNodeModel.MapId;
                            nodeModel.MapModel = parentNodeModel.MapModel;
                            parentNodeModel.Children.Add(nodeModel);
                            // Removed so that the same node cannot be attached under a second
                            // parent.
                            allMatchNodes.Remove(nodeModel);

                            if (parentNodeModel.LeftNodeIDs == null)
                            {
                                parentNodeModel.LeftNodeIDs = new ObservableCollection<string>();
                            }
                            if (parentNodeModel.RightNodeIDs == null)
                            {
                                parentNodeModel.RightNodeIDs = new ObservableCollection<string>();
                            }
                            //左节点优先 右节点依次
                            if (parentNodeModel.LeftNodeIDs.Count > 0 || parentNodeModel.RightNodeIDs.Count > 0)
                            {
                                var leftNode = parentNodeModel.LeftNodeIDs.FirstOrDefault(p => p.Equals(subNodeId));
                                var rigthtNode = parentNodeModel.RightNodeIDs.FirstOrDefault(p => p.Equals(subNodeId));
                                if (leftNode != null)
                                {
                                    parentNodeModel.LeftChildren.Add(nodeModel);
                                }
                                else if (rigthtNode != null)
                                {
                                    parentNodeModel.RightChildren.Add(nodeModel);
                                }
                            }
                            else
                            {
                                if (parentNodeModel.RightChildren.Count > parentNodeModel.LeftChildren.Count)
                                {
                                    parentNodeModel.LeftChildren.Add(nodeModel);
                                    parentNodeModel.LeftNodeIDs.Add(subNodeId);
                                }
                                else
                                {
                                    parentNodeModel.RightChildren.Add(nodeModel);
                                    parentNodeModel.RightNodeIDs.Add(subNodeId);
                                }
                            }

                            //构建子节点内容文件的关系
                            RebuildRelationshipForContentMap(nodeModel);
                        }
                    }
                    //在子节点中继续检索子节点对象
                    if (parentNodeModel.Children.Count > 0)
                    {
                        foreach (NodeModel childNodeModel in parentNodeModel.Children)
                        {
                            RebuildRelationshipBetweenNodes(allMatchNodes, suggestedMatchNodes, childNodeModel);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Resolves ContentMapIds only among the child files of the node's own map and links both
        /// directions. Clearing ContentMapModels first keeps repeated rebuilds from adding
        /// duplicates. The node's MapModel must already be set, as RebuildRelationshipBetweenNodes
        /// does before calling this.
        /// </summary>
        private static void RebuildRelationshipForContentMap(NodeModel nodeModel)
        {
            if (nodeModel != null)
            {
                //为子节点内容添加关系
                if (nodeModel.ContentMapIds != null && nodeModel.ContentMapIds.Count > 0)
                {
                    MapModel mapModel = nodeModel.MapModel;
                    nodeModel.ContentMapModels.Clear();
                    foreach (string mapId in nodeModel.ContentMapIds)
                    {
                        MapModel childMap = mapModel.ChildFileModels.FirstOrDefault(p => p.Identifier.Equals(mapId));
                        if (childMap != null)
                        {
                            childMap.SourceNodeModel = nodeModel;
                            nodeModel.ContentMapModels.Add(childMap);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 为文件添加冲突文件模型
        /// </summary>
        /// <param name="allMatchMaps">数据源列表</param>
        private static void RebuildRelationshipForConflictFile(List<MapModel> allMatchMaps, MapModel mapModel)
        {
            if (!string.IsNullOrEmpty(mapModel.ConflictFileId))
            {
                MapModel conflictFile = allMatchMaps.FirstOrDefault(p => p.Identifier.Equals(mapModel.ConflictFileId));
                if (conflictFile != null)
                {
                    mapModel.ConflictFile = conflictFile;
                    conflictFile.ConflictOriginalFile = mapModel;
                }
            }
        }
        /// <summary>
        ///  遍历所有文件添加冲突文件模型
        /// </summary>
        /// <param name="maps">数据源列表</param>
        private static void RebuildConflictRelationshipForFiles(List<MapModel> maps)
        {
            var conflictModels = maps.FindAll(p => !string.IsNullOrEmpty(p.ConflictFileId));
            foreach (MapModel mapModel in conflictModels)
            {
                string conflictFileId = mapModel.ConflictFileId;
                MapModel conflictFile = maps.FirstOrDefault(m => m.Identifier.Equals(conflictFileId));
                if (conflictFile != null)
                {
                    mapModel.ConflictFile = conflictFile;
                    conflictFile.ConflictOriginalFile = mapModel;
                }
            }
        }
        #endregion  ORM  关系型数据库专区

        /// <summary>
        /// Wraps the pair in a single-entry dictionary, so the same callback can be queued more
        /// than once. Entries run in the order they are added. A null taskResult makes
        /// Dictionary.Add throw, and nothing is queued.
        /// </summary>
        public void RunTask(TaskResult taskResult, Action taskAction)
        {
            Dictionary<TaskResult, Action> dictionary = new Dictionary<TaskResult, Action>();
            dictionary.Add(taskResult, taskAction);
            taskInfos.Add(dictionary);
        }
    }
}
