// Stand-in for CefSharp's WinForms browser control: no Chromium and no script. It loads its address
// by a plain HTTP(S) request off the UI thread, shows the page's text and raises what the client
// listens to.
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private readonly TextBox view = Pane();
        private string source = "";

        public ChromiumWebBrowser(string address)
        {
            Controls.Add(view);
            view.KeyDown += (s, e) => e.Handled = e.SuppressKeyPress = KeyboardHandler != null
                && KeyboardHandler.OnPreKeyEvent(this, (int)e.KeyCode, (e.Control ? CefEventFlags.ControlDown : 0)
                    | (e.Alt ? CefEventFlags.AltDown : 0) | (e.Shift ? CefEventFlags.ShiftDown : 0));
            // As in CEF, loading starts once the UI thread is free again, after the owner has set
            // the handlers and events up.
            Address = address;
            SynchronizationContext.Current.Post(_ => Load(address), null);
        }

        public string Address { get; private set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public IKeyboardHandler KeyboardHandler { get; set; }
        public IDownloadHandler DownloadHandler { get; set; }
        public IDisplayHandler DisplayHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public void Load(string url)
        {
            Address = url;
            var ui = SynchronizationContext.Current;
            Task.Run(() =>
            {
                var html = Fetch(url);
                if (IsDisposed) return; // a closed browser raises nothing
                Cef.Log("Loaded " + url);
                ui.Post(_ => view.Text = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", "")).Trim(), null);
                source = html;
                FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(new Frame(url, html)));
                var title = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.Singleline);
                if (title.Success && DisplayHandler != null)
                    DisplayHandler.OnTitleChanged(this, WebUtility.HtmlDecode(title.Groups[1].Value));
            });
        }

        public void ShowDevTools()
        {
            var devTools = new Form { Text = "DevTools - " + Address, Size = new Size(800, 600) };
            devTools.Controls.Add(Pane(source));
            devTools.Show();
        }

        private static string Fetch(string url)
        {
            var cookies = Cef.GetGlobalCookieManager();
            var uri = new Uri(url);
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.CookieContainer = cookies.Jar;
            try
            {
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return reader.ReadToEnd();
            }
            catch (WebException ex)
            {
                return ex.Message;
            }
            finally
            {
                lock (cookies.Loaded) cookies.Loaded.Add(uri);
            }
        }

        private static TextBox Pane(string text = "")
        {
            return new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = text };
        }
    }
}
