/*
 * Describes one link inside a node's text: the Range it covers, its text, fields for a target node
 * id, file path and URL, and a flag marking the link as lost.
 */
using ELLEDEX.Business.Model.Basic;

namespace ELLEDEX.Business.Model.Link
{
    public class LinkModel
    {
        /// <summary>
        /// 链接在节点中的范围
        /// </summary>
        public Range LinkRange { get; set; }

        /// <summary>
        /// 链接文字
        /// </summary>
        public string LinkText { get; set; }

        /// <summary>
        /// 链接节点Id
        /// </summary>
        public string LinkNodeId { get; set; }

        /// <summary>
        /// 链接文件path
        /// </summary>
        public string LinkPath { get; set; }

        /// <summary>
        /// 链接URL
        /// </summary>
        public string LinkUri { get; set; }

        /// <summary>
        /// 链接是否丢失
        /// </summary>
        public bool LinkIsLost { get; set; }

        /// <summary>
        /// 复制LinkModel
        /// </summary>
        /// <returns></returns>
        public LinkModel CopyedLinkModel()
        {
            // Builds a field-by-field copy in which strings are shared as references and LinkRange
            // goes through Range.Clone.
            return new LinkModel()
            {
                LinkRange = this.LinkRange.Clone(),
                LinkText = this.LinkText,
                LinkNodeId = this.LinkNodeId,
                LinkPath = this.LinkPath,
                LinkUri = LinkUri,
                LinkIsLost = this.LinkIsLost
            };
        }
    }
}
