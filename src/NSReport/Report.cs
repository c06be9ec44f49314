/*
 * Declares Report, whose constructor takes an optional path and keeps nothing.
 */
namespace mset.NSReport
{
    class Report
    {
        public Report(string path = null)
        {
        }
    }
}
