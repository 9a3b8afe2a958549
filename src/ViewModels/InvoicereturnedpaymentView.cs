using System;
using System.Collections.Generic;
using System.Linq;
namespace PointOfSale.Shared.ViewModels
{
    /// <summary>An invoice chosen for return: its payment data plus the old barcode and customer.</summary>
    public class InvoicereturnedpaymentView : InvoicePaymentView
    {
        public string? OldBarcode { get; set; }
        public PosCustomerView? PosCustomer { get; set; }
    }
}
