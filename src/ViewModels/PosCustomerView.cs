/*
 * Carries a customer and that customer's loyalty-point movements. Each movement records a net
 * amount, the points received, a transaction date and an invoice guid, and points back to its
 * customer through PosCustomersId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace PointOfSale.Shared.ViewModels
{
    /// <summary>A customer with its loyalty-point movements.</summary>
    public class PosCustomerView
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public string? Barcode { get; set; }
        public string? Contact { get; set; }
        /// <summary>
        /// Starts as an empty list on a new instance, so adding movements needs no null check.
        /// </summary>
        public List<PosCustomerPtsView> PosCustomersPts { get; set; } = new();
    }

    /// <summary>One loyalty-point movement of a customer.</summary>
    public class PosCustomerPtsView
    {
        public int Id { get; set; }
        public int PosCustomersId { get; set; }
        public decimal NetAmount { get; set; }
        public decimal PtsReceived { get; set; }
        public string? InvoiceHeaderGuid { get; set; }
        public string? Description { get; set; }
        public DateTime TransactionDate { get; set; }
    }
}
