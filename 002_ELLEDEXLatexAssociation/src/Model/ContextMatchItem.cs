/*
 * ContextMatchItem carries a LaTeX string already known for a source range. It stores the range
 * object as given, plus an IsBackupItem flag that this code only holds.
 */
using ELLEDEX.Business.Model.Basic;
using System;

namespace ELLEDEX.LatexAssociation.Model
{
    /// <summary>
    /// 不匹配变量，或者不去匹配库公式，直接进行上下文分析匹配LaTeX
    /// </summary>
    public class ContextMatchItem:MatchItemBase
    {
        public bool IsBackupItem { get; set; }

        public ContextMatchItem(string latex,Range range,string sourceText)
        {
            this.Latex = latex;
            this.Range = range;
            this.SourceText = sourceText;
        }
    }
}
