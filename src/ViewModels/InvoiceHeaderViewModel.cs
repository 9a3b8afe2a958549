/*
 * Holds an invoice header with its lines, payments and delivery details, and copies the whole
 * invoice through Clone. Clone copies each line, payment and delivery detail through that item's
 * own Clone method. A new instance starts with StatusId 1 and three empty lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace PointOfSale.Shared.ViewModels
{
    /// <summary>An invoice (sale, hold, credit note or pro-forma) with its lines, payments and delivery.</summary>
    public class InvoiceHeaderViewModel
    {
        public int Id { get; set; }
        /// <summary>1 = opened; a new invoice starts open.</summary>
        public byte StatusId { get; set; } = 1;
        public string? Barcode { get; set; }
        public string? InvoiceGuid { get; set; }
        public string? CalledInvoiceGuid { get; set; }
        public string? InvoiceCode { get; set; }
        public int? InvoiceNo { get; set; }
        public DateTime InvoiceDate { get; set; }
        public int UserId { get; set; }
        public int ShiftId { get; set; }
        public int ShiftUserId { get; set; }
        public decimal GrandTotal { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal TaxInclusiveDiscountAmt { get; set; }
        public string? Comment { get; set; }
        public string? Reference { get; set; }
        public string? LocationName { get; set; }
        public bool IsRePrint { get; set; }
        public bool isMadeOffline { get; set; }
        public int? PosCustomerId { get; set; }
        public PosCustomerView? PosCustomer { get; set; }
        public PosCustomerPtsView? PtsDistribution { get; set; }
        public List<InvoiceDetailViewModel> InvoiceDetails { get; set; } = new();
        public List<InvoicePaymentView>? InvoicePayments { get; set; } = new();
        public List<InvoiceDeliveryDetailView>? InvoiceDeliveryDetail { get; set; } = new();

        /// <summary>A copy of the header and of its lists, payments and delivery details.</summary>
        public InvoiceHeaderViewModel Clone()
        {
            // MemberwiseClone leaves PosCustomer and PtsDistribution shared with the original, so
            // editing those objects through the copy changes them here too; only the three lists
            // are replaced below.
            var copy = (InvoiceHeaderViewModel)MemberwiseClone();
            // InvoiceDetails is declared non-nullable but can still be set to null; the copy then
            // gets an empty list instead of null.
            copy.InvoiceDetails = InvoiceDetails?.Select(d => d.Clone()).ToList() ?? new();
            // Unlike InvoiceDetails, a null payment or delivery list stays null on the copy, so
            // callers must still null-check these two lists after cloning.
            copy.InvoicePayments = InvoicePayments?.Select(p => p.Clone()).ToList();
            copy.InvoiceDeliveryDetail = InvoiceDeliveryDetail?.Select(d => d.Clone()).ToList();
            return copy;
        }
    }
}
