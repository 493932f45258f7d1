namespace MibeNo
{
    /// <summary>
    /// Pairs a web site's comment with its metabase ID; ToString supplies the label a list control
    /// shows.
    /// </summary>
    public class ServerListItem
    {
        public string text;
        public string ID;
        public ServerListItem(string name, string id)
        {
            text = name;
            ID = id;
        }
        public override string ToString()
        {
            return text;
        }
    }
}
