using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Bracket;
using ELLEDEX.Business.Model.ContentMap;
using ELLEDEX.Business.Model.Formula;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using MM.Constant.Enums;
using MM.DAL;
using Xunit;

namespace ELLEDEX.Tests.Repository
{
    public class RepositoryTests
    {
        private static void NewHome(string name)
        {
            Environment.SetEnvironmentVariable("ELLEDEX_HOME", Path.Combine(Path.GetTempPath(), "elledex-" + name + "-" + Guid.NewGuid()));
        }

        /// <summary>Root folder holding map m1 whose root node has children a (with a1) and b.</summary>
        internal static MapModel MakeTree(NodeRepository nodes)
        {
            var folder = new MapModel { Identifier = "root", Name = "Root", IsRootFolder = true };
            var map = new MapModel { Identifier = "m1", Name = "Plan", ParentId = "root", ParentFileModel = folder, FileType = MMMapType.MMap };
            folder.ChildFileModels.Add(map);
            folder.ChildIds.Add(map.Identifier);
            NodeModel root = nodes.CreateRootModel(map, false, false, "centre");
            nodes.AddSubModel(new NodeModel { Identifier = "a", Text = "a" }, null, false, root);
            nodes.AddSubModel(new NodeModel { Identifier = "b", Text = "b" }, null, false, root);
            nodes.AddSubModel(new NodeModel { Identifier = "a1", Text = "a1" }, null, false, root.Children[0]);
            return folder;
        }

        private static string[] Texts(NodeModel node) => node.Children.Select(n => n.Text).ToArray();

        /// <summary>Adds summary node "s" ("sum") over the node.</summary>
        private static void AddSummary(NodeRepository nodes, NodeModel node)
        {
            var summary = new NodeModel { Identifier = "s", Text = "sum" };
            nodes.AddBracketModel(node, new BracketModel { subNodeId = "s", SubNode = summary }, summary);
        }

        /// <summary>Opens the map (m1 unless named) again the way the repositories open one.</summary>
        private static MapModel Reopen(MapRepository maps, NodeRepository nodes, string mapId = "m1")
        {
            MapModel map = maps.GetModel(mapId);
            nodes.GetNodeModelsByMap(map);
            return map;
        }

