/*
 * Stores a lightweight preview of a map as a JSON file named by the map's identifier. The file
 * sits in a PreviewData folder under the root folder, one folder per user email, with a shared
 * folder for guests. PreviewUtil builds that path and can create an empty file at it, while
 * PreviewMapModel serializes itself there, reads the file back and deletes it. The MapModel passed
 * to the constructor supplies the identifier and is never written to the file.
 */
using ELLEDEX.Business.Model.Map;
using MM.DAL.Entity;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace ELLEDEX.Business.Model.Preview
{
    public class PreviewMapModel
    {
        public string Identifier { get; set; }

        public Point Location { get; set; }

        [JsonIgnore]
        public MapModel Map { get; set; }

        public List<PreviewNodeModel> PreviewNodeModels { get; set; }

        /// <summary>
        /// SaveMapInfo, GetPreviewMap and DeleteMap all derive the file path from Map.identifier.
        /// The node list starts empty.
        /// </summary>
        public PreviewMapModel(MapModel map)
        {
            this.Map = map;
            PreviewNodeModels = new List<PreviewNodeModel>();
        }

        public void SaveMapInfo()
        {
            if(Map == null)
            {
                return;
            }
            // Passing true makes PreviewUtil create an empty file when none exists yet, so the
            // path is non-null for any non-empty identifier, and the JSON is written over it.
            string previewMapPath = PreviewUtil.GetPreviewMapPath(Map.identifier, true);
            // Map is excluded by JsonIgnore, so the JSON holds Identifier, Location and
            // PreviewNodeModels.
            string jsonStr = JsonConvert.SerializeObject(this);
            if (!String.IsNullOrEmpty(previewMapPath) && !String.IsNullOrEmpty(jsonStr))
            {
                File.WriteAllText(previewMapPath, jsonStr);
            }
        }

        public MapModel GetPreviewMap()
        {
            if (Map == null)
            {
                return null;
            }
            // Without the create flag, the path is null when no preview file exists, and Map is
            // then returned as is.
            string previewMapPath = PreviewUtil.GetPreviewMapPath(Map.identifier, false);
            if (String.IsNullOrEmpty(previewMapPath))
            {
                return Map;
            }
            try
            {
                string jsonText = string.Empty;
                FileInfo file = new FileInfo(previewMapPath);
                using (StreamReader sr = file.OpenText())
                {
                    jsonText = sr.ReadToEnd(); 
                    if (!String.IsNullOrEmpty(jsonText))
                    {
                        PreviewMapModel stored = JsonConvert.DeserializeObject<PreviewMapModel>(jsonText);
                        Location = stored.Location;
                        PreviewNodeModels = stored.PreviewNodeModels;
                    }
                }

                return Map;
            }catch(Exception exp)
            {
                // A read or JSON error is logged and Map is returned as is.
                ELLEDEX.Infrastructure.Log.Logger.LogException("读取预览文件失败：", exp);
                return Map;
            }
        }

        public void DeleteMap()
        {
            string previewMapPath = PreviewUtil.GetPreviewMapPath(Map.identifier, false);
            // The path comes back null when no preview file exists, so there is nothing to delete.
            if (String.IsNullOrEmpty(previewMapPath))
            {
                return;
            }
            // File errors such as a locked file are logged here and not rethrown.
            try
            {
                if (File.Exists(previewMapPath))
                {
                    File.Delete(previewMapPath);
                }
            }catch(Exception exp)
            {
                ELLEDEX.Infrastructure.Log.Logger.LogException("删除预览文件失败：", exp);
            }
        }
    }

    public class PreviewUtil
    {

        public static string GetPreviewFolderPath()
        {
            string previewFolderPath = "";
            string user = MM.Constant.User.Instance.Email;
            string previewDataFolder = "\\PreviewData\\";
            // An empty email or "guest" uses one shared folder directly under the root. Any other
            // user gets root + email + \PreviewData\.
            if (string.IsNullOrEmpty(user) || user == "guest")
            {
                previewFolderPath = Utils.GetRootFolder() + previewDataFolder;
            }
            else
            {
                previewFolderPath = Utils.GetRootFolder() + user + previewDataFolder;
            }
            // GetParent of a path ending in a separator drops only that separator, so this creates
            // the PreviewData folder itself, along with any missing parents.
            string parentPath = System.IO.Directory.GetParent(previewFolderPath).FullName;
            if (!Directory.Exists(parentPath))
            {
                Directory.CreateDirectory(parentPath);
            }
            return previewFolderPath;
        }
        /// <summary>
        /// Returns the path when the file exists, and null for an empty identifier. When the file
        /// is missing it returns null, unless needCreate is set, in which case it creates an empty
        /// file first.
        /// </summary>
        public static string GetPreviewMapPath(string identifier, bool needCreate = false)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }
            
            string mapPath = GetPreviewFolderPath() + identifier;
            if (File.Exists(mapPath))
            {
                return mapPath;
            }
            if (needCreate)
            {
                // Dispose closes the handle opened by File.Create, so the file can be opened again
                // at once.
                File.Create(mapPath).Dispose();
                return mapPath;
            }
            
            return null;
        }
    }

    /// <summary>
    /// Holds one entry per node in a preview, identified by Identifier and serialized inside
    /// PreviewMapModel.PreviewNodeModels.
    /// </summary>
    public class PreviewNodeModel
    {
        public string Identifier { get; set; }

        public KeyValuePair<int,int> Location { get; set; }
        //是否隐藏子节点
        public bool HideSubNode { get; set; }
    }
}
