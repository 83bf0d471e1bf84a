using System;
using System.Collections.Generic;
using System.IO;
using MM.Constant.Enums;
using MM.DAL;
using MM.DAL.Entity;
using Xunit;

namespace ELLEDEX.Tests.Data
{
    public class TableDalTests
    {
        [Fact]
        public void RowsAreSavedQueriedDeletedAndRolledBackInTransactions()
        {
            Environment.SetEnvironmentVariable("ELLEDEX_HOME", Path.Combine(Path.GetTempPath(), "elledex-dal-" + Guid.NewGuid()));
            var dal = new FileTableDal(DatabaseType.SQLite);
            Assert.True(dal.Save(new List<FileTable> {
                new FileTable { identifier = "a", name = "A", isRootFolder = true, theXAxisSpacingValue = 1.5 },
                new FileTable { identifier = "b", name = "B", parentId = "a" } }));
            var a = dal.GetModel("a");
            Assert.True(a.isRootFolder);
            Assert.Equal(1.5, a.theXAxisSpacingValue);
            Assert.Equal(2, dal.GetListByIdList(new List<string> { "a", "b", "x" }).Count);
            Assert.Equal("B", dal.GetListByParentId("a")[0].name);

            bool done = TransactionManager.ExecuteTransaction(() =>
            {
                dal.Delete("a");
                throw new InvalidOperationException("stop");
            });
            Assert.False(done);
            Assert.NotNull(dal.GetModel("a"));
            Assert.True(dal.Delete("a"));
            Assert.Null(dal.GetModel("a"));
        }
    }
}
