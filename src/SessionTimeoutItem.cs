/*
 * Pairs a display label with a minute count; ToString returns only the label.
 */
namespace MibeNo
{
    public class SessionTimeoutItem
    {
        public string text;
        public int minutes;
        public SessionTimeoutItem(string name, int time)
        {
            text = name;
            minutes = time;
        }
        public override string ToString()
        {
            return text;
        }
    }
}
