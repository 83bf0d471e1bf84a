using System.Linq;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Link;
using ELLEDEX.Tests.Clone;
using Xunit;

namespace ELLEDEX.Tests.Links
{
    public class LinkNodeManagerTests
    {
        [Fact]
        public void NodesAreFoundAndLinkedToNodesAndUrlsAndLostLinksRepaired()
        {
            SampleMap.UseTempHome("links");
            var map = SampleMap.Build();
            var a = map.RootNodeModel.Children[0];
            var a1 = a.Children[0];
            var pic = map.RootNodeModel.Children[1];
            var manager = LinkNodeManager.GetInstance();

            var found = manager.SearchNodeTextMatchedNodes("A.A1", pic);
            Assert.Equal("Plan.A.A1", found.Single().LinkPath);
            Assert.Same(a1, found[0].NodeModel);
            Assert.Equal(new[] { "A", "A1" }, manager.SearchNodeTextMatchedNodes("A", pic).Select(m => m.NodeModel.Text));

            var toNode = manager.GenerateNodeLinkForSourceNode(new Range(0, 2), "A1", a1);
            var toUrl = manager.GenerateNodeLinkForUrl(new Range(3, 4), "site", "https://example.com");
            Assert.Equal(a1.Identifier, toNode.LinkNodeId);
            Assert.Equal("Plan.A.A1", toNode.LinkPath);
            pic.Text = "A1 site";
            pic.LinkModels.Add(toNode);
            pic.LinkModels.Add(toUrl);

            int level = 0;
            var deep = SampleMap.Node(map, a1, "A");
            Assert.Equal("Plan.A.A1.A", manager.GetNodePath(deep, ref level));
            Assert.Equal(3, level);
            Assert.Same(deep, manager.SearchNodeTextMatchedNodes("A.A1.A", pic).Single().NodeModel);
            // a path with a name twice (A): found again after the node was deleted and made anew
            var lost = manager.GenerateNodeLinkForSourceNode(new Range(0, 1), "A", deep);
            lost.LinkNodeId = "deleted";
            var gone = manager.GenerateNodeLinkForSourceNode(new Range(2, 1), "x", a1);
            gone.LinkNodeId = "deleted too";
            gone.LinkPath = "Plan.B";
            pic.LinkModels.Add(lost);
            pic.LinkModels.Add(gone);
            toNode.LinkPath = "Plan.A.old";

            manager.ValidateAndRepairNodeLinkForMap(map);
            Assert.Equal("Plan.A.A1", toNode.LinkPath);
            Assert.Equal(deep.Identifier, lost.LinkNodeId);
            Assert.False(lost.LinkIsLost || toNode.LinkIsLost || toUrl.LinkIsLost);
            Assert.True(gone.LinkIsLost);

            manager.DeleteNodeLinkForSourceNode(new Range(3, 4), "site", pic);
            Assert.DoesNotContain(toUrl, pic.LinkModels);

            var longNode = SampleMap.Node(map, a, new string('x', 100) + "end");
            Assert.Equal("Plan.A.xxxx...xend", manager.GetNodePath(longNode, ref level, true));
            string path = manager.GetNodePath(longNode, ref level);
            string brief = manager.GetBriefLinkPath(path);
            Assert.True(brief.Length < 80 && brief.StartsWith("Plan.A.xx") && brief.EndsWith("xxend") && brief.Contains("..."), brief);
            Assert.Equal("Plan.A.A1", manager.GetBriefLinkPath("Plan.A.A1"));
        }

        [Fact]
        public void UrlFormats()
        {
            var manager = LinkNodeManager.GetInstance();
            Assert.True(manager.CheckTargetStringIsUri("https://example.com/a?b=1"));
            Assert.True(manager.CheckTargetStringIsUri("mailto:someone@example.com"));
            Assert.True(manager.CheckTargetStringIsUri("www.example.com\r\n"));
            Assert.False(manager.CheckTargetStringIsUri("example"));
            Assert.False(manager.CheckTargetStringIsUri("javascript:alert(1)"));
            Assert.False(LinkNodeManager.CheckIsUrlFormat(" "));
        }
    }
}
