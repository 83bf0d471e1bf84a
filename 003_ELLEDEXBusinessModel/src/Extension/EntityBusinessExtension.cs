/*
 * Converts database rows (FileTable, NodeTable, RecycleTable and the formula tables) to the
 * business models used by the rest of the program, and back again. On the way to a row,
 * collections are flattened into comma-joined strings, JSON, or key/value strings. On the way
 * back, those strings are parsed into collections again. Each single converter first copies the
 * shared base fields through CopyFromTable/CopyToTable or CopyFrom/CopyTo, and its later explicit
 * assignments set the type-specific fields, overriding the base copy wherever the two overlap. The
 * list overloads map item by item through the single converters. Loading a node ends by trimming
 * trailing whitespace from its text with RemoveLastSpaceAndEnter.
 */
using ELLEDEX.Business.Model.ContentMap;
using ELLEDEX.Business.Model.Formula;
using ELLEDEX.Business.Model.Link;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Model.Table;
using ELLEDEX.Infrastructure.Log;
using MM.Constant.Enums;
using MM.DAL.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using ELLEDEX.Business.Model.Basic;
using System.Windows;

namespace ELLEDEX.Business.Model.Extension
{
    public static class EntityBusinessExtension
    {
        #region FileTable 转MapModel 

        /// <summary>
        /// A null row yields null rather than an empty model, so ToModelList passes null rows
        /// through as null entries.
        /// </summary>
        public static MapModel ToModel(this FileTable source)
        {
            if (source == null)
            {
                return null;
            }

            var mapModel = new MapModel();
            // Base fields are copied first; every assignment below wins over whatever
            // CopyFromTable set for the same property.
            mapModel.CopyFromTable(source);

            mapModel.SourceId = source.sourceId;
            // Integer columns are cast straight to enums without a range check, so an unknown
            // stored number becomes an undefined enum value instead of an error.
            mapModel.LayoutType = (PageLayoutType)source.layoutType;
            mapModel.LineType = (MMLineType)source.lineType;
            mapModel.TheXAxisSpacingValue = source.theXAxisSpacingValue;
            mapModel.TheYAxisSpacingValue = source.theYAxisSpacingValue;

            mapModel.Name = source.name;
            mapModel.ParentId = source.parentId;
            // The next line rebuilds ChildIds by splitting the comma-joined column. For example,
            // "a,b" gives two ids, while a null or empty column gives an empty collection.
            mapModel.IsRootFolder = source.isRootFolder;

            //string类型转ObservableCollection<string>类型
            mapModel.ChildIds = string.IsNullOrEmpty(source.childIds) ? new ObservableCollection<string>() : new ObservableCollection<string>(source.childIds.Split(',').ToList());

            mapModel.Expanded = source.expanded;
            mapModel.FileType = (MMMapType)source.fileType;
            mapModel.SkinIndex = source.skinIndex;
            mapModel.RootNodeId = source.rootNodeId;
            mapModel.BackColor = source.backColor;
            mapModel.UploadTime = source.uploadTime;
            mapModel.ModifyPriority = (ModifyPriority)source.modifyPriority;
            mapModel.CreateTime = source.createTime;

            // ModifyPriority and FileModifyPriority both come from the single modifyPriority
            // column; ToTable writes back only ModifyPriority.
            mapModel.FileModifyPriority = (ModifyPriority)source.modifyPriority;
            mapModel.ModifyTime = source.modifyTime;
            return mapModel;
        }


