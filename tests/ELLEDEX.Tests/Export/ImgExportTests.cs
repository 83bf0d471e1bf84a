using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Infrastructure;
using ELLEDEX.Tests.Clone;
using MM.Constant.Enums;
using Xunit;

namespace ELLEDEX.Tests.Export
{
    public class ImgExportTests
    {
        // noise does not pack: a PNG of 1.5 MB or more, over the 1 MB image limit
        private static byte[] BigPng(int seed)
        {
            using (var bitmap = new Bitmap(640, 640, PixelFormat.Format32bppArgb))
            using (var stream = new MemoryStream())
            {
                var data = bitmap.LockBits(new Rectangle(0, 0, 640, 640), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                var bytes = new byte[data.Stride * data.Height];
                new Random(seed).NextBytes(bytes);
                Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
                bitmap.UnlockBits(data);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        private static NodeModel AddImage(MapModel map, byte[] image)
        {
            var node = SampleMap.Node(map, map.RootNodeModel, "img");
            node.NodeType = MMNodeType.Image;
            node.ContentImage = image;
            return node;
        }

        private static string Export(MapModel map, Action afterStart = null, int waitSeconds = 30, string folder = null)
        {
            folder = folder ?? Path.Combine(Path.GetTempPath(), "elledex-export-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            var finished = new ManualResetEventSlim();
            ImgExportProcessor.GetInstance().ExportImgForMapModel(map, folder, () => finished.Set());
            afterStart?.Invoke();
            finished.Wait(TimeSpan.FromSeconds(waitSeconds));
            return folder;
        }

        [Fact]
        public void ImagesOfAMapAreWrittenToAFolderLargeOnesCompressed()
        {
            SampleMap.UseTempHome("export");
            var map = SampleMap.Build();
            var small = map.RootNodeModel.Children[1];
            var big = AddImage(map, BigPng(1));
            Assert.True(big.ContentImage.Length > 1048576);
            map.SaveImage();

            string folder = Export(map);

            Assert.Equal(small.ContentImage, File.ReadAllBytes(Path.Combine(folder, small.Identifier)));
            var compressed = File.ReadAllBytes(Path.Combine(folder, big.Identifier));
            Assert.True(compressed.Length < 1048576);
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, compressed.Take(2));
            Assert.Equal(2, Directory.GetFiles(folder).Length);

            // the node's own image file keeps its bytes; exporting again replaces the files there
            Assert.Equal(big.ContentImage, File.ReadAllBytes(new ImgExportTask().GetContentImagePath(big)));
            File.WriteAllBytes(Path.Combine(folder, big.Identifier), new byte[1]);
            Export(map, folder: folder);
            Assert.Equal(compressed, File.ReadAllBytes(Path.Combine(folder, big.Identifier)));
        }

        [Fact]
        public void LargeImageWithoutAFileAndLargeFileWithoutContentAreCompressed()
        {
            SampleMap.UseTempHome("export-large");
            var map = SampleMap.Build();
            map.RootNodeModel.Children.RemoveAt(1);
            var stored = AddImage(map, BigPng(4));
            map.SaveImage();
            byte[] original = stored.ContentImage;
            stored.ContentImage = null;
            var unsaved = AddImage(map, BigPng(5));

            string folder = Export(map);

            foreach (var node in new[] { stored, unsaved })
            {
                var exported = File.ReadAllBytes(Path.Combine(folder, node.Identifier));
                Assert.True(exported.Length < 1048576);
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, exported.Take(2));
            }
            Assert.Equal(original, File.ReadAllBytes(new ImgExportTask().GetContentImagePath(stored)));
        }

        [Fact]
        public void EmptyMapFinishesAtOnceAndCancelDropsQueuedImages()
        {
            SampleMap.UseTempHome("export-cancel");
            var empty = new MapModel { Identifier = "e", RootNodeModel = new NodeModel { Identifier = "r" } };
            var finished = false;
            string folder = Path.Combine(Path.GetTempPath(), "elledex-export-" + Guid.NewGuid());
            ImgExportProcessor.GetInstance().ExportImgForMapModel(empty, folder, () => finished = true);
            Assert.True(finished);

            // three slow (compressed) images run at once; the two after them wait in the queue and are dropped
            var map = SampleMap.Build();
            map.RootNodeModel.Children.RemoveAt(1);
            var big = Enumerable.Range(1, 3).Select(i => AddImage(map, BigPng(i))).ToList();
            var queued = Enumerable.Range(0, 2).Select(i => AddImage(map, SampleMap.Png(Color.Blue))).ToList();
            map.SaveImage();
            folder = Export(map, () => ImgExportProcessor.GetInstance().CancelAllTasks(), 3);

            Assert.All(queued, n => Assert.False(File.Exists(Path.Combine(folder, n.Identifier))));

            // an export after the cancel still runs to its end
            var next = SampleMap.Build();
            folder = Export(next, null, 20);
            Assert.True(File.Exists(Path.Combine(folder, next.RootNodeModel.Children[1].Identifier)));
        }
    }
}
