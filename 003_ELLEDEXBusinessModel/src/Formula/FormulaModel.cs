using System.Collections.Generic;

namespace ELLEDEX.Business.Model.Formula
{
    /// <summary>
    /// 节点文本中的公式
    /// </summary>
    public class FormulaModel
    {
        public string formulaId { get; set; }
        public string formulaLatex { get; set; }
        public int formulaLocation { get; set; }
        public string formulaBase64 { get; set; }
        public string formulaSvgBase64 { get; set; }
    }

    /// <summary>
    /// 公式组类型
    /// </summary>
    public enum FormulaGroupType
    {
        System,
        Custom
    }

    /// <summary>
    /// 公式库中的公式组
    /// </summary>
    public class FormulaGroupModel
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public int GroupIndex { get; set; }
        public FormulaGroupType Type { get; set; }
        public List<FormulaItemModel> FormulaItemModels { get; set; }
    }

    /// <summary>
    /// 公式组中的公式项
    /// </summary>
    public class FormulaItemModel
    {
        public string Identifier { get; set; }
        public string Key { get; set; }
        public string GroupIdentifier { get; set; }
        public int ItemIndex { get; set; }
    }
}
