/*
 * An Entity Framework 6 code-first context that maps the program's entity classes to SQL Server
 * tables and exposes them as DbSet properties for queries and saves. The constructor binds to a
 * named connection string and registers a migrate-to-latest initializer, so pending migrations are
 * applied the first time a context is used in the app domain. OnModelCreating sets each entity's
 * table name, key, key generation, required or optional columns, string lengths and decimal
 * precision. It also sets two cascading one-to-many links, and several required references for
 * hardware info and service credentials.
 */
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Data.Entity.ModelConfiguration.Conventions;
using DBDataLayerV2.Migrations;
using SeltaDor;

namespace DBDataLayerV2
{
    /// <summary>
    /// Each instance is a unit of work over one database connection; the tables it can reach are
    /// the DbSet properties below, and their shape comes entirely from OnModelCreating plus EF
    /// conventions.
    /// </summary>
    public class EvtaVanDBContextV2 : DbContext
    {
        /// <summary>
        /// The "name=" prefix makes EF resolve the connection string only from the application
        /// config; if that entry is missing, creation fails instead of falling back to a database
        /// named after the string.
        /// </summary>
        public EvtaVanDBContextV2() : base("name=EvtaVanDBConnectionV2")
        {
            // SetInitializer is static, so this re-registers the same initializer on every
            // construction; EF runs it once per app domain on first use, migrating the database
            // through the Configuration class before any query runs. Any mapping change below
            // alters the model that migrations compare against.
            Database.SetInitializer(new MigrateDatabaseToLatestVersion<EvtaVanDBContextV2, Configuration>());
        }

        /// <summary>
        /// In order for this to work, the table must be set up to auto-generate some type of key.
        /// </summary>
        public DbSet<Area> Areas { get; set; }
        /// <summary>
        /// Callers query through these property names, but the physical table names come from the
        /// ToTable calls in OnModelCreating, not from the property names.
        /// </summary>
        public DbSet<tblCardTokens_CardTokens> tblCardTokens { get; set; }
        public DbSet<tblConnectionTypes_Connection> tblConnectionTypes { get; set; }
        public DbSet<tblDelayedSales_DelayedSales> tblDelayedSales { get; set; }
        public DbSet<tblDelayedAuths_DelayedAuths> tblDelayedAuths { get; set; }
        public DbSet<tblDelayedTokenAuths_DelayedTokenAuths> tblDelayedTokenAuths { get; set; }
        public DbSet<tblDexEvents_DexEvent> tblDexEvents { get; set; }
        public DbSet<tblFees_Fees> tblFees { get; set; }
        public DbSet<tblFingerPrints_FingerPrints> tblFingerPrints { get; set; }
        public DbSet<tblHardwareTypes_Hardware> tblHardwareTypes { get; set; }
        public DbSet<tblHardwareInfo_HardwareInfo> tblHardwareInfo { get; set; }
        public DbSet<tblLogs_Log> tblLogs { get; set; }
        /// <summary>
        /// The entity type is tblManufacturer_Manufacturer, but both this property and its mapped
        /// table use the plural "tblManufactures", so search for either spelling when tracing
        /// manufacturer data.
        /// </summary>
        public DbSet<tblManufacturer_Manufacturer> tblManufactures { get; set; }
        public DbSet<tblOptions_Option> tblOptions { get; set; }
        public DbSet<tblProduct_Product> tblProducts { get; set; }
        public DbSet<tblProductBarcodes_ProductBarcode> tblProductBarcodes { get; set; }
        public DbSet<tblSales_Sale> tblSales { get; set; }
        public DbSet<tblServiceCredentials_ServiceCredential> tblServiceCredentials { get; set; }
        public DbSet<tblServiceNames_ServiceName> tblServiceNames {get;set;}
        public DbSet<tblTaxes_Taxes> tblTaxes { get; set; }
        public DbSet<tblTemperature_Temperature> tblTemperatures { get; set; }

