using System;
using System.Linq;
using System.Threading;
using ELLEDEX.Business.Model.Adapter;
using ELLEDEX.Business.Model.Extension;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Repository;
using MM.Constant.Enums;
using MM.DAL;
using Xunit;

namespace ELLEDEX.Tests.Clone
{
    public class RestoreTests
    {
        [Fact]
        public void RestoreMovesLocalDataToRecycleBinAndStoresTheRestoredMaps()
        {
            SampleMap.UseTempHome("restore");
            var folder = new MapModel { Identifier = Guid.NewGuid().ToString(), Name = "My files", IsRootFolder = true };
            var old = SampleMap.Build("Old");
            MapModelClone.AddSubModel(old, folder);
            new MapRepository(DatabaseType.SQLite).SaveData(folder);

            var restored = SampleMap.Build("Restored");
            var model = new DataRestoreModel();
            model.tfiles.Add(restored.ToEntity());
            model.tnodes.AddRange(restored.NodeModels.Select(n => n.ToEntity()));
            bool? result = null;
            var done = new ManualResetEventSlim();
            model.Restore(success => { result = success; done.Set(); });
            Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
            Assert.True(result);

            Assert.Equal("Restored", new MapRepository(DatabaseType.SQLite).GetModel(restored.Identifier).Name);
            Assert.Equal("A1", new NodeRepository(DatabaseType.SQLite).GetModel(restored.RootNodeModel.Children[0].ChildIds[0]).Text);

            // the old data sits in the recycle bin under a prefix, apart from the user's maps
            var record = new RecycleRepository().GetAll().Single();
            Assert.Equal("My files", record.name);
            string prefix = record.identifier.Substring(0, record.identifier.Length - folder.Identifier.Length);
            var recycled = new MapRepository(DatabaseType.DataBase).LoadAllData(false);
            Assert.Equal(prefix + old.Identifier, recycled.ChildFileModels.Single().Identifier);
            Assert.Equal("Old", recycled.ChildFileModels[0].Name);
            Assert.DoesNotContain(new FileTableDal(DatabaseType.SQLite).GetAll(), f => f.identifier.StartsWith(prefix));

            // a reply without its file list fails, and says so
            done.Reset();
            new DataRestoreModel { tfiles = null }.Restore(success => { result = success; done.Set(); });
            Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            Assert.False(result);
        }
    }
}
