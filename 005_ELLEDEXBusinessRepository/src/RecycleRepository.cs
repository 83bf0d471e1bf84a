/*
 * Stores recycled maps as RecycleRecord entries through RecycleTableDAL, using extension methods
 * to convert between records and table rows. Each data method creates a fresh DAL instance. Each
 * one catches any exception, logs it and turns it into a neutral result: null, an empty list, a
 * false callback or a silently skipped delete. RecycleData first prepares map copies through
 * MapRepository, with a new prefix or a copy and rebuilt hyperlinks. It then writes the recycle
 * record, then the map data, then each map's image, in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Extension;
using ELLEDEX.Business.Model.Map;
using MM.Constant.Enums;
using MM.DAL;
using MM.DAL.Entity;
using ELLEDEX.Infrastructure.Log;

namespace ELLEDEX.Business.Repository
{
    public class RecycleRepository : BaseRepository<RecycleRecord>, IDisposable
    {
        /// <summary>
        /// get model by search key
        /// </summary>
        /// <param name="identifier"></param>
        /// <returns></returns>
        public override RecycleRecord GetModel(string identifier)
        {
            // Any exception from the DAL lookup or from ToRecycleRecord is logged and yields null,
            // so callers must handle a null result.
            try
            {
                return new RecycleTableDAL().GetModel(identifier).ToRecycleRecord();
            }
            catch (Exception e)
            {
                Logger.LogException("Recycle get model by id error！", e);
                return null;
            }
        }
        public override void RollBack()
        {
            new RecycleTableDAL().RollBack();
        }

        /// <summary>
        /// The callback, when given, receives the DAL Save result. If conversion or saving throws,
        /// it receives false before the error is logged, so it is called exactly once either way.
        /// </summary>
        public override void SaveToDatabase(RecycleRecord obj, CallBack callBack = null)
        {
            try
            {
                bool requestSuccess = new RecycleTableDAL().Save(obj.ToRecycleTable());
                if (null != callBack)
                    callBack(requestSuccess);
            }
            catch (Exception e)
            {
                if (null != callBack)
                    callBack(false);
                Logger.LogException("Save to DataBase Error!", e);
            }
        }

        /// <summary>
        /// This overload works like the single-record one, but converts the whole list with
        /// ToRecycleTableList and saves it in one DAL call.
        /// </summary>
        public override void SaveToDatabase(List<RecycleRecord> list, CallBack callBack = null)
        {
            try
            {
                bool requestSuccess = new RecycleTableDAL().Save(list.ToRecycleTableList());
                if (null != callBack)
                    callBack(requestSuccess);
            }
            catch (Exception e)
            {
                if (null != callBack)
                    callBack(false);
                Logger.LogException("Save to DataBase Error!", e);
            }
        }

        /// <summary>
        /// The body matches the two-argument list overload, except that the callback has no default
        /// here.
        /// </summary>
        public override void SaveToDatabase(List<RecycleRecord> list, string uploadTime, CallBack callBack)
        {
            try
            {
                bool requestSuccess = new RecycleTableDAL().Save(list.ToRecycleTableList());
                if (null != callBack)
                    callBack(requestSuccess);
            }
            catch (Exception e)
            {
                if (null != callBack)
                    callBack(false);
                Logger.LogException("Save to DataBase Error!", e);
            }
        }

        /// <summary>
        /// get recycleRecord by id list
        /// </summary>
        /// <param name="idlist"></param>
        public override List<RecycleRecord> GetListByIdList(List<string> idlist)
        {
            try
            {
                // On failure an empty list is returned rather than null.
                return new RecycleTableDAL().GetListByIdList(idlist).ToRecycleRecordList();
            }
            catch (Exception e)
            {
                Logger.LogException("get recycleRecord by ids error！", e);
                return new List<RecycleRecord>();
            }
        }

        public override void DeleteByRecursion(RecycleRecord obj)
        {
            try
            {
                // A null record is ignored, and deletion goes by the record's identifier alone.
                if (null != obj)
                {
                    new RecycleTableDAL().Delete(obj.identifier);
                }
            }
            catch (Exception e)
            {
                Logger.LogException("Recursion Delete Recycle Record error！", e);
            }
        }

        public override List<RecycleRecord> GetAll()
        {
            try
            {
                // The DAL result is materialized with ToList before being converted to
                // RecycleRecord objects.
                return new RecycleTableDAL().GetAll().ToList().ToRecycleRecordList();
            }
            catch (Exception e)
            {
                Logger.LogException("Read all recycle record error！", e);
                return new List<RecycleRecord>();
            }
        }

        /// <summary>
        /// The input map is not null-checked here, unlike in the list overload. The record is saved
        /// without a callback, so a failed save is only logged, and the map data and image are
        /// still written afterwards.
        /// </summary>
        public void RecycleData(MapModel mapModel)
        {
            MapRepository mRepository = new MapRepository(DatabaseType.DataBase);
            // The recycled copy is built with a newly generated prefix, and hyperlinks are rebuilt
            // on that copy, not on the input map.
            MapModel newMapModel = MapRepository.AddPrefixForMapModelRecursion(mapModel, MapRepository.GeneratePrefix());
            mRepository.RebuildHyperlinksInMap(newMapModel);
            RecycleRecord recycleRecord = new RecycleRecord(newMapModel);
            SaveToDatabase(recycleRecord);
            mRepository.SaveData(newMapModel);
            newMapModel.SaveImage();
        }

        public void RecycleData(List<MapModel> mapModels)
        {
            // A null or empty list returns at once, so no record, map data or image is written.
            if (null == mapModels || mapModels.Count <= 0) return;
            MapRepository mRepository = new MapRepository(DatabaseType.DataBase);
            List<MapModel> mapModelList = new List<MapModel>();
            foreach (var mapModel in mapModels)
            {
                MapModel mapModelCopy = mRepository.CopyMapModel(mapModel);
                mRepository.RebuildHyperlinksInMap(mapModelCopy);
                // The copy is given the source ParentId explicitly, so each recycled copy is
                // stored under the same parent as its original.
                mapModelCopy.ParentId = mapModel.ParentId;
                mapModelList.Add(mapModelCopy);
            }
            // All copies go into one RecycleRecord, not one record per map.
            RecycleRecord recycleRecord = new RecycleRecord(mapModelList);
            SaveToDatabase(recycleRecord);
            mRepository.SaveData(mapModelList);
            foreach (var mapModel in mapModelList)
            {
                mapModel.SaveImage();
            }
        }

        /// <summary>
        /// The method is empty; nothing is held that needs releasing.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// The base receives the given argument, but _databaseType is then set to
        /// DatabaseType.DataBase whatever value was passed.
        /// </summary>
        public RecycleRepository(DatabaseType database = DatabaseType.DataBase) : base(database)
        {
            _databaseType = DatabaseType.DataBase;
        }
    }
}
