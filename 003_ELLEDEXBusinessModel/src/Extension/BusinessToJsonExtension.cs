/*
 * Converts map and node models to and from their server-side records, which hold collections and
 * nested objects as JSON text. The ToEntity methods flatten a model into a record: null
 * collections are replaced with empty ones, empty-string ids are dropped, and each collection is
 * serialized with Newtonsoft.Json. The ToModel methods reverse this, passing each JSON collection
 * string through CheckAndCorrect first so that text not shaped like a JSON array becomes an empty
 * array before deserialization. The list methods apply these conversions item by item; ToModelList
 * skips null results, while ToEntityList keeps them. Both directions also write changes back into
 * the object they convert from.
 */
using ELLEDEX.Business.Model.ContentMap;
using ELLEDEX.Business.Model.Formula;
using ELLEDEX.Business.Model.Link;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using MM.Constant.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ELLEDEX.Business.Model.Extension
{
    /// <summary>
    /// Holds extension methods only, with no state, so the conversions share nothing between calls.
    /// </summary>
    public static class BusinessToJsonExtension
    {
        #region 列表地图

        /// <summary>
        /// Returns null for a null map. CopyTo runs first, so every field assigned explicitly below
        /// ends with the explicit value, whatever CopyTo put there. Enum properties are stored as
        /// their integer values.
        /// </summary>
        public static ServerMapModel ToEntity(this MapModel source)
        {
            if (source == null) return null;
            var mapModelToJson = new ServerMapModel();
            source.CopyTo(mapModelToJson);
            mapModelToJson.layoutType = (int)source.LayoutType;
            mapModelToJson.lineType = (int)source.LineType;
            mapModelToJson.theXAxisSpacingValue = source.TheXAxisSpacingValue;
            mapModelToJson.theYAxisSpacingValue = source.TheYAxisSpacingValue;
            mapModelToJson.name = source.Name;
            mapModelToJson.parentId = source.ParentId;
            // The null collection is replaced on the source map itself, so the record gets "[]"
            // rather than the JSON text "null".
            if (source.ChildIds == null)
                source.ChildIds = new ObservableCollection<string>();
            // Example: ids ["a", "", "b"] become ["a", "b"] in the source collection, giving
            // childIds = ["a","b"] as JSON text.
            RemoveEmptyString(source.ChildIds);
            mapModelToJson.childIds = JsonConvert.SerializeObject(source.ChildIds);
            // Expanded is stored in isFolded, and ToModel copies isFolded back into Expanded.
            mapModelToJson.isFolded = source.Expanded;
            mapModelToJson.fileType = (int)source.FileType;
            mapModelToJson.skinIndex = source.SkinIndex;
            mapModelToJson.rootNodeId = source.RootNodeId;
            mapModelToJson.uploadTime = source.UploadTime;
            mapModelToJson.conflictFileId = source.ConflictFileId;
            // Only CLOUD sets the flag; any other ModifyPriority value stores false. ToModel does
            // not read this flag back.
            if (source.ModifyPriority == ModifyPriority.CLOUD)
                mapModelToJson.priority = true;
            else
                mapModelToJson.priority = false;
            return mapModelToJson;
        }

        /// <summary>
        /// Returns null for a null record. The integers are cast to enums without range checks, so
        /// an unknown number gives an unnamed enum value rather than an error.
        /// </summary>
        public static MapModel ToModel(this ServerMapModel source)
        {
            if (source == null) return null;
            var sourceMapModel = new MapModel();
            source.CopyTo(sourceMapModel);
            sourceMapModel.LayoutType = (PageLayoutType)source.layoutType;
            sourceMapModel.LineType = (MMLineType)source.lineType;
            sourceMapModel.TheXAxisSpacingValue = source.theXAxisSpacingValue;
            sourceMapModel.TheYAxisSpacingValue = source.theYAxisSpacingValue;
            sourceMapModel.Name = source.name;
            sourceMapModel.ParentId = source.parentId;
            // When childIds is null or empty, ChildIds keeps whatever the new MapModel or CopyTo
            // left there.
            if (!string.IsNullOrEmpty(source.childIds))
            {
                // The corrected text is also written back into the record. Example: "abc" becomes
                // "[]" and gives an empty collection, while ["x"] passes unchanged.
                source.childIds = CheckAndCorrect(source.childIds);
                sourceMapModel.ChildIds = JsonConvert.DeserializeObject<ObservableCollection<string>>(source.childIds);
            }
            sourceMapModel.Expanded = source.isFolded;
            sourceMapModel.FileType = (MMMapType)source.fileType;
            sourceMapModel.SkinIndex = source.skinIndex;
            sourceMapModel.RootNodeId = source.rootNodeId;
            sourceMapModel.UploadTime = source.uploadTime;
            // The record's modifyPriority value goes into CloudHightPriorityModifyTime.
            sourceMapModel.CloudHightPriorityModifyTime = source.modifyPriority;
            sourceMapModel.ConflictFileId = source.conflictFileId;
            sourceMapModel.DeviceCode = source.deviceCode;
            return sourceMapModel;
        }


        /// <summary>
        /// A null map in the list gives a null entry in the result, because ToEntity returns null
        /// for it. The list itself must not be null, since the foreach would throw.
        /// </summary>
        public static List<ServerMapModel> ToEntityList(this List<MapModel> sourceList)
        {
            var mapModelToJsonList = new List<ServerMapModel>();
            foreach (MapModel source in sourceList)
            {
                var mapModelToJson = source.ToEntity();
                mapModelToJsonList.Add(mapModelToJson);
            }
            return mapModelToJsonList;
        }

        /// <summary>
        /// Null results are dropped, so the output can be shorter than the input, unlike
        /// ToEntityList.
        /// </summary>
        public static List<MapModel> ToModelList(this List<ServerMapModel> sourceList)
        {
            var sourceMapModelList = new List<MapModel>();
            foreach (ServerMapModel source in sourceList)
            {
                var sourceMapModel = source.ToModel();
                if (sourceMapModel != null)
                    sourceMapModelList.Add(sourceMapModel);
            }
            return sourceMapModelList;
        }

        #endregion

        #region 列表节点

        /// <summary>
        /// Every exception from the conversion is logged and rethrown, so callers still see the
        /// failure. Only errors while parsing the custom width are swallowed. DeserializeObject
        /// runs on the model right after CopyTo and before the explicit assignments below, so those
        /// assignments win.
        /// </summary>
        public static NodeModel ToModel(this ServerNodeModel source)
        {
            try
            {
                if (source == null) return null;
                var sourceNodeModel = new NodeModel();
                source.CopyTo(sourceNodeModel);
                sourceNodeModel.DeserializeObject();
                sourceNodeModel.ParentId = source.parentId;
                sourceNodeModel.MapId = source.mapId;
                sourceNodeModel.NodeType = (MMNodeType)source.nodeType;
                sourceNodeModel.IsFolded = source.isFolded;
                sourceNodeModel.Text = source.text;
                // Each JSON collection field follows the same pattern: a null or empty string
                // leaves the model's default, and any other string is normalized by
                // CheckAndCorrect, written back to the record, then deserialized.
                if (!string.IsNullOrEmpty(source.childIds))
                {
                    source.childIds = CheckAndCorrect(source.childIds);
                    sourceNodeModel.ChildIds = JsonConvert.DeserializeObject<ObservableCollection<string>>(source.childIds);
                }
                if (!string.IsNullOrEmpty(source.contentMapIds))
                {
                    source.contentMapIds = CheckAndCorrect(source.contentMapIds);
                    sourceNodeModel.ContentMapIds = JsonConvert.DeserializeObject<ObservableCollection<string>>(source.contentMapIds);
                }
                if (!string.IsNullOrEmpty(source.contentMapInfos))
                {
                    source.contentMapInfos = CheckAndCorrect(source.contentMapInfos);
                    sourceNodeModel.ContentMapInfos = JsonConvert.DeserializeObject<ObservableCollection<ContentMapInfo>>(source.contentMapInfos);
                }
                if (!string.IsNullOrEmpty(source.leftNodeIDs))
                {
                    source.leftNodeIDs = CheckAndCorrect(source.leftNodeIDs);
                    sourceNodeModel.LeftNodeIDs = JsonConvert.DeserializeObject<ObservableCollection<string>>(source.leftNodeIDs);
                }
                if (!string.IsNullOrEmpty(source.rightNodeIDs))
                {
                    source.rightNodeIDs = CheckAndCorrect(source.rightNodeIDs);
                    sourceNodeModel.RightNodeIDs = JsonConvert.DeserializeObject<ObservableCollection<string>>(source.rightNodeIDs);
                }
                if (!string.IsNullOrEmpty(source.link))
                {
                    source.link = CheckAndCorrect(source.link);
                    sourceNodeModel.LinkModels = JsonConvert.DeserializeObject<ObservableCollection<LinkModel>>(source.link);
                }
                // The font is a JSON object of strings with the keys "Name", "size" and "style",
                // as ToEntity writes it. A missing key leaves the model's value. Example:
                // {"Name":"Arial","size":"14","style":"1"} sets FontSize 14 and FontStyle 1. A
                // non-numeric size throws and reaches the outer catch.
                if (source.font != null)
                {
                    Dictionary<string, string> map = JsonConvert.DeserializeObject<Dictionary<string, string>>(source.font);
                    if (map != null)
                    {
                        if (map.ContainsKey("Name"))
                        {
                            sourceNodeModel.FontName = map["Name"];
                        }
                        if (map.ContainsKey("size"))
                        {
                            sourceNodeModel.FontSize = Convert.ToInt32(map["size"]);
                        }
                        if (map.ContainsKey("style"))
                        {
                            sourceNodeModel.FontStyle = Convert.ToInt32(map["style"]);
                        }
                    }
                }
                // A bad width record is logged and skipped so it does not fail the whole node, and
                // CustomWidth keeps its earlier value.
                try
                {
                    if (!string.IsNullOrEmpty(source.customWidth))
                    {
                        sourceNodeModel.CustomWidth = JsonConvert.DeserializeObject<Dictionary<string, int>>(source.customWidth);
                    }
                }
                catch (Exception ex)
                {
                    ELLEDEX.Infrastructure.Log.Logger.LogException("解析节点宽度数据时出错！", ex);
                }
                if (!string.IsNullOrEmpty(source.imageSize))
                {
                    sourceNodeModel.ImageSize = MMNodeBaseUtils.StringToSize(source.imageSize);
                }
                // ToEntity stores colors without "#", so a missing one is added back here.
                // Example: "FF0000" becomes "#FF0000". Null, empty or already prefixed values are
                // copied unchanged.
                if (!string.IsNullOrEmpty(source.borderColor) && !source.borderColor.StartsWith("#"))
                    sourceNodeModel.BorderColor = "#" + source.borderColor;
                else
                    sourceNodeModel.BorderColor = source.borderColor;
                if (!string.IsNullOrEmpty(source.backColor) && !source.backColor.StartsWith("#"))
                    sourceNodeModel.BackColor = "#" + source.backColor;
                else
                    sourceNodeModel.BackColor = source.backColor;
                if (!string.IsNullOrEmpty(source.textColor) && !source.textColor.StartsWith("#"))
                    sourceNodeModel.TextColor = "#" + source.textColor;
                else
                    sourceNodeModel.TextColor = source.textColor;
                sourceNodeModel.Alignment = (MMTextAlignment)source.alignment;
                // ImageUrl is set only when imgUrl has text; otherwise it keeps its earlier value.
                if (!string.IsNullOrEmpty(source.imgUrl))
                {
                    sourceNodeModel.ImageUrl = source.imgUrl;
                }
                else if (!string.IsNullOrEmpty(source.imgUrl))
                {
                    sourceNodeModel.ImageUrl = source.imgUrl;
                }
                // formulaStr is deserialized directly, without the array check used above. The
                // text "null" gives a null collection.
                if (source.formulaStr != null)
                    sourceNodeModel.FormulaModels = JsonConvert.DeserializeObject<ObservableCollection<FormulaModel>>(source.formulaStr);

                // strData holds one ExtendedFieldTable object. Its IsFloatingTheme,
                // FloatingThemePoint, TaggingPoint, NotesPoint and Icon go to IsFloatingTheme,
                // FloatingThemePosition, LabelNodePosition, comment and IconData, mirroring
                // ToEntity. Whitespace-only text is skipped.
                if (!string.IsNullOrWhiteSpace(source.strData))
                {
                    var extendedFieldTable = JsonConvert.DeserializeObject<ExtendedFieldTable>(source.strData);
                    sourceNodeModel.IsFloatingTheme = extendedFieldTable.IsFloatingTheme;
                    sourceNodeModel.FloatingThemePosition = extendedFieldTable.FloatingThemePoint;
                    sourceNodeModel.LabelNodePosition = extendedFieldTable.TaggingPoint;
                    sourceNodeModel.comment = extendedFieldTable.NotesPoint;
                    sourceNodeModel.IconData = extendedFieldTable.Icon;
                }

                return sourceNodeModel;
            }
            catch (Exception ex)
            {
                ELLEDEX.Infrastructure.Log.Logger.LogException("ServerNodeModel to NodeModel 时出错！", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns null for a null node. SerializeObject runs on the record right after CopyTo, and
        /// the explicit assignments below override anything it sets for the same fields.
        /// </summary>
        public static ServerNodeModel ToEntity(this NodeModel source)
        {
            if (source == null) return null;
            var nodeModelToJson = new ServerNodeModel();
            source.CopyTo(nodeModelToJson);
            nodeModelToJson.SerializeObject();
            nodeModelToJson.parentId = source.ParentId;
            nodeModelToJson.mapId = source.MapId;
            nodeModelToJson.nodeType = (int)source.NodeType;
            nodeModelToJson.isFolded = source.IsFolded;
            nodeModelToJson.text = source.Text;
            // Null collections are replaced on the source node, so each collection field is
            // written as a JSON array, "[]" when empty. Empty strings are then removed from the
            // four id lists, but ContentMapInfos and LinkModels are not filtered.
            if (source.ChildIds == null)
                source.ChildIds = new ObservableCollection<string>();
            if (source.ContentMapIds == null)
                source.ContentMapIds = new ObservableCollection<string>();
            if (source.ContentMapInfos == null)
                source.ContentMapInfos = new ObservableCollection<ContentMapInfo>();
            if (source.LeftNodeIDs == null)
                source.LeftNodeIDs = new ObservableCollection<string>();
            if (source.RightNodeIDs == null)
                source.RightNodeIDs = new ObservableCollection<string>();
            if (source.LinkModels == null)
                source.LinkModels = new ObservableCollection<LinkModel>();
            RemoveEmptyString(source.ChildIds);
            RemoveEmptyString(source.ContentMapIds);
            RemoveEmptyString(source.LeftNodeIDs);
            RemoveEmptyString(source.RightNodeIDs);
            nodeModelToJson.childIds = JsonConvert.SerializeObject(source.ChildIds);
            nodeModelToJson.contentMapIds = JsonConvert.SerializeObject(source.ContentMapIds);
            nodeModelToJson.contentMapInfos = JsonConvert.SerializeObject(source.ContentMapInfos);
            nodeModelToJson.leftNodeIDs = JsonConvert.SerializeObject(source.LeftNodeIDs);
            nodeModelToJson.rightNodeIDs = JsonConvert.SerializeObject(source.RightNodeIDs);
            nodeModelToJson.link = JsonConvert.SerializeObject(source.LinkModels);
            // Size and style are written as strings, and ToModel parses them back with
            // Convert.ToInt32. Example: size 14, style 0 gives "size":"14","style":"0"; a null
            // FontName gives "Name":null.
            Dictionary<string, string> fontMap = new Dictionary<string, string>();
            fontMap.Add("Name", source.FontName);
            fontMap.Add("size", source.FontSize.ToString());
            fontMap.Add("style", source.FontStyle.ToString());
            nodeModelToJson.font = JsonConvert.SerializeObject(fontMap);
            nodeModelToJson.imageSize = MMNodeBaseUtils.SizeToString(source.ImageSize);
            nodeModelToJson.alignment = (int)source.Alignment;
            nodeModelToJson.imgUrl = source.ImageUrl;
            // Replace removes every "#", not only a leading one. A null or empty color leaves the
            // record's field as it was after CopyTo.
            if (!string.IsNullOrEmpty(source.TextColor))
                nodeModelToJson.textColor = source.TextColor.Replace("#", "");
            if (!string.IsNullOrEmpty(source.BackColor))
                nodeModelToJson.backColor = source.BackColor.Replace("#", "");
            if (!string.IsNullOrEmpty(source.BorderColor))
                nodeModelToJson.borderColor = source.BorderColor.Replace("#", "");
            // customWidth is assigned only when the dictionary has entries.
            if (source.CustomWidth != null && source.CustomWidth.Any())
                nodeModelToJson.customWidth = JsonConvert.SerializeObject(source.CustomWidth);

            // The extended fields are always serialized, even when every value is a default, so
            // strData is never empty in the output.
            var extendedFieldTable = new ExtendedFieldTable
            {
                IsFloatingTheme = source.IsFloatingTheme,
                FloatingThemePoint = source.FloatingThemePosition,
                TaggingPoint = source.LabelNodePosition,
                NotesPoint = source.comment,
                Icon = source.IconData
            };
            nodeModelToJson.strData = JsonConvert.SerializeObject(extendedFieldTable);
            // A null FormulaModels becomes the text "null", which ToModel turns back into a null
            // collection.
            nodeModelToJson.formulaStr = JsonConvert.SerializeObject(source.FormulaModels);
            return nodeModelToJson;

        }

        /// <summary>
        /// Null results are dropped. Because ToModel rethrows, one failing record stops the whole
        /// list.
        /// </summary>
        public static List<NodeModel> ToModelList(this List<ServerNodeModel> sourceList)
        {
            var sourceNodeModelList = new List<NodeModel>();
            foreach (ServerNodeModel source in sourceList)
            {
                var sourceNodeModel = source.ToModel();
                if (sourceNodeModel != null)
                    sourceNodeModelList.Add(sourceNodeModel);
            }
            return sourceNodeModelList;
        }

        /// <summary>
        /// Null nodes give null entries in the result, so the output has one item for each input
        /// item.
        /// </summary>
        public static List<ServerNodeModel> ToEntityList(this List<NodeModel> sourceList)
        {
            var nodeModelToJsonList = new List<ServerNodeModel>();
            foreach (NodeModel source in sourceList)
            {
                var nodeModelToJson = source.ToEntity();
                nodeModelToJsonList.Add(nodeModelToJson);
            }
            return nodeModelToJsonList;
        }
        #endregion

        #region 辅助方法
        /// <summary>
        /// Removes every exact "" entry in place; whitespace-only strings are kept. The loop runs
        /// over a copy, because removing from an ObservableCollection while enumerating it throws.
        /// The Contains check skips making the copy when no empty string is present.
        /// </summary>
        private static void RemoveEmptyString(ObservableCollection<string> items)
        {
            if (items == null)
                return;
            if (items.Count == 0)
                return;
            if (items.Contains(""))
            {
                foreach (var id in new List<string>(items))
                {
                    if (id.Equals(""))
                        items.Remove(id);
                }
            }
        }

        /// <summary>
        /// Checks only that the text begins with "[" and ends with "]"; the content between them is
        /// not checked and is left to the deserializer. Examples: "" and "{}" become "[]", and "
        /// [1]" with a leading space also becomes "[]".
        /// </summary>
        private static string CheckAndCorrect(string source)
        {
            if (string.IsNullOrEmpty(source))
                return "[]";
            string firstChar = source.Substring(0, 1);
            string lastChar = source.Substring(source.Length - 1, 1);
            if (firstChar.Equals("[") && lastChar.Equals("]"))
                return source;
            else
                return "[]";
        }

        #endregion
    }
}
