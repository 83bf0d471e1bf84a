using ELLEDEX.Business.Model.Basic;
using Xunit;

namespace ELLEDEX.Tests.Model
{
    public class RangeTests
    {
        [Fact]
        public void RelationOverlapContainAndIntersect()
        {
            var a = new Range(2, 5);
            Assert.Equal(RangeRelation.Equal, a.rangeRelation(new Range(2, 5)));
            Assert.Equal(RangeRelation.Contain, a.rangeRelation(new Range(3, 2)));
            Assert.Equal(RangeRelation.BeContained, new Range(3, 2).rangeRelation(a));
            Assert.Equal(RangeRelation.Overlap, a.rangeRelation(new Range(5, 5)));
            Assert.Equal(RangeRelation.NoRelation, a.rangeRelation(new Range(7, 1)));
            Assert.Equal(new Range(5, 2).ToString(), a.IntersectRangeWithRange(new Range(5, 5)).ToString());
            Assert.True(a.IntersectRangeWithRange(new Range(9, 1)).IsEmpty());
            Assert.True(a.ContainLocation(6));
            Assert.False(a.ContainLocation(7));
            Assert.False(a.Equals(new Range(-1, 5)));
        }
    }
}
