namespace DBDataLayerV2.Migrations
{
    using System.Data.Entity.Migrations;

    /// <summary>
    /// Automatic migrations create the current model's schema on a new database and leave an
    /// up-to-date one as it is. EVTAVAN_V2 builds an older schema and its Target resource is not in
    /// the tree, so the migrations are looked up in a namespace that holds none.
    /// </summary>
    internal sealed class Configuration : DbMigrationsConfiguration<EvtaVanDBContextV2>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            MigrationsNamespace = "DBDataLayerV2.Migrations.Automatic";
        }
    }
}
