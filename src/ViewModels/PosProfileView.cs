using System;
using System.Collections.Generic;
using System.Linq;
namespace PointOfSale.Shared.ViewModels
{
    /// <summary>The POS profile of a location: its policies, payment types, delivery rules and devices.</summary>
    public class PosProfileView
    {
        public short Id { get; set; }
        public int LocationId { get; set; }
        public string? LocationName { get; set; }
        public decimal DefaultOpeningBalance { get; set; }
        public string? Header { get; set; }
        public string? Footer { get; set; }
        public int MaximumQtyPermissible { get; set; }
        public decimal MaxDiscountPermissible { get; set; }
        public int? RefundExpiryPeriod { get; set; }
        public int? ReplacementExpiryPeriod { get; set; }
        public int? NumberOfPrints { get; set; }
        public bool EnableDelivery { get; set; }
        public List<PosProfilePolicyView> PosProfilePolicies { get; set; } = new();
        public List<PosProfilePaymentView> PosProfilePayments { get; set; } = new();
        public PosDeliveryPolicyView? PosDeliveryPolicies { get; set; }
        public List<CustomerServiceDeviceView> CustomerServiceDevices { get; set; } = new();
    }

    /// <summary>A policy of a POS profile, switched on or off.</summary>
    public class PosProfilePolicyView
    {
        public int Id { get; set; }
        public short PosProfileId { get; set; }
        public int PolicyId { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>A payment type a POS profile accepts.</summary>
    public class PosProfilePaymentView
    {
        public int Id { get; set; }
        public short PosProfileId { get; set; }
        public byte? PaymentTypeId { get; set; }
        public string? PaymentTypeName { get; set; }
    }

    /// <summary>The delivery rules of a POS profile: opening hours, slot length (minutes) and drivers.</summary>
    public class PosDeliveryPolicyView
    {
        public int Id { get; set; }
        public short PosProfileId { get; set; }
        public DateTime DeliveryStartDate { get; set; }
        public DateTime DeliveryEndDate { get; set; }
        public int TimeSlot { get; set; }
        public int DriverCount { get; set; }
    }

    /// <summary>A device of a POS profile used as a customer-service terminal.</summary>
    public class CustomerServiceDeviceView
    {
        public int Id { get; set; }
        public short PosProfileId { get; set; }
        public string? DeviceName { get; set; }
    }

    /// <summary>A product assigned to a POS profile.</summary>
    public class PosProfileProductView
    {
        public int Id { get; set; }
        public short PosProfileId { get; set; }
        public int ProductId { get; set; }
    }
}
