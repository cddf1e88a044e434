using CefSharp;

namespace ELLANO.JST.Client.Handler
{
    public class DisplayHandler : IDisplayHandler
    {
        private readonly JstForm form;

        public DisplayHandler(JstForm form)
        {
            this.form = form;
        }

        public void OnTitleChanged(IWebBrowser browser, string title)
        {
            form.TitleChange(title, browser);
        }
    }
}
