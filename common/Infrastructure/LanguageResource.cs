using System.Collections;
using System.IO;
using System.Xml.Linq;

namespace ELLEDEX.Infrastructure
{
    /// <summary>
    /// 界面语言文字：Resource/Language/&lt;语言&gt;.xaml（资源字典，嵌入本程序集），按 XML 读取，不需要 WPF 也能载入
    /// </summary>
    public static class LanguageResource
    {
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>
        /// Loads the dictionary a component path such as "/MindMaker;component/Resource/Language/en.xaml" names;
        /// throws when there is none, as Application.LoadComponent does.
        /// </summary>
        public static IDictionary LoadComponent(string path)
        {
            string name = "MindMaker." + path.Substring(path.IndexOf(";component/") + ";component/".Length).Replace('/', '.');
            using (var stream = typeof(LanguageResource).Assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    throw new IOException("Cannot locate resource '" + path + "'.");
                }
                var dic = new Hashtable();
                foreach (var element in XDocument.Load(stream).Root.Elements())
                {
                    var key = (string)element.Attribute(Xaml + "Key");
                    if (key != null)
                    {
                        dic[key] = element.Value;
                    }
                }
                return dic;
            }
        }
    }
}
