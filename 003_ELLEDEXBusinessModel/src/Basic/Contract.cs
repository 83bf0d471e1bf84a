using Newtonsoft.Json;

namespace ELLEDEX.Business.Model.Basic
{
    /// <summary>
    /// 模糊搜索分析数学模板结果
    /// </summary>
    public enum MatchLatexType
    {
        /// <summary>
        /// 暂无类型
        /// </summary>
        None,

        /// <summary>
        /// 希腊字母
        /// </summary>
        Greek,

        /// <summary>
        /// 三角函数
        /// </summary>
        Trigon,

        /// <summary>
        /// 上标
        /// </summary>
        SuperScript,

        /// <summary>
        /// 下表
        /// </summary>
        SubScript,

        /// <summary>
        /// 排列组合
        /// </summary>
        Permutation,

        /// <summary>
        /// 度
        /// </summary>
        Degree,

        /// <summary>
        /// 对数
        /// </summary>
        Log,

        /// <summary>
        /// 盒子类型
        /// </summary>
        BoxType,

        /// <summary>
        /// 极限
        /// </summary>
        Limitation,

        /// <summary>
        /// 向量
        /// </summary>
        Vector,

        /// <summary>
        /// 积分
        /// </summary>
        NormalProcess,

        /// <summary>
        /// 字母
        /// </summary>
        NormalLetters,

        /// <summary>
        /// 固定框、上下标混合、补字符、排列组合附加、上下文、正则匹配
        /// </summary>
        FixedMatch,
        SuttoKeyWord,
        LatexMixed,
        AddChar,
        Addition,
        Context,
        MatchLatexType_RegularExpressionMatch,

        /// <summary>
        /// 公式联想里的同义名
        /// </summary>
        Logarithm = Log,
        Trigonometry = Trigon,
        Integral = NormalProcess
    }

    /// <summary>
    /// 关联的文本类型
    /// </summary>
    public enum AssociateLatexType
    {
        /// <summary>
        /// 默认暂无
        /// </summary>
        None = 0,

        /// <summary>
        /// 分式类型
        /// </summary>
        Fraction = 1,

        /// <summary>
        /// 部分匹配
        /// </summary>
        PartFraction = 2,

        /// <summary>
        /// 直接匹配上
        /// </summary>
        DirectMatch = 128,

        /// <summary>
        /// LaTeX联想、LaTeX单位联想、更优的单个匹配
        /// </summary>
        LaTeXAssociation = 4,
        LaTeXUnitAssociation = 8,
        Better = 64,

        /// <summary>
        /// 公式联想里的同义名：整体分式、部分分式、直接匹配的自定义项
        /// </summary>
        AssociateLatexType_Total = Fraction,
        AssociateLatexType_Child = PartFraction,
        Custom = DirectMatch
    }

    /// <summary>
    /// 业务中的购买类型，在连接显示层赋值，为了区分NetPurchasingType，不使用
    /// </summary>
    public enum PurchasingType
    {
        /// <summary>
        /// 未知
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// 订阅
        /// </summary>
        Subscribe,

        /// <summary>
        /// 次数
        /// </summary>
        Times
    }
}
