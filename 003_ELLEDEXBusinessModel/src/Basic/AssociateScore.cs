using System.Collections.Generic;

namespace ELLEDEX.Business.Model.Basic
{
    /// <summary>
    /// 关联结果的分值：推荐系数、最大类型、总分，以及各匹配项的明细分
    /// </summary>
    public class AssociateScore
    {
        public int RecommendValue { get; set; }
        public int MaxType { get; set; }
        public int SumValue { get; set; }
        public AssociateLatexType LatexType { get; set; }
        public MatchItemScore MatchScore { get; set; } = new MatchItemScore();
        public List<MatchItemScore> MatchScores { get; set; } = new List<MatchItemScore>();

        public AssociateScore(int recommendValue, int maxType, int sumValue)
        {
            RecommendValue = recommendValue;
            MaxType = maxType;
            SumValue = sumValue;
        }

        public AssociateScore(AssociateScore other)
        {
            RecommendValue = other.RecommendValue;
            MaxType = other.MaxType;
            SumValue = other.SumValue;
            LatexType = other.LatexType;
            MatchScore = other.MatchScore.Clone();
            MatchScores = other.MatchScores.ConvertAll(m => m.Clone());
        }

        public AssociateScore Clone()
        {
            return new AssociateScore(this);
        }

        public bool HasMatchLatex(int nType)
        {
            return MatchScore.HasMatchLatex(nType);
        }

        public bool IsOnlyMatchLatex(int nType)
        {
            return MatchScore.IsOnlyMatchLatex(nType);
        }

        public override string ToString()
        {
            return string.Format("[Recommend:{0},MaxType:{1},Sum:{2},{3}]", RecommendValue, MaxType, SumValue, MatchScore);
        }
    }
}
