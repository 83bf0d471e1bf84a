/*
 * Range is a value type for a span given as a start Location plus a Length, read as the half-open
 * interval from Location up to End, so End itself lies outside the span. Constructors take raw
 * numbers, another Range or a regular-expression Match, and NewRange builds one from a start and
 * an end. Add changes the receiving variable to the union and also returns a copy.
 * GetRangeRelation and the intersect methods classify or cut two spans without changing either,
 * and RangeRelation holds those results plus alias names that share the same values.
 */
using ELLEDEX.Infrastructure.Log;
using Newtonsoft.Json;
using System;
using System.Text.RegularExpressions;

namespace ELLEDEX.Business.Model.Basic
{
    /// <summary>
    /// 数据区间类型（strut类型传递参数以值传递为主，赋值也是进行值复制而非调用同名构造方法）
    /// </summary>
    public struct Range
    {
        /// <summary>
        /// 开始位置
        /// </summary>
        public int Location;

        /// <summary>
        /// 长度
        /// </summary>
        public int Length;

        /// <summary>
        /// 结束位置
        /// </summary>
        public int End
        {
            get
            {
                // End is one past the last covered position, so [3,4] has End 7.
                return Location + Length;
            }
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        [JsonConstructorAttribute]
        public Range(int location, int length)
        {
            // A negative length is only logged, and the values are still stored, so End and the
            // relation checks then work with a range that ends before it starts.
            if (length < 0)
            {
                Logger.LogException("Range长度为负值！", new Exception("Range的长度为负值，存在异常！"));
            }

            this.Location = location;
            this.Length = length;
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        public Range(Range other)
        {
            this.Location = other.Location;
            this.Length = other.Length;
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        public Range(Match match)
        {
            // Copying the match's Index and Length lets a regex hit be used directly as a span of
            // the searched text.
            this.Location = match.Index;
            this.Length = match.Length;
        }

        /// <summary>
        /// 是否为空Range
        /// </summary>
        public bool IsEmpty()
        {
            // Only the exact pair (0,0) counts as empty, so a zero-length range at another
            // position, such as [5,0], is reported as not empty.
            if (this.Location == 0 && this.Length == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 创建新range
        /// </summary>
        public static Range NewRange(int start, int end)
        {
            // End is exclusive, so NewRange(2, 6) gives [2,4]; an end before the start gives a
            // negative length and triggers the log in the constructor.
            return new Range(start, end - start);
        }

        /// <summary>
        /// 深拷贝
        /// </summary>
        public Range Clone()
        {
            // Because Range is a struct, plain assignment already copies it; this builds the same
            // copy through the copy constructor.
            return new Range(this);
        }

        /// <summary>
        /// 最大范围（Range不能为-1）
        /// </summary>
        public int MaxRange()
        {
            // Returns the same value as End.
            return this.Location + this.Length;
        }

        /// <summary>
        /// 增加Range
        /// </summary>
        public Range Add(Range range)
        {
            // A zero-length receiver is replaced by the argument outright, even when its Location
            // differs, so [9,0] added to [2,3] gives [2,3].
            if (this.Length == 0)
            {
                this.Location = range.Location;
                this.Length = range.Length;
            }
            else
            {
                // Otherwise the result covers both inputs and any gap between them: [2,3] plus
                // [8,2] gives start 2 and end max(5,10)=10, so [2,8].
                int location = Math.Min(this.Location, range.Location);
                int end = Math.Max(this.End, range.End);
                this.Location = location;
                this.Length = end - location;
            }

            // The receiver's fields were changed above, so the caller's variable now holds the
            // union, and the returned value is a separate copy of it.
            return new Range(Location, Length);
        }

        /// <summary>
        /// Gives how range1 relates to range2: Contain means range1 covers range2, and BeContained
        /// means range2 covers range1. Ends are exclusive, so ranges that only touch, such as [0,3]
        /// and [3,2], are NoRelation.
        /// </summary>
        public static RangeRelation GetRangeRelation(Range range1, Range range2)
        {
            // With the same start only the lengths decide, and the longer range contains the
            // shorter one.
            if (range1.Location == range2.Location)
            {
                if (range1.Length == range2.Length)
                {
                    return RangeRelation.Equal;
                }
                else if (range1.Length > range2.Length)
                {
                    return RangeRelation.Contain;
                }
                else if (range1.Length < range2.Length)
                {
                    return RangeRelation.BeContained;
                }
            }
            else
            {
                // With range1 [5,3] (end 8) and range2 [2,4] (end 6), range2 ends after 5 but
                // before 8, so the result is Overlap; with range2 [2,10] (end 12) it would be
                // BeContained.
                if (range1.Location > range2.Location)
                {
                    //range1在range2的右边
                    if (range2.End <= range1.Location)
                    {
                        return RangeRelation.NoRelation;
                    }
                    if (range2.End < range1.End)
                    {
                        return RangeRelation.Overlap;
                    }
                    return RangeRelation.BeContained;
                }
                else
                {
                    //range1在range2的左边
                    if (range1.End <= range2.Location)
                    {
                        return RangeRelation.NoRelation;
                    }
                    // This mirrors the branch above with the roles swapped: if range1 starts first
                    // and ends at or after range2's end, it contains range2.
                    if (range1.End < range2.End)
                    {
                        return RangeRelation.Overlap;
                    }
                    return RangeRelation.Contain;
                }
            }
            return RangeRelation.None;
        }

        /// <summary>
        /// Instance form of GetRangeRelation, with this range as range1.
        /// </summary>
        public RangeRelation rangeRelation(Range range2)
        {
            return GetRangeRelation(this, range2);
        }

        public override string ToString()
        {
            // Prints the length, not the end, so a span from 2 to 6 appears as Range[2,4].
            return string.Format("Range[{0},{1}]", this.Location, this.Length);
        }

        /// <summary>
        /// 判断是否有交集
        /// </summary>
        public bool IntersectWithRange(Range range)
        {
            // Ranges that share only a boundary do not intersect, but a zero-length range strictly
            // inside another passes both tests: [3,0] against [1,5] returns true.
            if (this.Location >= range.End)
            {
                return false;
            }
            if (this.End <= range.Location)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 查看是否包含某个范围
        /// </summary>
        public bool ContainsRange(Range range)
        {
            // Ends may coincide, so a range contains itself and any zero-length range positioned
            // from its Location up to its End.
            if (this.Location <= range.Location && this.End >= range.End)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 查看是否包含某个位置
        /// </summary>
        public bool ContainLocation(int location)
        {
            // End is excluded, so [2,3] contains 2, 3 and 4 but not 5, and a zero-length range
            // contains no location.
            if (this.Location <= location && this.End > location)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 求交集
        /// </summary>
        public Range IntersectRangeWithRange(Range range)
        {
            if (!IntersectWithRange(range))
            {
                // When there is no overlap the result is [0,0], which IsEmpty reports as empty.
                return new Range(0, 0);
            }
            // [2,5] and [4,6] give start max(2,4)=4 and end min(7,10)=7, so the result is [4,3].
            int start = Math.Max(this.Location, range.Location);
            int end = Math.Min(this.End, range.End);

            return NewRange(start, end);
        }

        /// <summary>
        /// 是否相等
        /// </summary>
        public bool Equals(Range range)
        {
            // An argument with a negative Location or Length never compares equal, even to an
            // identical receiver; this overload taking a Range is separate from object.Equals.
            if (range.Location < 0 || range.Length < 0)
            {
                return false;
            }
            if (this.Location == range.Location && this.Length == range.Length)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// 两个Range之间的关系
    /// </summary>
    public enum RangeRelation
    {
        /// <summary>
        /// 暂无
        /// </summary>
        None = 0,

        /// <summary>
        /// 无关系
        /// </summary>
        NoRelation = 1,

        /// <summary>
        /// 相等
        /// </summary>
        Equal = 2,

        /// <summary>
        /// 包含
        /// </summary>
        Contain = 4,

        /// <summary>
        /// 被包含
        /// </summary>
        BeContained = 8,

        /// <summary>
        /// 交叉
        /// </summary>
        Overlap = 16,

        /// <summary>
        /// 公式联想里的同义名（range1对range2）：Smaller为range2比range1小且被包含，Larger为range2更大，Contains为同一范围
        /// </summary>
        Not = None,
        NoIntersection = NoRelation,
        EqualWith = Equal,
        /// <summary>
        /// Contains is an alias of Equal rather than of Contain, so it matches two identical
        /// ranges.
        /// </summary>
        Contains = Equal,
        /// <summary>
        /// Smaller and Range1ContainRange2 share Contain's value, and Larger shares BeContained's,
        /// so each such pair compares equal as enum values.
        /// </summary>
        Smaller = Contain,
        Larger = BeContained,
        Range1ContainRange2 = Contain,
        LeftIntersect = Overlap,
        Range2HasIntersectionWithRange1 = Overlap
    }
}
