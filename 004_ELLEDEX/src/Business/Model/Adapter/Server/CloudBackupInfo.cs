/*
 * Defines the server's replies about cloud backups. There is a list of backups, each with a line
 * id and creation date. There are also project-level file lists and file-level node lists. Both
 * list-bearing classes start with empty lists.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using System.Collections.Generic;

namespace ELLEDEX.Business.Model.Adapter.Server
{ 
    public class CloudBackupInfo
    {
        public string state { get; set; }
        public List<CloudBackup> userDataBackups { get; set; }
    }
    public class CloudBackup
    {
        public string lineId { get; set; }
        public string createDate { get; set; }
        /// <summary>
        /// Builds its text on each read; a null createDate gives just the label, because
        /// concatenating null adds nothing.
        /// </summary>
        public string BackupTitle
        {
            get
            {
                return "备份日期：" + createDate;
            }
        }
    }

    public class CloudBackupProjectInfo
    {
        public string state { get; set; }
        //文件节点（含文件信息）
        public List<ServerMapModel> tfiles { set; get; }

        public CloudBackupProjectInfo()
        {
            tfiles = new List<ServerMapModel>();
        }
    }
    public class CloudBackupFileInfo
    {
        public string state { get; set; }
        //文件所有的节点
        public List<ServerNodeModel> tnodes { set; get; }

        public CloudBackupFileInfo()
        {
            tnodes = new List<ServerNodeModel>();
        }
    }
}
