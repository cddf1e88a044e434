namespace ELLANO.JST.Client.EventHandler
{
    public class TitleChanged
    {
        private readonly JstForm form;

        public TitleChanged(JstForm form)
        {
            this.form = form;
        }
    }
}
