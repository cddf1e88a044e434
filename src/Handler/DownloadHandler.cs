using CefSharp;

namespace ELLANO.JST.Client.Handler
{
    public class DownloadHandler : IDownloadHandler
    {
        /// <summary>
        /// 下载时弹出保存对话框，默认文件名为建议的文件名
        /// </summary>
        public void OnBeforeDownload(IWebBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            callback.Continue(downloadItem.SuggestedFileName, true);
        }
    }
}
