/*
 * Looks up nodes reported as lost for an identifier, drops duplicate relationships from the rows,
 * and pushes the remaining ones into the shared data source, reporting the outcome through a
 * callback. The constructor fixes the storage kind that the partial class's other methods branch
 * on.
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

namespace ELLEDEX.Business.Repository;

public partial class NodeRepository : BaseRepository<NodeModel>, IDisposable
{
    private static int count;

    /// <summary>
    /// The base is always built with DatabaseType.File, while _databaseType keeps the caller's
    /// value and is what every branch in this class tests.
    /// </summary>
    public NodeRepository(DatabaseType database) : base(DatabaseType.File)
    {
        _databaseType = database;
    }

    public void Dispose()
    {
    }

    public void FindLostNodeById(string identifier, CallBack callBack)
    {
        NodeTableDal nodeTableDal = new NodeTableDal(_databaseType);
        List<NodeTable> nodeTables = new List<NodeTable>();
        nodeTableDal.FindLostNodeTable(identifier, ref nodeTables);
        nodeTableDal.RemoveDupRelationship(identifier, ref nodeTables);
        // A null or empty list after the duplicate removal skips the update and reports false.
        if (nodeTables?.Count > 0)
        {
            DataInstanceManager.DataTransactionChangeAction(delegate
            {
                List<NodeModel> list = nodeTables.ToModelList();
                DataInstanceManager.GetInstance().UpdateDataSource(list);
            }, delegate (bool finished)
            {
                callBack?.Invoke(finished);
            });
        }
        else
        {
            callBack?.Invoke(false);
        }
    }
}
