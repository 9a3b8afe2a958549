using System;
using System.Collections.Generic;
using System.Linq;
namespace PointOfSale.Shared.ViewModels
{
    /// <summary>A payment made against an invoice.</summary>
    public class InvoicePaymentView
    {
        public int Id { get; set; }
        public int InvoiceHeaderId { get; set; }
        public byte PaymentTypeId { get; set; }
        public string? PaymentTypeName { get; set; }
        public string? PaymentTypeForignName { get; set; }
        public decimal Amount { get; set; }
        public decimal ExtraAmount { get; set; }
        public decimal? Rate { get; set; }
        public byte? CurrencyId { get; set; }
        public string? CurrencyName { get; set; }
        /// <summary>For a credit-note payment, the guid of the credit note used.</summary>
        public string? ReturnInvoiceBarcode { get; set; }

        public InvoicePaymentView Clone() => (InvoicePaymentView)MemberwiseClone();
    }
}
