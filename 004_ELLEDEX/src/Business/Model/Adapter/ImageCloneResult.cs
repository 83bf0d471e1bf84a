/*
 * Describes the server's reply to an image clone request: state, user id, token and a map from
 * resource name to ImageRecord. ImageRecord carries one image's identifier, local path, source
 * URL, size string, storage size and rotation. Its two constructors fill either the local fields
 * or the fields sent to the server. Convert2Dictionary turns a record into a parameter dictionary.
 * ImageSize is a plain width and height pair.
 */
using System.Collections.Generic;

namespace ELLEDEX.Business.Model.Adapter
{
    public class ImageCloneResult
    {
        //克隆后的带尺寸和url信息的字典, key为新的资源名称，value为带尺寸信息和url的字符串。
        //例如：key:fab4b2e5-ee45-40a0-9fe8-5758326c92c7_time2.png
        public string state { get; set; }
        public string userId { get; set; }

        public Dictionary<string, ImageRecord> imageMap { get; set; }

        public string token { get; set; }
    }

    public class ImageRecord
    {
        public string identifier { get; set; }
        public string imagePath { get; set; }

        public string srcImageUrl { get; set; }

        public string imageSize { get; set; }

        public int imgStorageSize { get; set; }

        public int imgRotateAngle { get; set; }

        public ImageRecord()
        {
        }

        /// <summary>
        /// Used for local records: srcImageUrl stays null, so Convert2Dictionary leaves it out.
        /// </summary>
        public ImageRecord(string identifier, string imagePath, string imageSize, int imgRotateAngle, int imgStorageSize)
        {
            this.identifier = identifier;
            this.imagePath = imagePath;
            this.imageSize = imageSize;
            this.imgRotateAngle = imgRotateAngle;
            this.imgStorageSize = imgStorageSize;
        }

        //发送给服务器的字段不包含ImageSize信息
        public ImageRecord(string identifier, string srcImageUrl, int imgRotateAngle)
        {
            this.identifier = identifier;
            this.srcImageUrl = srcImageUrl;
            this.imgRotateAngle = imgRotateAngle;
        }
        /// <summary>
        /// Returns null when identifier is null or empty. The string fields are added only when
        /// non-empty, while both integers are always added and are 0 when never set. Example: new
        /// ImageRecord("a", "u", 90) yields identifier "a", srcImageUrl "u", imgRotateAngle 90 and
        /// imgStorageSize 0.
        /// </summary>
        public Dictionary<string, object> Convert2Dictionary()
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }
            var parameter = new Dictionary<string, object>();
            parameter.Add("identifier", identifier);
            if (!string.IsNullOrEmpty(imagePath))
            {
                parameter.Add("imagePath", imagePath);
            }
            if (!string.IsNullOrEmpty(imageSize))
            {
                parameter.Add("imageSize", imageSize);
            }
            if (!string.IsNullOrEmpty(srcImageUrl))
            {
                parameter.Add("srcImageUrl", srcImageUrl);
            }

            parameter.Add("imgRotateAngle", imgRotateAngle);
            parameter.Add("imgStorageSize", imgStorageSize);

            return parameter;
        }
    }

    public class ImageSize
    {
        public int Width { get; set; }

        public int Height { get; set; }
    }
}
