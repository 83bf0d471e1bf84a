using System.Collections.Generic;
using System.IO;
using ELLEDEX.Infrastructure;
using Mono.Data.Sqlite;
using MM.Constant.Enums;

namespace MM.DAL
{
    /// <summary>
    /// 本地 SQLite 数据库文件：DatabaseType 决定文件名，游客数据在根目录，登录用户的在根目录下以邮箱命名的目录
    /// </summary>
    public static class SqliteDatabase
    {
        private static readonly HashSet<string> prepared = new HashSet<string>();

        public static string GetFileName(DatabaseType databaseType)
        {
            switch (databaseType)
            {
                case DatabaseType.Recycle:
                case DatabaseType.DataBase: // 回收站里的文件与节点（RecycleRepository）
                    return "recycleData.sqlite";
                case DatabaseType.MMPackageDB:
                    return "tempData.sqlite";
                default:
                    return "userdata.sqlite";
            }
        }

        public static string GetPath(string fileName, bool guest)
        {
            string user = MM.Constant.User.Instance.Email;
            string folder = Utils.GetRootFolder();
            if (!guest && !string.IsNullOrEmpty(user) && user != "guest")
            {
                folder = folder + user + Path.DirectorySeparatorChar;
                Directory.CreateDirectory(folder);
            }
            return folder + fileName;
        }

        /// <summary>
        /// 打开数据库连接，首次打开时按 schema.sql 建表
        /// </summary>
        public static SqliteConnection Open(string path)
        {
            var connection = new SqliteConnection("Data Source=" + path + ";Version=3;Default Timeout=30");
            connection.Open();
            lock (prepared)
            {
                if (prepared.Add(path))
                {
                    using (var reader = new StreamReader(typeof(SqliteDatabase).Assembly.GetManifestResourceStream("MM.DAL.schema.sql")))
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = reader.ReadToEnd();
                        command.ExecuteNonQuery();
                    }
                }
            }
            return connection;
        }
    }
}
