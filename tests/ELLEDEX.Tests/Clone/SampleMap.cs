using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using MM.Constant.Enums;

namespace ELLEDEX.Tests.Clone
{
    /// <summary>
    /// Builds a small map: root "Plan" with left child "A" (child "A1") and right image child "Pic".
    /// </summary>
    internal static class SampleMap
    {
        public static void UseTempHome(string name)
        {
            string home = Path.Combine(Path.GetTempPath(), "elledex-" + name + "-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("ELLEDEX_HOME", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home); // node images go under ApplicationData
        }

        public static MapModel Build(string name = "Plan")
        {
            var map = new MapModel { Identifier = Guid.NewGuid().ToString(), Name = name, FileType = MMMapType.MMap };
            var root = Node(map, null, name);
            var a = Node(map, root, "A");
            Node(map, a, "A1");
            var pic = Node(map, root, "Pic");
            pic.NodeType = MMNodeType.Image;
            pic.ContentImage = Png(Color.Red);
            root.LeftNodeIDs.Add(a.Identifier);
            root.RightNodeIDs.Add(pic.Identifier);
            map.RootNodeModel = root;
            map.RootNodeId = root.Identifier;
            return map;
        }

        public static NodeModel Node(MapModel map, NodeModel parent, string text)
        {
            var node = new NodeModel { Identifier = Guid.NewGuid().ToString(), Text = text, MapId = map.Identifier, MapModel = map, Parent = parent, ParentId = parent?.Identifier };
            parent?.Children.Add(node);
            parent?.ChildIds.Add(node.Identifier);
            return node;
        }

        public static byte[] Png(Color color, int size = 8)
        {
            using (var bitmap = new Bitmap(size, size))
            using (var stream = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bitmap)) g.Clear(color);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
