/*
 * Marks underline and strikethrough on a text Range as two separate flags, so one span can carry
 * both at once.
 */
using ELLEDEX.Business.Model.Basic;
using System;

namespace ELLEDEX.Business.Model.Font
{
    public class MarkLineModel : BaseAttributeModel
    {
        /// <summary>
        /// Leaves Range unset and both flags false, for use with object initializers such as the
        /// one in Clone.
        /// </summary>
        public MarkLineModel()
        {
        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="range"></param>
        /// <param name="underLineExist"></param>
        /// <param name="strikeThroughExist"></param>
        public MarkLineModel(Range range, bool underLineExist, bool strikeThroughExist)
        {
            this.Range = range;
            this.UnderLineExist = underLineExist;
            this.StrikeThroughExist = strikeThroughExist;
        }

        /// <summary>
        /// 是否拥有下划线
        /// </summary>
        public bool UnderLineExist { get; set; }

        /// <summary>
        /// 是否拥有删除线
        /// </summary>
        public bool StrikeThroughExist { get; set; }

        /// <summary>
        /// Copies both flags and takes a fresh Range from Range.Clone.
        /// </summary>
        public override BaseAttributeModel Clone()
        {
            return new MarkLineModel()
            {
                Range = this.Range.Clone(),
                UnderLineExist = this.UnderLineExist,
                StrikeThroughExist = this.StrikeThroughExist,
            };
        }
    }
}
