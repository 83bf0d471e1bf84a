/*
 * Holds a background color string for a text Range. Clone copies both values and assigns Range
 * directly.
 */
using System;

namespace ELLEDEX.Business.Model.Font
{
  public  class BgColorModel:BaseAttributeModel
    {
        public string BColor { get; set; }

        public override BaseAttributeModel Clone()
        {
            return new BgColorModel()
            {
                BColor = this.BColor,
                Range = this.Range,
            };
        }
    }
}