        [Fact]
        public void MapWithNodesIsSavedReadBackMovedInsertedAndDeleted()
        {
            NewHome("j5");
            var nodes = new NodeRepository(DatabaseType.SQLite);
            var maps = new MapRepository(DatabaseType.SQLite);
            maps.SaveData(MakeTree(nodes));

            MapModel map = maps.LoadAllData(false).ChildFileModels.Single();
            NodeModel root = map.RootNodeModel;
            Assert.Equal("centre", root.Text);
            Assert.Equal(new[] { "a", "b" }, Texts(root));
            Assert.Equal(new[] { "a1" }, Texts(root.Children[0]));
            nodes.GetNodeModelsByMap(map);
            Assert.Single(map.RootNodeModel.Children.Single(n => n.Text == "a").RightChildren);

            AddSummary(nodes, map.RootNodeModel);
            map = Reopen(maps, nodes);
            BracketModel bracket = map.RootNodeModel.BracketData.Single();
            Assert.Equal("sum", bracket.SubNode.Text);

            // a copy gets its own summary node and the source's colours; a saved copy saves its children too
            map.RootNodeModel.CurrentBackColor = "#FFFFFF";
            NodeModel copy = nodes.CopyNodeModel(map.RootNodeModel, false);
            Assert.Equal("s", bracket.subNodeId);
            Assert.NotEqual("s", copy.BracketData.Single().subNodeId);
            Assert.Equal("#FFFFFF", copy.CurrentBackColor);
            Assert.Equal("#FFFFFF", nodes.CopySelf(map.RootNodeModel).CurrentBackColor);
            map.RootNodeModel.CustomWidth = new Dictionary<string, int> { { "w", 1 } };
            nodes.AddFormulaModel("x", "f1", 0, "png", map.RootNodeModel);
            foreach (NodeModel each in new[] { nodes.CopyNodeModel(map.RootNodeModel, false), nodes.CopySelf(map.RootNodeModel) })
            {
                nodes.UpdateFormulaModel("y", "f1", 0, "png", each);
                each.CustomWidth["w"] = 2;
            }
            Assert.Equal(("x", 1), (map.RootNodeModel.FormulaModels.Single().formulaLatex, map.RootNodeModel.CustomWidth["w"]));
            NodeModel copyA = nodes.CopyNodeModel(map.RootNodeModel.Children.Single(n => n.Text == "a"), true);
            Assert.Equal("a1", nodes.GetModel(copyA.Children.Single().Identifier)?.Text);

            nodes.DeleteBracketforAttachNode(map.RootNodeModel, bracket, bracket.SubNode);
            Assert.Empty(Reopen(maps, nodes).RootNodeModel.BracketData);
            Assert.Null(nodes.GetModel("s"));

            nodes.MoveToParentModel(root.Children[1], null, true, root.Children[0].Children[0]);
            nodes.AddSubModel(new NodeModel { Identifier = "c", Text = "c" }, new NodeIndex(-1, 0, 0), true, root);
            root = maps.LoadAllData(false).ChildFileModels.Single().RootNodeModel;
            Assert.Equal(new[] { "c", "a", "b" }, Texts(root));
            Assert.Empty(root.Children[1].Children);
            Assert.Equal(new[] { "a1" }, Texts(root.Children[2]));
            Assert.Equal("b", nodes.GetModel("a1").ParentId);

            nodes.Delete(root, root.Children[2]);
            Assert.Null(nodes.GetModel("a1"));
            map = maps.LoadAllData(false).ChildFileModels.Single();
            Assert.Equal(new[] { "c", "a" }, Texts(map.RootNodeModel));
            maps.DeleteByRecursion(map);
            Assert.Null(maps.GetModel("m1"));
            Assert.Empty(nodes.GetAll());
            Assert.Equal(new[] { "root" }, maps.GetAll().Select(m => m.Identifier));
        }

        [Fact]
        public void GuestMapIsSavedListedAndRecycled()
        {
            NewHome("j6");
            var guestMaps = new GuestMapRepository(DatabaseType.Guest);
            guestMaps.SaveData(MakeTree(new NodeRepository(DatabaseType.Guest)));
            List<MapModel> listed = guestMaps.GetAllChildrenMapModels("root");
            Assert.Equal(new[] { "Root", "Plan" }, listed.Select(m => m.Name));
            Assert.Equal(4, new GuestNodeRepository(DatabaseType.Guest).GetNodeModelsByMap(listed[1]).Count);
            Assert.Equal(2, guestMaps.GetAll().Count);

            new GuestRecycleRepository().RecycleData(listed[1]);
            guestMaps.DeleteByRecursion(listed[1]);
            RecycleRecord record = new GuestRecycleRepository().GetAll().Single();
            Assert.Equal(("Plan", RecycleRecordType.File), (record.name, record.type));
            MapModel recycled = guestMaps.GetModel(record.identifier);
            Assert.Equal(4, new GuestNodeRepository(DatabaseType.Guest).GetNodeModelsByMap(recycled).Count);
            Assert.Single(recycled.RootNodeModel.Children.Single(n => n.Text == "a").RightChildren);

            MapModel made = guestMaps.CreateMapModel(MMMapType.MMap, "Made", PageLayoutType.Default, 0, MMLineType.Default, listed[0]);
            new GuestNodeRepository(DatabaseType.Guest).CreateRootModel(made, true).Text = "findme";
            Assert.Equal("findme", guestMaps.SearchResultForNodeWithKey("find", made).Single().nodeModels.Single().Text);
        }