        /// <summary>
        /// Inverse of the FileTable ToModel: null in, null out. Unlike ToModel, it sets identifier
        /// explicitly after CopyToTable.
        /// </summary>
        public static FileTable ToTable(this MapModel source)
        {
            if (source == null)
            {
                return null;
            }

            var tableEntity = new FileTable();
            source.CopyToTable(tableEntity);

            tableEntity.identifier = source.Identifier;
            tableEntity.sourceId = source.SourceId;
            tableEntity.layoutType = (int)source.LayoutType;
            tableEntity.lineType = (int)source.LineType;
            tableEntity.theXAxisSpacingValue = source.TheXAxisSpacingValue;
            tableEntity.theYAxisSpacingValue = source.TheYAxisSpacingValue;

            tableEntity.name = source.Name;
            tableEntity.parentId = source.ParentId;
            tableEntity.isRootFolder = source.IsRootFolder;

            // Empty ids are dropped before joining, so ChildIds ["a", "", "b"] is stored as "a,b".
            // If nothing remains, childIds keeps the value a new FileTable starts with.
            if (source.ChildIds != null && source.ChildIds.Count > 0)
            {
                var childList = new List<string>();
                foreach (var childId in source.ChildIds)
                {
                    if (!string.IsNullOrEmpty(childId))
                    {
                        childList.Add(childId);
                    }
                }
                if (childList != null && childList.Count > 0)
                {
                    //将集合类型转换成字符串类型
                    tableEntity.childIds = string.Join(",", childList);
                }
            }

            tableEntity.expanded = source.Expanded;
            tableEntity.fileType = (int)source.FileType;
            tableEntity.skinIndex = source.SkinIndex;
            tableEntity.rootNodeId = source.RootNodeId;
            tableEntity.backColor = source.BackColor;
            tableEntity.uploadTime = source.UploadTime;
            tableEntity.modifyTime = source.ModifyTime;
            tableEntity.createTime = source.CreateTime;
            tableEntity.modifyPriority = (int)source.ModifyPriority;

            return tableEntity;
        }

        /// <summary>
        /// Maps elements in order through ToTable. Enumerating a null list throws, and null models
        /// become null rows.
        /// </summary>
        public static List<FileTable> ToTableList(this List<MapModel> sourceList)
        {
            var list = new List<FileTable>();
            foreach (var source in sourceList)
            {
                var table = ToTable(source);
                list.Add(table);
            }

            return list;
        }

        /// <summary>
        /// Maps elements in order through the FileTable ToModel; null rows become null models.
        /// </summary>
        public static List<MapModel> ToModelList(this List<FileTable> sourceList)
        {
            var list = new List<MapModel>();
            foreach (var source in sourceList)
            {
                var model = ToModel(source);
                list.Add(model);
            }

            return list;
        }

        #endregion

        #region NodeTable 转 NodeModel 

