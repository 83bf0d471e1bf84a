using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mono.Data.Sqlite;
using MM.Constant.Enums;

namespace MM.DAL
{
    /// <summary>
    /// 一张表的读写：列与实体 T 的同名属性对应，主键为 identifier，值都以参数传入
    /// </summary>
    public class TableDal<T> where T : class, new()
    {
        private static readonly Dictionary<string, PropertyInfo> columns = typeof(T).GetProperties().ToDictionary(c => c.Name);
        private static readonly string table = typeof(T).Name;
        private static readonly string insertSql = string.Format("INSERT OR REPLACE INTO {0} ({1}) VALUES ({2})", table,
            string.Join(",", columns.Keys), string.Join(",", columns.Keys.Select(name => "@" + name)));
        protected readonly string path;

        protected TableDal(DatabaseType databaseType, bool guest, string fileName = null)
        {
            path = SqliteDatabase.GetPath(fileName ?? SqliteDatabase.GetFileName(databaseType), guest || databaseType == DatabaseType.Guest || databaseType == DatabaseType.LocalFileSqlite);
        }

        public T GetModel(string identifier)
        {
            return Query("identifier = @p0", identifier).FirstOrDefault();
        }

        public List<T> GetAll()
        {
            return Query(null);
        }

        public List<T> GetListByIdList(List<string> idlist)
        {
            var result = new List<T>();
            for (int start = 0; idlist != null && start < idlist.Count; start += 500)
            {
                var ids = idlist.Skip(start).Take(500).Cast<object>().ToArray();
                result.AddRange(Query("identifier IN (" + string.Join(",", ids.Select((id, i) => "@p" + i)) + ")", ids));
            }
            return result;
        }

        public List<T> GetListByParentId(string parentId)
        {
            return Query("parentId = @p0", parentId);
        }

        public bool Save(T row)
        {
            return Run(command =>
            {
                foreach (var column in columns.Values)
                {
                    object value = column.GetValue(row);
                    command.Parameters.AddWithValue("@" + column.Name, value is bool ? (object)((bool)value ? 1 : 0) : value);
                }
                return command.ExecuteNonQuery() > 0;
            }, insertSql);
        }

        public bool Save(List<T> rows)
        {
            return TransactionManager.ExecuteTransaction(() => rows.ForEach(row => Save(row)));
        }

        public bool Delete(string identifier)
        {
            return Execute("DELETE FROM " + table + " WHERE identifier = @p0", identifier) > 0;
        }

        public void RollBack()
        {
            TransactionManager.RollBack(path);
        }

        protected int Execute(string sql, params object[] values)
        {
            return Run(command => command.ExecuteNonQuery(), sql, values);
        }

        protected List<T> Query(string where, params object[] values)
        {
            string sql = "SELECT * FROM " + table + (where == null ? "" : " WHERE " + where);
            return Run(command =>
            {
                var rows = new List<T>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new T();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            PropertyInfo column;
                            if (columns.TryGetValue(reader.GetName(i), out column) && !reader.IsDBNull(i))
                            {
                                column.SetValue(row, Convert.ChangeType(reader.GetValue(i), column.PropertyType));
                            }
                        }
                        rows.Add(row);
                    }
                }
                return rows;
            }, sql, values);
        }

        private TResult Run<TResult>(Func<SqliteCommand, TResult> work, string sql, params object[] values)
        {
            var transaction = TransactionManager.Current(path);
            var connection = transaction == null ? SqliteDatabase.Open(path) : transaction.Connection;
            try
            {
                using (var command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    command.CommandText = sql;
                    for (int i = 0; i < values.Length; i++)
                    {
                        command.Parameters.AddWithValue("@p" + i, values[i]);
                    }
                    return work(command);
                }
            }
            finally
            {
                if (transaction == null)
                {
                    connection.Dispose();
                }
            }
        }
    }
}
