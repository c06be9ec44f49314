/*
 * Wraps one log text so that ToString returns it unchanged, even null.
 */
namespace mset.NSLogViewer
{
    class LogItem
    {
        public string Text { get; set; }
        public override string ToString()
        {
            return Text;
        }
    }
}
