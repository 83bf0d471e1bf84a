using System.Collections.Generic;
using System.Linq;
using MM.Constant.Enums;
using MM.DAL.Entity;

namespace MM.DAL
{
    /// <summary>
    /// 文件（导图、文件夹）表
    /// </summary>
    public class FileTableDal : TableDal<FileTable>
    {
        public FileTableDal(DatabaseType databaseType = DatabaseType.Local) : base(databaseType, false) { }
    }

    /// <summary>
    /// 游客的文件表：库文件同样由 DatabaseType 决定（Guest 为游客库）
    /// </summary>
    public class GuestFileTableDAL : FileTableDal
    {
        public GuestFileTableDAL(DatabaseType databaseType = DatabaseType.Guest) : base(databaseType) { }
    }

    /// <summary>
    /// 节点表
    /// </summary>
    public class NodeTableDal : TableDal<NodeTable>
    {
        public NodeTableDal(DatabaseType databaseType = DatabaseType.Local) : base(databaseType, false) { }

        /// <summary>
        /// 删除一个导图的所有节点
        /// </summary>
        public bool DeleteByFile(string mapId)
        {
            return Execute("DELETE FROM NodeTable WHERE mapId = @p0", mapId) > 0;
        }

        /// <summary>
        /// 从数据库找回节点及其所有子孙节点
        /// </summary>
        public void FindLostNodeTable(string identifier, ref List<NodeTable> nodeTables)
        {
            var node = GetModel(identifier);
            if (node == null || nodeTables.Any(n => n.identifier == identifier))
            {
                return;
            }
            nodeTables.Add(node);
            foreach (var childId in (node.childIds ?? "").Split(',').Where(id => id.Length > 0))
            {
                FindLostNodeTable(childId, ref nodeTables);
            }
        }

        /// <summary>
        /// 去掉重复的节点和重复的子节点关系
        /// </summary>
        public void RemoveDupRelationship(string identifier, ref List<NodeTable> nodeTables)
        {
            nodeTables = nodeTables.GroupBy(n => n.identifier).Select(g => g.First()).ToList();
            foreach (var node in nodeTables.Where(n => !string.IsNullOrEmpty(n.childIds)))
            {
                node.childIds = string.Join(",", node.childIds.Split(',').Distinct());
            }
        }
    }

    /// <summary>
    /// 游客的节点表：库文件同样由 DatabaseType 决定（Guest 为游客库）
    /// </summary>
    public class GuestNodeTebleDAL : NodeTableDal
    {
        public GuestNodeTebleDAL(DatabaseType databaseType = DatabaseType.Guest) : base(databaseType) { }
    }

    /// <summary>
    /// 回收站表
    /// </summary>
    public class RecycleTableDAL : TableDal<RecycleTable>
    {
        public RecycleTableDAL() : base(DatabaseType.Recycle, false) { }

        protected RecycleTableDAL(bool guest) : base(DatabaseType.Recycle, guest) { }
    }

    /// <summary>
    /// 游客的回收站表
    /// </summary>
    public class GuestRecycleTableDAL : RecycleTableDAL
    {
        public GuestRecycleTableDAL() : base(true) { }
    }

    /// <summary>
    /// 公式符号分组表
    /// </summary>
    public class FormulaGroupTableDAL : TableDal<FormulaGroupTable>
    {
        public FormulaGroupTableDAL() : base(DatabaseType.Local, false, "formuladata.sqlite") { }

        public List<FormulaGroupTable> GetAllOrderByIndex(bool ascending)
        {
            var all = GetAll();
            return ascending ? all.OrderBy(g => g.groupindex).ToList() : all.OrderByDescending(g => g.groupindex).ToList();
        }
    }

    /// <summary>
    /// 公式符号表
    /// </summary>
    public class FormulaItemTableDAL : TableDal<FormulaItemTable>
    {
        public FormulaItemTableDAL() : base(DatabaseType.Local, false, "formuladata.sqlite") { }

        public List<FormulaItemTable> GetAllOrderByIndex(string groupId, bool ascending)
        {
            var items = Query("groupIdentifier = @p0", groupId);
            return ascending ? items.OrderBy(i => i.itemindex).ToList() : items.OrderByDescending(i => i.itemindex).ToList();
        }

        public bool DeleteByGroup(string groupId)
        {
            return Execute("DELETE FROM FormulaItemTable WHERE groupIdentifier = @p0", groupId) >= 0;
        }
    }
}