        /// <summary>
        /// EF calls this once per context type per app domain and caches the built model, so the
        /// configuration here is not re-evaluated per instance; fluent settings here override
        /// conventions and data annotations on the entity classes.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder mb)
        {
            // Applies the base DbContext model configuration before the entity-specific mappings.
            base.OnModelCreating(mb);

            // Area has no ToTable call, so its table name follows EF's default naming convention;
            // Id is marked Identity, so inserts leave the key to the database and EF reads the
            // generated value back into Id after SaveChanges.
            mb.Entity<Area>()
                .HasKey(x => x.Id)
                .Property(x => x.Id)
                .IsRequired()
                .HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
                
            //START: tblCardTokens
            mb.Entity<tblCardTokens_CardTokens>().ToTable("tblCardTokens");
            // No generated option is set for RECORD_ID, so EF's convention decides: a single
            // integer key becomes an identity column, while a key of another type must be assigned
            // by the caller before insert. The same holds for the three delayed tables below.
            mb.Entity<tblCardTokens_CardTokens>()
                .HasKey(x => x.RECORD_ID)
                .Property(x => x.RECORD_ID)
                .IsRequired();
            //END: tblCardTokens

            //START: tblConnectionTypes
            mb.Entity<tblConnectionTypes_Connection>().ToTable("tblConnectionTypes");
            // ConnectionID is database-generated; ConnectionType becomes a NOT NULL column of at
            // most 100 characters, and EF validation rejects null or longer values at SaveChanges
            // before any SQL is sent.
            mb.Entity<tblConnectionTypes_Connection>()
                .HasKey(x => x.ConnectionID)
                .Property(x => x.ConnectionID)
                .IsRequired()
                .HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            mb.Entity<tblConnectionTypes_Connection>()
                .Property(x => x.ConnectionType)
                .IsRequired()
                .HasMaxLength(100);
            //END: tblConnectionTypes

            //START tblDelayedAuths
            mb.Entity<tblDelayedAuths_DelayedAuths>().ToTable("tblDelayedAuths");
            mb.Entity<tblDelayedAuths_DelayedAuths>()
                .HasKey(x => x.RECORD_ID)
                .Property(x => x.RECORD_ID)
                .IsRequired();
            //END: tblDelayedAuths

            //START: tblDelayedSales
            mb.Entity<tblDelayedSales_DelayedSales>().ToTable("tblDelayedSales");
            mb.Entity<tblDelayedSales_DelayedSales>()
                .HasKey(x => x.RECORD_ID)
                .Property(x => x.RECORD_ID)
                .IsRequired();
            //END: tblDelayedSales

            //START: tblDelayedTokenAuths
            mb.Entity<tblDelayedTokenAuths_DelayedTokenAuths>().ToTable("tblDelayedTokenAuths");
            mb.Entity<tblDelayedTokenAuths_DelayedTokenAuths>()
                .HasKey(x => x.RECORD_ID)
                .Property(x => x.RECORD_ID)
                .IsRequired();
            //END: tblDelayedTokenAuths

            //START: tblDexEvents
            mb.Entity<tblDexEvents_DexEvent>().ToTable("tblDexEvents");
            // Dex events get a database-generated key; TelemeterID (100) and EventType (50) must
            // be present and within length, Message may be null up to 250 characters, and
            // TimeStamp must be set.
            mb.Entity<tblDexEvents_DexEvent>()
                .HasKey(x => x.DexEventID)
                .Property(x => x.DexEventID)
                .IsRequired()
                .HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            mb.Entity<tblDexEvents_DexEvent>()
                .Property(x => x.TelemeterID)
                .IsRequired()
                .HasMaxLength(100);
            mb.Entity<tblDexEvents_DexEvent>()
                .Property(x => x.EventType)
                .IsRequired()
                .HasMaxLength(50); 
            // Optional with a cap, so a null message is accepted, but a message longer than 250
            // characters fails validation on save.
            mb.Entity<tblDexEvents_DexEvent>()
                .Property(x => x.Message)
                .IsOptional()
                .HasMaxLength(250);
            mb.Entity<tblDexEvents_DexEvent>()
                .Property(x => x.TimeStamp)
                .IsRequired();
            //END: tblDexEvents

            //START: tblFees
            mb.Entity<tblFees_Fees>().ToTable("tblFees");
            mb.Entity<tblFees_Fees>()
                .HasKey(x => x.RECORD_ID)
                .Property(x => x.RECORD_ID)
                .IsRequired()
                .HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            mb.Entity<tblFees_Fees>()
                .Property(x => x.Name)
                .IsRequired()
                .HasMaxLength(50);
            //END: tblFees

            //START: tblFingerPrints
            mb.Entity<tblFingerPrints_FingerPrints>().ToTable("tblFingerPrints");
            mb.Entity<tblFingerPrints_FingerPrints>()
                .HasKey(x => x.FingerPrintID)
                .Property(x => x.FingerPrintID)
                .IsRequired()
                .HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            // One fingerprint owns many RegisteredCards through the nullable FingerPrintID, so a
            // card may exist with no fingerprint. Because cascade is on, deleting a fingerprint
            // deletes its cards in the database instead of setting their FingerPrintID to null.
            mb.Entity<tblFingerPrints_FingerPrints>()
                .HasMany(x => x.RegisteredCards)
                .WithOptional(x => x.FingerPrint)
                .HasForeignKey(x => x.FingerPrintID)
                .WillCascadeOnDelete(true);
            //END: tblFingerPrints

            //START: tblHardwareTypes
            mb.Entity<tblHardwareTypes_Hardware>().ToTable("tblHardwareTypes");
            mb.Entity<tblHardwareTypes_Hardware>()
                .HasKey(x => x.HardwareID)
                .Property(x => x.HardwareID)
                .IsRequired()
                .HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            mb.Entity<tblHardwareTypes_Hardware>()
                .Property(x => x.HardwareType)
                .IsRequired()
                .HasMaxLength(100);
            //END: tblHardwareTypes

            //START: tblHardwareInfo
            mb.Entity<tblHardwareInfo_HardwareInfo>().ToTable("tblHardwareInfo");
            // Hardware info rows get a generated RecordID. The three HasRequired calls below make
            // the manufacturer, connection and hardware references non-nullable, so a row cannot
            // be saved without all three.
            mb.Entity<tblHardwareInfo_HardwareInfo>()
                .HasKey(x => x.RecordID)
                .Property(x => x.RecordID)
                .IsRequired()
                .HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            mb.Entity<tblHardwareInfo_HardwareInfo>()
                .HasRequired(x => x.MFG);
            mb.Entity<tblHardwareInfo_HardwareInfo>()
                .HasRequired(x => x.Connection);
            mb.Entity<tblHardwareInfo_HardwareInfo>()
                .HasRequired(x => x.Hardware);
            // Model and SerialNumber may be null but are capped at 250 characters, while
            // DeviceSearchString below is mandatory with the same cap.
            mb.Entity<tblHardwareInfo_HardwareInfo>()
                .Property(x => x.Model)
                .IsOptional()
                .HasMaxLength(250);
            mb.Entity<tblHardwareInfo_HardwareInfo>()
                .Property(x => x.SerialNumber)
                .IsOptional()
                .HasMaxLength(250);
            mb.Entity<tblHardwareInfo_HardwareInfo>()
                .Property(x => x.DeviceSearchString)
                .IsRequired()
                .HasMaxLength(250);
            //END: tblHardwareInfo

            //START: tblLogs
            mb.Entity<tblLogs_Log>().ToTable("tblLogs");
            // Log rows use a generated Id. Message and Note are required but have no length limit,
            // so string values map to unbounded columns; Metadata and ExceptionData may be left
            // null.
            mb.Entity<tblLogs_Log>()
                .HasKey(x => x.Id)
                .Property(x => x.Id)
                .IsRequired()
                .HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            mb.Entity<tblLogs_Log>()
                .Property(x => x.LogLevel)
                .IsRequired()
                .HasMaxLength(50);
            mb.Entity<tblLogs_Log>()
                .Property(x => x.LogType)
                .IsRequired();
            mb.Entity<tblLogs_Log>()
                .Property(x => x.EventLevel)
                .IsRequired();
            mb.Entity<tblLogs_Log>()
                .Property(x => x.Timestamp)
                .IsRequired();
            mb.Entity<tblLogs_Log>()
                .Property(x => x.Message)
                .IsRequired();
            mb.Entity<tblLogs_Log>()
                .Property(x => x.Note)
                .IsRequired();
            mb.Entity<tblLogs_Log>()
                .Property(x => x.Metadata)
                .IsOptional();
            mb.Entity<tblLogs_Log>()
                .Property(x => x.ExceptionData)
                .IsOptional();
            //END: tblLogs

            //START: tblManufacturer
            mb.Entity<tblManufacturer_Manufacturer>().ToTable("tblManufactures");
            // Manufacturers use a generated MFGID and need a Name of at most 100 characters;
            // tblHardwareInfo rows depend on these through their required MFG reference.
            mb.Entity<tblManufacturer_Manufacturer>()
                .HasKey(x => x.MFGID)
                .Property(x => x.MFGID)
                .IsRequired()
                .HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            mb.Entity<tblManufacturer_Manufacturer>()
                .Property(x => x.Name)
                .IsRequired()
                .HasMaxLength(100);
            //END: tblManufacturer

            //START: tblOptions
            mb.Entity<tblOptions_Option>().ToTable("tblOptions");
            // Unlike the other lookup tables, OptionID is DatabaseGeneratedOption.None: the caller
            // must assign every key. An option left at the key type's default value is inserted
            // with that value, and a second insert with the same ID fails with a primary key
            // violation.
            mb.Entity<tblOptions_Option>()
                .HasKey(x => x.OptionID)
                .Property(x => x.OptionID)
                .IsRequired()
                .HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            mb.Entity<tblOptions_Option>()
                .Property(x => x.OptionName)
                .IsRequired()
                .HasMaxLength(250);
            // OptionValue is limited to 100 characters, shorter than the 250 allowed for
            // OptionName, so long values fail validation on save.
            mb.Entity<tblOptions_Option>()
                .Property(x => x.OptionValue)
                .IsRequired()
                .HasMaxLength(100);
            //END: tblOptions

            //START: tblProducts
            mb.Entity<tblProduct_Product>().ToTable("tblProducts");
            mb.Entity<tblProduct_Product>()
                .HasKey(x => x.ProductID)
                .Property(x => x.ProductID)
                .IsRequired()
                .HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            mb.Entity<tblProduct_Product>()
                .Property(x => x.Name)
                .IsRequired()
                .HasMaxLength(250);
            // Selection gets a 50-character cap but no IsRequired or IsOptional, so its
            // nullability follows the property's CLR type and conventions.
            mb.Entity<tblProduct_Product>()
                .Property(x => x.Selection)
                .HasMaxLength(50);
            mb.Entity<tblProduct_Product>()
                .Property(x => x.Price)
                .IsRequired();
            mb.Entity<tblProduct_Product>()
                .Property(x => x.Tax)
                .IsRequired();
            mb.Entity<tblProduct_Product>()
                .Property(x => x.Fee)
                .IsOptional();
            // Products own their barcodes through the nullable ProductID; deleting a product
            // cascades to its barcode rows, while a barcode may exist with no product.
            mb.Entity<tblProduct_Product>()
                .HasMany(x => x.Barcodes)
                .WithOptional(x => x.Product)
                .HasForeignKey(x => x.ProductID)
                .WillCascadeOnDelete(true);
            //END: tblProducts

            //START: tblProductBarcodes
            mb.Entity<tblProductBarcodes_ProductBarcode>().ToTable("tblProductBarcodes");
            mb.Entity<tblProductBarcodes_ProductBarcode>()
                .HasKey(x => x.RecordID)
                .Property(x => x.RecordID)
                .IsRequired()
                .HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            // Barcode must be present but has no length cap.
            mb.Entity<tblProductBarcodes_ProductBarcode>()
                .Property(x => x.Barcode)
                .IsRequired();
            //END: tblProductBarcodes

            //START: tblSales
            mb.Entity<tblSales_Sale>().ToTable("tblSales");
            mb.Entity<tblSales_Sale>()
                .HasKey(x => x.RecordID)
                .Property(x => x.RecordID)
                .IsRequired()
                .HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            // ProductID is only a required scalar here; no relationship to tblProducts is
            // configured in this mapping, so the database gets no foreign key from sales to
            // products from these calls.
            mb.Entity<tblSales_Sale>()
                .Property(x => x.ProductID)
                .IsRequired();
            mb.Entity<tblSales_Sale>()
                .Property(x => x.VirtualMachineID)
                .IsRequired();
            mb.Entity<tblSales_Sale>()
                .Property(x => x.Selection)
                .IsRequired()
                .HasMaxLength(50);
            mb.Entity<tblSales_Sale>()
                .Property(x => x.AmountPaid)
                .IsRequired();
            // Precision 5 with scale 5 gives a decimal(5,5) column, so every digit lies after the
            // decimal point and only values strictly between -1 and 1 fit. A rate stored as 0.0825
            // works, but 8.25 cannot be stored and the save fails.
            mb.Entity<tblSales_Sale>()
                .Property(o => o.TaxRate).HasPrecision(5, 5);
            mb.Entity<tblSales_Sale>()
                .Property(x => x.TimeOfSale)
                .IsRequired();
            mb.Entity<tblSales_Sale>()
                .Property(x => x.SaleTypeID)
                .IsRequired();
            // SaleTypeID and TransactionID are mandatory, so a sale cannot be saved until both are
            // set.
            mb.Entity<tblSales_Sale>()
                .Property(x => x.TransactionID)
                .IsRequired();
            //END: tblSales

            //START: tblServiceNames_ServiceName
            mb.Entity<tblServiceNames_ServiceName>()
                .ToTable("tblServiceNames");
            // Service names use a generated ServiceNameID and need a Name of at most 250
            // characters; credentials below reference them.
            mb.Entity<tblServiceNames_ServiceName>()
                .HasKey(x => x.ServiceNameID)
                .Property(x => x.ServiceNameID)
                .IsRequired()
                .HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            mb.Entity<tblServiceNames_ServiceName>()
                .Property(x => x.Name)
                .IsRequired()
                .HasMaxLength(250);
            //END: tblServiceNames_ServiceName

            //START: tblServiceCredentials_ServiceCredential
            mb.Entity<tblServiceCredentials_ServiceCredential>()
                .ToTable("tblServiceCredentials");
            // Each credential must point at a service name through the required ServiceName
            // reference. Username and Password are mandatory and capped at 250 characters, and
            // EndpointURL is optional with the same cap.
            mb.Entity<tblServiceCredentials_ServiceCredential>()
                .HasKey(x => x.ServiceCredentialID)
                .Property(x => x.ServiceCredentialID)
                .IsRequired()
                .HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            mb.Entity<tblServiceCredentials_ServiceCredential>()
                .HasRequired(x => x.ServiceName);
            mb.Entity<tblServiceCredentials_ServiceCredential>()
                .Property(x => x.Username)
                .IsRequired()
                .HasMaxLength(250);
            mb.Entity<tblServiceCredentials_ServiceCredential>()
                .Property(x => x.Password)
                .IsRequired()
                .HasMaxLength(250);
            mb.Entity<tblServiceCredentials_ServiceCredential>()
                .Property(x => x.EndpointURL)
                .IsOptional()
                .HasMaxLength(250);
            // CertificateString is optional with no length limit, so a certificate string of any
            // size can be kept in the column.
            mb.Entity<tblServiceCredentials_ServiceCredential>()
                .Property(x => x.CertificateString)
                .IsOptional();
            //END: tblServiceCredentials_ServiceCredential

            //START: tblTaxes
            mb.Entity<tblTaxes_Taxes>().ToTable("tblTaxes");
            // Taxes use a generated RECORD_ID and a required Name of at most 50 characters, the
            // same shape as tblFees.
            mb.Entity<tblTaxes_Taxes>()
                .HasKey(x => x.RECORD_ID)
                .Property(x => x.RECORD_ID)
                .IsRequired()
                .HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            mb.Entity<tblTaxes_Taxes>()
                .Property(x => x.Name)
                .IsRequired()
                .HasMaxLength(50);
            //END: tblTaxes

            //START: tblTemperatures
            mb.Entity<tblTemperature_Temperature>().ToTable("tblTemperatures");
            // Temperature rows use a generated Id; all threshold, shutdown and sensor settings
            // below are optional, so a row can exist with only its key.
            mb.Entity<tblTemperature_Temperature>()
                .HasKey(x => x.Id)
                .Property(x => x.Id)
                .IsRequired()
                .HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            mb.Entity<tblTemperature_Temperature>()
                .Property(x => x.WarningDuration)
                .IsOptional();
            mb.Entity<tblTemperature_Temperature>()
                .Property(x => x.WarningTemperature)
                .IsOptional();
            mb.Entity<tblTemperature_Temperature>()
                .Property(x => x.ShutdownTemperature)
                .IsOptional();
            mb.Entity<tblTemperature_Temperature>()
                .Property(x => x.MachineShutdown)
                .IsOptional();
            // Precision 4 with scale 1 gives decimal(4,1): values from -999.9 to 999.9 with one
            // decimal place, so an offset like 2.35 cannot keep its second decimal digit.
            mb.Entity<tblTemperature_Temperature>()
                .Property(x => x.TemperatureOffset).HasPrecision(4, 1);
            mb.Entity<tblTemperature_Temperature>()
                .Property(x => x.TemperatureControlEnabled)
                .IsOptional();
            // TempSensorID is optional, and no relationship is configured for it, so the database
            // does not check it against any other table.
            mb.Entity<tblTemperature_Temperature>()
                .Property(x => x.TempSensorID)
                .IsOptional();
            //END: tblTemperatures
        }
    }
}
