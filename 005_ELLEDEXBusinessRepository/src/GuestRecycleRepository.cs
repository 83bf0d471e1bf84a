/*
 * Stores and reads recycle-bin entries in the guest database. Every method creates its own
 * GuestRecycleTableDAL and converts between RecycleRecord and RecycleTable rows. Reads log any
 * exception and return null or an empty list, so callers get a missing result instead of an error.
 * Saves report success through an optional callback. RecycleData copies a map model into the bin
 * by saving a recycle record, then the map data, then its image.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Extension;
using MM.Constant.Enums;
using MM.DAL;
using MM.DAL.Entity;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELLEDEX.Business.Repository
{
    public class GuestRecycleRepository  : BaseRepository<RecycleRecord>, IDisposable
    {
        /// <summary>
        /// The database argument reaches the base constructor, but _databaseType is then set to
        /// Guest whatever was passed.
        /// </summary>
        public GuestRecycleRepository(DatabaseType database = DatabaseType.Guest) : base(database)
        {
            _databaseType = DatabaseType.Guest;
        }

        public override RecycleRecord GetModel(string identifier)
        {
            try
            {
                RecycleTableDAL recycleTableDAL = new GuestRecycleTableDAL();
                RecycleTable recycleTable = recycleTableDAL.GetModel(identifier);
                // On any DAL or conversion exception this logs and returns null, so callers must
                // check for null.
                return recycleTable.ToRecycleRecord();
            }
            catch (Exception ex)
            {
                Logger.LogException("Recycle get model by id error！", ex);
                return null;
            }
        }

        public override void RollBack()
        {
            RecycleTableDAL recycleTableDAL = new GuestRecycleTableDAL();
            recycleTableDAL.RollBack();
        }

        /// <summary>
        /// There is no try block here, so a failure in conversion or Save reaches the caller and
        /// the callback is never invoked, unlike the single-record overload.
        /// </summary>
        public override void SaveToDatabase(List<RecycleRecord> list, CallBack callBack = null)
        {
            List<RecycleTable> tables = list.ToRecycleTableList();
            RecycleTableDAL recycleTableDAL = new GuestRecycleTableDAL();
            bool result = recycleTableDAL.Save(tables);
            callBack?.Invoke(result);
        }
        /// <summary>
        /// Saves nothing; the callback, if given, always receives false.
        /// </summary>
        public override void SaveToDatabase(List<RecycleRecord> list, string uploadTime, CallBack callBack = null)
        {
            callBack?.Invoke(false);
        }

        public override List<RecycleRecord> GetListByIdList(List<string> idlist)
        {
            try
            {
                RecycleTableDAL recycleTableDAL = new GuestRecycleTableDAL();
                List<RecycleTable> tables = recycleTableDAL.GetListByIdList(idlist);
                return tables.ToRecycleRecordList();
            }
            catch (Exception ex)
            {
                Logger.LogException("get recycleRecord by ids error！", ex);
                return new List<RecycleRecord>();
            }
        }

        public override void DeleteByRecursion(RecycleRecord obj)
        {
            try
            {
                RecycleTableDAL recycleTableDAL = new GuestRecycleTableDAL();
                // Only the row with this identifier is deleted; any exception is logged and
                // swallowed.
                recycleTableDAL.Delete(obj.identifier);
            }
            catch (Exception ex)
            {
                Logger.LogException("Recursion Delete Recycle Record error！", ex);
                return;
            }
        }

        public override List<RecycleRecord> GetAll()
        {
            try
            {
                RecycleTableDAL recycleTableDAL = new GuestRecycleTableDAL();
                List<RecycleTable> tables = recycleTableDAL.GetAll().ToList();
                return tables.ToRecycleRecordList();
            }
            catch (Exception ex)
            {
                Logger.LogException("Read all recycle record error！", ex);
                return new List<RecycleRecord>();
            }
        }

        public override void SaveToDatabase(RecycleRecord obj, CallBack callBack = null)
        {
            // Stays false if conversion or Save throws, so the callback still runs and reports
            // failure.
            bool result = false;
            try
            {
                RecycleTableDAL recycleTableDAL = new GuestRecycleTableDAL();
                RecycleTable table = obj.ToRecycleTable();
                result = recycleTableDAL.Save(table);  
            }
            catch (Exception ex)
            {
                Logger.LogException("Save recycle record to db error！", ex);
            }
            callBack?.Invoke(result);
        }
        public void RecycleData(Model.Map.MapModel mapModel)
        {
            var repository = new GuestMapRepository(DatabaseType.Guest);
            var saveMap = repository.CopyMapModel(mapModel , false);
            // The copy takes its ParentId from the source model.
            saveMap.ParentId = mapModel.ParentId;
            RecycleRecord record = new RecycleRecord(saveMap);
            // No callback is passed, so a failed record save goes unreported and the map data and
            // image are still saved.
            this.SaveToDatabase(record);
            repository.SaveData(saveMap);
            saveMap.SaveImage();

        }

        /// <summary>
        /// Only suppresses finalization; nothing is released.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
