/*
 * Defines the entity classes that EfDbContext maps to tables: kiosks with their organizations and
 * catalogs, products with barcodes, sales with line items, cash collections, heartbeats, and the
 * inbound and outbound XML documents with the endpoints they are sent to. The classes carry no
 * behaviour. Rows point at each other through plain integer id columns. Only Product to
 * ProductBarcode and Sale to SaleItem also have a navigation collection, so those are the only two
 * relationships in the model. Keys, identity generation, indexes and column sizes are set in
 * EfDbContext.OnModelCreating, not here.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;

namespace KioskMiddleware.Database
{
    public class Area
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A plain integer with no navigation property, so the model defines no foreign key to
        /// Catalog. Keeping the id valid is up to the code that writes the row.
        /// </summary>
        public int CatalogId { get; set; }
    }

    /// <summary>
    /// Cantaloupe XML document is 'POST'ed to Cantaloupe endpoint. This summary table is used to simplify requests
    /// and to track the number of processing attempts before it succeeds. 
    /// </summary>
    public class CantaloupeXmlDocument
    {
        public int Id { get; set; }
        public string XmlType { get; set; }
        public string OperatorId { get; set; }
        public string MicroMarketId { get; set; }
        public string XmlData { get; set; }
        public int EndpointId { get; set; }
        /// <summary>
        /// Not nullable, unlike the ProcessedDate of the other entities, so every row here must
        /// carry a date value.
        /// </summary>
        public DateTime ProcessedDate { get; set; }
        public int NumberOfAttempts { get; set; }
    }

    public class Catalog
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int OrganizationId { get; set; }
    }

    public class Collection
    {
        public int Id { get; set; }
        public int KioskId { get; set; }
        public DateTime CollectionDate { get; set; }
        public decimal Denomination { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// Nullable, so a row can be saved before any processed date is set. Kiosk, Sale and
        /// VdiXmlDocument use the same nullable pattern.
        /// </summary>
        public DateTime? ProcessedDate { get; set; }
    }
    /// <summary>
    /// The system (Api, Middleware TranslationService) can send CantaloupeXmlDocument or VdiXmlDocument to endpoints
    /// defined by this document table. ClientApi is TranslationWorker (default), XmlDocumentWorker, Http.
    /// </summary>
    public class Endpoint
    {
        public int Id { get; set; }
        /// <summary>
        /// Free text mapped to nvarchar(max), since OnModelCreating sets no length. Nothing in this
        /// class limits it to the values named in the summary above.
        /// </summary>
        public string ClientApi { get; set; }
        public string Name { get; set; }
        public int OrganizationId { get; set; }
        public string Uri { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool Active { get; set; }
    }

    /// <summary>
    /// Generic name/value pair for clientApi specific properties.
    /// </summary>
    public class EndpointAttribute
    {
        public int Id { get; set; }
        /// <summary>
        /// No navigation back to Endpoint. EfDbContext indexes this column so that all attributes
        /// of one endpoint can be looked up by its id.
        /// </summary>
        public int EndpointId { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class Heartbeat
    {
        public int Id { get; set; }
        public int Minute { get; set; }
        public int KioskId { get; set; }
        public bool Online { get; set; }
        public DateTime Created { get; set; }
    }

    public class Kiosk
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public string Location { get; set; }
        public string TeamViewerId { get; set; }
        public string AlertEmail { get; set; }
        public string Notes { get; set; }
        public int OrganizationId { get; set; }
        public int CatalogId { get; set; }
        public DateTime? LastUpdated { get; set; }
        public DateTime? ProcessedDate { get; set; }
    }

    public class Organization
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class OrganizationUser
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public int OrganizationId { get; set; }
    }

    public class Product
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Selection { get; set; }
        /// <summary>
        /// Price, Tax, Deposit, Fee and Discount use EF6's default decimal(18,2) mapping, which
        /// keeps two decimal places. TaxRate is overridden in EfDbContext.
        /// </summary>
        public decimal Price { get; set; }
        public decimal Tax { get; set; }
        /// <summary>
        /// Must be held as a fraction, not a percentage, because EfDbContext maps it to
        /// decimal(5,5).
        /// </summary>
        public decimal TaxRate { get; set; }
        public decimal Deposit { get; set; }
        public decimal Fee { get; set; }
        public decimal Discount { get; set; }
        public int CatalogId { get; set; }
        /// <summary>
        /// A text value, not an Area id, so it is not tied to any row of the Areas table.
        /// </summary>
        public string Area { get; set; }
        public string CategoryCode { get; set; }
        public string Category { get; set; }

        /// <summary>
        /// Declared virtual so EF6 can lazy-load the barcodes through a proxy.
        /// ProductBarcode.ProductId is picked up as the foreign key by naming convention (principal
        /// type name plus key). Because that int is non-nullable, the relationship is required, and
        /// EF6 maps it with cascade delete.
        /// </summary>
        public virtual List<ProductBarcode> Barcodes { get; set; }
    }

    public class ProductBarcode
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public string Barcode { get; set; }
    }

    public class Sale
    {
        public int Id { get; set; }
        public int OrganizationId { get; set; }
        public int KioskId { get; set; }
        public string TransactionId { get; set; }
        public DateTime TransactionDate { get; set; }
        public decimal Discount { get; set; }
        public decimal Fee { get; set; }
        public DateTime? ProcessedDate { get; set; }

        /// <summary>
        /// Works like Product.Barcodes: SaleItem.SaleId is the convention-matched required foreign
        /// key, and the collection can be lazy-loaded.
        /// </summary>
        public virtual List<SaleItem> SaleItems { get; set; }
    }

    public class SaleItem
    {
        public int Id { get; set; }
        public int SaleId { get; set; }
        /// <summary>
        /// Product details are copied into the line as values rather than linked by Product id. The
        /// line therefore keeps what was recorded even if the catalog product changes later.
        /// </summary>
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public string Selection { get; set; }
        public int Quantity { get; set; }
        public decimal Price { get; set; }
        public decimal Tax { get; set; }
        public decimal TaxRate { get; set; }
        public decimal Fee { get; set; }
        public decimal Deposit { get; set; }
        public decimal Discount { get; set; }
    }

    /// <summary>
    /// Database summary of inbound VdiXmlDocument message. 
    /// </summary>
    public class VdiXmlDocument
    {
        public int Id { get; set; }
        public string VdiXmlVersion { get; set; }
        public string VdiXmlType { get; set; }
        public string ProviderId { get; set; }
        public string ApplicationId { get; set; }
        public string ApplicationVersion { get; set; }
        public string OperatorId { get; set; }
        public string TransactionId { get; set; }
        /// <summary>
        /// Not nullable, so every stored document needs a transaction time.
        /// </summary>
        public DateTime TransactionTime { get; set; }
        public string CompressionType { get; set; }
        public string CompressionParam { get; set; }
        public string Encoding { get; set; }
        /// <summary>
        /// Left unbounded (nvarchar(max)), like UserData. EfDbContext caps only the shorter header
        /// fields.
        /// </summary>
        public string XmlData { get; set; }
        public string UserData { get; set; }
        public int EndpointId { get; set; }
        public DateTime? ProcessedDate { get; set; }
        public int NumberOfAttempts { get; set; }
    }
}
