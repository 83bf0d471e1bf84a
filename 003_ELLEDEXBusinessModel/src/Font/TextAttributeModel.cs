/*
 * Describes the font name, size and style applied to a text Range. When fewer values are given,
 * the constructors fill the font fields with defaults, and Clone copies them along with a cloned
 * Range.
 */
using ELLEDEX.Business.Model.Basic;
using MM.Constant.Enums;

namespace ELLEDEX.Business.Model.Font
{
    public class TextAttributeModel : BaseAttributeModel
    {
        /// <summary>
        /// Leaves FName null, FSize 0 and FStyle at the enum's zero value; Clone relies on it with
        /// an object initializer.
        /// </summary>
        public TextAttributeModel()
        {
        }

        /// <summary>
        /// 最简构造（默认大小 14，样式 无样式）
        /// </summary>
        /// <param name="range">作用范围</param>
        /// <param name="fName">字体名称</param>
        public TextAttributeModel(Range range, string fName)
        {
            Range = range;
            FName = fName;
            FSize = 14;
            FStyle = CustomFontStyle.Normal;
        }

        /// <summary>
        /// 普通构造（默认样式无样式）
        /// </summary>
        /// <param name="range">作用范围</param>
        /// <param name="fName">字体名称</param>
        /// <param name="fSize">字体大小</param>
        public TextAttributeModel(Range range, string fName, double fSize)
        {
            // Only the style falls back to Normal here, and fSize is taken as given, with no range
            // check.
            Range = range;
            FName = fName;
            FSize = fSize;
            FStyle = CustomFontStyle.Normal;
        }

        /// <summary>
        /// 全详情构造
        /// </summary>
        /// <param name="range">作用范围</param>
        /// <param name="fName">字体名称</param>
        /// <param name="fSize">字体大小</param>
        /// <param name="fStyle">字体样式</param>
        public TextAttributeModel(Range range, string fName, double fSize, CustomFontStyle fStyle)
        {
            Range = range;
            FName = fName;
            FSize = fSize;
            FStyle = fStyle;
        }

        /// <summary>
        /// 字体名称
        /// </summary>
        public string FName { get; set; }

        /// <summary>
        /// 字体大小
        /// </summary>
        public double FSize { get; set; }

        /// <summary>
        /// 字体样式（加粗，斜体等）
        /// </summary>
        public CustomFontStyle FStyle { get; set; }

        /// <summary>
        /// Font fields are copied as they are, and Range goes through Range.Clone.
        /// </summary>
        public override BaseAttributeModel Clone()
        {
            return new TextAttributeModel()
            {
                Range = this.Range.Clone(),
                FName = this.FName,
                FSize = this.FSize,
                FStyle = this.FStyle
            };
        }
    }
}
