/*
 * Copies a MapModel's identifier and upload time into a small record. The parameterless
 * constructor leaves both null.
 */
using ELLEDEX.Business.Model.Map;

namespace ELLEDEX.Business.Model.Basic
{
    public class TopFileDeleteRecord
    {
        public string    identifier { get; set; }   // 文件唯一标识 

         public string  uploadTime  { get; set; }  // 文件上传时间 

        public TopFileDeleteRecord() { }

        public TopFileDeleteRecord(MapModel mapModel)
        {
            identifier = mapModel.identifier;
            uploadTime = mapModel.UploadTime;
        }
    }
}
