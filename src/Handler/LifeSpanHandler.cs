using CefSharp;

namespace ELLANO.JST.Client.Handler
{
    /// <summary>
    /// A page's popup opens as a new tab; no separate window is made.
    /// </summary>
    public class LifeSpanHandler : ILifeSpanHandler
    {
        private readonly JstForm form;

        public LifeSpanHandler(JstForm form)
        {
            this.form = form;
        }

        public bool OnBeforePopup(IWebBrowser browser, string targetUrl)
        {
            form.AddNewBrowserTab(targetUrl);
            return true;
        }
    }
}
