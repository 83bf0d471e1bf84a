/*
 * Reads, saves and deletes formula symbol groups by creating a new FormulaGroupTableDAL in each
 * call and converting between FormulaGroupModel and table entities through extension methods. Each
 * public method except GetListByIdList catches exceptions itself, logs them and returns an empty
 * list, null or false, or nothing for Delete. GetListByIdList has no handler of its own. Deleting
 * a group also removes its items through FormulaItemRepository, after the group row is deleted.
 * The class keeps no state, so calls need no particular order.
 */
using ELLEDEX.Business.Model.Extension;
using ELLEDEX.Business.Model.Formula;
using MM.DAL;
using MM.DAL.Entity;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELLEDEX.Business.Repository
{
    public class FormulaGroupRepository : IDisposable
    {
        /// <summary>
        /// 获取所有的公式符号分组
        /// </summary>
        public List<FormulaGroupModel> GetAll()
        {
            try
            {
                // A failure in the DAL call or in the conversion goes to the catch below, which
                // returns an empty list, so callers cannot tell an error from a table with no
                // groups.
                return new FormulaGroupTableDAL().GetAllOrderByIndex(true).ToList().ToFormulaGroupList();
            }
            catch (Exception ex)
            {
                Logger.LogException("获取所有公式符号分组时出错！", ex);
                return new List<FormulaGroupModel>();
            }
        }


        /// <summary>
        /// 获取指定id公式符号分组
        /// </summary>
        public FormulaGroupModel GetModel(string identifier)
        {
            try
            {
                // Whatever the DAL returns for an unknown identifier is passed to ToFormulaGroup;
                // only an exception becomes the null below.
                return new FormulaGroupTableDAL().GetModel(identifier).ToFormulaGroup();
            }
            catch (Exception ex)
            {
                Logger.LogException("获取指定id公式符号分组时出错！", ex);
                return null;
            }
        }

        /// <summary>
        /// 根据id列表获取FormulaGroup对象列表
        /// </summary>
        public List<FormulaGroupModel> GetListByIdList(List<string> idlist)
        {
            // All groups are loaded once and searched in memory. Result order follows idlist,
            // unknown ids are skipped and repeated ids repeat their group: ids [b, x, b] with
            // groups a and b give [b, b]. A null idlist throws, since nothing here catches it.
            var allFormulaGroupModels = GetAll();
            List<FormulaGroupModel> modelList = new List<FormulaGroupModel>();
            if (idlist.Any())
            {
                idlist.ForEach(id => {
                    var model = allFormulaGroupModels.FirstOrDefault(p => p.Identifier == id);
                    if (model != null) modelList.Add(model);
                });
            }
            return modelList;
        }

        /// <summary>
        /// 单个保存公式符号分组至数据库
        /// </summary>
        public bool SaveToDatabase(FormulaGroupModel obj)
        {
            try
            {
                var dal = new FormulaGroupTableDAL();
                // Conversion runs before Save, so a conversion error stores nothing and returns
                // false.
                var data = obj.ToFormulaGroupTable();
                return dal.Save(data);
            }
            catch (Exception ex)
            {
                Logger.LogException("保存单个公式符号分组至数据库时出错！", ex);
                return false;
            }
        }

        /// <summary>
        /// 批量保存公式符号分组至数据库
        /// </summary>
        public bool SaveToDatabase(List<FormulaGroupModel> list)
        {
            try
            {
                var dal = new FormulaGroupTableDAL();
                // The whole list is converted before Save, so a conversion exception stores
                // nothing and yields false.
                var tables = list.ToFormulaGroupTableList();
                return dal.Save(tables);
            }
            catch (Exception ex)
            {
                Logger.LogException("批量保存公式符号分组至数据库时出错！", ex);
                return false;
            }
        }

        /// <summary>
        /// 删除指定公式符号分组及其下的公式符号
        /// </summary>
        /// <param name="formulaGroupModel">要删除的分组</param>
        public void Delete(FormulaGroupModel formulaGroupModel)
        {
            try
            {
                var dal = new FormulaGroupTableDAL();
                dal.Delete(formulaGroupModel.Identifier);

                // The group row is already deleted at this point; if deleting its items throws,
                // the group stays gone and the error is only logged.
                FormulaItemRepository rep = new FormulaItemRepository();
                rep.DeleteByGroupFile(formulaGroupModel.Identifier);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, and the method returns nothing, so the
                // caller gets no sign of failure.
                Logger.LogException("删除公式分组时出错！", ex);
            }
        }

        /// <summary>
        /// Nothing to release: each method creates and drops its own DAL instance.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
