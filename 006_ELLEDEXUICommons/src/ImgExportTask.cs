/*
 * Exports a node's image to ImagePath on a background task, then reports through SucceedCallback.
 * The picture comes from the node's in-memory ContentImage bytes when present. Otherwise it comes
 * from a cached PNG that GetContentImagePath finds by Identifier or SourceImageID. Data larger
 * than the ImageMaxSize setting (in units of 1048576 bytes) is re-encoded as JPEG at a quality
 * scaled to the overshoot, and smaller data is written or copied unchanged. Set NodeModel,
 * ImagePath and the callbacks before calling ExportImage2TargetPath; Cancel has an effect only
 * after that call has created the token source.
 */
using ELLEDEX.Business.Model.Node;
using MM.Constant;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace ELLEDEX.UI.Commons
{
    public class ImgExportTask
    {
        /// <summary>
        /// Replaced by each ExportImage2TargetPath call, so Cancel reaches only the latest run;
        /// null before the first export.
        /// </summary>
        private CancellationTokenSource cancelTokenSource;
        public string ImagePath { get; set; }
        public NodeModel NodeModel { get; set; }
        public ImageExportSucceedCallback SucceedCallback { get; set; }
        public ImageExportFailedCallback FailedCallback { get; set; }

        public ImgExportTask() { }
        public void Cancel()
        {
            if (cancelTokenSource != null)
            {
                cancelTokenSource.Cancel();
            }
        }
        public void ExportImage2TargetPath()
        {
            try
            {
                cancelTokenSource = new CancellationTokenSource();
                var cancelToken = cancelTokenSource.Token;
                // The token goes only to Task.Run, which skips the delegate if cancellation comes
                // before it starts; the body never checks it, so a started export runs to the end.
                Task.Run(() =>
                {
                    var refNodeImagePath = GetContentImagePath(NodeModel);

                    // A missing or unparsable ImageMaxSize leaves maxSize at 0, so maxLength is 0
                    // and every non-empty image is compressed at quality 0. maxLength * 100 below
                    // is int arithmetic, which stays in range only while ImageMaxSize is at most
                    // 20.
                    int.TryParse(ConfigurationManager.AppSettings["ImageMaxSize"],out int maxSize);
                    var maxLength = 1048576 * maxSize;
                    if (NodeModel.ContentImage != null && NodeModel.ContentImage.Length > 0)
                    {
                        if (NodeModel.ContentImage.Length > maxLength)
                        {
                            // Example: with ImageMaxSize 2, maxLength is 2097152, and a
                            // 4194304-byte image gives quality 2097152 * 100 / 4194304 = 50. This
                            // branch runs only above the limit, so quality is below 100.
                            // Undecodable bytes make ByteToBitmap return null, and
                            // SaveImageWithAfterCompress then logs and returns false.
                            var extractedBitmap = ByteToBitmap(NodeModel.ContentImage);
                            //获取质量比例
                            long quality = maxLength * 100 / NodeModel.ContentImage.Length;
                            SaveImageWithAfterCompress(extractedBitmap, quality, ImagePath);
                        }
                        else
                        {
                            // Within the limit the bytes are written as they are, whatever their
                            // format, overwriting any file at ImagePath.
                            File.WriteAllBytes(ImagePath, NodeModel.ContentImage);
                        }
                    }
                    else if (!string.IsNullOrEmpty(refNodeImagePath))
                    {
                        // The file's size on disk is what gets compared. The using block disposes
                        // the decoded bitmap, which would otherwise keep the source file locked.
                        var finfo = new FileInfo(refNodeImagePath);
                        if (finfo.Length > maxLength)
                        {
                            using (var extractedBitmap = (Bitmap)Image.FromFile(refNodeImagePath))
                            {
                                //获取质量比例
                                long quality = maxLength * 100 / finfo.Length;
                                SaveImageWithAfterCompress(extractedBitmap, quality, ImagePath);
                            }
                        }
                        else
                        {
                            // The true argument lets the copy overwrite an existing ImagePath.
                            File.Copy(refNodeImagePath, ImagePath, true);
                        }
                    }
                    // Reached after either branch. It is also reached when the node has neither
                    // content bytes nor a cached file, and then nothing is written.
                    SucceedCallback?.Invoke(NodeModel);
                }, cancelToken);
            }
            catch (Exception ex)
            {
                Logger.LogException("导出节点图片时出错", ex);
                FailedCallback?.Invoke(NodeModel);
            }

        }

        /// <summary>
        /// 保存压缩的图片
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="quality"></param>
        /// <param name="targetPath"></param>
        /// <returns></returns>
        public bool SaveImageWithAfterCompress(Bitmap bitmap, long quality, string targetPath)
        {
            //设置压缩的比例1-100 
            // 创建新的位图

            try
            {
                // Works on a copy, so the caller's bitmap is untouched and stays the caller's to
                // dispose. Output is always JPEG, whatever targetPath's extension. Returns false
                // after logging any failure.
                using (Bitmap newBitmap = new Bitmap(bitmap))
                {
                    using (var ms = new MemoryStream())
                    {
                        EncoderParameter encoderParameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                        ImageCodecInfo info = ImageCodecInfo.GetImageEncoders().FirstOrDefault(o => o.FormatID == ImageFormat.Jpeg.Guid);

                        var parameters = new EncoderParameters(1);
                        parameters.Param[0] = encoderParameter;
                        newBitmap.Save(targetPath, info, parameters);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("压缩Image出错", ex);
                return false;
            }
        }
        /// <summary>
        /// Returns a clone of the bitmap decoded from the bytes and disposes the decoded original
        /// and its stream. Returns null, after logging, when the bytes can't be decoded.
        /// </summary>
        public static Bitmap ByteToBitmap(byte[] bytes)
        {
            try
            {
                Bitmap copy;
                using (var ms = new MemoryStream(bytes))
                {
                    var bitmap = new Bitmap(ms);
                    copy = (Bitmap)bitmap.Clone();
                    bitmap.Dispose();
                    ms.Close();
                }
                return copy;
            }
            catch (Exception ex)
            {
                Logger.LogException("Bytes 转 Bitmap 出错", ex);
                return null;
            }
        }
        /// <summary>
        /// Searches the same AppData Images folder that UIUtil.CreateImageResPath fills, creating
        /// it if missing. It tries Identifier.png first, then SourceImageID.png when that ID is
        /// set, and returns null if neither exists. With no SourceImageID, the second lookup
        /// repeats the first.
        /// </summary>
        public string GetContentImagePath(NodeModel node)
        {
            var pngdirPath = $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\\MindMaker\\1.0.0.0\\Images";

            var fileName = node.Identifier + ".png";
            if (!Directory.Exists(pngdirPath))
            {
                Directory.CreateDirectory(pngdirPath);
            }
            var targetPath = Path.Combine(pngdirPath, fileName);
            if (File.Exists(targetPath))
            {
                return targetPath;
            }

            if (!string.IsNullOrEmpty(node.SourceImageID))
            {
                fileName = node.SourceImageID + ".png";
            }

            targetPath = Path.Combine(pngdirPath, fileName);
            if (File.Exists(targetPath))
            {
                return targetPath;
            }
            return null;
        }
    }
}
