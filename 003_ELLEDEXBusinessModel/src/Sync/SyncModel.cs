/*
 * Carries data for syncing maps with a cloud account: results of request and upload calls, a
 * record of a deleted map, a tree of SyncMapModel entries linked by parent id and child lists, and
 * the bundle of server and local map and node models to upload. SyncMapModel raises
 * PropertyChanged for its child list, conflict id and placeholder flag. The CloneSyncMapModel
 * extension copies a whole tree by recursing into each child.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using MM.Constant.Enums;
using Newtonsoft.Json;

namespace ELLEDEX.Business.Model.Sync
{
    public class DataRequestResult
    {
        public string State { get; set; }

        public string UserId { get; set; }

        public string UserEmail { get; set; }

        /// <summary>
        /// State starts as an empty string, so callers can compare it without a null check.
        /// </summary>
        public DataRequestResult()
        {
            State = string.Empty;
        }
    }



    public class DataUploadResult
    {
        public string UploadTime { get; set; }

        public string UserEmail { get; set; }

        public string UserId { get; set; }

        public bool Success { get; set; }

        /// <summary>
        /// An upload counts as failed until Success is set, and UploadTime starts empty rather than
        /// null.
        /// </summary>
        public DataUploadResult()
        {
            UploadTime = string.Empty;
            Success = false;
        }
    }

    /// <summary>
    /// When serialized with Newtonsoft.Json, only identifier and uploadTime are written; name,
    /// userId and delType stay local.
    /// </summary>
    public class MapDelRecord
    {
        public string identifier { get; set; }
        [JsonIgnore]
        public string name { get; set; }
        public string uploadTime { get; set; }

        [JsonIgnore]
        public string userId { get; set; }

        [JsonIgnore]
        public DelType delType { get; set; }
    }

    public class RequestResult
    {
        public string token { get; set; }
        public string state { get; set; }
    }
    public class SyncMapModel
    {
        public string Identifier { get; set; }
        public string Name { get; set; }

        public string parentId { get; set; }
        public MapModel MapModel { get; set; }

        public MMMapType FileType { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// The list object is created once and kept. The setter below replaces its contents, so
        /// existing references to ChildFileModels stay valid.
        /// </summary>
        private List<SyncMapModel> childFileModels = new List<SyncMapModel>();
        public List<SyncMapModel> ChildFileModels
        {
            get => this.childFileModels;
            // Copies the items of value into the existing list instead of keeping value itself, so
            // later changes to the caller's list do not reach this model. Assigning null empties
            // the list, and assigning the list itself keeps its items. PropertyChanged is raised on
            // every set, even when nothing changed.
            set
            {
                if (value != this.childFileModels)
                {
                    this.childFileModels.Clear();
                    if (value != null)
                    {
                        this.childFileModels.AddRange(value);
                    }
                }
                OnPropertyChanged("ChildFileModels");
            }
        }

        private string conflictFileId;
        public string ConflictFileId
        {
            get => this.conflictFileId;
            // Raises PropertyChanged only when the id actually changes.
            set
            {
                if (this.conflictFileId != value)
                {
                    this.conflictFileId = value;
                    OnPropertyChanged("ConflictFileId");
                }
            }
        }

        private bool isPlaceHolder;

        public bool IsPlaceHolder
        {
            get => this.isPlaceHolder;
            set
            {
                if (this.isPlaceHolder != value)
                {
                    this.isPlaceHolder = value;
                    OnPropertyChanged("FileExist");
                }
            }
        }

        public SyncMapModel()
        {
        }

        public SyncMapModel(string identifier, string name)
        {
            Identifier = identifier;
            Name = name;
        }
    }
    public static class SyncMapModelClone
    {
        /// <summary>
        /// Builds a new SyncMapModel with the same identifier, name, file type, parent id and
        /// conflict id, and clones each child recursively, so the copy's child tree is independent.
        /// MapModel is copied by reference, so both trees share one map object, and IsPlaceHolder
        /// is left false. Any exception, such as one from a null argument, is logged and rethrown.
        /// </summary>
        public static SyncMapModel CloneSyncMapModel(this SyncMapModel syncMapModel)
        {
            try
            {
                SyncMapModel copyModel = new SyncMapModel();

                copyModel.Identifier = syncMapModel.Identifier;
                copyModel.Name = syncMapModel.Name;
                copyModel.FileType = syncMapModel.FileType;
                copyModel.parentId = syncMapModel.parentId;
                copyModel.MapModel = syncMapModel.MapModel;
                if (syncMapModel.ChildFileModels != null && syncMapModel.ChildFileModels.Count > 0)
                {
                    foreach (var childFileModel in syncMapModel.ChildFileModels)
                    {
                        var cloneFileObj = CloneSyncMapModel(childFileModel);
                        copyModel.ChildFileModels.Add(cloneFileObj);
                    }
                }
                copyModel.ConflictFileId = syncMapModel.ConflictFileId;

                return copyModel;
            }
            catch (Exception exp)
            {
                ELLEDEX.Infrastructure.Log.Logger.LogException("Error happend when cloning SyncMapModel ！", exp);
                throw;
            }
        }
    }

    public class UploadDataInfo
    {
        public List<ServerMapModel> ServerMapModels { get; set; }

        public List<MapModel> MapModels { get; set; }

        public List<ServerNodeModel> ServerNodeModels { get; set; }

        public List<NodeModel> NodeModels { get; set; }

        public string modifyPriority { get; set; }

        /// <summary>
        /// All four lists start empty, so callers can add models without null checks.
        /// </summary>
        public UploadDataInfo()
        {
            ServerMapModels = new List<ServerMapModel>();
            MapModels = new List<MapModel>();

            ServerNodeModels = new List<ServerNodeModel>();
            NodeModels = new List<NodeModel>();
        }
    }

}
