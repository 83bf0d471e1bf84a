using MM.Constant.Enums;
using System.Collections.Generic;

namespace ELLEDEX.Business.Repository
{
    public abstract class BaseRepository<T> where T : class, new()
    {
        protected DatabaseType _databaseType;
        /// <summary>
        /// RollBack
        /// </summary>
        public abstract void RollBack();
        
        #region Save Data
        public delegate void CallBack(bool finished);

        /// <summary>
        /// Save data to database
        /// </summary>
        /// <param name="obj">data model</param>
        /// <param name="callBack"></param>
        public abstract void SaveToDatabase(T obj, CallBack callBack = null);

        /// <summary>
        ///  Save data to database
        /// </summary>
        /// <param name="list">a list data models</param>
        /// <param name="callBack"></param>
        public abstract void SaveToDatabase(List<T> list, CallBack callBack = null);

        /// <summary>
        /// BatchInsert
        /// </summary>
        /// <param name="list"></param>
        /// <param name="uploadTime"></param>
        /// <param name="callBack"></param>
        public abstract void SaveToDatabase(List<T> list, string uploadTime, CallBack callBack = null);

        #endregion

        /// <summary>
        /// Get all stored data model   
        /// </summary>
        /// <returns></returns>
        public abstract List<T> GetAll();


        /// <summary>
        /// Delete a data model  .
        /// </summary>
        /// <param name="obj"></param>
        public abstract void DeleteByRecursion(T obj);

        /// <summary>
        /// Get a data model by identifier
        /// </summary>
        /// <param name="identifier"></param>
        /// <returns></returns>
        public abstract T GetModel(string identifier);

        /// <summary>
        ///  Get data models by a list of  identifier 
        /// </summary>
        /// <param name="idlist"></param>
        /// <returns></returns>
        public abstract List<T> GetListByIdList(List<string> idlist);


        /// <summary>
        ///  Construct a repository for the given database
        /// </summary>
        /// <param name="database">
        /// <para> local </para>
        /// <para> cloud </para>
        /// </param>
        protected BaseRepository(DatabaseType database=DatabaseType.Local)
        {
            _databaseType = database;
        }


        /// <summary>
        /// destructor
        /// </summary>
        ~BaseRepository(){;}

    }
}
