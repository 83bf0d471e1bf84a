using System;
using System.Linq;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Extension;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using MM.DAL.Entity;

namespace ELLEDEX.Example
{
    /// <summary>
    /// Runs each job of the parts on input it makes and prints what it returns.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            int failed = 0;
            failed += Step("model rules", () =>
            {
                var a = new Range(2, 5);
                var b = new Range(5, 5);
                return $"{a} vs {b}: {a.rangeRelation(b)}, intersection {a.IntersectRangeWithRange(b)}";
            });
            failed += Step("map and node conversions", () =>
            {
                var node = new NodeModel { Identifier = "n1", MapId = "m1", Text = "x^2", ChildIds = { "c1", "c2" }, FontName = "Arial", FontSize = 12, TextColor = "#1E90FFFF" };
                NodeTable row = node.ToTable();
                NodeModel back = node.ToExportEntity().ToModel();
                ServerNodeModel json = node.ToEntity();
                var map = new MapModel { Identifier = "m1", Name = "Plan", ChildIds = { "s1" } }.ToTable().ToModel();
                return $"node row childIds={row.childIds} font={row.font}; server childIds={json.childIds}; map back: {map.Name} children {string.Join(",", map.ChildIds)}; " +
                       $"node from its export model: {back.Text} colour {back.TextColor}";
            });
            failed += Step("formula suggestions", () => string.Join("; ", new[] { "alpha", "sin", "frac", "x^2+", "a/b" }.Select(text =>
                text + " -> " + string.Join(" | ", ELLEDEX.LatexAssociation.AssociateManager.ShareInstance().AssociaText(text, false).Select(a => a.latex)))));
            failed += Step("photo from a phone", DeviceStep.Run);
            failed += Step("cloud server (stand-in)", ServerStep.Run);
            failed += Step("cloud data into the local store", ServerStep.RunDownload);
            failed += Step("local maps: save, list, recycle, restore", RepositoryStep.Run);
            failed += Step("message box closing by itself", UiStep.MessageBox);
            failed += Step("UI helpers (guest folder copy)", UiStep.Helpers);
            failed += Step("language strings", UiStep.Language);
            failed += Step("enum description", UiStep.EnumDescription);
            failed += Step("restore (local data to the recycle bin)", MapToolsStep.Restore);
            failed += Step("clone a map with sub-map and image", MapToolsStep.Clone);
            failed += Step("node and url links", MapToolsStep.Links);
            failed += Step("export node images", MapToolsStep.Export);
            Console.WriteLine(failed == 0 ? "all jobs ran" : failed + " job(s) failed");
            return failed;
        }

        private static int Step(string name, Func<string> job)
        {
            Console.WriteLine("== " + name);
            try
            {
                Console.WriteLine(job());
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("FAILED: " + ex);
                return 1;
            }
        }
    }
}
