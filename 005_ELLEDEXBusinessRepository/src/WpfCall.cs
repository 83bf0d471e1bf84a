using System;
using System.IO;

namespace ELLEDEX.Business.Repository
{
    /// <summary>
    /// WPF 调用：PresentationFramework 不在时（Mono）没有界面需要它们，跳过
    /// </summary>
    internal static class WpfCall
    {
        // the call's own body names the WPF types, so they load (or fail to) only inside the try
        internal static void IfPresent(Action call)
        {
            try { call(); } catch (FileNotFoundException) { }
        }
    }
}
