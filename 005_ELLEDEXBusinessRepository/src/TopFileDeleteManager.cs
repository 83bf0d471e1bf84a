/*
 * Keeps a per-user list of TopFileDeleteRecord entries in memory and mirrors it to a JSON text
 * file in the user's folder under the application root. One lazily created instance is shared.
 * GetInstance and each add or remove call LoadRecordsData first, which reloads from the file only
 * when the current user's email differs from the cached UserEmail. SaveRecords and ClearRecords
 * write through the WPF dispatcher and do nothing when no application is running. An empty or
 * "guest" account gets no file path, so nothing is read or written for it.
 */
using System;
using System.Collections.Generic;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Map;
using MM.Constant;
using ELLEDEX.Infrastructure;
using Newtonsoft.Json;

namespace ELLEDEX.Business.Repository
{
    /// <summary>
    /// 放置关闭软件时，没有上传的取消关联的文件
    /// </summary>
    public class TopFileDeleteManager
    {
        static TopFileDeleteManager _instance;
        /// <summary>
        /// The list object is replaced, not cleared, on a user change and in ClearRecords, so a
        /// reference taken earlier stops reflecting later changes.
        /// </summary>
        public List<TopFileDeleteRecord> DeleteRecords;
        /// <summary>
        /// This holds the email whose records are currently loaded and is compared with
        /// User.Instance.Email on every load.
        /// </summary>
        public string UserEmail;
        private TopFileDeleteManager()
        {
            DeleteRecords = new List<TopFileDeleteRecord>();
        }
        void LoadRecordsData()
        {
            // 登录用户改变
            if (string.IsNullOrEmpty(UserEmail) || !UserEmail.Equals(User.Instance.Email))
            {
                UserEmail = User.Instance.Email;
                // If the new email is empty, UserEmail becomes empty, the previous list stays, and
                // the next call checks again.
                if (!string.IsNullOrEmpty(UserEmail))
                {
                    // 只有对象没有实例化，或者是登录用户发生了改变，才需要重置用户
                    DeleteRecords = new List<TopFileDeleteRecord>();
                    var filePath = GetTopDeleteRecordPath();
                    var text = "";
                    // With no path or no file, the text stays empty and the freshly created list
                    // stays empty.
                    if (!string.IsNullOrEmpty(filePath) && System.IO.File.Exists(filePath))
                    {
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(filePath))
                        {
                            text = sr.ReadToEnd();
                        }
                    }
                    if (!string.IsNullOrEmpty(text))
                    {
                        var tmpList = JsonConvert.DeserializeObject<List<TopFileDeleteRecord>>(text);
                        // A null or empty deserialization result leaves the list empty.
                        if (null != tmpList && tmpList.Count > 0)
                        {
                            DeleteRecords.AddRange(tmpList);
                        }
                    }
                }
            }
        }

        public static TopFileDeleteManager GetInstance()
        {
            if (null == _instance)
            {
                _instance = new TopFileDeleteManager();
            }
            // Every GetInstance call checks for a user change, not just the first.
            _instance.LoadRecordsData();
            return _instance;

        }
        public void AddRecord(MapModel mapModel)
        {
            LoadRecordsData();
            if (null != mapModel)
            {
                TopFileDeleteRecord deleteRecord = new TopFileDeleteRecord(mapModel);
                DeleteRecords.Add(deleteRecord);
                SaveRecords();
            }
        }

        public void RemoveRecord(MapModel mapModel)
        {
            LoadRecordsData();
            if (DeleteRecords.Count > 0)
            {
                // A record matches only when both identifier and uploadTime are equal, and only
                // the first match is removed.
                var record = DeleteRecords.Find(s => s.identifier == mapModel.Identifier && s.uploadTime == mapModel.UploadTime);
                if (null != record)
                {
                    DeleteRecords.Remove(record);
                    SaveRecords();
                }
            }
        }

        public void SaveRecords()
        {
            OnApplicationThread(() =>
            {
                LoadRecordsData();
                // An empty list writes nothing; ClearRecords is the method that empties the file.
                if (DeleteRecords.Count == 0) return;
                var deleteJson = JsonConvert.SerializeObject(DeleteRecords);
                var exportPath = GetTopDeleteRecordPath();
                if (string.IsNullOrEmpty(exportPath)) return;
                System.IO.File.WriteAllText(exportPath, deleteJson);
            });
        }

        public void ClearRecords()
        {
            // 在UI线程中执行
            OnApplicationThread(() =>
            {
                // No LoadRecordsData call happens here. The file is overwritten with an empty
                // string, which a later load reads as no records.
                DeleteRecords = new List<TopFileDeleteRecord>();
                var exportPath = GetTopDeleteRecordPath();
                if (string.IsNullOrEmpty(exportPath)) return;
                System.IO.File.WriteAllText(exportPath, "");
            });
        }

        // Runs on the WPF application's thread; without an application it does nothing
        static void OnApplicationThread(Action action) => WpfCall.IfPresent(() => System.Windows.Application.Current?.Dispatcher.Invoke(action));

        /// <summary>
        /// 获取用户文件夹下删除记录文件路径
        /// </summary>
        /// <param name="userAccount">用户账号</param>
        /// <returns>删除记录文件绝对路径</returns>
        string GetTopDeleteRecordPath(string userAccount = null)
        {
            var resoucePath = string.Empty;
            var fileName = "fileDeleteRecord.txt";
            // The account defaults to UserAccount.Account, while LoadRecordsData detects user
            // changes by User.Instance.Email.
            if (string.IsNullOrEmpty(userAccount))
            {
                userAccount = UserAccount.Account;
            }
            var executablePath = Utils.GetRootFolder();
            userAccount = userAccount?.Trim();
            // After trimming, an empty or "guest" account leaves the path empty, which callers
            // treat as "skip file I/O".
            if (!string.IsNullOrEmpty(userAccount) && userAccount != "guest")
            {
                resoucePath = executablePath + userAccount + "\\" + fileName;
            }

            return resoucePath;
        }
    }
}
