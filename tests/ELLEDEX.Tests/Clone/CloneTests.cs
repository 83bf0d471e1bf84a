using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Business.Model.Adapter;
using ELLEDEX.Business.Model.Bracket;
using ELLEDEX.Business.Model.ContentMap;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using MM.Constant.Enums;
using Xunit;

namespace ELLEDEX.Tests.Clone
{
    public class CloneTests
    {
        private static string Tree(NodeModel node) =>
            node.Text + (node.Children.Count == 0 ? "" : "(" + string.Join(",", node.Children.Select(Tree)) + ")");

        [Fact]
        public void MapWithNestedNodesSubMapAndImageIsCopiedWithNewIds()
        {
            SampleMap.UseTempHome("clone");
            var map = SampleMap.Build();
            var a = map.RootNodeModel.Children[0];
            var sub = SampleMap.Build("Sub");
            a.ContentMapModels.Add(sub);
            a.ContentMapIds.Add(sub.Identifier);
            a.ContentMapInfos.Add(new ContentMapInfo(sub.Identifier, default(ContentMapType)));
            MapModelClone.AddSubModel(sub, map);
            var summary = SampleMap.Node(map, null, "S");
            a.BracketData = new List<BracketModel> { new BracketModel { subNodeId = summary.Identifier, attachedNodeId = a.Identifier, SubNode = summary } };

            var copy = map.CloneMapModel();

            Assert.NotEqual(map.Identifier, copy.Identifier);
            Assert.Equal(map.Identifier, copy.SourceId);
            Assert.Equal("Plan(A(A1),Pic)", Tree(copy.RootNodeModel));
            var oldIds = map.GetAllMapModel().SelectMany(m => m.NodeModels).Select(n => n.Identifier);
            Assert.Empty(copy.GetAllMapModel().SelectMany(m => m.NodeModels).Select(n => n.Identifier).Intersect(oldIds));
            var root = copy.RootNodeModel;
            Assert.Equal(new[] { root.Children[0] }, root.LeftChildren);
            Assert.Equal(new[] { root.Children[1].Identifier }, root.RightNodeIDs);
            Assert.Equal(root.Identifier, root.Children[0].ParentId);

            BracketModel bracket = root.Children[0].BracketData.Single();
            Assert.Equal(("S", bracket.SubNode.Identifier, root.Children[0].Identifier), (bracket.SubNode.Text, bracket.subNodeId, bracket.attachedNodeId));
            Assert.Contains(bracket.SubNode, copy.NodeModels);
            Assert.Equal((summary.Identifier, map.Identifier), (a.BracketData.Single().subNodeId, summary.MapId));
            Assert.Same(map, summary.MapModel);

            var pic = root.Children[1];
            Assert.Equal(map.RootNodeModel.Children[1].Identifier, pic.SourceImageID);
            Assert.Equal(map.RootNodeModel.Children[1].ContentImage, pic.ContentImage);

            var subCopy = Assert.Single(copy.ChildFileModels);
            Assert.NotEqual(sub.Identifier, subCopy.Identifier);
            Assert.Equal("Sub(A(A1),Pic)", Tree(subCopy.RootNodeModel));
            Assert.Same(copy, subCopy.ParentFileModel);
            Assert.Equal(new[] { subCopy.Identifier }, root.Children[0].ContentMapIds);
            Assert.Equal(subCopy.Identifier, root.Children[0].ContentMapInfos.Single().ContentMapId);
            Assert.Single(map.ChildFileModels);

            foreach (MapModel each in copy.GetAllMapModel())
            {
                Assert.All(each.NodeModels, n => Assert.Equal(each.Identifier, n.MapId));
                Assert.All(each.NodeModels, n => Assert.Same(each, n.MapModel));
            }
            var nodes = new NodeRepository(DatabaseType.SQLite);
            nodes.SaveToDatabase(map.NodeModels);
            nodes.SaveToDatabase(copy.NodeModels);
            nodes.DeleteNodeByMap(map);
            Assert.Equal(copy.NodeModels.Select(n => n.Identifier).OrderBy(id => id), nodes.GetAll().Select(n => n.Identifier).OrderBy(id => id));
            Assert.Empty(map.RootNodeModel.CloneNodeModel(false).Children[0].ContentMapModels);
            nodes.AddFormulaModel("x", "f1", 0, "png", a);
            a.CustomWidth = new Dictionary<string, int> { { "w", 1 } };
            NodeModel aCopy = a.CloneNodeModel(false);
            nodes.UpdateFormulaModel("y", "f1", 0, "png", aCopy);
            aCopy.CustomWidth["w"] = 2;
            Assert.Equal(("x", 1), (a.FormulaModels.Single().formulaLatex, a.CustomWidth["w"]));

            MapModelClone.RemoveModel(subCopy, copy);
            Assert.Empty(copy.ChildIds);
            Assert.Null(subCopy.ParentId);
        }
    }
}
