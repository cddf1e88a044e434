/*
 * Hosts a tabbed Chromium browser window that minimizes to the system tray. The constructor
 * initializes CEF before any browser control exists, and Load creates the handler set that every
 * tab shares, then opens the first tab. Each tab opened through AddNewBrowserTab gets a unique
 * page name, which is recorded with its URL in TabMapping. When a frame finishes loading, the page
 * source's title is written onto the still-unnamed tab whose recorded URL matches, and that
 * mapping entry is then dropped. UI changes go through Invoke, so threads other than the UI thread
 * can call these methods.
 */
using CefSharp;
using CefSharp.WinForms;
using ELLANO.JST.Client.EventHandler;
using ELLANO.JST.Client.Handler;
using ELLANO.JST.Client.Method;
using ELLANO.JST.Client.Model;
using ELLANO.JST.Client.Properties;
using ELLANO.JST.Client.ChromiumBrowser;
using ELLANO.JST.Client.SetCookie;
using ClientCef;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ELLANO.JST.Client.CefConfig;
namespace ELLANO.JST.Client
{
    public class JstForm : Form
    {
        [DllImport("user32.dll")]
        public static extern bool ShowScrollBar(IntPtr controlHand, int scrollBar, bool show);
        private static LifeSpanHandler lHandler;
        private static RequestHandler rHandler;
        private static KeyboardHandler kHandler;
        private static TitleChanged titleChanged;
        private static DownloadHandler dHandler;
        private static DisplayHandler disHandler;
        private static CookieVisitor cookieVisitor;
        private NotifyIcon NotifyIconJST;
        private ContextMenuStrip NotifyIconMenuStrip;
        private ToolStripMenuItem 退出ToolStripMenuItem;
        private ChromeTabControl chromeTabControl;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private System.ComponentModel.IContainer components = null;
        public JstForm()
        {
            // Browser is given this form before CEF starts; AddTabPageByUrl later reaches a form
            // through Browser's GetJstForm.
            new Browser(this);
            // Cef.Initialize has to run before the first ChromiumWebBrowser is created, which
            // happens in Load.
            Cef.Initialize(CefConfigSettings.GetCefSettings());
            InitializeComponent();
            // Appends the executing assembly's four-part version in parentheses to the title set
            // by InitializeComponent.
            this.Text = this.Text +'(' + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + ')';
        }
        public void InitHotkeys()
        {
            KeyboardHandler.AddHotKey(this, RefreshActiveTab, Keys.F5, false, false, false);
            KeyboardHandler.AddHotKey(this, ShowDevTools, Keys.F12, false, false, false);
        }
        public void RefreshActiveTab()
        {
            // The reload targets the browser that Methods.Chromium resolves after SetControl
            // receives the tab control, and it loads that browser's current Address again.
            Methods.SetControl(chromeTabControl);
            Methods.Chromium.Load(Methods.Chromium.Address);
        }
        public void ShowDevTools()
        {
            Methods.SetControl(chromeTabControl);
            Methods.Chromium.ShowDevTools();
        }
        #region Event
        /// <summary>
        /// The handlers are static fields, so every tab in the process shares one instance of each.
        /// They must exist before AddNewBrowserTab assigns them.
        /// </summary>
        private void JstForm_Load(object sender, EventArgs e)
        {
            kHandler = new KeyboardHandler(this);
            rHandler = new RequestHandler(this);
            titleChanged = new TitleChanged(this);
            lHandler = new LifeSpanHandler(this);
            dHandler = new DownloadHandler();
            disHandler = new DisplayHandler(this);
            AddNewBrowserTab("https://" + CefConfigSettings.HOST_NAME + "/hhb/?referer=client");
            Icon = Resources.JST;
            InitHotkeys();
            NotifyIconJST.Icon = Resources.JST;
        }
        private void JstForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a close by the user is turned into hiding to the tray. Other reasons, such as a
            // Windows shutdown, let the form close.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.WindowState = FormWindowState.Minimized;
                this.Hide();
            }
        }
        private void NotifyIconJST_DoubleClick(object sender, EventArgs e)
        {
            this.Show();
            this.WindowState = FormWindowState.Normal;
            this.Focus();
        }
        private void 退出ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // This is the only real exit path. CEF is shut down and the tray icon is hidden so it
            // does not stay in the notification area after the form is disposed.
            Cef.Shutdown();
            NotifyIconJST.Visible = false;
            this.Dispose();
        }
        #endregion
        /// <summary>
        /// Invoke runs the body on the UI thread and blocks the caller until the browser is built
        /// and returned. The new page goes just after the selected tab. With tab 0 selected it
        /// lands at index 1, and with no selection (-1) it lands at 0.
        /// </summary>
        public ChromiumWebBrowser AddNewBrowserTab(string url)//创建新的chrome选项卡
        {
            return (ChromiumWebBrowser)Invoke(new Func<ChromiumWebBrowser>
                (
                        () =>
                        {
                            var chromeUC = new ChromiumWebBrowser(url);
                            int index = chromeTabControl.SelectedIndex + 1;
                            TabPage tp = new TabPage();
                            // A GUID makes the page name unique, which is what SetTitle matches
                            // on.
                            tp.Name = string.Format("tabpage_{0}", Guid.NewGuid());
                            this.chromeTabControl.TabPages.Insert(index, tp);
                            chromeTabControl.SelectedTab = tp; //让新窗口获得焦点
                            tp.Controls.Add(chromeUC);
                            AddTabMapping(tp.Name, url, index);

                            chromeUC.LifeSpanHandler = lHandler;
                            chromeUC.RequestHandler = rHandler;
                            chromeUC.KeyboardHandler = kHandler;
                            chromeUC.DownloadHandler = dHandler;
                            chromeUC.DisplayHandler = disHandler;
                            chromeUC.MenuHandler = new MenuHandler();
                            chromeUC.FrameLoadEnd += Browser_FrameLoadEnd;
                            chromeUC.Dock = DockStyle.Fill;

                            // cookieVisitor is one static field that is replaced on each new tab.
                            // Every FrameLoadEnd uses the most recent instance.
                            cookieVisitor = new CookieVisitor();
                 
                            return chromeUC;
                        }
                )
            );
        }
        public void AddTabPageByUrl(string url)//创建新的chrome选项卡
        {
            // The tab is added to the form that GetJstForm returns on a new Browser, not
            // necessarily to this instance.
            new Browser().GetJstForm.AddNewBrowserTab(url);
        }
        public void DeleteSelectedTab()//关闭chrome选项卡
        {
            this.Invoke(
                new Func<ChromiumWebBrowser>
                (
                   delegate ()
                   {
                       // The control at the selected index is captured before removal, because
                       // removing the page changes the selection. It is disposed afterwards.
                       int index = chromeTabControl.SelectedIndex;
                       Control chromiumWebBrowser = chromeTabControl.Controls[index];
                       chromeTabControl.TabPages.Remove(chromeTabControl.SelectedTab);
                       chromiumWebBrowser?.Dispose();
                       return null;
                   })
             );
        }

        #region Function
        /// <summary>
        /// This can be raised once per frame, including subframes, off the UI thread. Cookies are
        /// visited first. The source is then awaited, and only the title update is marshalled to
        /// the UI thread.
        /// </summary>
        private async void Browser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {

            Cef.GetGlobalCookieManager().VisitAllCookies(cookieVisitor);
            Cef.GetGlobalCookieManager().VisitUrlCookies(e.Url, true, cookieVisitor);
            // The frame's own URL is what gets compared against TabMapping, so subframe loads
            // rarely match a tab.
            var url = e.Frame.Url;
            var html = await e.Frame.GetSourceAsync();

            this.Invoke(
               new Func<ChromiumWebBrowser>
               (
               () =>
               {
                   SetTitle(url, GetTitle(html));
                   return null;
               })
            );

        }
        /// <summary>
        /// Adopts a browser created elsewhere and wires the same shared handlers. Unlike
        /// AddNewBrowserTab, it appends at the end and records nothing in TabMapping, so SetTitle
        /// never names this tab.
        /// </summary>
        public void AddTab(ChromiumWebBrowser browserHostControl)
        {
            {
                browserHostControl.LifeSpanHandler = lHandler;
                browserHostControl.RequestHandler = rHandler;
                browserHostControl.KeyboardHandler = kHandler;
                browserHostControl.DownloadHandler = dHandler;
                browserHostControl.DisplayHandler = disHandler;
                browserHostControl.MenuHandler = new MenuHandler();
                browserHostControl.FrameLoadEnd += Browser_FrameLoadEnd;
                browserHostControl.Dock = DockStyle.Fill;
                this.Invoke(
                   new Func<ChromiumWebBrowser>
                   (
                       delegate ()
                       {
                           TabPage tabPage = new TabPage()
                           {
                               Dock = DockStyle.Fill
                           };
                           tabPage.Controls.Add(browserHostControl);
                           chromeTabControl.TabPages.Add(tabPage);
                           chromeTabControl.SelectedTab = tabPage;
                           return null;
                       })
                );
            }
        }
        public void TitleChange(string title, IWebBrowser webBrowser)
        {
            this.Invoke(
                new Func<ChromiumWebBrowser>
                (
                        () =>
                        {
                            // The text goes to whichever tab is selected when the call runs on the
                            // UI thread.
                            chromeTabControl.SelectedTab.Text = title;
                            return null;
                        }
                )
            );
        }
        private string GetTitle(string html)
        {
            if (string.IsNullOrWhiteSpace(html)) return "";
            // The greedy, case-sensitive pattern without Singleline needs the title on one line in
            // lowercase tags. For example, "<title>Home</title>" yields "Home". When nothing
            // matches, the group value is empty and so is the result.
            var matcher = Regex.Match(html, "<title>(.*)</title>");
            if (matcher != null && matcher.Groups != null && matcher.Groups.Count > 1)
                return matcher.Groups[1].Value;
            return "";
        }
        /// <summary>
        /// The Synchronized attribute locks on this instance, and AddTabMapping uses the same lock,
        /// so changes to TabMapping are serialized.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void SetTitle(string url, string title)
        {

            if (TabMapping == null || TabMapping.Count < 1) return;
            // An empty URL or title leaves the mapping in place for a later load.
            if (string.IsNullOrWhiteSpace(url)) return;
            if (string.IsNullOrWhiteSpace(title)) return;

            var matches = TabMapping.Where(o => o.URL == url).ToList();
            if (matches == null || !matches.Any()) return;
            foreach (var item in matches)
            {
                for (var i = 0; i < this.chromeTabControl.TabPages.Count; i++)
                {
                    // Only tabs whose Text is still empty are named, so a title already shown is
                    // never overwritten here.
                    if (string.IsNullOrWhiteSpace(this.chromeTabControl.TabPages[i].Text))
                    {
                        if (this.chromeTabControl.TabPages[i].Name == item.Name)
                            this.chromeTabControl.TabPages[i].Text = title;
                    }
                }
                // Rebuilds the list instead of removing in place; matches is a separate copy, so the
                // loop is unaffected.
                TabMapping = TabMapping.Where(o => o.Name != item.Name).ToList();
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void AddTabMapping(string tagName, string url, int index)
        {
            // TabMapping is a public field that may be reassigned. When it is null, the entry is
            // silently skipped.
            if (TabMapping == null) return;
            TabMapping.Add(new SelectedTabModel()
            {
                Index = index,
                Name = tagName,
                URL = url
            });
        }
        #endregion
        /// <summary>
        /// An entry lives from tab creation until the first matching load with a non-empty title.
        /// Index is the insertion position at creation, and later inserts can shift the tab's real
        /// position.
        /// </summary>
        public List<SelectedTabModel> TabMapping = new List<SelectedTabModel>();

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the tray icon with its single exit item and the tab control that fills the form.
        /// Load later replaces both icons with the JST resource.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JstForm));
            this.NotifyIconJST = new NotifyIcon(this.components);
            this.NotifyIconMenuStrip = new ContextMenuStrip(this.components);
            this.退出ToolStripMenuItem = new ToolStripMenuItem();
            this.tabPage1 = new TabPage();
            this.tabPage2 = new TabPage();
            this.chromeTabControl = new ChromeTabControl();
            this.NotifyIconMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // NotifyIconJST
            // 
            this.NotifyIconJST.ContextMenuStrip = this.NotifyIconMenuStrip;
            this.NotifyIconJST.Icon = ((Icon)(resources.GetObject("NotifyIconJST.Icon")));
            this.NotifyIconJST.Text = "建设通";
            this.NotifyIconJST.Visible = true;
            this.NotifyIconJST.DoubleClick += new System.EventHandler(this.NotifyIconJST_DoubleClick);
            // 
            // NotifyIconMenuStrip
            // 
            this.NotifyIconMenuStrip.ImageScalingSize = new Size(20, 20);
            this.NotifyIconMenuStrip.Items.AddRange(new ToolStripItem[] {
            this.退出ToolStripMenuItem});
            this.NotifyIconMenuStrip.Name = "NotifyIconMenuStrip";
            this.NotifyIconMenuStrip.Size = new Size(101, 26);
            // 
            // 退出ToolStripMenuItem
            // 
            this.退出ToolStripMenuItem.Name = "退出ToolStripMenuItem";
            this.退出ToolStripMenuItem.Size = new Size(100, 22);
            this.退出ToolStripMenuItem.Text = "退出";
            this.退出ToolStripMenuItem.Click += new System.EventHandler(this.退出ToolStripMenuItem_Click);
            // 
            // tabPage1
            // 
            this.tabPage1.Location = new Point(1, 29);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new Padding(3);
            this.tabPage1.Size = new Size(1180, 1023);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            this.tabPage2.Location = new Point(1, 29);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new Padding(3);
            this.tabPage2.Size = new Size(198, 70);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "tabPage2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // chromeTabControl
            // 
            this.chromeTabControl.BackTabPageImage = null;
            this.chromeTabControl.Cursor = Cursors.Default;
            this.chromeTabControl.Dock = DockStyle.Fill;
            this.chromeTabControl.ItemSize = new Size(200, 25);
            this.chromeTabControl.Location = new Point(0, 0);
            this.chromeTabControl.Margin = new Padding(2);
            this.chromeTabControl.Name = "chromeTabControl";
            this.chromeTabControl.SelectedIndex = 0;
            this.chromeTabControl.Size = new Size(1244, 811);
            this.chromeTabControl.SizeMode = TabSizeMode.Fixed;
            this.chromeTabControl.TabIndex = 1;
            this.chromeTabControl.TabMoveColorState = Color.FromArgb(192, 255, 255);
            this.chromeTabControl.TabOffColorEnd = Color.LightGray;
            this.chromeTabControl.TabOffColorState = Color.LightGray;
            this.chromeTabControl.TabOnColorEnd = Color.AliceBlue;
            // 
            // JstForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1244, 811);
            this.Controls.Add(this.chromeTabControl);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(2);
            this.MinimumSize = new Size(1260, 850);
            this.Name = "JstForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "建设通beta";
            this.WindowState = FormWindowState.Maximized;
            this.FormClosing += new FormClosingEventHandler(this.JstForm_FormClosing);
            this.Load += new System.EventHandler(this.JstForm_Load);
            this.NotifyIconMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
