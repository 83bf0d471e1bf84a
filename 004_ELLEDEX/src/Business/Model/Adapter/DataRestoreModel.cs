/*
 * Restores a user's data set received from the server into the local SQLite store without blocking
 * the caller. Restore first converts the server file and node lists into local map and node
 * models. It then loads whatever local data exists and, if there is any, copies it into the
 * recycle database inside a transaction. Only after that are the restored maps and nodes saved
 * together in one change transaction. The outcome is reported through the RestoreComplete
 * callback.
 */
using ELLEDEX.Business.Model.Extension;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using MM.Constant.Enums;
using MM.DAL;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ELLEDEX.Business.Model.Adapter
{
    public class DataRestoreModel
    {
        /// <summary>
        /// Receives the success flag of the save transaction, or false when any earlier step
        /// throws.
        /// </summary>
        public delegate void RestoreComplete(bool success);

        public String state { set; get; }
        public string token { get; set; }
        public String userId { get; set; }
        public String email { get; set; }

        //文件节点（含文件信息）
        public List<ServerMapModel> tfiles { set; get; }
        //文件所有节点
        public List<ServerNodeModel> tnodes { set; get; }

        public DataRestoreModel()
        {
            this.tfiles = new List<ServerMapModel>();
            this.tnodes = new List<ServerNodeModel>();
        }

        /// <summary>
        /// Returns at once; the callback runs later on a thread-pool thread and may be null. The
        /// order matters: the existing local data is recycled before the restored data is written.
        /// </summary>
        public void Restore(RestoreComplete callback)
        {
            Task.Run(() =>
            {
                try
                {
                    List<MapModel>  mapModels = this.tfiles.ToModelList();
                    List<NodeModel> nodeModels = this.tnodes.ToModelList();

                    NodeRepository nodeRepository = new NodeRepository(DatabaseType.SQLite);
                    MapRepository mapRepository = new MapRepository(DatabaseType.SQLite);

                    //加载所有数据放到回收列表
                    MapModel rootMap = mapRepository.LoadAllData(false);
                    // When LoadAllData finds nothing, the recycle step is skipped and the restore
                    // still goes on to the save.
                    if (rootMap != null)
                    {
                        RecycleRepository recycleRepository = new RecycleRepository(DatabaseType.Recycle);
                        TransactionManager.ExecuteTransaction(() =>
                        {
                            recycleRepository.RecycleData(rootMap);
                        });
                    }
                    //存储恢复数据到本地
                    DataInstanceManager.DataTransactionChangeAction(() =>
                    {
                        mapRepository.SaveToDatabase(mapModels);
                        nodeRepository.SaveToDatabase(nodeModels);
                    }, (success) =>
                    {
                        // Forwards the success flag that DataTransactionChangeAction hands to its
                        // completion delegate.
                        callback?.Invoke(success);
                    }, true);
                }
                catch (Exception ex)
                {
                    // Any exception from conversion, loading or recycling is logged and ends the
                    // restore with callback(false); in that case the save step is never reached.
                    Logger.LogException("恢复用户数据时出错！", ex);
                    callback?.Invoke(false);
                }
            });
        }
    }
}