        [Fact]
        public void GuestNodesAreBuiltCopiedAndMovedAndSubMapsDeleted()
        {
            NewHome("j6b");
            var guestMaps = new GuestMapRepository(DatabaseType.Guest);
            var guestNodes = new GuestNodeRepository(DatabaseType.Guest);
            MapModel map = MakeTree(new NodeRepository(DatabaseType.Guest)).ChildFileModels[0];
            guestMaps.SaveData(map.ParentFileModel);
            bool? saved = null;
            guestMaps.SaveToDatabase(new List<MapModel> { map }, "1700000000000", ok => saved = ok);
            Assert.True(saved);
            NodeModel tree = guestMaps.CreateNodeTreeFromDB(map.RootNodeId, map);
            Assert.Equal(new[] { "a", "b" }, Texts(tree));
            Assert.Equal(new[] { "a1" }, Texts(tree.Children[0]));

            NodeModel a = map.RootNodeModel.Children[0];
            a.CustomWidth = new Dictionary<string, int> { { "w", 1 } };
            guestNodes.AddFormulaModel("x", "f1", 0, "png", a);
            foreach (NodeModel copy in new[] { guestNodes.CopyNodeModel(a, false), guestNodes.CopySelf(a) })
            {
                guestNodes.UpdateFormulaModel("y", "f1", 0, "png", copy);
                guestNodes.AddCustomContentWidth("w", 2, copy);
            }
            Assert.Equal("x", a.FormulaModels.Single().formulaLatex);
            Assert.Equal(1, a.CustomWidth["w"]);

            guestNodes.MoveToParentModel(map.RootNodeModel.Children[1], null, true, a.Children[0]);
            Assert.Equal("b", guestNodes.GetModel("a1").ParentId);

            MapModel sub = guestMaps.CreateMapModel(MMMapType.MMap, "Sub", PageLayoutType.Default, 0, MMLineType.Default, map);
            guestNodes.AddContentMapModel(sub, a, ContentMapType.Migrated, map);
            MapModel inner = guestMaps.CreateMapModel(MMMapType.MMap, "Inner", PageLayoutType.Default, 0, MMLineType.Default, sub);
            guestMaps.DeleteByRecursion(sub);
            Assert.Empty(sub.ChildIds);
            Assert.Empty(a.ContentMapIds);
            Assert.Null(guestMaps.GetModel(inner.Identifier));
        }

        [Fact]
        public void MapIsRecycledListedAndRestored()
        {
            NewHome("j7");
            var maps = new MapRepository(DatabaseType.SQLite);
            maps.SaveData(MakeTree(new NodeRepository(DatabaseType.SQLite)));
            MapModel map = maps.LoadAllData(false).ChildFileModels.Single();
            AddSummary(new NodeRepository(DatabaseType.SQLite), map.RootNodeModel);
            var recycle = new RecycleRepository();
            recycle.RecycleData(new List<MapModel> { map });
            maps.DeleteByRecursion(map);

            RecycleRecord record = recycle.GetAll().Single();
            Assert.Equal(("Plan", RecycleRecordType.File), (record.name, record.type));
            Assert.Null(maps.GetModel(record.identifier));
            var bin = new MapRepository(DatabaseType.DataBase);
            MapModel restored = bin.GetModel(record.identifier);
            Assert.Equal(5, new NodeRepository(DatabaseType.DataBase).GetNodeModelsByMap(restored).Count);

            bin.Delete(restored);
            recycle.DeleteByRecursion(record);
            MapModel folder = maps.LoadAllData(false);
            maps.AddSubModel(restored, true, folder);
            maps.SaveData(restored);
            Assert.Empty(recycle.GetAll());
            Assert.Empty(bin.GetAll());
            Assert.Empty(new NodeRepository(DatabaseType.DataBase).GetAll());
            map = maps.LoadAllData(false).ChildFileModels.Single();
            Assert.Equal(new[] { "centre", "a", "a1", "b" }, map.NodeModels.Select(n => n.Text));
            Assert.Equal(5, new NodeRepository(DatabaseType.SQLite).GetAll().Count);
            Assert.All(new NodeRepository(DatabaseType.SQLite).GetAll(), n => Assert.Equal(restored.Identifier, n.MapId));
            map = Reopen(maps, new NodeRepository(DatabaseType.SQLite), restored.Identifier);
            Assert.Equal("sum", map.RootNodeModel.BracketData.Single().SubNode.Text);
        }

