using CefSharp;

namespace ELLANO.JST.Client.Handler
{
    /// <summary>
    /// A link opened in a new tab (ctrl or middle click) opens as a new tab of this window.
    /// </summary>
    public class RequestHandler : IRequestHandler
    {
        private readonly JstForm form;

        public RequestHandler(JstForm form)
        {
            this.form = form;
        }

        public bool OnOpenUrlFromTab(IWebBrowser browser, string targetUrl, WindowOpenDisposition targetDisposition)
        {
            if (targetDisposition != WindowOpenDisposition.NewForegroundTab && targetDisposition != WindowOpenDisposition.NewBackgroundTab)
                return false;
            form.AddNewBrowserTab(targetUrl);
            return true;
        }
    }
}
