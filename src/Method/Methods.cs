using System.Linq;
using System.Windows.Forms;
using CefSharp.WinForms;

namespace ELLANO.JST.Client.Method
{
    public static class Methods
    {
        /// <summary>
        /// 当前选项卡的浏览器
        /// </summary>
        public static ChromiumWebBrowser Chromium;

        public static void SetControl(TabControl tabControl)
        {
            Chromium = tabControl.SelectedTab.Controls.OfType<ChromiumWebBrowser>().FirstOrDefault();
        }
    }
}
