using System.Collections.Generic;
using ELLEDEX.Business.Model.Bracket;
using Newtonsoft.Json;

namespace ELLEDEX.Business.Model.Map
{
    /// <summary>
    /// 导图、节点及其服务器、导出模型的公共部分
    /// </summary>
    public class MMMapBase
    {
        public string identifier { get; set; }

        public string createTime { get; set; }

        public string modifyTime { get; set; }

        /// <summary>
        /// 括号（概要）数据的 json 字符串
        /// </summary>
        public string bracketData { get; set; }

        /// <summary>
        /// 括号（概要）数据
        /// </summary>
        [JsonIgnore]
        public List<BracketModel> BracketData { get; set; }

        /// <summary>
        /// 复制公共属性
        /// </summary>
        public void CopyTo(MMMapBase target)
        {
            target.identifier = identifier;
            target.createTime = createTime;
            target.modifyTime = modifyTime;
            target.bracketData = bracketData;
            target.BracketData = BracketData;
        }

        /// <summary>
        /// 复制公共属性到 target，并给它新的标识（为 null 时保留原标识）
        /// </summary>
        public void CopyTo(MMMapBase target, string newIdentifier)
        {
            CopyTo(target);
            target.identifier = newIdentifier ?? identifier;
        }

        /// <summary>
        /// 由 source（可为 null）复制公共属性，并使用新的标识
        /// </summary>
        public void CopyFrom(MMMapBase source, string newIdentifier)
        {
            source?.CopyTo(this);
            identifier = newIdentifier;
        }

        /// <summary>
        /// 对象数据写成 json 字符串
        /// </summary>
        public void SerializeObject()
        {
            bracketData = BracketData == null ? null : JsonConvert.SerializeObject(BracketData);
        }

        /// <summary>
        /// 由 json 字符串还原对象数据
        /// </summary>
        public void DeserializeObject()
        {
            if (!string.IsNullOrEmpty(bracketData))
            {
                BracketData = JsonConvert.DeserializeObject<List<BracketModel>>(bracketData);
            }
        }
    }
}
