// Stand-in for CefSharp's handler interfaces: each carries only the member that the client's handler
// implements. The stand-in renderer runs no script, so popups, downloads and context menus reach
// their handlers only from tests.
using System;
using System.Net;
using System.Threading.Tasks;

namespace CefSharp
{
    public interface IWebBrowser { }

    /// <summary>Return true to cancel the popup window.</summary>
    public interface ILifeSpanHandler { bool OnBeforePopup(IWebBrowser browser, string targetUrl); }

    public enum WindowOpenDisposition { CurrentTab, NewForegroundTab, NewBackgroundTab, NewWindow }

    /// <summary>Return true to cancel the navigation.</summary>
    public interface IRequestHandler { bool OnOpenUrlFromTab(IWebBrowser browser, string targetUrl, WindowOpenDisposition targetDisposition); }

    [Flags]
    public enum CefEventFlags { None = 0, ShiftDown = 2, ControlDown = 4, AltDown = 8 }

    /// <summary>Called when a key goes down in a browser; return true when the key is handled.</summary>
    public interface IKeyboardHandler { bool OnPreKeyEvent(IWebBrowser browser, int windowsKeyCode, CefEventFlags modifiers); }

    public class DownloadItem { public string SuggestedFileName { get; set; } }

    public interface IBeforeDownloadCallback { void Continue(string downloadPath, bool showDialog); }

    public interface IDownloadHandler { void OnBeforeDownload(IWebBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback); }

    public interface IDisplayHandler { void OnTitleChanged(IWebBrowser browser, string title); }

    public interface IMenuModel { bool Clear(); }

    public interface IContextMenuHandler { void OnBeforeContextMenu(IWebBrowser browser, IMenuModel model); }

    /// <summary>Return false to stop visiting.</summary>
    public interface ICookieVisitor { bool Visit(Cookie cookie); }

    public class Frame
    {
        private readonly string source;

        public Frame(string url, string source)
        {
            Url = url;
            this.source = source;
        }

        public string Url { get; }

        public Task<string> GetSourceAsync()
        {
            return Task.FromResult(source);
        }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(Frame frame)
        {
            Frame = frame;
        }

        public Frame Frame { get; }

        public string Url { get { return Frame.Url; } }
    }
}
