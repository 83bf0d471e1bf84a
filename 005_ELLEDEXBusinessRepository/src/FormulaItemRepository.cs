/*
 * Reads, saves and deletes formula symbols belonging to a group, creating a new
 * FormulaItemTableDAL in each call. Reads return raw FormulaItemTable entities, while saves take
 * FormulaItemModel and convert it through extension methods. Failures in these are logged and
 * mapped to an empty list or false. DeleteByGroupFile has no handler, so its exceptions reach the
 * caller, such as FormulaGroupRepository.Delete, which logs them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Infrastructure.Log;
using MM.DAL.Entity;
using MM.DAL;
using ELLEDEX.Business.Model.Formula;
using MM.Constant;
using ELLEDEX.Business.Model.Extension;

namespace ELLEDEX.Business.Repository
{
    public class FormulaItemRepository : IDisposable
    {

        /// <summary>
        /// 获取指定公式符号分组id下公式符号列表
        /// </summary>
        public List<FormulaItemTable> GetAllByGroupId(string groupId)
        {
            try
            {
                // Rows are returned as table entities without conversion to models; on error the
                // catch below returns an empty list.
                return new FormulaItemTableDAL().GetAllOrderByIndex(groupId, true).ToList();
            }
            catch (Exception ex)
            {
                Logger.LogException("获取指定公式符号分组id下公式符号列表时出错！", ex);
                return new List<FormulaItemTable>();
            }
        }


        public bool DeleteByGroupFile(string groupId)
        {
            // Passes the DAL's bool straight back; with no try block, an exception propagates to
            // the caller.
            return new FormulaItemTableDAL().DeleteByGroup(groupId);
        }

        /// <summary>
        /// 单个保存公式符号至数据库
        /// </summary>
        public bool SaveToDatabase(FormulaItemModel obj)
        {
            try
            {
                var dal = new FormulaItemTableDAL();
                var data = obj.ToFormulaItemTable();
                return dal.Save(data);
            }
            catch (Exception ex)
            {
                Logger.LogException("保存单个公式符号至数据库时出错！", ex);
                return false;
            }
        }

        /// <summary>
        /// 批量保存公式符号至数据库
        /// </summary>
        public bool SaveToDatabase(List<FormulaItemModel> list)
        {
            try
            {
                var dal = new FormulaItemTableDAL();
                var tables = list.ToFormulaItemTableList();
                // The whole list is converted before Save, so a conversion exception stores
                // nothing and yields false.
                return dal.Save(tables);
            }
            catch (Exception ex)
            {
                Logger.LogException("批量保存公式符号至数据库时出错！", ex);
                return false;
            }
        }

        /// <summary>
        /// Nothing to release: each method creates its own DAL instance.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
