using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using ELLEDEX.Infrastructure.Log;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ELLEDEX.Infrastructure
{
    /// <summary>
    /// 网络请求：表单/JSON 提交、gzip 上传与下载、图片上传与下载。
    /// 连不上服务器（或超时）时返回 null；服务器回答 HTTP 错误时抛出以状态码为消息的异常（例如 "500"）
    /// </summary>
    public class NetworkHelp
    {
        private const int DefaultTimeout = 30000;

        /// <summary>
        /// 请求进度回调：progress 为 0..100，完成时 result 为应答文本，state 为应答中的 state（无则为 HTTP 状态码，失败为 "500"）
        /// </summary>
        public delegate void RequestCallback(double progress, string result, string state);

        /// <summary>
        /// 图片下载回调：成功时 imageBytes 为图片内容，state 为 "200"，失败时 imageBytes 为 null
        /// </summary>
        public delegate void DownloadImageCallback(byte[] imageBytes, string state);

        #region 表单提交
        public string Post(string url)
        {
            return Post(url, new Dictionary<string, string>());
        }

        public string Post(string url, Dictionary<string, string> attrDic, int timeout = DefaultTimeout)
        {
            HttpWebRequest request = null;
            return Send(url, ref request, "application/x-www-form-urlencoded", FormBody(attrDic), false, false, timeout, null);
        }

        public void Post(string url, Dictionary<string, string> attrDic, RequestCallback callback, int timeout = DefaultTimeout)
        {
            HttpWebRequest request = null;
            Send(url, ref request, "application/x-www-form-urlencoded", FormBody(attrDic), false, false, timeout, callback);
        }

        /// <summary>
        /// 支付请求：参数（含签名）以表单提交
        /// </summary>
        public string PayPost(string url, Dictionary<string, object> attrDic, int timeout = DefaultTimeout)
        {
            var form = attrDic.ToDictionary(p => p.Key, p => p.Value?.ToString());
            return Post(url, form, timeout);
        }
        #endregion

        #region JSON 提交
        public string Post(string url, Dictionary<string, object> attrDic, int timeout = DefaultTimeout)
        {
            HttpWebRequest request = null;
            return Post(url, attrDic, ref request, timeout);
        }

        public string Post(string url, Dictionary<string, object> attrDic, ref HttpWebRequest request, int timeout = DefaultTimeout)
        {
            return Send(url, ref request, "application/json", JsonBody(attrDic), false, false, timeout, null);
        }

        /// <summary>
        /// 以 gzip 压缩的 JSON 提交（用于上传大量数据）
        /// </summary>
        public string Post4GZipStream(string url, Dictionary<string, object> attrDic, int timeout = 120000)
        {
            HttpWebRequest request = null;
            return Send(url, ref request, "application/json", JsonBody(attrDic), true, false, timeout, null);
        }

        /// <summary>
        /// JSON 提交，应答为 gzip 压缩数据，返回解压后的文本
        /// </summary>
        public string Request4GZipStream(string url, ref HttpWebRequest request, Dictionary<string, object> attrDic, int timeout = DefaultTimeout)
        {
            return Send(url, ref request, "application/json", JsonBody(attrDic), false, true, timeout, null);
        }

        public void Request4GZipStream(string url, ref HttpWebRequest request, Dictionary<string, object> attrDic, RequestCallback callback, int timeout = DefaultTimeout)
        {
            Send(url, ref request, "application/json", JsonBody(attrDic), false, true, timeout, callback);
        }
        #endregion

        #region GET
        public string Get(string url, int timeout = DefaultTimeout)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Timeout = timeout;
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse error)
            {
                throw new Exception(((int)error.StatusCode).ToString(), ex);
            }
            catch (WebException ex)
            {
                Logger.LogException("请求失败！" + url, ex);
                return null;
            }
        }
        #endregion

        #region 图片
        /// <summary>
        /// 上传图片：multipart 表单，字段 token、paramDic 各项、data（图片记录的 JSON），每张图片一个 file 部分（文件名为本地图片名）
        /// </summary>
        public string PostImage(string token, Dictionary<string, string> paramDic, List<Dictionary<string, object>> objectList, string url, int timeout = 120000)
        {
            string boundary = "----" + Guid.NewGuid().ToString("N");
            using (var body = new MemoryStream())
            {
                void Write(string text)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    body.Write(bytes, 0, bytes.Length);
                }
                void Field(string name, string value)
                {
                    Write($"--{boundary}\r\nContent-Disposition: form-data; name=\"{name}\"\r\n\r\n{value}\r\n");
                }

                Field("token", token ?? "");
                foreach (var pair in paramDic ?? new Dictionary<string, string>())
                {
                    Field(pair.Key, pair.Value ?? "");
                }
                var records = objectList.Where(o => o != null).ToList();
                Field("data", JsonConvert.SerializeObject(records));
                foreach (var record in records)
                {
                    if (!record.TryGetValue("imagePath", out object pathObj) || !File.Exists(pathObj?.ToString()))
                    {
                        continue;
                    }
                    string path = pathObj.ToString();
                    Write($"--{boundary}\r\nContent-Disposition: form-data; name=\"file\"; filename=\"{Path.GetFileName(path)}\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                    byte[] file = File.ReadAllBytes(path);
                    body.Write(file, 0, file.Length);
                    Write("\r\n");
                }
                Write($"--{boundary}--\r\n");

                HttpWebRequest request = null;
                return Send(url, ref request, "multipart/form-data; boundary=" + boundary, body.ToArray(), false, false, timeout, null);
            }
        }

        /// <summary>
        /// 下载图片，交给 saveImage（参数为内容流和保存路径）处理，返回其结果
        /// </summary>
        public byte[] GetImageToLocal(string url, Func<Stream, string, byte[]> saveImage, string path)
        {
            HttpWebRequest request = null;
            return GetImageToLocal(url, saveImage, path, ref request);
        }

        public byte[] GetImageToLocal(string url, Func<Stream, string, byte[]> saveImage, string path, ref HttpWebRequest request)
        {
            byte[] bytes = Download(url, ref request, null);
            if (bytes == null)
            {
                return null;
            }
            return saveImage(new MemoryStream(bytes), path);
        }

        public void GetImageFromAliOSS(string url, ref HttpWebRequest request, DownloadImageCallback imageCallback)
        {
            byte[] bytes = Download(url, ref request, null);
            imageCallback?.Invoke(bytes, bytes == null ? "500" : "200");
        }

        /// <summary>
        /// 从自家服务器下载图片（带上当前用户的 token）
        /// </summary>
        public void GetImageFromMindMakerServer(string url, ref HttpWebRequest request, DownloadImageCallback imageCallback)
        {
            byte[] bytes = Download(url, ref request, MM.Constant.User.Instance.token);
            imageCallback?.Invoke(bytes, bytes == null ? "500" : "200");
        }

        private static byte[] Download(string url, ref HttpWebRequest request, string token)
        {
            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Timeout = DefaultTimeout;
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers["token"] = token;
                }
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("下载图片失败！" + url, ex);
                return null;
            }
        }
        #endregion

        private static byte[] FormBody(Dictionary<string, string> attrDic)
        {
            string form = string.Join("&", (attrDic ?? new Dictionary<string, string>())
                .Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            return Encoding.UTF8.GetBytes(form);
        }

        private static byte[] JsonBody(Dictionary<string, object> attrDic)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(attrDic ?? new Dictionary<string, object>()));
        }

        /// <summary>
        /// 发出 POST 请求并读取应答；有回调时把进度、结果和状态交给回调
        /// </summary>
        private static string Send(string url, ref HttpWebRequest request, string contentType, byte[] body,
            bool gzipBody, bool gzipResponse, int timeout, RequestCallback callback)
        {
            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.Timeout = timeout;
                request.ReadWriteTimeout = timeout;
                request.ContentType = contentType;
                request.AutomaticDecompression = DecompressionMethods.None;
                if (gzipBody)
                {
                    using (var packed = new MemoryStream())
                    {
                        using (var gzip = new GZipStream(packed, CompressionMode.Compress, true))
                        {
                            gzip.Write(body, 0, body.Length);
                        }
                        body = packed.ToArray();
                    }
                    request.Headers[HttpRequestHeader.ContentEncoding] = "gzip";
                }
                if (gzipResponse)
                {
                    request.Headers[HttpRequestHeader.AcceptEncoding] = "gzip";
                }
                request.ContentLength = body.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }

                string result;
                int status;
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    status = (int)response.StatusCode;
                    byte[] bytes = ReadAll(response, callback);
                    bool packed = gzipResponse || string.Equals(response.ContentEncoding, "gzip", StringComparison.OrdinalIgnoreCase);
                    if (packed && bytes.Length > 2 && bytes[0] == 0x1f && bytes[1] == 0x8b)
                    {
                        using (var gzip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
                        using (var plain = new MemoryStream())
                        {
                            gzip.CopyTo(plain);
                            bytes = plain.ToArray();
                        }
                    }
                    result = Encoding.UTF8.GetString(bytes);
                }
                callback?.Invoke(100, result, StateOf(result) ?? status.ToString());
                return result;
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse error)
            {
                string code = ((int)error.StatusCode).ToString();
                Logger.LogException("服务器返回错误！" + url, ex);
                if (callback != null)
                {
                    callback(0, null, code);
                    return null;
                }
                throw new Exception(code, ex);
            }
            catch (WebException ex)
            {
                Logger.LogException("请求失败！" + url, ex);
                callback?.Invoke(0, null, "500");
                return null;
            }
        }

        private static byte[] ReadAll(HttpWebResponse response, RequestCallback callback)
        {
            long total = response.ContentLength;
            using (var stream = response.GetResponseStream())
            using (var memory = new MemoryStream())
            {
                byte[] buffer = new byte[81920];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    memory.Write(buffer, 0, read);
                    if (callback != null && total > 0 && memory.Length < total)
                    {
                        callback(memory.Length * 100.0 / total, null, "");
                    }
                }
                return memory.ToArray();
            }
        }

        private static string StateOf(string result)
        {
            try
            {
                return JObject.Parse(result)["state"]?.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
