/*
 * Maps the entity classes to a SQL database through Entity Framework 6. Each entity is exposed as
 * a DbSet on the context. OnModelCreating runs when EF6 first builds the model for this context
 * type. It gives every table a database-generated identity key, adds named non-unique indexes on
 * id columns used for lookups, fixes the precision of the tax-rate columns and caps the header
 * columns of VdiXmlDocument. Callers create a context, query or add rows through the sets, and
 * call SaveChanges, at which point the database fills in the ids of added rows.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure.Annotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace KioskMiddleware.Database
{
    public class EfDbContext : DbContext
    {
        /// <summary>
        /// DbContext looks up EfDbConnection in the application's connectionStrings configuration.
        /// If no entry has that name, Code First convention treats it as a database name.
        /// </summary>
        public EfDbContext()
            : base("EfDbConnection")
        {

        }

        /// <summary>
        /// The string goes straight to DbContext, which accepts either a full connection string or
        /// "name=..." pointing at a configured entry.
        /// </summary>
        public EfDbContext(string connectionString)
            : base(connectionString)
        {

        }

        /// <summary>
        /// EF6 assigns every public DbSet property when the context is constructed, so these sets
        /// are ready to use on a new context.
        /// </summary>
        public DbSet<Area> Areas { get; set; }
        public DbSet<CantaloupeXmlDocument> CantaloupeXmlDocuments { get; set; }
        public DbSet<Catalog> Catalogs { get; set; }
        public DbSet<Collection> Collections { get; set; }
        public DbSet<Endpoint> Endpoints { get; set; }
        public DbSet<EndpointAttribute> EndpointAttributes { get; set; }
        public DbSet<Heartbeat> Heartbeats { get; set; }
        public DbSet<Kiosk> Kiosks { get; set; }
        public DbSet<Organization> Organizations { get; set; }
        public DbSet<OrganizationUser> OrganizationUsers { get; set; }
        public DbSet<Product> Products { get; set; }
        public DbSet<ProductBarcode> ProductBarcodes { get; set; }
        public DbSet<Sale> Sales { get; set; }
        public DbSet<SaleItem> SaleItems { get; set; }
        public DbSet<VdiXmlDocument> VdiXmlDocuments { get; set; }

        /// <summary>
        /// EF6 builds this model once per context type and caches it for the process. Both
        /// constructors therefore share it, and any change here alters the schema expected by every
        /// instance.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder mb)
        {
            // This key-plus-identity pair repeats for every entity. Identity makes the database
            // assign Id on insert, so a new object keeps Id 0 until SaveChanges reads the
            // generated value back.
            mb.Entity<Area>().HasKey(x => x.Id);
            mb.Entity<Area>().Property(x => x.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            mb.Entity<CantaloupeXmlDocument>().HasKey(x => x.Id);
            mb.Entity<CantaloupeXmlDocument>().Property(x => x.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            mb.Entity<Catalog>().HasKey(x => x.Id);
            mb.Entity<Catalog>().Property(x => x.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            mb.Entity<Collection>().HasKey(x => x.Id);
            mb.Entity<Collection>().Property(x => x.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            mb.Entity<Endpoint>().HasKey(x => x.Id);
            mb.Entity<Endpoint>().Property(x => x.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            mb.Entity<EndpointAttribute>().HasKey(x => x.Id);
            mb.Entity<EndpointAttribute>().Property(x => x.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            // IndexAttribute defaults IsUnique to false, so this index only speeds lookups. It
            // does not prevent duplicate attribute names for one endpoint.
            mb.Entity<EndpointAttribute>().Property(x => x.EndpointId).HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IX_EndpointAttributes_EndpointId")));

            mb.Entity<Heartbeat>().HasKey(x => x.Id);
            mb.Entity<Heartbeat>().Property(x => x.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            // These are two separate single-column indexes, one on KioskId and one on Minute, not
            // one composite index over both.
            mb.Entity<Heartbeat>().Property(x => x.KioskId).HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IX_Heartbeat_KioskId")));
            mb.Entity<Heartbeat>().Property(x => x.Minute).HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IX_Heartbeat_Minute")));

            mb.Entity<Kiosk>().HasKey(x => x.Id);
            mb.Entity<Kiosk>().Property(x => x.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            // Indexes kiosk lookups by catalog and by organization. Neither column gets a foreign
            // key, since Kiosk has no navigation properties.
            mb.Entity<Kiosk>().Property(x => x.CatalogId).HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IX_Kiosks_CatalogId")));
            mb.Entity<Kiosk>().Property(x => x.OrganizationId).HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IX_Kiosks_OrganizationId")));

            mb.Entity<Organization>().HasKey(x => x.Id);
            mb.Entity<Organization>().Property(x => x.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            mb.Entity<OrganizationUser>().HasKey(x => x.Id);
            mb.Entity<OrganizationUser>().Property(x => x.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            mb.Entity<OrganizationUser>().Property(x => x.UserId).HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IX_OrganizationUsers_UserId")));
            mb.Entity<OrganizationUser>().Property(x => x.OrganizationId).HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IX_OrganizationUsers_OrganizationId")));

            mb.Entity<Product>().HasKey(x => x.Id);
            mb.Entity<Product>().Property(x => x.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity); ;
            // Precision 5 with scale 5 leaves no digits before the decimal point, so values must
            // lie between -0.99999 and 0.99999. For example, 7.5% is stored as 0.07500, while 7.5
            // does not fit the column.
            mb.Entity<Product>().Property(o => o.TaxRate).HasPrecision(5, 5);
            mb.Entity<Product>().Property(x => x.CatalogId).HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IX_Products_CatalogId")));

            mb.Entity<ProductBarcode>().HasKey(x => x.Id);
            mb.Entity<ProductBarcode>().Property(x => x.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            mb.Entity<ProductBarcode>().Property(x => x.ProductId).HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IX_ProductBarcodes_ProductId")));

            mb.Entity<Sale>().HasKey(x => x.Id);
            mb.Entity<Sale>().Property(x => x.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity); ;
            // Speeds reading all sales of one kiosk.
            mb.Entity<Sale>().Property(x => x.KioskId).HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IX_Sales_KioskId")));
            mb.Entity<Sale>().Property(x => x.KioskId).HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IX_Sales_OrganizationId")));

            mb.Entity<SaleItem>().HasKey(x => x.Id);
            mb.Entity<SaleItem>().Property(x => x.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity); ;
            // Same fraction-only mapping as Product.TaxRate, so any rate that fits a product also
            // fits a sale line.
            mb.Entity<SaleItem>().Property(o => o.TaxRate).HasPrecision(5, 5);
            // Supports loading a sale's line items, which the SaleItems collection does by SaleId.
            mb.Entity<SaleItem>().Property(x => x.SaleId).HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IX_SaleItems_SaleId")));

            mb.Entity<VdiXmlDocument>().HasKey(x => x.Id);
            mb.Entity<VdiXmlDocument>().Property(x => x.Id).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            // These limits make the header columns nvarchar(n) instead of the nvarchar(max) that
            // unbounded strings get. A longer value cannot be saved, so callers must keep, for
            // example, VdiXmlType within 32 characters.
            mb.Entity<VdiXmlDocument>().Property(x => x.VdiXmlType).HasMaxLength(32);
            mb.Entity<VdiXmlDocument>().Property(x => x.ProviderId).HasMaxLength(64);
            mb.Entity<VdiXmlDocument>().Property(x => x.ApplicationId).HasMaxLength(64);
            mb.Entity<VdiXmlDocument>().Property(x => x.ApplicationVersion).HasMaxLength(32);
            mb.Entity<VdiXmlDocument>().Property(x => x.TransactionId).HasMaxLength(64);
            mb.Entity<VdiXmlDocument>().Property(x => x.OperatorId).HasMaxLength(64);
            mb.Entity<VdiXmlDocument>().Property(x => x.CompressionType).HasMaxLength(32);
            mb.Entity<VdiXmlDocument>().Property(x => x.CompressionParam).HasMaxLength(64);
            mb.Entity<VdiXmlDocument>().Property(x => x.Encoding).HasMaxLength(32);
        }
    }
}
