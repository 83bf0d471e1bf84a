/*
 * Converts map and node models to their export counterparts and back again. Each map conversion
 * copies its own fields, recurses into its child maps and hands its root node to the node
 * conversion, which recurses through children and bracket sub-nodes. On import, ToModel rebuilds
 * the back-links (ParentFileModel, Parent, MapModel). It also re-attaches child maps to nodes by
 * content-map id and rebuilds left and right child lists from id lists. For image nodes it may
 * load the picture bytes from a temp folder file named after the node's Identifier. Colors travel
 * as numeric RGBA lists and fonts as a string dictionary.
 */
using ELLEDEX.Business.Model.Bracket;
using ELLEDEX.Business.Model.ContentMap;
using ELLEDEX.Business.Model.Formula;
using ELLEDEX.Business.Model.Link;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using MM.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Media;

namespace ELLEDEX.Business.Model.Extension
{
    /// <summary>
    /// 业务对象转实体对象扩展方法
    /// </summary>
    public static class BusinessToExportExtension
    {
        #region 公共方法

        /// <summary>
        /// 将MapModel转换成导出文件MMMapExportModel.
        /// </summary>
        /// <param name="source">MapModel.</param>
        /// <returns>导出文件MMMapExportModel.</returns>
        public static MMMapExportModel ToExportEntity(this MapModel source)
        {
            // A null map yields null, so a null entry among child maps is passed through as a null
            // entry instead of stopping the export.
            if (source is null)
            {
                return null;
            }

            MMMapExportModel target = new MMMapExportModel();
            // CopyTo runs first, so for any field it also fills, the explicit assignments below
            // decide the final value.
            source.CopyTo(target);

            target.parentId = source.ParentId;
            // When ChildIds is null, childsIdentifiers keeps whatever the new export model holds.
            if (source.ChildIds != null)
            {
                target.childsIdentifiers = source.ChildIds.ToList();
            }

            target.rootNodeId = source.RootNodeId;
            target.name = source.Name;
            target.skinIndex = source.SkinIndex;
            // isFolded takes Expanded unchanged, with no negation, and ToModel copies it back the
            // same way, so a round trip keeps the value.
            target.isFolded = source.Expanded;
            // Enum fields are stored as their integer values and cast back to the same enum types
            // in ToModel.
            target.fileType = (int)source.FileType;
            target.layoutType = (int)source.LayoutType;
            target.lineType = (int)source.LineType;
            target.theXAxisSpacingValue = source.TheXAxisSpacingValue;
            target.theYAxisSpacingValue = source.TheYAxisSpacingValue;

            // 子BasicInfo
            if (source.ChildFileModels != null)
            {
                target.childFileModels = new List<MMMapExportModel>();
                // Each child map goes through this same method, so the whole tree of child maps,
                // each with its node tree, is exported.
                foreach (var childMap in source.ChildFileModels)
                {
                    target.childFileModels.Add(childMap.ToExportEntity());
                }
            }

            if (source.RootNodeModel != null)
            {
                target.rootNodeModel = source.RootNodeModel.ToExportEntity();
            }

            return target;
        }

