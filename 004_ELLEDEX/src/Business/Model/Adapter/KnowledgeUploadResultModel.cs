namespace ELLEDEX.Business.Model.Adapter
{
    /// <summary>
    /// 云端知识库上传时返回的json数据
    /// </summary>
    public class KnowledgeUploadResultModel
    {
        /// <summary>
        /// 上传成功后返回的文件唯一标识
        /// </summary>
        public string identifier;
        public string state;
    }
}
