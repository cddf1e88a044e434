namespace ELLANO.JST.Client.Model
{
    public class SelectedTabModel
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string URL { get; set; }
    }
}
