/*
 * Holds one invoice's delivery address, phones, notes and time, tied to its invoice by
 * InvoiceHeaderId as POSDbContext maps it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace PointOfSale.Shared.ViewModels
{
    /// <summary>Delivery address and time of an invoice.</summary>
    public class InvoiceDeliveryDetailView
    {
        public int Id { get; set; }
        public int InvoiceHeaderId { get; set; }
        public string? Name { get; set; }
        public string? Phone { get; set; }
        public string? AltPhone { get; set; }
        public string? Notes { get; set; }
        public string? Road { get; set; }
        public string? Building { get; set; }
        public string? Apartment { get; set; }
        public string? Block { get; set; }
        public string? Area { get; set; }
        public string? AdditionalDirections { get; set; }
        public bool IsDelivered { get; set; }
        public DateTime DeliveryDateTime { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy whose fields are values or strings, so editing the
        /// copy leaves the original as it was, but Id and InvoiceHeaderId are copied too.
        /// </summary>
        public InvoiceDeliveryDetailView Clone() => (InvoiceDeliveryDetailView)MemberwiseClone();
    }
}
