using System;
using System.Collections.Generic;
using System.Linq;
using PointOfSale.ViewModels;

namespace PointOfSale.Shared.ViewModels
{
    /// <summary>What the terminal sends back to the server after working offline.</summary>
    public class DataToSync
    {
        public int UserId { get; set; }
        public List<UserSessionView> UserSessions { get; set; } = new();
        public List<Shift> Shifts { get; set; } = new();
        public List<ShiftUserView> ShiftUsers { get; set; } = new();
        public List<InvoiceHeaderViewModel> Invoices { get; set; } = new();
    }
}
