namespace ELLANO.JST.Client.ChromiumBrowser
{
    /// <summary>
    /// 记住程序的主窗口，供拿不到它的代码使用
    /// </summary>
    public class Browser
    {
        private static JstForm jstForm;

        public Browser()
        {
        }

        public Browser(JstForm form)
        {
            jstForm = form;
        }

        public JstForm GetJstForm
        {
            get { return jstForm; }
        }
    }
}
