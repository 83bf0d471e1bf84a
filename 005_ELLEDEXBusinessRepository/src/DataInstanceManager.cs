/*
 * Queues data changes made by the app and hands them to ORMDataManager for local saving, either
 * when the outermost change block finishes or when a transaction ends. The UpdateDataSource and
 * DeleteDataSource overloads, DeleteMapBySpaceID and DeleteNodeByMapID wrap models or IDs in
 * DataInfo batches and append them to a shared pending list under a static lock.
 * DataTransactionChangeAction counts nested calls and flushes the list only when the count drops
 * to zero, while EndTransaction flushes whatever is queued. The class also loads local data at
 * start-up and offers static helpers that reorder a map's child file models.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using MM.Constant;
using MM.Constant.Enums;
using ELLEDEX.Infrastructure;
using Microsoft.Practices.Prism;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Diagnostics;

namespace ELLEDEX.Business.Repository
{
    /// <summary>
    /// Holds the nesting depth of DataTransactionChangeAction calls; callers fetch the shared
    /// object and change its field in place.
    /// </summary>
    class DataInstanceCount
    
    {
        public long DataChangeCount;

        public DataInstanceCount() {;}
    }

    public class DataInstanceManager
    {
        /// <summary>
        /// Created on the first GetInstance call and reused afterwards; the private constructor
        /// leaves GetInstance as the only way to get an instance.
        /// </summary>
        private static DataInstanceManager dataInstance = null;

        public static DataInstanceManager GetInstance()
        {
            if (dataInstance == null)
            {
                dataInstance = new DataInstanceManager();
            }
            return dataInstance;
        }

        private DataInstanceCount GetDataInstanceCount()
        {
            return DataCount;
        }

        /// <summary>
        /// Replaces the counter object instead of zeroing it, so a DataTransactionChangeAction
        /// already running keeps counting on the object it fetched earlier.
        /// </summary>
        public void ClearDataInstanceCount() {
            DataCount = new DataInstanceCount();
        }

        private DataInstanceCount DataCount = new DataInstanceCount();

        /// <summary>
        /// Set by BeginTransaction and cleared by EndTransaction.
        /// </summary>
        private bool TransectionBegin;
        /// <summary>
        /// Batches not yet passed to UserEdit2Backup; appended under locker, and copied and then
        /// cleared when flushed.
        /// </summary>
        private List<DataInfo> currentChangedDataInfos;

        private DataInstanceManager()
        {
            TransectionBegin = false;
            currentChangedDataInfos = new List<DataInfo>();
        }

        public delegate void GetDataCallBack(MapModel mapmodel);

        /// <summary>
        /// Clears the ORM cache, sets its user account to the current user's email and loads local
        /// data; dataCallback receives the MapModel that LoadLocalData hands back, and a null
        /// callback is skipped.
        /// </summary>
        public void InitDataFromDataBase(GetDataCallBack dataCallback) {
            //清空现有的缓存
            ORMDataManager.GetInstance().ClearDataCatch();
            ORMDataManager.GetInstance().UserAccount = MM.Constant.User.Instance.Email;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            ORMDataManager.GetInstance().LoadLocalData((MapModel mapmodel) => {
                sw.Stop();
                var elapsedMs = sw.Elapsed.TotalMilliseconds;
                if (dataCallback != null) {
                    dataCallback(mapmodel);
                }
            }, false);
        }

       /// <summary>
       /// On a background task, walks every map's nodes, tracking the largest and total node and
       /// image-node counts; for each threshold a map exceeds it stores that map's count under the
       /// threshold plus a suffix, and a later map exceeding the same threshold overwrites the
       /// entry. Example: a map with 250 nodes exceeds 50, 100 and 200, so 50Nodes, 100Nodes and
       /// 200Nodes each become 250.
       /// </summary>
       private  void UserDataStatistic(MapModel mapModel) {
            Task.Run(()=> {
                List<MapModel> allMapsModels = mapModel.GetAllMapModel();
                Dictionary<string, int> mapInfoDate = new Dictionary<string, int>();
                List<int> NodeCounts = new List<int> { 50, 100, 200, 300, 400, 500, 600, 100 };
                List<int> imgNodeCount = new List<int> { 5, 10, 20, 30, 40, 50, 60, 100 };

                List<int> LaucherMaxReCentOpen = new List<int>();
                LaucherMaxReCentOpen.Add(2);
                LaucherMaxReCentOpen.Add(5);
                LaucherMaxReCentOpen.Add(10);
                LaucherMaxReCentOpen.Add(20);
                LaucherMaxReCentOpen.Add(30);
                List<int> HomeMaxReCentOpen = new List<int>();
                HomeMaxReCentOpen.Add(2);
                HomeMaxReCentOpen.Add(5);
                HomeMaxReCentOpen.Add(10);
                HomeMaxReCentOpen.Add(20);
                HomeMaxReCentOpen.Add(30);

                int AllnodeCounts = 0;
                int MaxNodeCount = 0;
                int AllImgNodecount = 0;
                int MaximgNodecount = 0;
                foreach (MapModel map in allMapsModels)
                {
                    NodeModel rootModel = map.RootNodeModel;
                    if (rootModel != null)
                    {
                        List<NodeModel> subNodes = rootModel.GetAllNodes().ToList();
                        if (subNodes.Count > MaxNodeCount)
                        {
                            MaxNodeCount = subNodes.Count;
                        }
                        AllnodeCounts += subNodes.Count;
                        //节点数量
                        foreach (int count in NodeCounts)
                        {
                            if (subNodes.Count > count)
                            {
                                string key = count.ToString() + "Nodes";
                                if (mapInfoDate.ContainsKey(key))
                                {
                                    mapInfoDate.Remove(key);
                                }
                                mapInfoDate.Add(key, subNodes.Count);
                            }
                        }
                        //图片节点
                        List<NodeModel> imgnodes = subNodes.FindAll(p => p.NodeType == MMNodeType.PictureSimple ||
                                                                        p.ContentImage.Length != 0 ||
                                                                        !String.IsNullOrEmpty(p.imgUrl) ||
                                                                        !String.IsNullOrEmpty(p.ImageUrl));

                        if (imgnodes.Count > MaximgNodecount)
                        {
                            MaximgNodecount = imgnodes.Count;
                        }
                        AllImgNodecount += imgnodes.Count;
                        foreach (int count in imgNodeCount)
                        {
                            if (imgnodes.Count > count)
                            {
                                string key = count.ToString() + "imgNodes";
                                if (mapInfoDate.ContainsKey(key))
                                {
                                    mapInfoDate.Remove(key);
                                }
                                mapInfoDate.Add(key, imgnodes.Count);
                            }
                        }
                    }                   
                }
            });
        }

        /// <summary>
        /// Picks the sort from ConfigHelper: CreateTime and ModifyTime choose their reorderers, and
        /// any other value sorts by name.
        /// </summary>
        private MapModel ReorderWorkspaceList(MapModel mapModel) {
            FileSortType type = ConfigHelper.GetFileSortType();
            //根据设置中的排序方法进行重新排序
            MapModel currentMap = mapModel;
            if (type == FileSortType.CreateTime) {
                currentMap = ReorderMapsByCreateTime(mapModel);
            } else if (type == FileSortType.ModifyTime) {
                currentMap = ReorderMapsByModifyTime(mapModel);
            } else {
                currentMap = ReorderMapsByName(mapModel);
            }
            return currentMap;
        }

        /// <summary>
        /// Sorts only the direct children, most recently modified first, breaking ties by newer
        /// CreateTime and then Name ascending; ChildFileModels is replaced with a new collection,
        /// so anything holding the old one keeps the old order. An empty list is left as it is, and
        /// the same mapModel is returned either way.
        /// </summary>
        public static MapModel ReorderMapsByModifyTime(MapModel mapModel) {
            ObservableCollection<MapModel> reOrderedMapList = mapModel.ChildFileModels;
            if (reOrderedMapList.Any()) {
                IOrderedEnumerable<MapModel> newMapLis = reOrderedMapList.OrderByDescending(i => i.ModifyTime).ThenByDescending(i => i.CreateTime).ThenBy(i => i.Name);
                ObservableCollection<MapModel> tempMapList = new ObservableCollection<MapModel>();
                tempMapList.AddRange(newMapLis);
                mapModel.ChildFileModels = tempMapList;
            }
            return mapModel;
        }

        /// <summary>
        /// Same as the modify-time sort, but keyed on CreateTime descending, then ModifyTime
        /// descending, then Name.
        /// </summary>
        public static MapModel ReorderMapsByCreateTime(MapModel mapModel)
        {
            ObservableCollection<MapModel> reOrderedMapList = mapModel.ChildFileModels;
            if (reOrderedMapList.Any())
            {
                IOrderedEnumerable<MapModel> newMapLis = reOrderedMapList.OrderByDescending(i => i.CreateTime).ThenByDescending(i => i.ModifyTime).ThenBy(i => i.Name);
                ObservableCollection<MapModel> tempMapList = new ObservableCollection<MapModel>();
                tempMapList.AddRange(newMapLis);
                mapModel.ChildFileModels = tempMapList;
            }
            return mapModel;
        }

        /// <summary>
        /// Name ascending with the default string comparer, then most recently modified, then
        /// earliest created.
        /// </summary>
        public static MapModel ReorderMapsByName(MapModel mapModel)
        {
            ObservableCollection<MapModel> reOrderedMapList = mapModel.ChildFileModels;
            if (reOrderedMapList.Any())
            {
                IOrderedEnumerable<MapModel> newMapLis = reOrderedMapList.OrderBy(i => i.Name).ThenByDescending(i => i.ModifyTime).ThenBy(i => i.CreateTime);
                ObservableCollection<MapModel> tempMapList = new ObservableCollection<MapModel>();
                tempMapList.AddRange(newMapLis);
                mapModel.ChildFileModels = tempMapList;
            }
            return mapModel;
        }

        public delegate void CompleteCallBack(bool success);
        private static bool DebugLog = false;
        /// <summary>
        /// Static lock shared by the append in UpdateDataSource and the flushes in
        /// DataTransactionChangeAction and EndTransaction.
        /// </summary>
        private static object locker = new object();





        /// <summary>
        /// Runs action as one nesting level: the counter goes up before it and down after, and only
        /// when it reaches zero with changes queued is the list copied, cleared and passed to
        /// UserEdit2Backup, whose result reaches taskResult. Example: an outer call runs an inner
        /// one; the inner call drops the count from 2 to 1 and reports true without flushing, then
        /// the outer call drops it to 0 and flushes both calls' changes. closeLastTransaction first
        /// resets the count to 0, dropping any open nesting.
        /// </summary>
        public static void DataTransactionChangeAction(Action action, CompleteCallBack taskResult = null, bool closeLastTransaction = false) {
            var manager = GetInstance();
            var dataInstance = manager.GetDataInstanceCount();
            if (closeLastTransaction) { 
                dataInstance.DataChangeCount = 0;
            }
            dataInstance.DataChangeCount += 1;
            try
            {
                action();
            }
            catch (Exception) {
                // On an exception the level is released and false is reported, but changes the
                // action already queued stay in the list until a later flush.
                dataInstance.DataChangeCount -= 1;
                taskResult?.Invoke(false);
                return;
            }
            dataInstance.DataChangeCount -= 1;
            if (dataInstance.DataChangeCount <= 0 && manager.currentChangedDataInfos != null && manager.currentChangedDataInfos.Any()) {
                lock (locker)
                {
                    List<DataInfo> copyList = new List<DataInfo>();
                    copyList.AddRange(manager.currentChangedDataInfos);
                    // A copy is passed because the shared list is cleared on the next line while
                    // UserEdit2Backup may still be working on it through its callbacks.
                    manager.UserEdit2Backup(copyList, taskResult);
                    manager.currentChangedDataInfos.Clear();
                }
                // A counter pushed below zero, for example by an outer call ending after an inner
                // one reset it with closeLastTransaction, is brought back to zero here.
                dataInstance.DataChangeCount = 0;
            }
            else {
                // Still nested or nothing queued: true is reported now, even though queued changes
                // are not yet saved.
                if (taskResult != null)
                {
                    taskResult(true);
                }
            }
        } 

        public static void BeginTransaction()
        {
            var dataInstanceManager = DataInstanceManager.GetInstance();
            dataInstanceManager.TransectionBegin = true;
        }


        /// <summary>
        /// Flushes any queued changes whatever DataChangeCount holds, so this can flush during an
        /// open DataTransactionChangeAction; with nothing queued it reports true at once.
        /// </summary>
        public static void EndTransaction(CompleteCallBack taskResult)
        {
            var manager = DataInstanceManager.GetInstance();
            manager.TransectionBegin = false;
            if (!manager.TransectionBegin && manager.currentChangedDataInfos != null && manager.currentChangedDataInfos.Any())
            {
                lock (locker)
                {
                    List<DataInfo> copyList = new List<DataInfo>();
                    copyList.AddRange(manager.currentChangedDataInfos);
                    manager.UserEdit2Backup(copyList, taskResult);
                    manager.currentChangedDataInfos.Clear();
                }
            }
            else {
                if (taskResult != null)
                {
                    taskResult(true);
                }
            }
        }

        /// <summary>
        /// Every add and delete overload ends here; the list is recreated if null before the lock
        /// is taken, and the append happens inside the lock.
        /// </summary>
        public void UpdateDataSource(DataInfo dataInfo)
        {
            if (currentChangedDataInfos == null) {
                currentChangedDataInfos = new List<DataInfo>();
            }
            lock (locker)
            {
                currentChangedDataInfos.Add(dataInfo);
            }
        }

        public void UpdateDataSource(NodeModel nodeModel)
        {
            List<NodeModel> models = new List<NodeModel>();
            models.Add(nodeModel);
            UpdateDataSource(models);
        }

        /// <summary>
        /// A null or empty list queues nothing; otherwise all the nodes go into a single
        /// InsertOrReplace batch.
        /// </summary>
        public void UpdateDataSource(List<NodeModel> nodeModels)
        {
            if (nodeModels != null && nodeModels.Any())
            {
                DataInfo dataInfo = new DataInfo();
                dataInfo.DataType = DataInfoType.InsertOrReplace;
                dataInfo.NodeModels.AddRange(nodeModels);
                UpdateDataSource(dataInfo);
            }
        }

        public void UpdateDataSource(MapModel mapModel)
        {
            List<MapModel> mapModels = new List<MapModel>();
            mapModels.Add(mapModel);
            UpdateDataSource(mapModels);

        }

        public void UpdateDataSource(List<MapModel> mapModels)
        {
            if (mapModels != null && mapModels.Any())
            {
                DataInfo dataInfo = new DataInfo();
                dataInfo.DataType = DataInfoType.InsertOrReplace;
                dataInfo.MapModels.AddRange(mapModels);
                UpdateDataSource(dataInfo);
            }
        }

        public void DeleteDataSource(NodeModel nodeModel)
        {
            List<NodeModel> models = new List<NodeModel>();
            models.Add(nodeModel);
            DeleteDataSource(models);
          
        }

        /// <summary>
        /// Deletes share the queue with inserts and are tagged Delete, so the flushed list keeps
        /// inserts and deletes in the order they were made.
        /// </summary>
        public void DeleteDataSource(List<NodeModel> nodeModels)
        {
            if (nodeModels != null && nodeModels.Any())
            {
                DataInfo dataInfo = new DataInfo();
                dataInfo.DataType = DataInfoType.Delete;
                dataInfo.NodeModels.AddRange(nodeModels);
                UpdateDataSource(dataInfo);
            }
        }

        public void DeleteDataSource(MapModel mapModel)
        {
            List<MapModel> mapModels = new List<MapModel>();
            mapModels.Add(mapModel);
            DeleteDataSource(mapModels);
        }

        /// <summary>
        /// A null or empty ID is ignored; the batch carries only the ID, with both model lists left
        /// empty.
        /// </summary>
        public void DeleteMapBySpaceID(string spaceID) {
            if (!string.IsNullOrEmpty(spaceID))
            {
                DataInfo dataInfo = new DataInfo();
                dataInfo.DataType = DataInfoType.Delete;
                dataInfo.DeleteMapBySpaceIDs.Add(spaceID);
                UpdateDataSource(dataInfo);
            }
        }
       
        public void DeleteNodeByMapID(string mapID)
        {
            if (!string.IsNullOrEmpty(mapID))
            {
                DataInfo dataInfo = new DataInfo();
                dataInfo.DataType = DataInfoType.Delete;
                dataInfo.DeleteNodeByMapIDs.Add(mapID);
                UpdateDataSource(dataInfo);
            }
        }

        public void DeleteDataSource(List<MapModel> mapModels)
        {
            if (mapModels != null && mapModels.Any())
            {
                DataInfo dataInfo = new DataInfo();
                dataInfo.DataType = DataInfoType.Delete;
                dataInfo.MapModels.AddRange(mapModels);
                UpdateDataSource(dataInfo);
            }
        }

        /// <summary>
        /// On the main thread the LocalChange call is wrapped in ORMDataManager.RunTask, whose own
        /// result is ignored; off the main thread LocalChange is called directly. Either way
        /// commitCallBack, if given, receives LocalChange's finished flag.
        /// </summary>
        public void UserEdit2Backup(List<DataInfo> dataInfos, CompleteCallBack commitCallBack = null) {
            if (Utils.IsMainThread())
            {
                ORMDataManager.GetInstance().RunTask((bool success) => { }, () =>
                {
                    ORMDataManager.GetInstance().LocalChange(dataInfos, (bool finished) =>
                    {
                        if (commitCallBack != null)
                        {
                            commitCallBack(finished);
                        }
                    });
                });
            }
            else
            {
                ORMDataManager.GetInstance().LocalChange(dataInfos, (bool finished) =>
                {
                    if (commitCallBack != null)
                    {
                        commitCallBack(finished);
                    }
                });
            }
        }

        /// <summary>
        /// Sends the batches to CloudChange instead of LocalChange and passes its finished flag to
        /// commitCallBack when one is given.
        /// </summary>
        public void SyncData2Backup(List<DataInfo> dataInfos, CompleteCallBack commitCallBack = null) {
            ORMDataManager.GetInstance().CloudChange(dataInfos, (bool finished) =>
              {
                  if (commitCallBack != null)
                  {
                      commitCallBack(finished);
                  }
              });
        }
    }
}
