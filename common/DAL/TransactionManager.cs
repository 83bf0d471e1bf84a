using System;
using System.Collections.Generic;
using ELLEDEX.Infrastructure.Log;
using Mono.Data.Sqlite;

namespace MM.DAL
{
    /// <summary>
    /// 事务：action 中本线程对各数据库文件的写入一起提交，出错则全部回滚
    /// </summary>
    public static class TransactionManager
    {
        [ThreadStatic]
        private static Dictionary<string, SqliteTransaction> transactions;

        [ThreadStatic]
        private static List<SqliteConnection> connections;

        public static bool ExecuteTransaction(Action action)
        {
            if (transactions != null)
            {
                action();
                return true;
            }
            transactions = new Dictionary<string, SqliteTransaction>();
            connections = new List<SqliteConnection>();
            try
            {
                action();
                foreach (var transaction in transactions.Values)
                {
                    transaction.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                foreach (var transaction in transactions.Values)
                {
                    transaction.Rollback();
                }
                Logger.LogException("执行数据库事务失败", ex);
                return false;
            }
            finally
            {
                connections.ForEach(connection => connection.Dispose());
                transactions = null;
            }
        }

        /// <summary>
        /// 当前事务中该数据库文件的事务；不在事务中时为 null
        /// </summary>
        internal static SqliteTransaction Current(string path)
        {
            if (transactions == null)
            {
                return null;
            }
            SqliteTransaction transaction;
            if (!transactions.TryGetValue(path, out transaction))
            {
                var connection = SqliteDatabase.Open(path);
                connections.Add(connection);
                transaction = connection.BeginTransaction();
                transactions[path] = transaction;
            }
            return transaction;
        }

        /// <summary>
        /// 撤销当前事务中该数据库文件已做的写入
        /// </summary>
        internal static void RollBack(string path)
        {
            SqliteTransaction transaction;
            if (transactions != null && transactions.TryGetValue(path, out transaction))
            {
                transaction.Rollback();
                transactions.Remove(path);
            }
        }
    }
}
