/*
 * Describes the server's reply listing image URLs, keyed by image name. ImageURLs keeps the size,
 * storage size and rotation as raw strings. Its typed read-only properties convert these on each
 * read and fall back to zero instead of throwing.
 */
using System.Collections.Generic;
using static ELLEDEX.Business.Model.Node.MMNodeBaseUtils;

namespace ELLEDEX.Business.Model.Adapter
{
    public class ImageURLInfo
    {
        public string state { get; set; }
        public string userId { get; set; }
        //key为imageName
        public Dictionary<string, ImageURLs> imageMap { get; set; }

        public string token { get; set; }
    }
    public class ImageURLs
    { 
        public string srcImageUrl { get; set; }

        public string ossSrcImageUrl { get; set; }

        public string imageSize { get; set; }

        public string imgStorageSize { get; set; }

        public string imgRotateAngle { get; set; }

        /// <summary>
        /// Parsed with StringToSize from the statically imported MMNodeBaseUtils; a null or empty
        /// imageSize gives the pair (0, 0) without calling it.
        /// </summary>
        public KeyValuePair<int,int> ImageSize
        {
            get
            {
                KeyValuePair<int, int> size = new KeyValuePair<int, int>(0, 0);
                if(!string.IsNullOrEmpty(imageSize))
                {
                    size = StringToSize(imageSize);
                }
                return size;
            }
        }
        /// <summary>
        /// int.Parse runs on every read. "1024" gives 1024, while null, "" or unparsable or
        /// overflowing text such as "abc" gives 0, because the exception is caught.
        /// </summary>
        public int ImgStorageSize
        {
            get
            {
                int imgStorageSize = 0;
                try
                {
                    if(!string.IsNullOrEmpty(this.imgStorageSize))
                    {
                        imgStorageSize = int.Parse(this.imgStorageSize);
                    }
                }
                catch (System.Exception)
                {
                    return imgStorageSize; 
                }
                return imgStorageSize; 
            }

        }
        /// <summary>
        /// Follows the same rules as ImgStorageSize: for example, "90" gives 90, and empty or
        /// unparsable text gives 0.
        /// </summary>
        public int ImgRotateAngle
        {
            get
            {
                var imgRotateAngle = 0;
                try
                {
                    if(!string.IsNullOrEmpty(this.imgRotateAngle))
                    {
                        imgRotateAngle = int.Parse(this.imgRotateAngle);
                    }
                }
                catch (System.Exception)
                {
                    return imgRotateAngle;
                }
                return imgRotateAngle;
            }
        }
    }
}