        /// <summary>
        /// 将导出文件对象转换成 图文件.
        /// </summary>
        /// <param name="source">导出文件对象.</param>
        /// <returns>图文件.</returns>
        public static MapModel ToModel(this MMMapExportModel source)
        {
            if (source is null)
            {
                return null;
            }

            // 先实现根节点
            MapModel target = new MapModel();
            // As on export, CopyTo runs before the explicit assignments, so those assignments win
            // for any field both set.
            source.CopyTo(target);
            target.ParentId = source.parentId;
            if (source.childsIdentifiers != null)
            {
                target.ChildIds = new ObservableCollection<string>(source.childsIdentifiers);
            }

            target.RootNodeId = source.rootNodeId;
            target.Name = source.name;
            target.SkinIndex = source.skinIndex;
            target.Expanded = source.isFolded;
            target.FileType = (MMMapType)source.fileType;
            target.LayoutType = (PageLayoutType)source.layoutType;
            target.LineType = (MMLineType)source.lineType;
            target.TheXAxisSpacingValue = source.theXAxisSpacingValue;
            target.TheYAxisSpacingValue = source.theYAxisSpacingValue;

            // 增加子BasicInfo
            if (source.childFileModels != null)
            {
                // Child maps are converted and added before the node tree is handled, because the
                // content-map matching below searches target.ChildFileModels. Each child also gets
                // ParentFileModel pointing back to this map.
                foreach (var childMap in source.childFileModels)
                {
                    var child = childMap.ToModel();
                    target.ChildFileModels.Add(child);
                    child.ParentFileModel = target;
                }
            }

            // 实现NodeModels
            if (source.rootNodeModel != null)
            {
                var rootModel = source.rootNodeModel.ToModel();

                target.RootNodeModel = rootModel;
                // For every node that lists content-map ids, each direct child map whose
                // Identifier is among them is added to that node's ContentMapModels. Example:
                // ContentMapIds {"a","b"} with child maps "a" and "c" attaches only "a". Only
                // target.ChildFileModels is searched, so ids of deeper child maps find nothing
                // here.
                foreach (var nodeModel in target.NodeModels.Where(s => s.ContentMapIds != null && s.ContentMapIds.Any()))
                {
                    foreach (var childMap in target.ChildFileModels)
                    {
                        if (nodeModel.ContentMapIds.Contains(childMap.Identifier))
                        {
                            nodeModel.ContentMapModels.Add(childMap);
                        }
                    }
                }

                // The root node's MapModel back-link is set last, after the content maps are
                // attached.
                rootModel.MapModel = target;
            }

            return target;
        }

        /// <summary>
        /// 将BasicInfo列表对象批量转换成 导出文档对象.
        /// </summary>
        /// <param name="sourceList">BasicInfo列表对象.</param>
        /// <returns>导出文档对象.</returns>
        public static List<MMMapExportModel> ToExportList(this List<MapModel> sourceList)
        {
            var target = new List<MMMapExportModel>();

            // Order and count are kept, one entry per input, and a null element gives a null
            // entry. The list itself must not be null.
            foreach (var source in sourceList)
            {
                var item = source.ToExportEntity();
                target.Add(item);
            }

            return target;
        }

        /// <summary>
        /// 将导出文档对象转换成 BasicInfo列表对象.
        /// </summary>
        /// <param name="sourceList">导出文档对象.</param>
        /// <returns>BasicInfo列表对象.</returns>
        public static List<MapModel> ToModelList(this List<MMMapExportModel> sourceList)
        {
            var target = new List<MapModel>();

            // Same shape as ToExportList: one model per export entry, in order, with a null entry
            // for a null element.
            foreach (var source in sourceList)
            {
                var item = source.ToModel();
                target.Add(item);
            }

            return target;
        }

        #endregion

        #region MMNodeExportModel和NodeModel

