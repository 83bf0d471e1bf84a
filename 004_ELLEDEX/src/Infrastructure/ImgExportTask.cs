/*
 * Writes one image node to a file on a thread-pool thread. The picture comes from the bytes held
 * by the node or, failing that, from a cached image file found by GetContentImagePath. Images
 * larger than the configured maximum are re-encoded as JPEG at a quality scaled to that limit;
 * smaller ones are written or copied unchanged. The outcome is reported through SucceedCallback or
 * FailedCallback, which ImgExportProcessor uses to free a running slot and count down.
 */
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ELLEDEX.Infrastructure
{
    /// <summary>
    /// 图片导出任务
    /// </summary>
    /// <remarks>
    /// 将思维导图图片节点保存为本地图片文件。
    /// </remarks>
    public class ImgExportTask
    {
        /// <summary>
        /// 图片路径
        /// </summary>
        public string ImagePath { get; set; }
        /// <summary>
        /// 节点模型
        /// </summary>
        public NodeModel NodeModel { get; set; }
        /// <summary>
        /// Invoked from the thread-pool thread after the image is written, and also when neither
        /// source exists and nothing is written.
        /// </summary>
        public ImageExportSucceedCallback SucceedCallback { get; set; }
        /// <summary>
        /// Invoked with the node when writing throws, when compression fails or when the work
        /// cannot be scheduled.
        /// </summary>
        public ImageExportFailedCallback FailedCallback { get; set; }

        /// <summary>
        /// Created anew on each ExportImage2TargetPath call; it is null before the first call, in
        /// which case Cancel does nothing.
        /// </summary>
        private CancellationTokenSource cancelTokenSource;

        /// <summary>
        /// 取消任务
        /// </summary>
        public void Cancel()
        {
            // The token only stops work the thread pool has not started yet; the work itself never
            // checks it, so an export already running finishes and calls back.
            if(cancelTokenSource != null)
            {
                cancelTokenSource.Cancel();
            }
        }

        /// <summary>
        /// 另存为图片
        /// </summary>
        public void ExportImage2TargetPath()
        {
            try
            {
                cancelTokenSource = new CancellationTokenSource();
                var token = cancelTokenSource.Token;
                Task.Run(() =>
                {
                    try
                    {
                        var sourcePath = GetContentImagePath(NodeModel);
                        // The configured limit is in megabytes, so a setting of 2 gives maxSize
                        // 2097152 bytes. A value that does not parse leaves maxFileMB at 0, which
                        // makes maxSize 0, so every non-empty image takes the compression path.
                        int.TryParse(ConfigHelper.GetImageMaxSize(), out int maxFileMB);
                        int maxSize = 1048576 * maxFileMB;
                        // Bytes stored on the node take precedence over the file on disk.
                        if (NodeModel.ContentImage != null && NodeModel.ContentImage.Length > 0)
                        {
                            if (NodeModel.ContentImage.Length > maxSize)
                            {
                                System.Drawing.Bitmap bitmap = ByteToBitmap(NodeModel.ContentImage);
                                // Quality is the limit as a percentage of the current size: a
                                // 4194304-byte image with a 2097152-byte limit gets 2097152 * 100
                                // / 4194304 = 50. It stays below 100 because this branch runs only
                                // when the image exceeds the limit.
                                var quality = (maxSize * 100) / NodeModel.ContentImage.Length;
                                if (!SaveImageWithAfterCompress(bitmap, quality, ImagePath))
                                {
                                    // A failed compression is turned into an exception so that the
                                    // catch below reports the task as failed.
                                    throw new IOException("压缩图片失败");
                                }
                            }
                            else
                            {
                                File.WriteAllBytes(ImagePath, NodeModel.ContentImage);
                            }
                        }
                        else if (!string.IsNullOrEmpty(sourcePath))
                        {
                            FileInfo info = new FileInfo(sourcePath);
                            if (info.Length > maxSize)
                            {
                                using (Bitmap bitmap = (Bitmap)Image.FromFile(sourcePath))
                                {
                                    var quality = (maxSize * 100) / info.Length;
                                    if (!SaveImageWithAfterCompress(bitmap, quality, ImagePath))
                                    {
                                        throw new IOException("压缩图片失败");
                                    }
                                }
                            }
                            else
                            {
                                // Overwrites any existing file at ImagePath.
                                File.Copy(sourcePath, ImagePath, true);
                            }
                        }
                        SucceedCallback?.Invoke(NodeModel);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException("导出节点图片时出错!", ex);
                        FailedCallback?.Invoke(NodeModel);
                    }
                }, token);
            }
            catch (Exception ex)
            {
                Logger.LogException("导出节点图片时出错!", ex);
                FailedCallback?.Invoke(NodeModel);
            }
        }

        /// <summary>
        /// 压缩图片，并保存
        /// </summary>
        /// <param name="bitmap">原图</param>
        /// <param name="quality">压缩比例</param>
        /// <param name="targetPath">目标路径</param>
        /// <returns></returns>
        public bool SaveImageWithAfterCompress(Bitmap bitmap, long quality, string targetPath)
        {
            // Encodes a copy of bitmap as JPEG at the given Encoder.Quality and writes it to
            // targetPath, whatever the source format or the target's extension. Any exception,
            // including one caused by a null bitmap, is logged and turned into false.
            try
            {
                using (Bitmap bitmapCopy = new Bitmap(bitmap))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // 获取Jpeg格式的编码器信息
                        EncoderParameter myEncoderParameter;
                        ImageCodecInfo myImageCodecInfo;

                        // 保存有关编码的信息。
                        long[] qualityParam = new long[] { quality };

                        // 初始化对象。
                        myImageCodecInfo = ImageCodecInfo.GetImageEncoders().FirstOrDefault(o => { return o.FormatID == ImageFormat.Jpeg.Guid; });
                        // Quality is passed through the Encoder.Quality parameter, the only
                        // parameter given to the encoder.
                        myEncoderParameter = new EncoderParameter(Encoder.Quality, qualityParam[0]);

                        EncoderParameters myEncoderParameters = new EncoderParameters(1);
                        myEncoderParameters.Param[0] = myEncoderParameter;

                        bitmapCopy.Save(targetPath, myImageCodecInfo, myEncoderParameters);
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException("压缩Image出错！", e);
                return false;
            }
        }

        /// <summary>
        /// byte数组  转 Bitmap
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static System.Drawing.Bitmap ByteToBitmap(byte[] bytes)
        {
            // Decodes the bytes into a Bitmap, returns a clone and disposes the stream-backed
            // original. When the bytes cannot be decoded it logs and returns null, which makes the
            // later compressed save fail.
            try
            {
                Bitmap bitmap;
                using (MemoryStream mStream = new MemoryStream(bytes))
                {
                    Bitmap outBmp = new Bitmap(mStream);
                    bitmap = (Bitmap)outBmp.Clone();
                    outBmp.Dispose();
                    mStream.Close();
                }
                return bitmap;
            }
            catch (Exception ex)
            {
                Logger.LogException("Bytes转Bitmap出错！", ex);
                return null;
            }
        }

        /// <summary>
        /// Looks in the Images folder under the roaming application-data folder, creating the
        /// folder if it is missing. It checks for &lt;Identifier&gt;.png, then
        /// &lt;SourceImageID&gt;.png, and returns the first path that exists, or null. When
        /// SourceImageID is empty, the second check repeats the first.
        /// </summary>
        public string GetContentImagePath(NodeModel node)
        {
            // Path.Combine: GDI+ (compression) is handed the same path as File on Mono
            string rootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MindMaker", "1.0.0.0", "Images");
            string fileName = node.Identifier + ".png";
            if (!Directory.Exists(rootPath))
            {
                Directory.CreateDirectory(rootPath);
            }
            //替换节点原始图片ID
            string imagePath = Path.Combine(rootPath, fileName);
            if (File.Exists(imagePath))
            {
                return imagePath;
            }
            if (!string.IsNullOrEmpty(node.SourceImageID))
            {
                fileName = node.SourceImageID + ".png";
            }
            imagePath = Path.Combine(rootPath, fileName);
            if (File.Exists(imagePath))
            {
                return imagePath;
            }
            return null;
        }
    }
}
