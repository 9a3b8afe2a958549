/*
 * Shapes a cashier's shift reconciliation. ConcilReportView groups UserReconciliation lines with
 * the shift totals. Each line compares the BookValue of one payment type and currency with its
 * ActualValue, and can list the denominations counted. ReportHeader holds a saved set of lines.
 * All money here is double, unlike the decimal used by the invoice classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
// The namespace is the one ConcilReportService.cs and PosConcilReportUser.razor.cs import.
namespace PointOfSale.Shared.ViewModels.POS
{
    /// <summary>A cashier's sales statement for a shift.</summary>
    public class ConcilReportView
    {
        public int UserId { get; set; }
        public string? UserName { get; set; }
        public List<UserReconciliation> SalesStatements { get; set; } = new();
        public double Discount { get; set; }
        public double Returns { get; set; }
        public double Cash { get; set; }
        public double OpeningBalance { get; set; }
    }

    /// <summary>One payment type / currency line of a cashier's reconciliation: book value against counted value.</summary>
    public class UserReconciliation
    {
        public int Id { get; set; }
        public int ShiftUserId { get; set; }
        public byte PaymentTypeId { get; set; }
        public string? PaymentTypeName { get; set; }
        public int CurrencyId { get; set; }
        public string? CurrencyName { get; set; }
        public string? CurrencyFullName { get; set; }
        public double BookValue { get; set; }
        public double ActualValue { get; set; }
        public double GainLoss { get; set; }
        public double? ExchangeRate { get; set; }
        public List<UserReconciliationDenominationView> ActualValueDenomination { get; set; } = new();

        public UserReconciliation Clone()
        {
            // MemberwiseClone alone would share the denomination list with the original; the next
            // line replaces it with a clone of each entry.
            var copy = (UserReconciliation)MemberwiseClone();
            // A null list on the original becomes an empty list on the copy.
            copy.ActualValueDenomination = ActualValueDenomination?.Select(d => d.Clone()).ToList() ?? new();
            return copy;
        }
    }

    /// <summary>The count of one denomination in a reconciliation line.</summary>
    public class UserReconciliationDenominationView
    {
        public int Id { get; set; }
        public int UserReconciliationId { get; set; }
        public byte PosCurrenciesId { get; set; }
        public int PosCurrencyDenominationsId { get; set; }
        public double DenominationValue { get; set; }
        public string? DenominationUnit { get; set; }
        public byte PaymentTypeId { get; set; }
        public int Count { get; set; }

        /// <summary>
        /// Every field is a value type or a string, so this shallow copy is fully independent of
        /// the original.
        /// </summary>
        public UserReconciliationDenominationView Clone() => (UserReconciliationDenominationView)MemberwiseClone();
    }

    /// <summary>A saved reconciliation with its lines.</summary>
    public class ReportHeader
    {
        public int Id { get; set; }
        public List<UserReconciliation> UserReconciliations { get; set; } = new();
    }
}