        /// <summary>
        /// 将节点model转换成导出用model
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static MMNodeExportModel ToExportEntity(this NodeModel source)
        {
            if (source is null)
            {
                return null;
            }

            var target = new MMNodeExportModel();

            //1、转换属性
            source.CopyTo(target);
            // SerializeObject is called on the export model right after CopyTo, and ToModel
            // mirrors this by calling DeserializeObject on the node model right after its own
            // CopyTo.
            target.SerializeObject();

            #region Text节点属性内容

            target.parentId = source.ParentId;
            target.mapId = source.MapId;
            target.nodeType = (int)source.NodeType;
            target.labelNodePosition = source.LabelNodePosition;
            target.isFloatingTheme = source.IsFloatingTheme;
            target.floatingThemePosition = source.FloatingThemePosition;
            target.iconData = source.IconData;
            target.text = source.Text;

            // For image nodes the text is dropped and the image URL is exported instead. Other
            // node types keep their text, and imgUrl stays as CopyTo left it.
            if (source.NodeType == MMNodeType.Image)
            {
                target.text = null;
                target.imgUrl = source.ImageUrl;
            }

            target.isFolded = source.IsFolded;
            // ChildIds is read here without a null check, so it must be non-null on every node
            // exported.
            target.childIds = source.ChildIds.ToList();

            // Font keys are "Name", "size" and "style", matched exactly by ToModel. Size and style
            // are written with ToString and parsed back with Convert.ToInt16, so they only
            // round-trip as whole numbers in short range; for example, 14 becomes "14" and then 14
            // again.
            target.font = new Dictionary<string, string>();
            target.font.Add("Name", source.FontName);
            target.font.Add("size", source.FontSize.ToString());
            target.font.Add("style", source.FontStyle.ToString());
            // A null or empty color leaves its export list unset, and a set color becomes [R, G,
            // B, A] through ListFromColor.
            if (!string.IsNullOrEmpty(source.TextColor))
            {
                target.textColor = ListFromColor(source.TextColor);
            }

            if (!string.IsNullOrEmpty(source.BorderColor))
            {
                target.borderColor = ListFromColor(source.BorderColor);
            }

            if (!string.IsNullOrEmpty(source.BackColor))
            {
                target.contentColor = ListFromColor(source.BackColor);
            }

            // Image size is stored as the two-element list [Key, Value], which is the exact shape
            // ToModel requires before it restores the size.
            target.imageSize = new List<double>();
            target.imageSize.Add(source.ImageSize.Key);
            target.imageSize.Add(source.ImageSize.Value);
            if (source.ContentMapIds != null)
            {
                target.contentmapIds = source.ContentMapIds.ToList();
            }

            if (source.ContentMapInfos != null)
            {
                target.contentMapInfos = source.ContentMapInfos.ToList();
            }

            if (source.LeftNodeIDs != null)
            {
                target.leftNodeIDs = source.LeftNodeIDs.ToList();
            }

            if (source.RightNodeIDs != null)
            {
                target.rightNodeIDs = source.RightNodeIDs.ToList();
            }

            if (source.CustomWidth != null)
            {
                target.customContentWidth = source.CustomWidth;
            }

            target.alignment = (int)source.Alignment;

            #endregion

            #region 二级节点属性

            // Child nodes are exported by recursion, so the whole subtree below this node ends up
            // in children.
            if (source.Children != null)
            {
                target.children = new List<MMNodeExportModel>();
                foreach (var child in source.Children)
                {
                    MMNodeExportModel eSub = child.ToExportEntity();
                    target.children.Add(eSub);
                }
            }
            #endregion

            #region 三级节点属性
            // Each of the three blocks catches and logs its own exception. A failure in formulas,
            // brackets or links leaves only that part incomplete, while the other blocks still run
            // and the node is still returned.
            try
            {
               if (source.FormulaModels != null)
               {
                    target.formulaString = source.FormulaModels.ToList();
               }
            }
            catch (Exception ex)
            {
                Logger.LogException("公式信息转换失败", ex);
            }

            try
            {
                if (source.BracketData != null)
                {
                    target.bracketNodes = new List<MMNodeExportModel>();
                    // Each bracket's SubNode is exported recursively. If one throws, bracketNodes
                    // keeps the entries converted before it.
                    foreach (var item in source.BracketData)
                    {
                        MMNodeExportModel eSub = item.SubNode.ToExportEntity();
                        target.bracketNodes.Add(eSub);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("概要节点添加", ex);
            }

            try
            {
                if (source.LinkModels != null)
                {
                    target.linkModels = source.LinkModels.ToList();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("导入导出-节点链接信息转换失败", ex);
            }

            #endregion

            return target;
        }

        /// <summary>
        /// 将导出用model 的值复制到一般的Model
        /// </summary>
        /// <param name="source">源对象.</param>
        /// <returns>转换后的对象.</returns>
        public static NodeModel ToModel(this MMNodeExportModel source)
        {
            if (source is null)
            {
                return null;
            }

            var target = new NodeModel();

            // 先把简单的copy过来
            source.CopyTo(target);

            // 反序列化
            target.DeserializeObject();

            // 申明结点的类型
            target.ParentId = source.parentId;
            target.MapId = source.mapId;
            target.NodeType = (MMNodeType)source.nodeType;

            target.IsFolded = source.isFolded;

            target.Text = source.text;
            target.ImageUrl = source.imgUrl;
            target.LabelNodePosition = source.labelNodePosition;

            target.IsFloatingTheme = source.isFloatingTheme;
            target.FloatingThemePosition = source.floatingThemePosition;
            target.IconData = source.iconData;
            // A missing child id list becomes an empty collection, so ChildIds is never null after
            // import.
            if (source.childIds is null)
            {
                target.ChildIds = new ObservableCollection<string>();
            }
            else
            {
                target.ChildIds = new ObservableCollection<string>(source.childIds);
            }

            if (source.customContentWidth != null)
            {
                target.CustomWidth = source.customContentWidth;
            }

            // Each font key is applied only if it is present, so a partial dictionary leaves the
            // other font fields as the earlier steps set them. Convert.ToInt16 throws on a value
            // that is not a whole number in short range.
            if (source.font != null)
            {
                if (source.font.ContainsKey("Name"))
                {
                    target.FontName = source.font["Name"];
                }

                if (source.font.ContainsKey("size"))
                {
                    target.FontSize = Convert.ToInt16(source.font["size"]);
                }

                if (source.font.ContainsKey("style"))
                {
                    target.FontStyle = Convert.ToInt16(source.font["style"]);
                }
            }

            // A color from the list is applied only when that field is still empty after CopyTo
            // and DeserializeObject, so a value set there takes precedence.
            if (string.IsNullOrEmpty(target.TextColor))
            {
                target.TextColor = ColorFromList(source.textColor);
            }

            if (string.IsNullOrEmpty(target.BorderColor))
            {
                target.BorderColor = ColorFromList(source.borderColor);
            }

            if (string.IsNullOrEmpty(target.BackColor))
            {
                target.BackColor = ColorFromList(source.contentColor);
            }

            // Only an exactly two-element list is accepted, and the doubles are truncated to int,
            // so [120.7, 80] becomes (120, 80).
            if (source.imageSize != null && source.imageSize.Count == 2)
            {
                target.ImageSize = new KeyValuePair<int, int>((int)source.imageSize[0], (int)source.imageSize[1]);
            }

            if (source.contentmapIds != null)
            {
                target.ContentMapIds = new ObservableCollection<string>(source.contentmapIds);
            }

            if (source.contentMapInfos != null)
            {
                target.ContentMapInfos = new ObservableCollection<ContentMapInfo>(source.contentMapInfos);
            }

            if (source.leftNodeIDs != null)
            {
                target.LeftNodeIDs = new ObservableCollection<string>(source.leftNodeIDs);
            }

            if (source.rightNodeIDs != null)
            {
                target.RightNodeIDs = new ObservableCollection<string>(source.rightNodeIDs);
            }

            target.FormulaModels = new ObservableCollection<FormulaModel>(source.formulaString);
            target.LinkModels = new ObservableCollection<LinkModel>(source.linkModels);
            // When GetExImagePath returns an empty string, because the path falls outside the temp
            // folder or no file exists, the ContentImage from the earlier steps is kept.
            if (source.nodeType == (int)MMNodeType.Image)
            {
                //图片节点处理
                string savePath = GetExImagePath(target.Identifier);
                if (!string.IsNullOrEmpty(savePath))
                {
                    target.ContentImage = ReadFileToByte(savePath);
                }
            }

            target.Alignment = (MMTextAlignment)source.alignment;

            if (source.children != null)
            {
                target.Children = new ObservableCollection<NodeModel>();
                foreach (var child in source.children)
                {
                    var childModel = child.ToModel();
                    // Each converted child gets Parent set to this node before it is added.
                    childModel.Parent = target;
                    target.Children.Add(childModel);
                }

                // LeftChildren and RightChildren are rebuilt in the order of their id lists by
                // looking each id up among the converted Children. Ids with no matching child are
                // skipped, and the first match wins; for example, leftNodeIDs ["b","x"] with
                // children a, b, c gives LeftChildren [b]. Both lists are built only when children
                // exist.
                if (source.leftNodeIDs != null)
                {
                    target.LeftChildren = new ObservableCollection<NodeModel>();
                    foreach (var childId in source.leftNodeIDs)
                    {
                        foreach (var child in target.Children)
                        {
                            if (child.Identifier.Equals(childId))
                            {
                                target.LeftChildren.Add(child);
                                break;
                            }
                        }
                    }
                }

                if (source.rightNodeIDs != null)
                {
                    target.RightChildren = new ObservableCollection<NodeModel>();
                    foreach (var childId in source.rightNodeIDs)
                    {
                        foreach (var child in target.Children)
                        {
                            if (child.Identifier.Equals(childId))
                            {
                                target.RightChildren.Add(child);
                                break;
                            }
                        }
                    }
                }
            }

            // Bracket sub-nodes are attached only when BracketData already exists from the earlier
            // steps. Each converted node goes to the bracket whose subNodeId equals its
            // identifier, and a node with no matching bracket is dropped.
            if (source.bracketNodes != null && target.BracketData != null)
            {
                foreach (var subExNode in source.bracketNodes)
                {
                    var subModel = subExNode.ToModel();
                    var data = target.BracketData.Find(p => p.subNodeId == subExNode.identifier);
                    if (data != null)
                    {
                        data.SubNode = subModel;
                    }
                }
            }

            return target;
        }

        /// <summary>
        ///批量将 节点model 的值复制到一般的Model
        /// </summary>
        /// <param name="sourceList">源对象列表.</param>
        /// <returns>转换后的对象列表.</returns>
        public static List<NodeModel> ToModelList(this List<MMNodeExportModel> sourceList)
        {
            var target = new List<NodeModel>();

            foreach (var source in sourceList)
            {
                var item = source.ToModel();
                target.Add(item);
            }

            return target;
        }

        /// <summary>
        /// 批量将节点Model转换成导出用model
        /// </summary>
        /// <param name="sourceList">源对象列表.</param>
        /// <returns>转换后的对象列表.</returns>
        public static List<MMNodeExportModel> ToExportList(this List<NodeModel> sourceList)
        {
            var target = new List<MMNodeExportModel>();
            foreach (var source in sourceList)
            {
                var item = source.ToExportEntity();
                target.Add(item);
            }

            return target;
        }

        /// <summary>
        /// 导入颜色
        /// </summary>
        /// <param name="colorList"></param>
        /// <returns></returns>
        private static string ColorFromList(List<double> colorList)
        {
            // A null list gives null, and fewer than three entries give an empty string. Three
            // entries give an opaque color with alpha 255. With four or more, index 3 is the alpha
            // and the rest are ignored. For example, [255, 128, 0] becomes R 255, G 128, B 0, A
            // 255, with each value cast to byte, before ColorUtil formats it.
            if (colorList == null)
            {
                return null;
            }


            if (colorList.Count < 3)
            {
                return @"";
            }

            return ColorUtil.ColorToRGBAHex(Color.FromArgb(colorList.Count > 3 ? (byte)colorList[3] : (byte)255, (byte)colorList[0], (byte)colorList[1], (byte)colorList[2]));
        }

        /// <summary>
        /// 导出颜色
        /// </summary>
        /// <param name="colorStr"></param>
        /// <returns></returns>
        public static List<double> ListFromColor(string colorStr)
        {
            // The order R, G, B, A matches what ColorFromList reads, so a color written here reads
            // back with its alpha.
            var color = ColorUtil.RGBAHexToColor(colorStr);
            return new List<double>() { color.R, color.G, color.B, color.A };
        }


        /// <summary>
        ///  从结点的图片ID获得临时路径
        /// </summary>
        /// <param name="identifier">图片ID</param>
        /// <returns></returns>
        private static string GetExImagePath(string identifier)
        {
            // The identifier is appended to a fixed temp image folder under the user's
            // ApplicationData. The result is an empty string when that path resolves outside the
            // folder, as an identifier containing .. segments would, or when no file exists there.
            string tempFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\MindMaker\\1.0.0.0\\temp\\image";
            string imgPath = tempFolder + "\\" + identifier;
            if (!IsInsideFolder(tempFolder, imgPath))
            {
                return "";
            }

            if (!File.Exists(imgPath))
            {
                return "";
            }

            return imgPath;
        }

        /// <summary>
        /// 判断路径是否位于指定文件夹内
        /// </summary>
        /// <param name="folder">文件夹.</param>
        /// <param name="path">路径.</param>
        /// <returns>是否位于文件夹内.</returns>
        private static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                // The folder is normalized to end in exactly one separator before the prefix test,
                // so a sibling such as image2\f does not count as inside image. The comparison
                // ignores case, and any exception from resolving either path gives false.
                string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 读取文件到byte
        /// </summary>
        /// <param name="fileName">文件名.</param>
        /// <returns>字节数组.</returns>
        private static byte[] ReadFileToByte(string fileName)
        {
            FileStream pFileStream = null;
            // On any failure the error is logged and an empty array, not null, is returned. The
            // stream is closed in finally whether the read succeeded or not.
            byte[] pReadByte = new byte[0];

            try
            {
                pFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                BinaryReader r = new BinaryReader(pFileStream);
                r.BaseStream.Seek(0, SeekOrigin.Begin);    //将文件指针设置到文件开头
                pReadByte = r.ReadBytes((int)r.BaseStream.Length);
            }
            catch (Exception ex)
            {
                Logger.LogException(@"读取图片错误", ex);
            }
            finally
            {
                if (pFileStream != null)
                {
                    pFileStream.Close();
                }
            }

            return pReadByte;
        }
        #endregion
    }
}
