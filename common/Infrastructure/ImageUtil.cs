using System;
using System.IO;

namespace ELLEDEX.Infrastructure
{
    /// <summary>
    /// 节点图片文件
    /// </summary>
    public static class ImageUtil
    {
        /// <summary>
        /// 图片节点的本地图片文件（与仓库保存图片的目录相同）
        /// </summary>
        public static string GetImageNodeResFile(string identifier)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\MindMaker\\1.0.0.0\\Images";
            return Path.Combine(folder, identifier + ".png");
        }
    }
}
