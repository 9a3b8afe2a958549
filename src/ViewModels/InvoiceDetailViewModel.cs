/*
 * Holds one invoice line as plain settable properties and copies it with Clone, which
 * InvoiceHeaderViewModel.Clone calls for each line when it copies an invoice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace PointOfSale.Shared.ViewModels
{
    /// <summary>One line of an invoice.</summary>
    public class InvoiceDetailViewModel
    {
        public int Id { get; set; }
        public int InvoiceHeaderId { get; set; }
        public int ProductBarcodeId { get; set; }
        public string? ProductCode { get; set; }
        public string? ProductDescription { get; set; }
        public string? ProductDescription2 { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// Quantity is held as text while OriginalQuantity and the money fields are decimal, so any
        /// arithmetic on it needs a parse first, which fails on empty or non-numeric text.
        /// </summary>
        public string? Quantity { get; set; }
        public decimal OriginalQuantity { get; set; }
        public decimal Amount { get; set; }
        public decimal Tax { get; set; }
        public decimal TaxPercentage { get; set; }
        public int? TaxId { get; set; }
        public decimal? DiscountAmount { get; set; }
        public bool IsDiscountByPercent { get; set; }
        public decimal? RoyaltyPts { get; set; }
        public byte ProductTypeId { get; set; }
        public bool IsVoided { get; set; }

        /// <summary>
        /// Every property is a value type or a string, so this shallow copy is independent:
        /// changing a field on the copy never changes the original line.
        /// </summary>
        public InvoiceDetailViewModel Clone() => (InvoiceDetailViewModel)MemberwiseClone();
    }
}
