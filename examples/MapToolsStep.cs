using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using ELLEDEX.Business.Model.Adapter;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.ContentMap;
using ELLEDEX.Business.Model.Extension;
using ELLEDEX.Business.Model.Link;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using ELLEDEX.Infrastructure;
using MM.Constant.Enums;

namespace ELLEDEX.Example
{
    /// <summary>
    /// 004 map tools: restore from the recycle bin side, clone, links, image export.
    /// Each step works in its own temporary data folder.
    /// </summary>
    internal static class MapToolsStep
    {
        private static void NewHome(string name)
        {
            string home = Path.Combine(Path.GetTempPath(), "elledex-example-" + name + "-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("ELLEDEX_HOME", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home); // node images live under ApplicationData
        }

        private static MapModel Build(string name)
        {
            var map = new MapModel { Identifier = Guid.NewGuid().ToString(), Name = name, FileType = MMMapType.MMap };
            var root = Node(map, null, name);
            var a = Node(map, root, "A");
            Node(map, a, "A1");
            var pic = Node(map, root, "Pic");
            pic.NodeType = MMNodeType.Image;
            pic.ContentImage = Png(8, new Random(0));
            root.LeftNodeIDs.Add(a.Identifier);
            root.RightNodeIDs.Add(pic.Identifier);
            map.RootNodeModel = root;
            map.RootNodeId = root.Identifier;
            return map;
        }

        private static NodeModel Node(MapModel map, NodeModel parent, string text)
        {
            var node = new NodeModel { Identifier = Guid.NewGuid().ToString(), Text = text, MapId = map.Identifier, MapModel = map, Parent = parent, ParentId = parent?.Identifier };
            parent?.Children.Add(node);
            parent?.ChildIds.Add(node.Identifier);
            return node;
        }

        // random pixels: a PNG that does not pack, so size 640 gives over 1 MB
        private static byte[] Png(int size, Random random)
        {
            using (var bitmap = new Bitmap(size, size, PixelFormat.Format32bppArgb))
            using (var stream = new MemoryStream())
            {
                var data = bitmap.LockBits(new Rectangle(0, 0, size, size), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                var bytes = new byte[data.Stride * size];
                random.NextBytes(bytes);
                Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
                bitmap.UnlockBits(data);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        private static string Tree(NodeModel node) =>
            node.Text + (node.Children.Count == 0 ? "" : "(" + string.Join(",", node.Children.Select(Tree)) + ")");

        private static string Short(string id) => id.Length > 8 ? id.Substring(0, 8) : id;

        public static string Restore()
        {
            NewHome("restore");
            var folder = new MapModel { Identifier = Guid.NewGuid().ToString(), Name = "My files", IsRootFolder = true };
            var old = Build("Old");
            MapModelClone.AddSubModel(old, folder);
            new MapRepository(DatabaseType.SQLite).SaveData(folder);

            var restored = Build("Restored");
            var model = new DataRestoreModel();
            model.tfiles.Add(restored.ToEntity());
            model.tnodes.AddRange(restored.NodeModels.Select(n => n.ToEntity()));
            bool? result = null;
            var done = new ManualResetEventSlim();
            model.Restore(success => { result = success; done.Set(); });
            if (!done.Wait(TimeSpan.FromSeconds(30))) throw new TimeoutException("restore did not call back");

            var map = new MapRepository(DatabaseType.SQLite).GetModel(restored.Identifier);
            var nodes = new NodeRepository(DatabaseType.SQLite).GetListByIdList(restored.NodeModels.Select(n => n.Identifier).ToList());
            var record = new RecycleRepository().GetAll().Single();
            var recycled = new MapRepository(DatabaseType.DataBase).LoadAllData(true);
            return $"restore success={result}; user store: map '{map.Name}' with nodes {string.Join(",", nodes.Select(n => n.Text ?? "[image]"))}; " +
                   $"recycle bin: record '{record.name}' ({record.identifier}), holding map '{recycled.ChildFileModels.Single().Name}' ({recycled.ChildFileModels[0].Identifier})";
        }

        public static string Clone()
        {
            NewHome("clone");
            var map = Build("Plan");
            var sub = Build("Sub");
            var a = map.RootNodeModel.Children[0];
            a.ContentMapModels.Add(sub);
            a.ContentMapIds.Add(sub.Identifier);
            a.ContentMapInfos.Add(new ContentMapInfo(sub.Identifier, ContentMapType.Migrated));
            MapModelClone.AddSubModel(sub, map);

            var copy = map.CloneMapModel();
            var root = copy.RootNodeModel;
            var pic = root.Children[1];
            var subCopy = copy.ChildFileModels.Single();
            return $"map {Short(map.Identifier)} -> copy {Short(copy.Identifier)} (source {Short(copy.SourceId)}), tree {Tree(root)}, " +
                   $"root {Short(map.RootNodeId)} -> {Short(copy.RootNodeId)}, left [{string.Join(",", root.LeftChildren.Select(n => n.Text))}] right [{string.Join(",", root.RightChildren.Select(n => n.Text))}], " +
                   $"image node {Short(pic.Identifier)} from {Short(pic.SourceImageID)} with {pic.ContentImage.Length} bytes, " +
                   $"sub-map '{subCopy.Name}' {Short(sub.Identifier)} -> {Short(subCopy.Identifier)} tree {Tree(subCopy.RootNodeModel)}";
        }

        public static string Links()
        {
            NewHome("links");
            var map = Build("Plan");
            var a1 = map.RootNodeModel.Children[0].Children[0];
            var pic = map.RootNodeModel.Children[1];
            pic.Text = "see A1 and site";
            var manager = LinkNodeManager.GetInstance();
            var found = manager.SearchNodeTextMatchedNodes("A", pic);
            var toNode = manager.GenerateNodeLinkForSourceNode(new Range(4, 2), "A1", a1);
            var toUrl = manager.GenerateNodeLinkForUrl(new Range(11, 4), "site", "https://example.com");
            pic.LinkModels.Add(toNode);
            pic.LinkModels.Add(toUrl);

            // A1 is deleted and made again under the same path; a link to a path that is gone is marked lost
            map.RootNodeModel.Children[0].Children.Clear();
            var again = Node(map, map.RootNodeModel.Children[0], "A1");
            var gone = manager.GenerateNodeLinkForSourceNode(new Range(0, 3), "see", a1);
            gone.LinkPath = "Plan.B";
            gone.LinkNodeId = "deleted";
            pic.LinkModels.Add(gone);
            manager.ValidateAndRepairNodeLinkForMap(map);
            manager.DeleteNodeLinkForSourceNode(new Range(11, 4), "site", pic);
            int level = 0;
            return $"search 'A': {string.Join(", ", found.Select(f => f.LinkPath + " (brief " + f.BriefLinkPath + ", level " + f.level + ")"))}; " +
                   $"url checks: https://example.com={manager.CheckTargetStringIsUri("https://example.com")}, www.example.com={manager.CheckTargetStringIsUri("www.example.com")}, 'example'={manager.CheckTargetStringIsUri("example")}; " +
                   $"node link {toNode.LinkPath} now to the new A1: {toNode.LinkNodeId == again.Identifier}, lost link '{gone.LinkText}' lost={gone.LinkIsLost}; " +
                   $"links left after deleting the url link: {string.Join(",", pic.LinkModels.Select(l => l.LinkText))}; brief node path {manager.GetNodePath(new NodeModel { Text = "a rather long node text", MapModel = map, Parent = again }, ref level, true)}";
        }

        public static string Export()
        {
            NewHome("export");
            var map = Build("Plan");
            var big = Node(map, map.RootNodeModel, "Photo");
            big.NodeType = MMNodeType.Image;
            big.ContentImage = Png(640, new Random(1));
            map.SaveImage();
            string folder = Path.Combine(Path.GetTempPath(), "elledex-example-export-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            var finished = new ManualResetEventSlim();
            ImgExportProcessor.GetInstance().ExportImgForMapModel(map, folder, () => finished.Set());
            if (!finished.Wait(TimeSpan.FromSeconds(30))) throw new TimeoutException("export did not finish");
            return $"exported to {folder}: " + string.Join(", ", map.NodeModels.Where(n => n.NodeType == MMNodeType.Image)
                .Select(n => $"{n.Text} {n.ContentImage.Length} bytes -> {new FileInfo(Path.Combine(folder, n.Identifier)).Length} bytes"));
        }
    }
}
