/*
 * Upload reply: state, user id, token, a list of image URL strings and a map from local image name
 * to uploaded image path.
 */
using System.Collections.Generic;

namespace ELLEDEX.Business.Model.Adapter
{
    public class ImageUploadResult
    {
        //key为本地imageName，value为imageUrl, 必须含有
        public List<string> imageUrl { get; set; }
        public string state { get; set; }
        public string userId { get; set; }
        //key为本地imageName，value为上传后的imagePath
        public Dictionary<string, string> imageNameMap { get; set; }

        public string token { get; set; }
    }
}
