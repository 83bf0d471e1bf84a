using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using ELLEDEX.Business.Model.Extension;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using MM.Constant.Enums;
using Xunit;

namespace ELLEDEX.Tests.Model
{
    public class ConversionTests
    {
        internal static NodeModel Node()
        {
            return new NodeModel
            {
                Identifier = "n1", MapId = "m1", ParentId = "p1", NodeType = MMNodeType.Topic, Text = "a+b",
                ChildIds = new ObservableCollection<string> { "c1", "c2" }, FontName = "Arial", FontSize = 12, FontStyle = 1,
                CustomWidth = new Dictionary<string, int> { { "w", 120 } }, ImageSize = new KeyValuePair<int, int>(30, 40),
                Alignment = MMTextAlignment.Center, BackColor = "#FF0000", IsFolded = true,
            };
        }

        [Fact]
        public void NodeSurvivesTableJsonAndExport()
        {
            var back = Node().ToTable().ToModel();
            Assert.Equal(new[] { "c1", "c2" }, back.ChildIds);
            Assert.Equal("Arial", back.FontName);
            Assert.Equal(12, back.FontSize);
            Assert.Equal(120, back.CustomWidth["w"]);
            Assert.Equal(new KeyValuePair<int, int>(30, 40), back.ImageSize);
            Assert.Equal(MMTextAlignment.Center, back.Alignment);
            Assert.True(back.IsFolded);

            var server = Node().ToEntity().ToModel();
            Assert.Equal("a+b", server.Text);
            Assert.Equal(new[] { "c1", "c2" }, server.ChildIds);
            Assert.Equal(MMNodeType.Topic, server.NodeType);

            var node = Node();
            node.TextColor = "#1E90FFFF";
            node.BackColor = "#FFFFE0FF";
            var export = node.ToExportEntity();
            Assert.Equal("n1", export.identifier);
            Assert.Equal(new[] { "c1", "c2" }, export.childIds);
            Assert.Equal((int)MMNodeType.Topic, export.nodeType);
            var imported = export.ToModel();
            Assert.Equal(("n1", "a+b", "p1"), (imported.Identifier, imported.Text, imported.ParentId));
            Assert.Equal(new[] { "c1", "c2" }, imported.ChildIds);
            Assert.Equal(("Arial", 12, 1), (imported.FontName, imported.FontSize, imported.FontStyle));
            Assert.Equal(("#1E90FFFF", "#FFFFE0FF"), (imported.TextColor, imported.BackColor));
        }

        [Fact]
        public void DraggedPositionSurvivesTableUnderCommaDecimalLocale()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                var node = Node();
                node.CoordinatesAfterDragging = new Point(12.5, 30);
                Assert.Equal(new Point(12.5, 30), node.ToTable().ToModel().CoordinatesAfterDragging);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void MapSurvivesTableJsonAndExport()
        {
            var map = new MapModel { Identifier = "m1", Name = "Plan", FileType = MMMapType.MMap, LayoutType = (PageLayoutType)1,
                ChildIds = new ObservableCollection<string> { "", "x" }, TheXAxisSpacingValue = 2.5, ModifyPriority = (ModifyPriority)1 };
            var table = map.ToTable();
            Assert.Equal("x", table.childIds);
            var back = table.ToModel();
            Assert.Equal("Plan", back.Name);
            Assert.Equal(2.5, back.TheXAxisSpacingValue);
            Assert.Equal(map.ModifyPriority, back.FileModifyPriority);
            Assert.Equal("Plan", map.ToEntity().ToModel().Name);
            Assert.Equal(MMMapType.MMap, map.ToExportEntity().ToModel().FileType);
        }
    }
}