        [Fact]
        public void FormulaGroupWithItemsIsSavedListedAndDeleted()
        {
            NewHome("j8");
            var groups = new FormulaGroupRepository();
            var items = new FormulaItemRepository();
            Assert.True(groups.SaveToDatabase(new List<FormulaGroupModel> {
                new FormulaGroupModel { Identifier = "g2", Name = "Greek", GroupIndex = 2 },
                new FormulaGroupModel { Identifier = "g1", Name = "Arrows", GroupIndex = 1 } }));
            Assert.True(items.SaveToDatabase(new List<FormulaItemModel> {
                new FormulaItemModel { Identifier = "i2", Key = "\\beta", GroupIdentifier = "g2", ItemIndex = 1 },
                new FormulaItemModel { Identifier = "i1", Key = "\\alpha", GroupIdentifier = "g2", ItemIndex = 0 } }));
            Assert.Equal(new[] { "Arrows", "Greek" }, groups.GetAll().Select(g => g.Name));
            Assert.Equal(new[] { "\\alpha", "\\beta" }, items.GetAllByGroupId("g2").Select(i => i.key));
            Assert.Equal(new[] { "Greek" }, groups.GetListByIdList(new List<string> { "g2", "x" }).Select(g => g.Name));

            groups.Delete(groups.GetModel("g2"));
            Assert.Null(groups.GetModel("g2"));
            Assert.Empty(items.GetAllByGroupId("g2"));
            Assert.Equal(new[] { "g1" }, groups.GetAll().Select(g => g.Identifier));
        }

        [Fact]
        public void DataIsLoadedAtStartChangesAreCommittedAndMapsReordered()
        {
            NewHome("j9");
            var maps = new MapRepository(DatabaseType.SQLite);
            maps.SaveData(MakeTree(new NodeRepository(DatabaseType.SQLite)));
            MapModel loaded = null;
            var done = new ManualResetEventSlim();
            DataInstanceManager.GetInstance().InitDataFromDataBase(map => { loaded = map; done.Set(); });
            Assert.True(done.Wait(10000));
            MapModel map1 = loaded.ChildFileModels.Single();
            Assert.Equal(4, map1.NodeModels.Count);

            map1.Name = "Renamed";
            NodeModel b = map1.RootNodeModel.Children[1];
            bool? committed = null;
            done.Reset();
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                DataInstanceManager.GetInstance().UpdateDataSource(map1);
                DataInstanceManager.GetInstance().DeleteDataSource(b);
            }, ok => { committed = ok; done.Set(); });
            Assert.True(done.Wait(10000));
            Assert.True(committed);
            Assert.Equal("Renamed", maps.GetModel("m1").Name);
            Assert.Null(new NodeRepository(DatabaseType.File).GetModel("b"));
            Assert.Equal("Renamed", ORMDataManager.GetInstance().GetORMMapModel().ChildFileModels.Single().Name);