        /// <summary>
        /// Rebuilds a node from its row in this order: plain fields, comma lists, JSON blobs,
        /// key/value strings, and finally the text cleanup. The cleanup must come last because it
        /// reads FormulaModels and TableInfos, which are assigned just before it.
        /// </summary>
        public static NodeModel ToModel(this NodeTable source)
        {
            if (source == null)
            {
                return null;
            }

            var model = new NodeModel();
            model.CopyFrom(source);

            model.SourceId = source.sourceId;
            model.ParentId = source.parentId;
            model.MapId = source.mapId;
            model.NodeType = (MMNodeType)source.nodeType;
            model.IsFolded = source.isFolded;
            model.IsFloatingTheme = source.isFloatingTheme;
            model.FloatingThemePosition = source.floatingThemePosition;
            model.LabelNodePosition = source.labelNodePosition;
            // A null coordinate becomes (0,0), and so does any string Point.Parse rejects, so a
            // bad coordinate never stops the node from loading.
            try
            {
                model.CoordinatesAfterDragging = source.coordinatesAfterDragging == null ? new Point(0, 0) : Point.Parse(source.coordinatesAfterDragging);
            }
            catch (Exception)
            {
                model.CoordinatesAfterDragging = new Point(0, 0);
            }

            model.FrontLineCap = (LineCapType)source.frontLineCap;
            model.EndLineCap = (LineCapType)source.endLineCap;

            // Image nodes keep the model's default Text. Other nodes get a single space when the
            // column is empty.
            if (model.NodeType != MMNodeType.Image)
            {
                model.Text = string.IsNullOrEmpty(source.text) ? " " : source.text;
            }
            //string类型转ObservableCollection<string>类型
            model.ChildIds = source.childIds == null ? new ObservableCollection<string>() : new ObservableCollection<string>(source.childIds.Split(',').ToList());

            //将Json字符串转换为 ObservableCollection<ContentMapInfo> 集合类型
            var contentMapInfos = new List<ContentMapInfo>();
            // Unlike the coordinate, malformed contentMapInfos JSON is logged and rethrown, which
            // aborts this conversion and any ToModelList call around it. A null or empty column
            // leaves an empty collection.
            if (!string.IsNullOrEmpty(source.contentMapInfos))
            {
                try
                {
                    contentMapInfos = JsonConvert.DeserializeObject<List<ContentMapInfo>>(source.contentMapInfos);
                }
                catch (Exception ex)
                {
                    Logger.LogException("节点子图信息数据解析错误", ex);
                    throw;
                }
            }
            // ChildIds above and ContentMapIds below treat only null as empty, so an empty but
            // non-null string splits into a collection holding one empty id.
            model.ContentMapInfos = new ObservableCollection<ContentMapInfo>(contentMapInfos);

            //给NodeModel对象的集合ContentMapIds赋值（考虑异常情况）
            model.ContentMapIds = source.contentMapIds == null ? new ObservableCollection<string>() : new ObservableCollection<string>(source.contentMapIds.Split(',').ToList());

            //给NodeModel对象的成员变量赋值
            var fontDictionary = MMNodeBaseUtils.StringToDictionary(source.font);
            // font is a key/value string with the keys Name, size and style, written by ToTable; a
            // missing key leaves the model default. The size and style values must parse as Int16,
            // or Convert throws.
            if (fontDictionary.ContainsKey("Name"))
            {
                model.FontName = MMNodeBaseUtils.StringToDictionary(source.font)["Name"];
            }

            if (fontDictionary.ContainsKey("size"))
            {
                model.FontSize = Convert.ToInt16(MMNodeBaseUtils.StringToDictionary(source.font)["size"]);
            }

            if (fontDictionary.ContainsKey("style"))
            {
                model.FontStyle = Convert.ToInt16(MMNodeBaseUtils.StringToDictionary(source.font)["style"]);
            }

            //给 NodeModule 中的集合 LeftNodeIDs,RightNodeIDs 赋值
            model.LeftNodeIDs = source.leftNodeIDs == null ? new ObservableCollection<string>() : new ObservableCollection<string>(source.leftNodeIDs.Split(',').ToList());
            // Left and right ids use the same comma format as ChildIds; ToTable writes them back
            // only when they are non-empty.
            model.RightNodeIDs = source.rightNodeIDs == null ? new ObservableCollection<string>() : new ObservableCollection<string>(source.rightNodeIDs.Split(',').ToList());

            //将数据表的json字符串LinkModels赋值给NodeModel的LinkModels对象
            var linkModels = new List<LinkModel>();
            // Link JSON follows the same log-and-rethrow rule as contentMapInfos, while an empty
            // column yields an empty LinkModels collection.
            if (!string.IsNullOrEmpty(source.link))
            {
                try
                {
                    linkModels = JsonConvert.DeserializeObject<List<LinkModel>>(source.link);
                }
                catch(Exception ex)
                {
                    Logger.LogException("节点链接数据解析错误", ex);
                    throw;
                }
            }

            model.LinkModels = new ObservableCollection<LinkModel>(linkModels);

            //将数据表的字典字符串CustomWidth转化为字典，集合中的Value 从String转化为Int类型赋值给NodeModel的CustomWidth
            if (!string.IsNullOrEmpty(source.customWidth))
            {
                // Each width value must be an integer string: a stored "120" becomes 120, and a
                // non-numeric value makes Convert.ToInt32 throw. An empty column leaves
                // CustomWidth at the model default.
                model.CustomWidth = MMNodeBaseUtils.StringToDictionary(source.customWidth).ToDictionary(k => k.Key, v => Convert.ToInt32(v.Value));
            }

            // An empty size column gives (0,0), so ImageSize is always set after loading.
            if (!string.IsNullOrEmpty(source.imageSize))
            {
                model.ImageSize = MMNodeBaseUtils.StringToSize(source.imageSize);
            }
            else
            {
                model.ImageSize = new KeyValuePair<int, int>(0, 0);
            }

            // Image nodes look for their picture in the Images folder under application data. The
            // first choice is a file named after the node identifier plus .png. Failing that, it
            // takes the first file whose path contains the identifier.
            if (source.nodeType == (int)MMNodeType.Image)
            {
                //采坑：为方便数据获取，图片以节点id命名
                string appDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + "MindMaker" + "\\" + "1.0.0.0" + "\\" + "Images";

                string imagePath = appDataFolderPath + "\\" + source.identifier + ".png";
                if (File.Exists(imagePath))
                {
                    model.ContentImage = ImageToByte(imagePath);
                }
                else if (Directory.Exists(appDataFolderPath))
                {
                    // FirstOrDefault gives null when no file matches, and File.Exists(null) is
                    // false, so that case leaves ContentImage untouched.
                    imagePath = Directory.GetFiles(appDataFolderPath).FirstOrDefault(p => p.Contains(source.identifier));
                    if (File.Exists(imagePath))
                    {
                        model.ContentImage = ImageToByte(imagePath);
                    }
                }
            }

            //给NodeModel对象的成员变量赋值
            model.ImageUrl = source.imageUrl;
            model.BorderColor = source.borderColor;
            model.BackColor = source.backColor;
            model.TextColor = source.textColor;
            model.Alignment = (MMTextAlignment)source.alignment;
            
            model.MainNodeColorNumber = source.mainNodeColorNumber;

            // Formula and table JSON are deserialized without a catch, so malformed text throws to
            // the caller.
            if (!string.IsNullOrEmpty(source.formulaStr))
            {
                model.FormulaModels = JsonConvert.DeserializeObject<ObservableCollection<FormulaModel>>(source.formulaStr);
            }

            if (!string.IsNullOrEmpty(source.tableString))
            {
                model.TableInfos = JsonConvert.DeserializeObject<List<TableInfo>>(source.tableString);
            }

            #region 去除尾部空格（去除本地数据库多余尾部空格，防止给手机端数据产生乱码）
            // Trimming works on copies: formulas and tables go in as lists only for their
            // positions, and only the text comes back through ref.
            string text = model.Text;
            List<FormulaModel> formulas = model.FormulaModels?.ToList();
            List<TableInfo> tables = model.TableInfos?.ToList();
            RemoveLastSpaceAndEnter(formulas, tables, ref text);
            // A non-image node whose text trims to nothing gets a single space again, matching the
            // empty-text rule above.
            model.Text = string.IsNullOrEmpty(text) && model.NodeType != MMNodeType.Image ? " " : text;
            #endregion

            model.NodeImageUploaded = source.nodeImageUploaded;
            return model;
        }

