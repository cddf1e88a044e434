using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using ClientCef;
using ELLANO.JST.Client;
using ELLANO.JST.Client.Method;
using ELLANO.JST.Client.SetCookie;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ELLANO.JST.Client.Tests
{
    /// <summary>Each test drives the main window as Program starts it, on the shared UI thread, against stubs/portal.</summary>
    public class JobTests : IDisposable
    {
        private const string Portal = "https://www.portal-one.example/hhb/?referer=client";
        private const string Second = "https://www.portal-one.example/hhb/second.html";
        private const string PortalTitle = "建设通门户";
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        private static readonly BlockingCollection<Action> uiRuns = StartUiThread();
        private readonly ManualResetEvent ended = new ManualResetEvent(false);
        private JstForm form;

        private ChromeTabControl Tabs { get { return form.Controls.OfType<ChromeTabControl>().Single(); } }

        private T On<T>(Func<T> func)
        {
            return (T)form.Invoke(func);
        }

        private ChromiumWebBrowser BrowserOf(int tab)
        {
            return On(() => Tabs.TabPages[tab].Controls.OfType<ChromiumWebBrowser>().Single());
        }

        private static void WaitFor(Func<bool> condition)
        {
            for (var end = DateTime.Now.AddSeconds(20); !condition(); Thread.Sleep(50))
                Assert.True(DateTime.Now < end, "timed out");
        }

        private static object Call(object target, Type type, string method, params object[] args)
        {
            return type.GetMethod(method, Private).Invoke(target, args);
        }

        /// <summary>WinForms under Mono wants one UI thread: every test runs its window on it, one after another.</summary>
        private static BlockingCollection<Action> StartUiThread()
        {
            var runs = new BlockingCollection<Action>();
            var thread = new Thread(() => { foreach (var run in runs.GetConsumingEnumerable()) run(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return runs;
        }

        /// <summary>Runs the main window on the UI thread and waits for its first tab to be named.</summary>
        private void Start(Action run)
        {
            uiRuns.Add(() => { run(); ended.Set(); });
            WaitFor(() => (form = Application.OpenForms.OfType<JstForm>().FirstOrDefault(f => !f.IsDisposed)) != null);
            WaitFor(() => On(() => Tabs.TabCount == 1 && Tabs.TabPages[0].Text == PortalTitle));
        }

        /// <summary>Opens the main window as Program does once the update check has passed.</summary>
        private void StartProgram()
        {
            Start(() => Application.Run(new JstForm()));
        }

        public void Dispose()
        {
            if (!form.IsDisposed) form.Invoke(new Action(form.Dispose));
            ended.WaitOne();
        }

        [Fact]
        public void Start_InDebugMode_UpdateCheckPasses_MainWindowOpensThePortal_EachLoadIsLogged()
        {
            File.Delete("debug.log");
            Start(() => Call(null, typeof(JstForm).Assembly.GetType("ELLANO.JST.Client.Program"), "Main", (object)new[] { "debug" }));
            Assert.Equal("建设通beta(" + typeof(JstForm).Assembly.GetName().Version + ")", On(() => form.Text));
            Assert.Equal(Portal, BrowserOf(0).Address);
            Assert.Contains(Portal, File.ReadAllText("debug.log"));
        }

        [Fact]
        public void FinishedLoad_NamesItsNewTab_TitleChange_RenamesTheSelectedTab()
        {
            StartProgram();
            On(() => { form.AddNewBrowserTab(Second); Tabs.SelectedIndex = 0; return 0; });
            WaitFor(() => On(() => Tabs.TabPages[1].Text == "Second page" && Tabs.TabPages[0].Text == "Second page"));
        }

        [Fact]
        public void SetTitle_NamesOnlyABlankTab_OnlyOnce_OnlyForTheRequestedUrl()
        {
            StartProgram();
            const string missing = "https://www.portal-one.example/hhb/missing.html";
            var loaded = new ManualResetEvent(false);
            On(() => { form.AddNewBrowserTab(missing).FrameLoadEnd += (s, e) => loaded.Set(); return 0; });
            Assert.True(loaded.WaitOne(20000));
            Assert.Equal("", On(() => Tabs.TabPages[1].Text)); // a page with no <title> leaves its tab blank
            Action<string, string> setTitle = (url, title) => On(() => Call(form, typeof(JstForm), "SetTitle", url, title));
            setTitle(Second, "other URL");
            setTitle(missing, "named");
            setTitle(missing, "again");
            Assert.Equal("named", On(() => Tabs.TabPages[1].Text));
            form.AddNewBrowserTab(missing);
            On(() => Tabs.TabPages[2].Text = "typed");
            setTitle(missing, "named");
            Assert.Equal("typed", On(() => Tabs.TabPages[2].Text));
        }

        [Fact]
        public void PopupAndNewTabLink_OpenAsANewTabAfterTheSelectedOne()
        {
            StartProgram();
            form.AddNewBrowserTab(Second);
            On(() => Tabs.SelectedIndex = 0);
            var browser = BrowserOf(0);
            Assert.True(browser.LifeSpanHandler.OnBeforePopup(browser, Second));
            Assert.Equal(Second, BrowserOf(1).Address);
            On(() => Tabs.SelectedIndex = 0);
            Assert.False(browser.RequestHandler.OnOpenUrlFromTab(browser, Portal, WindowOpenDisposition.CurrentTab));
            Assert.True(browser.RequestHandler.OnOpenUrlFromTab(browser, Portal, WindowOpenDisposition.NewBackgroundTab));
            Assert.Equal(new[] { Portal, Portal, Second, Second }, Enumerable.Range(0, 4).Select(i => BrowserOf(i).Address));
        }

        [Fact]
        public void CloseButton_ClosesItsTab()
        {
            StartProgram();
            form.AddNewBrowserTab(Second);
            On(() =>
            {
                var tab = Tabs.GetTabRect(0);
                var onClose = new MouseEventArgs(MouseButtons.Left, 1, tab.Right - 12, tab.Top + tab.Height / 2, 0);
                return Call(Tabs, typeof(Control), "OnMouseDown", onClose);
            });
            Assert.Equal(Second, BrowserOf(0).Address);
            Assert.Equal(1, On(() => Tabs.TabCount));
        }

        [Fact]
        public void F5_ReloadsTheActiveTab_F12_OpensDeveloperTools()
        {
            StartProgram();
            var browser = BrowserOf(0);
            var reloaded = new ManualResetEvent(false);
            browser.FrameLoadEnd += (s, e) => reloaded.Set();
            Assert.True(browser.KeyboardHandler.OnPreKeyEvent(browser, (int)Keys.F5, CefEventFlags.None));
            Assert.True(reloaded.WaitOne(20000));
            Assert.True(browser.KeyboardHandler.OnPreKeyEvent(browser, (int)Keys.F12, CefEventFlags.None));
            Assert.Contains(Application.OpenForms.Cast<Form>(), f => f.Text == "DevTools - " + Portal);
            Assert.False(browser.KeyboardHandler.OnPreKeyEvent(browser, (int)Keys.F12, CefEventFlags.ControlDown));
            Assert.False(browser.KeyboardHandler.OnPreKeyEvent(browser, (int)Keys.F1, CefEventFlags.None));
        }

        [Fact]
        public void Closing_HidesToTray_DoubleClickRestores_ExitQuits()
        {
            StartProgram();
            On(() => { form.Close(); return 0; });
            Assert.False(On(() => form.Visible));
            On(() => Call(form, typeof(JstForm), "NotifyIconJST_DoubleClick", form, EventArgs.Empty));
            Assert.True(On(() => form.Visible));
            var exit = (ToolStripMenuItem)typeof(JstForm).GetField("退出ToolStripMenuItem", Private).GetValue(form);
            form.Invoke(new Action(exit.PerformClick));
            Assert.True(form.IsDisposed);
        }

        private class Recorder : IBeforeDownloadCallback, IMenuModel
        {
            public string Recorded;

            public void Continue(string downloadPath, bool showDialog)
            {
                Recorded = downloadPath + (showDialog ? " with dialog" : "");
            }

            public bool Clear()
            {
                Recorded = "cleared";
                return true;
            }
        }

        [Fact]
        public void Download_AsksWhereToSave_WithTheSuggestedName()
        {
            StartProgram();
            var browser = BrowserOf(0);
            var callback = new Recorder();
            browser.DownloadHandler.OnBeforeDownload(browser, new DownloadItem { SuggestedFileName = "report.pdf" }, callback);
            Assert.Equal("report.pdf with dialog", callback.Recorded);
        }

        [Fact]
        public void ContextMenu_IsCleared()
        {
            StartProgram();
            var browser = BrowserOf(0);
            var menu = new Recorder();
            browser.MenuHandler.OnBeforeContextMenu(browser, menu);
            Assert.Equal("cleared", menu.Recorded);
        }

        [Fact]
        public void FrameLoad_VisitsThePagesCookies()
        {
            StartProgram();
            var visitor = (CookieVisitor)typeof(JstForm).GetField("cookieVisitor", Private).GetValue(null);
            Assert.True(visitor.Cookies.ContainsKey("sid"));
        }

        [Fact]
        public void RunningInstance_IsNullWithOneCopyRunning()
        {
            StartProgram();
            Assert.Null(ExeInstanceService.RunningInstance());
        }

        [Fact]
        public void UnhandledExceptions_AreWrittenToTheErrorLog()
        {
            StartProgram();
            if (Directory.Exists("ErrLog")) Directory.Delete("ErrLog", true);
            var program = typeof(JstForm).Assembly.GetType("ELLANO.JST.Client.Program");
            Call(null, program, "Application_ThreadException", null, new ThreadExceptionEventArgs(new Exception("on the UI thread")));
            Call(null, program, "CurrentDomain_UnhandledException", null, new UnhandledExceptionEventArgs(new Exception("elsewhere"), false));
            var log = File.ReadAllText(Path.Combine("ErrLog", "ErrLog.txt"));
            Assert.Contains("on the UI thread", log);
            Assert.Contains("elsewhere", log);
        }
    }
}