            var folder = new MapModel();
            foreach (var (name, created, modified) in new[] { ("Beta", "2", "1"), ("Alpha", "1", "3"), ("Gamma", "3", "2") })
            {
                folder.ChildFileModels.Add(new MapModel { Name = name, CreateTime = created, ModifyTime = modified });
            }
            Assert.Equal(new[] { "Alpha", "Gamma", "Beta" }, DataInstanceManager.ReorderMapsByModifyTime(folder).ChildFileModels.Select(m => m.Name));
            Assert.Equal(new[] { "Gamma", "Beta", "Alpha" }, DataInstanceManager.ReorderMapsByCreateTime(folder).ChildFileModels.Select(m => m.Name));
            Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, DataInstanceManager.ReorderMapsByName(folder).ChildFileModels.Select(m => m.Name));

            // a failing change is reported as failed, once
            bool? failed = null;
            DataInstanceManager.DataTransactionChangeAction(() => throw new InvalidOperationException(), ok => failed = ok);
            Assert.False(failed);
            NewHome("j9-damaged");
            File.WriteAllText(SqliteDatabase.GetPath(SqliteDatabase.GetFileName(DatabaseType.Local), false), "not a database");
            var results = new List<bool>();
            DataInstanceManager.DataTransactionChangeAction(() => DataInstanceManager.GetInstance().UpdateDataSource(map1), ok => results.Add(ok));
            Assert.True(SpinWait.SpinUntil(() => ORMDataManager.GetInstance().IsDataTaskComplete(), 10000));
            Assert.Equal(new[] { false }, results);
        }

        [Fact]
        public void ChangedNodeShowsInModifyCheckAndDeletedTopFileIsRecorded()
        {
            NewHome("j10");
            MapModel folder = MakeTree(new NodeRepository(DatabaseType.Local));
            MapModel map = folder.ChildFileModels[0];
            var check = FileModifyCheckManager.GetInstance();
            check.RemoveNodesFromModifiedCheckPool(map);
            check.UpdateNodesModifyCheckPool(map, check.GetPreModifiedNodeModels(map.NodeModels));
            check.CheckFileModifyState(map, DatabaseType.Local);
            Assert.Equal(ModifyPriority.NoModified, map.ModifyPriority);
            Assert.Null(map.ModifyTime);

            map.RootNodeModel.Children[1].Text = "b changed";
            check.CheckFileModifyState(map, DatabaseType.Local);
            Assert.Equal(ModifyPriority.MapModified, map.ModifyPriority);
            Assert.Equal(ModifyPriority.MapModified, folder.ModifyPriority);
            Assert.Equal(ModifyPriority.MapModified, new MapRepository().GetModel("m1").ModifyPriority);

            check.RemoveNodesFromModifiedCheckPool(map);
            map.ModifyPriority = ModifyPriority.NoModified;
            check.CheckFileModifyState(map, DatabaseType.Local);
            Assert.Equal(ModifyPriority.NoModified, map.ModifyPriority);

            var top = TopFileDeleteManager.GetInstance();
            var deleted = new MapModel { Identifier = "top1", UploadTime = "1700000000000" };
            top.AddRecord(deleted);
            Assert.Contains(top.DeleteRecords, r => r.identifier == "top1" && r.uploadTime == "1700000000000");
            top.RemoveRecord(deleted);
            Assert.DoesNotContain(top.DeleteRecords, r => r.identifier == "top1");
        }

        [Fact]
        public void MissingIdsGiveNullAndEmptyListsGiveEmpty()
        {
            NewHome("err");
            var maps = new MapRepository(DatabaseType.SQLite);
            Assert.Null(maps.LoadAllData(false));
            Assert.Null(maps.GetModel("missing"));
            Assert.Null(maps.GetMapModel("missing", new List<MapModel>()));
            Assert.Null(new NodeRepository(DatabaseType.SQLite).GetModel("missing"));
            Assert.Null(new RecycleRepository().GetModel("missing"));
            Assert.Null(new FormulaGroupRepository().GetModel("missing"));
            Assert.Empty(maps.GetListByIdList(new List<string>()));
            Assert.Empty(new NodeRepository(DatabaseType.SQLite).GetListByIdList(new List<string>()));
            Assert.Empty(new RecycleRepository().GetListByIdList(new List<string>()));
            Assert.Empty(new FormulaGroupRepository().GetListByIdList(new List<string>()));

            new RecycleRepository().RecycleData(new List<MapModel>());
            Assert.Empty(new RecycleRepository().GetAll());
            bool? result = null;
            DataInstanceManager.DataTransactionChangeAction(() => { }, ok => result = ok);
            Assert.True(result);
        }
    }
}
