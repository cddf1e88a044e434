using CefSharp;

namespace ELLANO.JST.Client.CefConfig
{
    public static class CefConfigSettings
    {
        /// <summary>
        /// 是否调试模式：开启时CEF记录详细日志
        /// </summary>
        public static bool Debug;

        /// <summary>
        /// 门户网站的主机名
        /// </summary>
        public const string HOST_NAME = "www.portal-one.example";

        public static CefSettings GetCefSettings()
        {
            return new CefSettings
            {
                LogSeverity = Debug ? LogSeverity.Verbose : LogSeverity.Disable
            };
        }
    }
}
