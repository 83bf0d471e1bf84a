using System;
using System.Collections.Generic;

namespace ELLEDEX.Business.Model.Basic
{
    /// <summary>
    /// 一条公式联想结果：关键字、公式、在输入文本中的范围和分值
    /// </summary>
    public class Associate
    {
        public string keyword { get; set; }
        public string latex { get; set; }
        public string textData { get; set; }
        public int movefor { get; set; }
        public Range TextRange { get; set; }
        public string From { get; set; }
        public AssociateScore Score { get; set; } = new AssociateScore(0, 0, 0);
        public string DebugAttach { get; set; }

        public bool isEqualLatex(string otherLatex)
        {
            return latex == otherLatex;
        }

        public string DetailString(int index)
        {
            return string.Format("{0} - keyword: {1}, latex: {2}, range: {3}, from: {4}, score: {5}\n", index, keyword, latex, TextRange, From, Score);
        }

        public static void dumpAssociateList(List<Associate> associates, string strTitle)
        {
            Console.WriteLine(string.Format("-----List<Associate> {0},Count:{1}-----", strTitle, associates == null ? 0 : associates.Count));
            if (associates == null)
            {
                return;
            }
            for (int index = 0; index < associates.Count; index++)
            {
                Console.WriteLine(associates[index].DetailString(index));
            }
        }
    }
}
