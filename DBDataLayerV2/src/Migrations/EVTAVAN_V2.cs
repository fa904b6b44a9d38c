namespace DBDataLayerV2.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class EVTAVAN_V2 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(EVTAVAN_V2));
        
        string IMigrationMetadata.Id
        {
            get { return "201705051756552_EVTAVAN_V2"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            CreateTable(
                "dbo.Areas",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.tblCardTokens",
                c => new
                    {
                        RECORD_ID = c.Long(nullable: false, identity: true),
                        FingerPrintID = c.Long(nullable: false),
                        CardType = c.String(maxLength: 10),
                        CardSaleIndex = c.Long(nullable: false),
                        CardSaleToken = c.String(maxLength: 50),
                        CardToken = c.String(maxLength: 50),
                        CardDataProfile = c.Long(nullable: false),
                        EndDate = c.DateTime(nullable: false),
                        BeginDate = c.DateTime(nullable: false),
                        TBDATA = c.String(maxLength: 32),
                        SSN = c.Long(nullable: false),
                        _fingerprint_FingerPrintID = c.Long(),
                    })
                .PrimaryKey(t => t.RECORD_ID)
                .ForeignKey("dbo.tblFingerPrints", t => t.FingerPrintID, cascadeDelete: true)
                .ForeignKey("dbo.tblFingerPrints", t => t._fingerprint_FingerPrintID)
                .Index(t => t.FingerPrintID)
                .Index(t => t._fingerprint_FingerPrintID);
            
            CreateTable(
                "dbo.tblFingerPrints",
                c => new
                    {
                        FingerPrintID = c.Long(nullable: false, identity: true),
                        FingerPrintData = c.String(maxLength: 10),
                        TBDATE = c.DateTime(nullable: false),
                        TBDATA = c.String(maxLength: 32),
                    })
                .PrimaryKey(t => t.FingerPrintID);
            
            CreateTable(
                "dbo.tblConnectionTypes",
                c => new
                    {
                        ConnectionID = c.Int(nullable: false, identity: true),
                        Connection = c.String(nullable: false, maxLength: 100),
                    })
                .PrimaryKey(t => t.ConnectionID);
            
            CreateTable(
                "dbo.tblDelayedAuths",
                c => new
                    {
                        RECORD_ID = c.Guid(nullable: false),
                        PRODUCTID = c.Int(nullable: false),
                        AMOUNT = c.Int(nullable: false),
                        TOKEN = c.String(maxLength: 50),
                        TOKENSID = c.String(maxLength: 30),
                        TIME_STAMP = c.DateTime(nullable: false),
                        PROC_FLAG = c.Boolean(nullable: false),
                        PRICE = c.String(maxLength: 100),
                        ToBeSent = c.String(maxLength: 20),
                        TransactionDate = c.Long(nullable: false),
                    })
                .PrimaryKey(t => t.RECORD_ID);
            
            CreateTable(
                "dbo.tblDelayedSales",
                c => new
                    {
                        RECORD_ID = c.Guid(nullable: false),
                        TransactionDate = c.Long(nullable: false),
                        ProductID = c.Int(nullable: false),
                        TIME_STAMP = c.DateTime(nullable: false),
                        PROC_FLAG = c.Boolean(nullable: false),
                        PRICE = c.String(maxLength: 100),
                    })
                .PrimaryKey(t => t.RECORD_ID);
            
            CreateTable(
                "dbo.tblDelayedTokenAuths",
                c => new
                    {
                        RECORD_ID = c.Guid(nullable: false),
                        PRODUCTID = c.Int(nullable: false),
                        PROC_FLAG = c.Boolean(nullable: false),
                        PRICE = c.String(maxLength: 100),
                        TOKEN = c.String(maxLength: 50),
                        TOKENSID = c.String(maxLength: 30),
                        ToBeSent = c.String(maxLength: 20),
                        TIME_STAMP = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.RECORD_ID);
            
            CreateTable(
                "dbo.tblDexEvents",
                c => new
                    {
                        DexEventID = c.Int(nullable: false, identity: true),
                        Table = c.String(nullable: false, maxLength: 100),
                        KeyEvent = c.String(nullable: false, maxLength: 50),
                        TIME_STAMP = c.DateTime(nullable: false),
                        Description = c.String(maxLength: 250),
                    })
                .PrimaryKey(t => t.DexEventID);
            
            CreateTable(
                "dbo.tblFees",
                c => new
                    {
                        RECORD_ID = c.Int(nullable: false, identity: true),
                        TITLE = c.String(nullable: false, maxLength: 50),
                    })
                .PrimaryKey(t => t.RECORD_ID);
            
            CreateTable(
                "dbo.tblHardwareInfo",
                c => new
                    {
                        RecordID = c.Int(nullable: false, identity: true),
                        ConnectionID = c.Int(nullable: false),
                        HardwareID = c.Int(nullable: false),
                        MFGID = c.Int(nullable: false),
                        HwVersion = c.String(maxLength: 250),
                        FwVersion = c.String(maxLength: 250),
                        SerialNumber = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.RecordID)
                .ForeignKey("dbo.tblConnectionTypes", t => t.ConnectionID, cascadeDelete: true)
                .ForeignKey("dbo.tblHardwareTypes", t => t.HardwareID, cascadeDelete: true)
                .ForeignKey("dbo.tblManufactures", t => t.MFGID, cascadeDelete: true)
                .Index(t => t.MFGID)
                .Index(t => t.ConnectionID)
                .Index(t => t.HardwareID);
            
            CreateTable(
                "dbo.tblHardwareTypes",
                c => new
                    {
                        HardwareID = c.Int(nullable: false, identity: true),
                        HardwareType = c.String(nullable: false, maxLength: 100),
                    })
                .PrimaryKey(t => t.HardwareID);
            
            CreateTable(
                "dbo.tblManufactures",
                c => new
                    {
                        MFGID = c.Int(nullable: false, identity: true),
                        MFGName = c.String(nullable: false, maxLength: 100),
                    })
                .PrimaryKey(t => t.MFGID);
            
            CreateTable(
                "dbo.tblLogs",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        LogLevel = c.String(nullable: false, maxLength: 50),
                        Computer = c.String(nullable: false),
                        Callsite = c.String(nullable: false),
                        Exception = c.String(nullable: false),
                        Logged = c.DateTime(nullable: false),
                        Message = c.String(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.tblOptions",
                c => new
                    {
                        OptionID = c.Int(nullable: false),
                        Option = c.String(nullable: false, maxLength: 250),
                        Description = c.String(nullable: false, maxLength: 100),
                    })
                .PrimaryKey(t => t.OptionID);
            
            CreateTable(
                "dbo.tblProductBarcodes",
                c => new
                    {
                        RecordID = c.Int(nullable: false, identity: true),
                        ProductID = c.Int(),
                        PRODUCTBARCODE = c.String(nullable: false),
                    })
                .PrimaryKey(t => t.RecordID)
                .ForeignKey("dbo.tblProducts", t => t.ProductID)
                .Index(t => t.ProductID);
            
            CreateTable(
                "dbo.tblProducts",
                c => new
                    {
                        ProductID = c.Int(nullable: false),
                        ProductName = c.String(nullable: false, maxLength: 250),
                        ShortName = c.String(maxLength: 50),
                        Price = c.Double(nullable: false),
                        MarketingPrice = c.Double(nullable: false),
                        OriginalPrice = c.Double(nullable: false),
                        CashbackAmount = c.Double(),
                    })
                .PrimaryKey(t => t.ProductID);
            
            CreateTable(
                "dbo.tblSales",
                c => new
                    {
                        RecordID = c.Int(nullable: false, identity: true),
                        ProductID = c.String(nullable: false),
                        ProductName = c.String(nullable: false),
                        ProductBarcode = c.String(maxLength: 250),
                        AmountCharged = c.Decimal(nullable: false, precision: 18, scale: 2),
                        LogDateTime = c.DateTime(nullable: false),
                        MethodOfPayment = c.Int(nullable: false),
                        AssociatedTax = c.Boolean(nullable: false),
                        TransactionDate = c.Long(nullable: false),
                        ProductPrice = c.Decimal(nullable: false, precision: 18, scale: 2),
                        OriginalAmountCharged = c.Decimal(nullable: false, precision: 18, scale: 2),
                        CashbackAmount = c.Decimal(nullable: false, precision: 18, scale: 2),
                    })
                .PrimaryKey(t => t.RecordID);
            
            CreateTable(
                "dbo.tblServiceCredentials",
                c => new
                    {
                        ServiceCredentialID = c.Int(nullable: false, identity: true),
                        ServiceNameID = c.Int(nullable: false),
                        Username = c.String(nullable: false, maxLength: 250),
                        Password = c.String(nullable: false, maxLength: 250),
                        OtherSettings = c.String(maxLength: 250),
                        Description = c.String(maxLength: 250),
                    })
                .PrimaryKey(t => t.ServiceCredentialID)
                .ForeignKey("dbo.tblServiceNames", t => t.ServiceNameID, cascadeDelete: true)
                .Index(t => t.ServiceNameID);
            
            CreateTable(
                "dbo.tblServiceNames",
                c => new
                    {
                        ServiceNameID = c.Int(nullable: false, identity: true),
                        ServiceName = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.ServiceNameID);
            
            CreateTable(
                "dbo.tblTaxes",
                c => new
                    {
                        RECORD_ID = c.Int(nullable: false, identity: true),
                        TITLE = c.String(nullable: false, maxLength: 50),
                    })
                .PrimaryKey(t => t.RECORD_ID);
            
            CreateTable(
                "dbo.tblTemperatures",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        EventType = c.Int(),
                        TemperatureMinimum = c.Int(nullable: false),
                        TemperatureMaximum = c.Int(nullable: false),
                        TemperatureLower = c.Int(),
                        TemperatureUpper = c.Int(),
                        TemperatureAmbient = c.Int(),
                        DualZone = c.Boolean(),
                        TemperatureDifferential = c.Decimal(nullable: false, precision: 4, scale: 1),
                        SystemCTAlert = c.Boolean(),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.tblServiceCredentials", "ServiceNameID", "dbo.tblServiceNames");
            DropForeignKey("dbo.tblProductBarcodes", "ProductID", "dbo.tblProducts");
            DropForeignKey("dbo.tblHardwareInfo", "MFGID", "dbo.tblManufactures");
            DropForeignKey("dbo.tblHardwareInfo", "HardwareID", "dbo.tblHardwareTypes");
            DropForeignKey("dbo.tblHardwareInfo", "ConnectionID", "dbo.tblConnectionTypes");
            DropForeignKey("dbo.tblCardTokens", "_fingerprint_FingerPrintID", "dbo.tblFingerPrints");
            DropForeignKey("dbo.tblCardTokens", "FingerPrintID", "dbo.tblFingerPrints");
            DropIndex("dbo.tblServiceCredentials", new[] { "ServiceNameID" });
            DropIndex("dbo.tblProductBarcodes", new[] { "ProductID" });
            DropIndex("dbo.tblHardwareInfo", new[] { "HardwareID" });
            DropIndex("dbo.tblHardwareInfo", new[] { "ConnectionID" });
            DropIndex("dbo.tblHardwareInfo", new[] { "MFGID" });
            DropIndex("dbo.tblCardTokens", new[] { "_fingerprint_FingerPrintID" });
            DropIndex("dbo.tblCardTokens", new[] { "FingerPrintID" });
            DropTable("dbo.tblTemperatures");
            DropTable("dbo.tblTaxes");
            DropTable("dbo.tblServiceNames");
            DropTable("dbo.tblServiceCredentials");
            DropTable("dbo.tblSales");
            DropTable("dbo.tblProducts");
            DropTable("dbo.tblProductBarcodes");
            DropTable("dbo.tblOptions");
            DropTable("dbo.tblLogs");
            DropTable("dbo.tblManufactures");
            DropTable("dbo.tblHardwareTypes");
            DropTable("dbo.tblHardwareInfo");
            DropTable("dbo.tblFees");
            DropTable("dbo.tblDexEvents");
            DropTable("dbo.tblDelayedTokenAuths");
            DropTable("dbo.tblDelayedSales");
            DropTable("dbo.tblDelayedAuths");
            DropTable("dbo.tblConnectionTypes");
            DropTable("dbo.tblFingerPrints");
            DropTable("dbo.tblCardTokens");
            DropTable("dbo.Areas");
        }
    }
}
