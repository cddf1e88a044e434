using CefSharp;

namespace ELLANO.JST.Client.Handler
{
    /// <summary>
    /// 清空右键菜单，不显示菜单
    /// </summary>
    public class MenuHandler : IContextMenuHandler
    {
        public void OnBeforeContextMenu(IWebBrowser browser, IMenuModel model)
        {
            model.Clear();
        }
    }
}
