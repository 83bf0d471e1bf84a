using System.Collections.Generic;
using ELLEDEX.Business.Model.Node;
using Newtonsoft.Json;

namespace ELLEDEX.Business.Model.Bracket
{
    /// <summary>
    /// 括号（概要）：把一组节点括起来的概要节点；公式联想的括号库也用它保存括号词条
    /// </summary>
    public class BracketModel
    {
        /// <summary>
        /// 概要节点id
        /// </summary>
        public string subNodeId { get; set; }

        /// <summary>
        /// 被括起的节点id
        /// </summary>
        public string attachedNodeId { get; set; }

        /// <summary>
        /// 概要节点
        /// </summary>
        [JsonIgnore]
        public NodeModel SubNode { get; set; }

        /// <summary>
        /// 括号词条（公式联想括号库）
        /// </summary>
        public Dictionary<string, string> BracketDictionary { get; set; }
    }
}
