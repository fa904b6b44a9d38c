/*
 * Pairs an array of log entries with a separate total record count.
 */
namespace DBDataLayerV2
{
    public class LogList
    {
        public Log[] Logs;
        public int TotalRecords;
        public LogList(Log[] logs, int total)
        {
            Logs = logs;
            TotalRecords = total;
        }
    }
}
