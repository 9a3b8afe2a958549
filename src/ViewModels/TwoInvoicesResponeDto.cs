using System;
using System.Collections.Generic;
using System.Linq;
namespace PointOfSale.Shared.ViewModels
{
    /// <summary>The answer to calling back a held invoice: the held invoice as called and the new one.</summary>
    public class TwoInvoicesResponeDto
    {
        public InvoiceHeaderViewModel? CalledInvoice { get; set; }
        public InvoiceHeaderViewModel? NewInvoice { get; set; }
    }
}
