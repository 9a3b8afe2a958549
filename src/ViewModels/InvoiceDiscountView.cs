using System;
using System.Collections.Generic;
using System.Linq;
namespace PointOfSale.Shared.ViewModels
{
    /// <summary>A discount typed in the discount dialog: on the whole invoice, or on one line when Line is set (1-based).</summary>
    public class InvoiceDiscountView
    {
        public int InvoiceId { get; set; }
        public int DetailId { get; set; }
        public decimal Amount { get; set; }
        public decimal Percent { get; set; }
        public string AmountInString { get; set; } = string.Empty;
        public string PercentInString { get; set; } = string.Empty;
        public int? Line { get; set; }
        public bool ByPercent { get; set; }
    }

    /// <summary>The value of loyalty points a customer redeems as a payment.</summary>
    public class RedeemPointsView
    {
        public decimal Amount { get; set; }
    }
}
