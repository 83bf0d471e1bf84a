/*
 * Holds a foreground color string for a text Range. Clone copies the color and takes a cloned
 * Range.
 */
using System;

namespace ELLEDEX.Business.Model.Font
{
  public  class FgColorModel:BaseAttributeModel
  {
      public string FColor { get; set; }

      public override BaseAttributeModel Clone()
      {
          return new FgColorModel()
          {
              FColor = this.FColor,
              Range = this.Range.Clone(),
          };
      }
  }
}
