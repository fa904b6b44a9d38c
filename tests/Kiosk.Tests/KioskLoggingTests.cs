/*
 * The kiosk's shipped NLog config is loaded from the output folder. Its path prefix is rewritten
 * to the fresh test directory and its file target dropped, so only the database target is written.
 * One error with an exception and one info message are logged and flushed. The rows are then read
 * back through DatabaseDataAccessV2 and deleted.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using DBDataLayerV2;
using NLog;
using NLog.Config;
using Xunit;

namespace KioskTests
{
    /// <summary>
    /// The kiosk's NLog.config (KioskUI) writes tblLogs rows that the operator dashboard, the log
    /// viewer and the alert e-mail read back through DatabaseDataAccessV2.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class KioskLoggingTests
    {
        [Fact]
        public void KioskNLogConfigWritesTblLogsRowsTheDashboardReads()
        {
            // Fresh returns the directory that replaces the config's fixed path prefix.
            string dir = TestDatabase.Fresh();
            DateTime before = DateTime.Now.AddSeconds(-1);
            // Both Replace calls change nothing if the config's text differs, and the test would
            // then read the wrong targets.
            string xml = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "KioskUI.NLog.config"))
                .Replace(@"C:\ProgramData\", dir).Replace("writeTo=\"file,database\"", "writeTo=\"database\"");
            LogFactory factory = new LogFactory(new XmlLoggingConfiguration(XmlReader.Create(new StringReader(xml)), null));
            Logger logger = factory.GetLogger("KioskUI.MainWindow");

            logger.Error(new InvalidOperationException("reader gone"), "There was an error retrieving the CC reader serial from the DB");
            logger.Info("Kiosk set into online mode");
            // Flushing makes the database target write before the rows are queried.
            factory.Flush();

            using (DatabaseDataAccessV2 db = new DatabaseDataAccessV2())
            {
                Log[] logs = db.GetAllLogs();
                // Starting one second early tolerates timestamp rounding.
                Log error = logs.Single(x => x.Timestamp > before && x.LogLevel == "ERROR");
                Assert.Equal("EXCEPTION", error.EventLevel);
                Assert.Equal("KioskUI.MainWindow", error.LogType);
                Assert.Contains("reader gone", error.ExceptionData);
                // A message logged without an exception stores an empty string, not null.
                Assert.Equal("", logs.Single(x => x.LogLevel == "INFO").ExceptionData);

                // A cutoff one minute in the future is later than every row just written, so all
                // of them are deleted.
                db.DeleteLogsFromDate(DateTime.Now.AddMinutes(1));
                Assert.Empty(db.GetAllLogs());
            }
        }
    }
}
