namespace ELLEDEX.LatexAssociation.Model
{
    /// <summary>
    /// 公式类型标示 （对数、三角函数、极限、特殊框）
    /// </summary>
    public enum KeyWordType
    {
        None,
        /// <summary>
        /// 对数
        /// </summary>
        Logarithm,
        /// <summary>
        /// 三角函数
        /// </summary>
        Trigonometry,
        /// <summary>
        /// 极限
        /// </summary>
        Limitation,
        /// <summary>
        /// 特殊框
        /// </summary>
        BoxType
    }

    /// <summary>
    /// 公式转换类型
    /// </summary>
    public enum TransferType
    {
        None = 0,
        /// <summary>
        /// 组合排列
        /// </summary>
        Permutation = 0x0000000000000001,
        /// <summary>
        /// 上标
        /// </summary>
        Superscript = 0x0000000000000002,
        /// <summary>
        /// 下标
        /// </summary>
        Subscript = 0x0000000000000004,
        /// <summary>
        /// 三联词上标
        /// </summary>
        TriSuperscript = 0x0000000000000008,
        /// <summary>
        /// 三联词下标
        /// </summary>
        TriSubscript = 0x0000000000000010,
        /// <summary>
        /// 三联词
        /// </summary>
        TriSpecialWord = 0x0000000000000020,
        /// <summary>
        /// ABC三联词上标
        /// </summary>
        TriSuperscriptALL = 0x0000000000000040,
        /// <summary>
        /// 度匹配
        /// </summary>
        AddDegree = 0x0000000000000080
    }
}