        /// <summary>
        /// 去除尾部空格（判断公式与表格的关系）
        /// </summary>
        /// <param name="formulaModels">公式集合</param>
        /// <param name="tableInfos">表格信息集合</param>
        /// <param name="text">节点内容</param>
        public static void RemoveLastSpaceAndEnter(List<FormulaModel> formulaModels, List<TableInfo> tableInfos, ref string text)
        {
            if (string.IsNullOrEmpty(text))
                return;
            // Only text ending in a space, "\r\n" or "\n" is changed. Any exception is swallowed,
            // and text then keeps its original value, because it is assigned only after every cut
            // has succeeded.
            try
            {
                //去除本地数据库多余尾部空格，防止给手机端数据产生乱码
                if (text.EndsWith(" ") || text.EndsWith("\r\n") || text.EndsWith("\n"))
                {
                    // The cut keeps every character up to and including the last formula or table
                    // position, even whitespace, and trims only what follows.
                    string nodeText = text;

                    // Formulas take precedence: when any exist, tables are ignored. The formula
                    // with the largest formulaLocation decides the cut. For example, text "ab  c
                    // " with its last formula at 2 splits into "ab " and " c  ", which gives "ab
                    // c".
                    if (formulaModels?.Count > 0)
                    {
                        FormulaModel formulamodel = formulaModels.OrderBy(p => p.formulaLocation).Last();
                        // A position at or past the end of the text leaves the text unchanged,
                        // trailing whitespace included.
                        if (formulamodel != null && formulamodel.formulaLocation < nodeText.Length)
                        {
                            string nodeTextHead = nodeText.Substring(0, formulamodel.formulaLocation + 1);
                            string nodeTextTail = nodeText.Substring(formulamodel.formulaLocation + 1).TrimEnd();
                            nodeText = nodeTextHead + nodeTextTail;
                        }
                    }
                    else if (tableInfos?.Count > 0)
                    {
                        // Same cut as for formulas, driven by the table with the largest loc.
                        TableInfo tableinfo = tableInfos.OrderBy(t => t.loc).Last();
                        if (tableinfo != null && tableinfo.loc < nodeText.Length)
                        {
                            string nodeTextHead = nodeText.Substring(0, tableinfo.loc + 1);
                            string nodeTextTail = nodeText.Substring(tableinfo.loc + 1).TrimEnd();
                            nodeText = nodeTextHead + nodeTextTail;
                        }
                    }
                    else
                    {
                        // With neither formulas nor tables, all trailing whitespace goes, so "note
                        // \r\n" becomes "note".
                        nodeText = nodeText.TrimEnd();
                    }
                    text = nodeText;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Inverse of the node ToModel: null in, null out. Collections are written only when
        /// non-empty; otherwise each column keeps the value a new NodeTable starts with.
        /// </summary>
        public static NodeTable ToTable(this NodeModel source)
        {
            if (source == null)
            {
                return null;
            }

            var table = new NodeTable();
            source.CopyTo(table);

            table.sourceId = source.SourceId;
            table.parentId = source.ParentId;
            table.mapId = source.MapId;
            table.nodeType = (int)source.NodeType;
            table.isFolded = source.IsFolded;
            table.isFloatingTheme = source.IsFloatingTheme;
            table.floatingThemePosition = source.FloatingThemePosition;
            // The coordinate is written with the invariant culture, so a point (3,4) is stored as
            // "3,4" whatever the machine culture, which is the form Point.Parse reads back.
            table.coordinatesAfterDragging = source.CoordinatesAfterDragging.ToString(System.Globalization.CultureInfo.InvariantCulture);
            table.endLineCap = (int)source.EndLineCap;

            //将集合类型转换成字符串类型。集合不为空才做处理
            if (source.ChildIds != null && source.ChildIds.Count > 0)
            {
                table.childIds = string.Join(",", source.ChildIds.ToArray());
            }

            if (source.ContentMapIds != null && source.ContentMapIds.Count > 0)
            {
                table.contentMapIds = string.Join(",", source.ContentMapIds.ToArray());
            }

            if (source.ContentMapInfos != null && source.ContentMapInfos.Count > 0)
            {
                table.contentMapInfos = JsonConvert.SerializeObject(source.ContentMapInfos);
            }

            if (source.LinkModels != null && source.LinkModels.Count > 0)
            {
                table.link = JsonConvert.SerializeObject(source.LinkModels);
            }

            //将NodeModel对象的成员转换成成员dictionary（字典存储相关操作）
            var dictionary = new Dictionary<string, string>();
            // Font keys must match the ones ToModel reads: Name, size and style. Without a font
            // name, size is stored only when it is at least 8, so a size of 0 is omitted and the
            // model default applies on reload. Style is stored in every case.
            if (string.IsNullOrEmpty(source.FontName))
            {
                if (source.FontSize >= 8)
                    dictionary.Add("size", source.FontSize.ToString());
                dictionary.Add("style", source.FontStyle.ToString());
            }
            else
            {
                dictionary.Add("Name", source.FontName);
                dictionary.Add("size", source.FontSize.ToString());
                dictionary.Add("style", source.FontStyle.ToString());
            }

            if (dictionary.Count > 0)
            {
                table.font = MMNodeBaseUtils.DictionaryToString(dictionary);
            }
            else
            {
                table.font = "";
            }

            // Image size is always written, (0,0) included, so ToModel's empty-column branch is
            // reached only for rows written elsewhere.
            table.imageSize = MMNodeBaseUtils.KeyValuePairToSize(source.ImageSize);

            // Width values are turned into strings in the same key/value format that ToModel
            // parses, so 120 is stored as "120" and converted back to an int on load.
            if (source.CustomWidth != null && source.CustomWidth.Count > 0)
            {
                //借助 keyvaluePair<string,int>转化keyvaluePair<string, string>的方式将Int 类型转化为String类型再赋值给 NodeTable.CustomWidth
                var widthStrings = source.CustomWidth.ToDictionary(k => k.Key, k => k.Value.ToString());
                table.customWidth = MMNodeBaseUtils.DictionaryToString(widthStrings);
            }

            //考虑异常情况。防止源数据错误，数据无法存储在数据库中
            if (source.LeftNodeIDs != null && source.LeftNodeIDs.Count > 0)
            {
                table.leftNodeIDs = string.Join(",", source.LeftNodeIDs.ToArray());
            }
            if (source.RightNodeIDs != null && source.RightNodeIDs.Count > 0)
            {
                table.rightNodeIDs = string.Join(",", source.RightNodeIDs.ToArray());
            }

            table.imageUrl = source.ImageUrl;
            table.alignment = (int)source.Alignment;
            table.textColor = source.TextColor;
            table.backColor = source.BackColor;
            table.borderColor = source.BorderColor;

            // Formula and table collections are serialized even when null; Json.NET then writes
            // the text null, which ToModel deserializes back to null.
            table.formulaStr = JsonConvert.SerializeObject(source.FormulaModels);
            table.tableString = JsonConvert.SerializeObject(source.TableInfos);
            table.nodeImageUploaded = source.NodeImageUploaded;
            table.mainNodeColorNumber = source.MainNodeColorNumber;
            table.labelNodePosition = source.LabelNodePosition;
            // Text is stored as is; trailing whitespace is trimmed only when loading.
            table.text = source.Text;
            table.frontLineCap = (int)source.FrontLineCap;
            return table;
        }

        /// <summary>
        /// Maps rows in order through the node ToModel, so a malformed JSON column in any row makes
        /// the whole call throw.
        /// </summary>
        public static List<NodeModel> ToModelList(this List<NodeTable> sourceList)
        {
            var list = new List<NodeModel>();
            foreach (var source in sourceList)
            {
                var model = ToModel(source);
                list.Add(model);
            }

            return list;
        }

        /// <summary>
        /// Maps models in order through the node ToTable; null models become null rows.
        /// </summary>
        public static List<NodeTable> ToTableList(this List<NodeModel> sourceList)
        {
            var list = new List<NodeTable>();
            foreach (var source in sourceList)
            {
                var table = ToTable(source);
                list.Add(table);
            }

            return list;
        }
        #endregion

        #region RecycleTable 转换 RecycleRecord
        /// <summary>
        /// A null row gives a null record. The type column is cast to RecycleRecordType without
        /// validation.
        /// </summary>
        public static RecycleRecord ToRecycleRecord(this RecycleTable source)
        {
            return source == null ? null : new RecycleRecord()
            {
                identifier = source.identifier,
                type = (RecycleRecordType)source.type,
                name = source.name,
            };
        }

        /// <summary>
        /// The source's fields are read directly, so it must not be null. The enum type is stored
        /// as its underlying number, which ToRecycleRecord casts back.
        /// </summary>
        public static RecycleTable ToRecycleTable(this RecycleRecord source)
        {
            return new RecycleTable()
            {
                identifier = source.identifier,
                type = Convert.ToInt32(source.type),
                name = source.name,
            };
        }

        /// <summary>
        /// Maps records in order through ToRecycleTable, so a null element throws.
        /// </summary>
        public static List<RecycleTable> ToRecycleTableList(this List<RecycleRecord> sourceList)
        {
            var list = new List<RecycleTable>();
            foreach (var source in sourceList)
            {
                var table = ToRecycleTable(source);
                list.Add(table);
            }

            return list;
        }

        /// <summary>
        /// Maps rows in order through ToRecycleRecord; null rows become null records.
        /// </summary>
        public static List<RecycleRecord> ToRecycleRecordList(this List<RecycleTable> sourceList)
        {
            var list = new List<RecycleRecord>();
            foreach (var source in sourceList)
            {
                var model = ToRecycleRecord(source);
                list.Add(model);
            }

            return list;
        }
        #endregion

        #region 公式模型转换
        /// <summary>
        /// 将公式组表对象转化为公式组Model
        /// </summary>
        /// <param name="source">数据库公式组表</param>
        /// <returns>公式组Model</returns>
        public static FormulaGroupModel ToFormulaGroup(this FormulaGroupTable source)
        {
            // The group starts with an empty item list; items are not loaded by this conversion.
            return new FormulaGroupModel()
            {
                Identifier = source.identifier,
                Name = source.name,
                GroupIndex = source.groupindex,
                Type = (FormulaGroupType)source.type,
                FormulaItemModels = new List<FormulaItemModel>() 
            };
        }

        /// <summary>
        /// 将公式组表对象集合转化为公式组Model集合
        /// </summary>
        /// <param name="sourceList">数据库公式组表集合</param>
        /// <returns>公式组Model集合</returns>
        public static List<FormulaGroupModel> ToFormulaGroupList(this List<FormulaGroupTable> sourceList)
        {
            // Null or empty input gives an empty list rather than throwing, unlike the file and
            // node list converters.
            var list = new List<FormulaGroupModel>();
            //Any() 方法表示序列是否包含任何元素。 返回指定筛选条件的序列中任何元素都通过测试时为 true；否则为 false
            if (sourceList != null && sourceList.Any())
            {
                //List<T>.ForEach(Action<T>) 方法 对 List<T> 的每个元素执行指定操作。
                sourceList.ForEach(formulaGroupTable => {
                    var model = ToFormulaGroup(formulaGroupTable);
                    list.Add(model);
                });
            }
            return list;
        }

        /// <summary>
        /// 将公式组Model对象转化为公式组表对象
        /// </summary>
        /// <param name="source">公式组Model对象</param>
        /// <returns>数据库公式组表对象</returns>
        public static FormulaGroupTable ToFormulaGroupTable(this FormulaGroupModel source)
        {
            // FormulaItemModels are not written here; items are converted separately by
            // ToFormulaItemTable, each row carrying its groupIdentifier.
            return new FormulaGroupTable()
            {
                identifier = source.Identifier,
                name = source.Name,
                groupindex = source.GroupIndex,
                type = Convert.ToInt32(source.Type)
            };
        }

        /// <summary>
        /// 将公式组Model集合转化为数据库公式组表集合
        /// </summary>
        /// <param name="sourceList">公式集合模型对象</param>
        /// <returns>数据库公式组表对象</returns>
        public static List<FormulaGroupTable> ToFormulaGroupTableList(this List<FormulaGroupModel> sourceList)
        {
            var list = new List<FormulaGroupTable>();
            if (sourceList != null && sourceList.Any())
            {
                sourceList.ForEach(formulaGroupModel => {
                    var formulaGroup = ToFormulaGroupTable(formulaGroupModel);
                    list.Add(formulaGroup);
                });
            }
            return list;
        }

        /// <summary>
        /// 公式项Model转化为数据库表
        /// </summary>
        /// <param name="source">公式项Model</param>
        /// <returns>数据库公式项表</returns>
        public static FormulaItemTable ToFormulaItemTable(this FormulaItemModel source)
        {
            // Copies the identifier, key, group identifier and index one to one; the source must
            // not be null.
            return new FormulaItemTable()
            {
                identifier = source.Identifier,
                key = source.Key,
                groupIdentifier = source.GroupIdentifier,
                itemindex = source.ItemIndex
            };
        }

        /// <summary>
        /// 公式项Model集合转化为数据库表集合
        /// </summary>
        /// <param name="sourceList">公式项Model集合</param>
        /// <returns>数据库公式项表集合</returns>
        public static List<FormulaItemTable> ToFormulaItemTableList(this List<FormulaItemModel> sourceList)
        {
            // As with groups, null or empty input gives an empty list.
            var list = new List<FormulaItemTable>();
            if (sourceList != null && sourceList.Any())
            {
                sourceList.ForEach(formulaItemModel => {
                    var formulaItemTable = ToFormulaItemTable(formulaItemModel);
                    list.Add(formulaItemTable);
                });
            }
            return list;
        }
        #endregion

        /// <summary>
        /// 将Image文件转化为为Byte[]类型
        /// </summary>
        /// <param name="imagePath">图片地址</param>
        /// <returns>Byte[]类型</returns>
        private static byte[] ImageToByte(string imagePath)
        {
            //目前去掉特效处理，直接返回null
            return null;
        }
    }
}
