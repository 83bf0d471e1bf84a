using System;
using System.Collections.Generic;
using System.IO;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Preview;
using ELLEDEX.Business.Model.Table;
using MM.Constant.Enums;
using Xunit;

namespace ELLEDEX.Tests.Model
{
    public class ModelRuleTests
    {
        [Fact]
        public void PreviewIsWrittenReadAndDeleted()
        {
            Environment.SetEnvironmentVariable("ELLEDEX_HOME", Path.Combine(Path.GetTempPath(), "elledex-preview-" + Guid.NewGuid()));
            var preview = new PreviewMapModel(new MapModel { Identifier = "p1" });
            preview.PreviewNodeModels.Add(new PreviewNodeModel { Identifier = "n1", HideSubNode = true });
            preview.SaveMapInfo();
            string path = PreviewUtil.GetPreviewMapPath("p1");
            Assert.Contains("\"n1\"", File.ReadAllText(path));
            Assert.Equal("p1", preview.GetPreviewMap().Identifier);
            var reread = new PreviewMapModel(new MapModel { Identifier = "p1" });
            reread.GetPreviewMap();
            Assert.True(Assert.Single(reread.PreviewNodeModels).HideSubNode);
            preview.DeleteMap();
            Assert.Null(PreviewUtil.GetPreviewMapPath("p1"));
        }

        [Fact]
        public void TablesCompareCellByCellAndFindKeyword()
        {
            var a = TableInfo.DefaultTableInfo();
            a.cells.Add(new CellInfo { loc = 0, txt = "Total" });
            a.cells.Add(new CellInfo { loc = 1, txt = "checksum" });
            var b = TableInfo.DefaultTableInfo();
            b.cells.Add(new CellInfo { loc = 0, txt = "Total" });
            b.cells.Add(new CellInfo { loc = 1, txt = "" });
            Assert.False(a.IsEqual(b));
            b.cells[1].txt = "checksum";
            Assert.True(a.IsEqual(b));
            var shorter = TableInfo.DefaultTableInfo();
            shorter.cells.Add(new CellInfo { loc = 0, txt = "Total" });
            Assert.False(a.IsEqual(shorter));
            shorter.cells = null;
            Assert.False(a.IsEqual(shorter));
            b.col = 4;
            Assert.False(a.IsEqual(b));
            Assert.Equal("checksum", a.ContainKeyword("sum"));
            Assert.Null(a.ContainKeyword("SUM"));
        }

        [Fact]
        public void RecycleRecordNamesBatchAndComparesById()
        {
            var maps = new List<MapModel> { new MapModel { Identifier = "a", Name = "A" }, new MapModel { Identifier = "b", Name = "B" } };
            var batch = new RecycleRecord(maps);
            Assert.Equal("a", batch.identifier);
            Assert.Equal(RecycleRecordType.File, batch.type);
            Assert.StartsWith("A", batch.name);
            Assert.Contains("2", batch.name);
            var one = new RecycleRecord(maps.GetRange(1, 1));
            Assert.Equal("B", one.name);
            Assert.True(RecycleRecord.CompairRecordList(new List<RecycleRecord> { one, batch }, new List<RecycleRecord> { batch, one }));
            Assert.False(RecycleRecord.CompairRecordList(new List<RecycleRecord> { one, one }, new List<RecycleRecord> { batch, one }.GetRange(0, 1)));
        }

        [Fact]
        public void MatchScoresAddUpAndCloneApart()
        {
            var score = new MatchItemScore();
            score.AddMatchLatex(MatchLatexType.Greek, 3);
            Assert.True(score.IsOnlyMatchLatex((int)MatchLatexType.Greek));
            score.AddMatchLatex(MatchLatexType.Log, 4);
            var copy = score.Clone();
            copy.AddMatchLatex(MatchLatexType.Vector, 1);
            Assert.Equal(7, score.GetScore());
            Assert.Equal(8, copy.GetScore());
            Assert.True(score.HasMatchLatex((int)MatchLatexType.Log));
            Assert.False(score.IsOnlyMatchLatex((int)MatchLatexType.Greek));
        }
    }
}
