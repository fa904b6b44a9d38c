using System;
using System.IO;
using DBDataLayerV2;
using Xunit;

namespace KioskTests
{
    /// <summary>
    /// The connection string EvtaVanDBConnectionV2 (App.config) names a file under |DataDirectory|.
    /// Fresh() points |DataDirectory| at a new empty folder and creates the schema there, so the
    /// next DatabaseDataAccessV2 or DBDataLayerV2Wrapper works on a new database file. Test classes
    /// that use it join the collection below, whose tests run one at a time.
    /// </summary>
    public static class TestDatabase
    {
        public const string Collection = "Database";

        public static string Fresh()
        {
            string dir = Path.Combine(Path.GetTempPath(), "kiosk-db-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            AppDomain.CurrentDomain.SetData("DataDirectory", dir);
            Open();
            return dir;
        }

        /// <summary>
        /// Runs the context's start-up (create or upgrade the schema) on the current file again.
        /// </summary>
        public static void Open()
        {
            using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
            {
                db.Database.Initialize(true);
            }
        }
    }

    [CollectionDefinition(TestDatabase.Collection, DisableParallelization = true)]
    public class DatabaseCollection
    {
    }
}
