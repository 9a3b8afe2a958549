/*
 * Carries a product's identity, names, price, tax, quantity, discount and flags as settable
 * properties. Its tags are held twice, once as text and once as a list of TagVM, and nothing here
 * keeps the two in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace PointOfSale.Shared.ViewModels
{
    /// <summary>A product (or service) the terminal sells.</summary>
    public class ProductView
    {
        public int Id { get; set; }
        public int CategoryId { get; set; }
        public string? Barcode { get; set; }
        public string? Sku { get; set; }
        public string? ProductName { get; set; }
        public string? ProductName2 { get; set; }
        /// <summary>Tags joined with '#'.</summary>
        public string? ProductTags { get; set; }
        /// <summary>
        /// The list starts empty but is nullable, so a reader must still check it for null once it
        /// has been assigned.
        /// </summary>
        public List<TagVM>? ProductTagsList { get; set; } = new();
        public decimal Price { get; set; }
        public decimal Tax { get; set; }
        public int? TaxId { get; set; }
        public decimal Quantity { get; set; }
        public decimal? DiscountAmount { get; set; }
        public decimal? RoyalityPtsPercentage { get; set; }
        public bool IsTaxInclusive { get; set; }
        public bool IsBarcodeTaxInclusive { get; set; }
        public bool PrintWeight { get; set; }
        public bool IsDisabled { get; set; }
        /// <summary>
        /// This has the same byte type as InvoiceDetailViewModel.ProductTypeId, so the value copies
        /// onto an invoice line without conversion.
        /// </summary>
        public byte ProductTypeId { get; set; }
        public byte BarcodeTypeId { get; set; }
    }

    /// <summary>One tag of a product.</summary>
    public class TagVM
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public string? TagName { get; set; }
    }
}
