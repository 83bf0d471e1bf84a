using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using MM.Constant.Enums;

namespace ELLEDEX.Example
{
    /// <summary>
    /// Saves a map with nodes in the local database, lists it, recycles it and restores it from the recycle bin.
    /// </summary>
    internal static class RepositoryStep
    {
        public static string Run()
        {
            Environment.SetEnvironmentVariable("ELLEDEX_HOME", Path.Combine(Path.GetTempPath(), "elledex-example-" + Guid.NewGuid()));
            var maps = new MapRepository(DatabaseType.SQLite);
            var nodes = new NodeRepository(DatabaseType.SQLite);
            var folder = new MapModel { Identifier = Guid.NewGuid().ToString(), Name = "My maps", IsRootFolder = true };
            var map = new MapModel { Identifier = Guid.NewGuid().ToString(), Name = "Quadratics" };
            maps.AddSubModel(map, false, folder);
            NodeModel root = nodes.CreateRootModel(map, false, false, "ax^2+bx+c=0");
            foreach (string text in new[] { "\\Delta=b^2-4ac", "x=\\frac{-b\\pm\\sqrt{\\Delta}}{2a}" })
            {
                nodes.AddSubModel(new NodeModel { Identifier = Guid.NewGuid().ToString(), Text = text }, null, false, root);
            }
            maps.SaveData(folder);
            var result = new StringBuilder();
            result.AppendLine("saved:     " + Holds(maps));

            MapModel saved = maps.LoadAllData(false).ChildFileModels.Single();
            var recycle = new RecycleRepository();
            recycle.RecycleData(new List<MapModel> { saved });
            maps.DeleteByRecursion(saved);
            result.AppendLine("recycled:  " + Holds(maps));

            var bin = new MapRepository(DatabaseType.DataBase);
            var record = recycle.GetAll().Single();
            MapModel restored = bin.GetModel(record.identifier);
            new NodeRepository(DatabaseType.DataBase).GetNodeModelsByMap(restored);
            bin.Delete(restored);
            recycle.DeleteByRecursion(record);
            maps.AddSubModel(restored, true, maps.LoadAllData(false));
            maps.SaveData(restored);
            result.Append("restored:  " + Holds(maps));
            return result.ToString();
        }

        /// <summary>
        /// What the user database (maps under the root folder, their nodes) and the recycle database (records, maps) hold.
        /// </summary>
        private static string Holds(MapRepository maps)
        {
            MapModel folder = maps.LoadAllData(false);
            string user = string.Join("; ", folder.ChildFileModels.Select(m => m.Name + " {" + string.Join(" | ", m.NodeModels.Select(n => n.Text)) + "}"));
            string records = string.Join("; ", new RecycleRepository().GetAll().Select(r => r.name + " (" + r.type + ")"));
            return $"userdata.sqlite: {folder.Name} > [{user}]; recycleData.sqlite: records [{records}], {new MapRepository(DatabaseType.DataBase).GetAll().Count} map(s)";
        }
    }
}
