/*
 * Bundles what a receipt print receives. PrintRequest carries the full invoice together with the
 * printer, company, profile and shift details. PrintHoldRequest carries only an invoice barcode
 * with the same printer, company and cashier fields. Neither class has any behaviour, and every
 * member except IsArabic is nullable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PointOfSale.ViewModels;

namespace PointOfSale.Shared.ViewModels
{
    /// <summary>What a receipt print needs: the invoice, printer, company, profile and cashier details.</summary>
    public class PrintRequest
    {
        public InvoiceHeaderViewModel? InvoiceHeaderView { get; set; }
        public PrinterView? PrinterView { get; set; }
        public CompanyView? CompanyInfoView { get; set; }
        public PosProfileView? PosProfile { get; set; }
        public bool IsArabic { get; set; }
        /// <summary>
        /// ShiftId and Date are strings here, while ShiftDetails holds the shift id as an int, so
        /// the two can disagree if they are set separately.
        /// </summary>
        public string? ShiftId { get; set; }
        public string? Date { get; set; }
        public string? UserName { get; set; }
        public string? MachineName { get; set; }
        public string? SellerName { get; set; }
        public string? Trn { get; set; }
        public ShiftUserView? ShiftDetails { get; set; }
    }

    /// <summary>What a hold-receipt print needs: the held invoice's barcode and the cashier details.</summary>
    public class PrintHoldRequest
    {
        public string? InvoiceBarcode { get; set; }
        public PrinterView? PrinterView { get; set; }
        public CompanyView? CompanyInfoView { get; set; }
        public bool IsArabic { get; set; }
        public string? ShiftId { get; set; }
        public string? Date { get; set; }
        public string? UserName { get; set; }
        public string? MachineName { get; set; }
        public string? SellerName { get; set; }
        public string? Trn { get; set; }
        public ShiftUserView? ShiftDetails { get; set; }
    }
}
