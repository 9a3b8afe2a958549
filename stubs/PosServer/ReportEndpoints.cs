// Stand-in for the back-office server, written for this project.
// A shift user's reports: X report and cash handover (PDF, PdfPig), sales statement and funds
// reconciliation, computed from the invoices and payments the stand-in holds for that shift user.
using System.Globalization;
using PointOfSale.Shared.ViewModels;
using PointOfSale.Shared.ViewModels.POS;
using PointOfSale.ViewModels;
using static ReportRenderer.ReceiptRenderer;

namespace PosServer;

/// <summary>A saved funds reconciliation of one shift user.</summary>
public class SavedReconciliation
{
    public int ShiftId { get; set; }
    public int UserId { get; set; }
    public int ShiftUserId { get; set; }
    public ReportHeader Header { get; set; }
}

public static class ReportEndpoints
{
    const byte Cash = 1, ForeignCurrency = 20;
    const byte Paid = 2, Return = 6;

    public static void Map(WebApplication app)
    {
        // The X report of the shift user as a base64 PDF (a JSON string).
        app.MapGet("api/PosReports/UserXReport", (int ShiftId, int UserId, int UserShiftId, HttpContext context, Store store) =>
        {
            context.Caller();
            lock (store.Gate)
                return Results.Json(Convert.ToBase64String(Pdf(XReportLines(store, ShiftUser(store, ShiftId, UserId, UserShiftId)))));
        });

        app.MapGet("api/PosReports/UserSalesStatment", (int ShiftId, int UserId, int ShiftUserId, HttpContext context, Store store) =>
        {
            context.Caller();
            lock (store.Gate)
                return Statement(store, ShiftUser(store, ShiftId, UserId, ShiftUserId));
        });

        // The saved rows of the shift user, or unsaved ones (Id 0) from its payments.
        app.MapGet("api/PosReports/GetUserFundsReconciliation", (int ShiftId, int UserId, int ShiftUserId, HttpContext context, Store store) =>
        {
            context.Caller();
            lock (store.Gate)
            {
                var shiftUser = ShiftUser(store, ShiftId, UserId, ShiftUserId);
                return Saved(store, shiftUser)?.Header.UserReconciliations ?? BookRows(store, shiftUser);
            }
        });

        // Stores the rows of the shift user they name (the token's when they name none), with new Ids.
        app.MapPost("api/PosReports/CreateUserFundsReconciliation/{shiftId}", (int shiftId, List<UserReconciliation> rows, HttpContext context, Store store) =>
        {
            var caller = context.Caller();
            lock (store.Gate)
            {
                var shiftUserId = rows.Select(r => r.ShiftUserId).FirstOrDefault(id => id != 0);
                var shiftUser = store.ShiftUsers.FirstOrDefault(s => s.ShiftId == shiftId && s.Id == (shiftUserId != 0 ? shiftUserId : caller.ShiftUserId))
                    ?? throw new Refusal("User Session not available");
                if (Saved(store, shiftUser) != null) throw new Refusal("The user's funds reconciliation is already saved");
                var saved = new SavedReconciliation
                {
                    ShiftId = shiftId, UserId = shiftUser.UserId, ShiftUserId = shiftUser.Id,
                    Header = new ReportHeader { Id = store.Reconciliations.Select(r => r.Header.Id).DefaultIfEmpty().Max() + 1 },
                };
                store.Reconciliations.Add(saved);
                return Keep(store, saved, rows);
            }
        });

        // Replaces the saved rows: rows keep their Ids, rows with Id 0 are stored under new ones.
        app.MapPut("api/PosReports/EditUserFundsReconciliation/{shiftId}/{userId}", (int shiftId, int userId, List<UserReconciliation> rows, HttpContext context, Store store) =>
        {
            context.Caller();
            lock (store.Gate)
            {
                var saved = store.Reconciliations.Where(r => r.ShiftId == shiftId && r.UserId == userId)
                    .OrderByDescending(r => r.ShiftUserId).FirstOrDefault()
                    ?? throw new Refusal("The user's funds reconciliation is not saved");
                return Keep(store, saved, rows);
            }
        });

        // The cash handover report (saved rows, else the book rows) as raw PDF bytes.
        app.MapGet("api/CashHandoverReport", (int ShiftId, int UserId, int ShiftUserId, int ByDenomination, HttpContext context, Store store) =>
        {
            context.Caller();
            lock (store.Gate)
            {
                var shiftUser = ShiftUser(store, ShiftId, UserId, ShiftUserId);
                return Results.File(Pdf(HandoverLines(store, shiftUser, ByDenomination == 1)), "application/pdf");
            }
        });
    }

    static ShiftUserView ShiftUser(Store store, int shiftId, int userId, int shiftUserId) =>
        store.ShiftUsers.FirstOrDefault(s => s.Id == shiftUserId && s.ShiftId == shiftId && s.UserId == userId)
        ?? throw new Refusal("User Session not available");

    static SavedReconciliation Saved(Store store, ShiftUserView shiftUser) =>
        store.Reconciliations.FirstOrDefault(r => r.ShiftUserId == shiftUser.Id);

    static ReportHeader Keep(Store store, SavedReconciliation saved, List<UserReconciliation> rows)
    {
        int nextRow = store.Reconciliations.SelectMany(r => r.Header.UserReconciliations).Select(r => r.Id).DefaultIfEmpty().Max();
        int nextCount = store.Reconciliations.SelectMany(r => r.Header.UserReconciliations).SelectMany(r => r.ActualValueDenomination).Select(d => d.Id).DefaultIfEmpty().Max();
        foreach (var row in rows)
        {
            if (row.Id == 0) row.Id = ++nextRow;
            else if (!saved.Header.UserReconciliations.Any(r => r.Id == row.Id)) throw new Refusal("Reconciliation row not found");
            row.ShiftUserId = saved.ShiftUserId;
            foreach (var count in row.ActualValueDenomination ??= new())
            {
                if (count.Id == 0) count.Id = ++nextCount;
                count.UserReconciliationId = row.Id;
            }
        }
        saved.Header.UserReconciliations = rows;
        return saved.Header;
    }

    /// <summary>Paid invoices of the shift user; returns pay out, so their payments count negative.</summary>
    static List<InvoiceHeaderViewModel> Invoices(Store store, ShiftUserView shiftUser, byte status) =>
        store.Invoices.Where(i => i.ShiftUserId == shiftUser.Id && i.UserId == shiftUser.UserId && i.StatusId == status).ToList();

    static IEnumerable<(InvoicePaymentView Payment, decimal Sign)> Payments(Store store, ShiftUserView shiftUser) =>
        Invoices(store, shiftUser, Paid).SelectMany(i => i.InvoicePayments ?? new()).Select(p => (p, 1m))
            .Concat(Invoices(store, shiftUser, Return).SelectMany(i => i.InvoicePayments ?? new()).Select(p => (p, -1m)));

    /// <summary>A row per payment type of the profile (foreign currency: one per currency other than the main one).</summary>
    static List<UserReconciliation> BookRows(Store store, ShiftUserView shiftUser)
    {
        var main = store.Seed.Currencies.First(c => c.Id == store.Company.MainCurrencyId);
        var payments = Payments(store, shiftUser).ToList();
        var rows = new List<UserReconciliation>();
        foreach (var type in store.Profile.PosProfilePayments.Where(t => t.PaymentTypeId != null))
        {
            var currencies = type.PaymentTypeId == ForeignCurrency ? store.Seed.Currencies.Where(c => c.Id != main.Id) : new[] { main };
            foreach (var currency in currencies)
            {
                var book = payments.Where(p => p.Payment.PaymentTypeId == type.PaymentTypeId
                                               && (type.PaymentTypeId != ForeignCurrency || p.Payment.CurrencyId == currency.Id))
                    .Sum(p => p.Sign * p.Payment.Amount);
                var expected = type.PaymentTypeId == Cash ? book + shiftUser.OpeningBalance : book;
                rows.Add(new UserReconciliation
                {
                    ShiftUserId = shiftUser.Id,
                    PaymentTypeId = type.PaymentTypeId.Value,
                    PaymentTypeName = type.PaymentTypeName,
                    CurrencyId = currency.Id,
                    CurrencyName = currency.CurrencyName,
                    CurrencyFullName = currency.CurrencyName,
                    ExchangeRate = type.PaymentTypeId == ForeignCurrency ? (double?)currency.Rate : null,
                    BookValue = (double)book,
                    ActualValue = 0,
                    GainLoss = (double)(0m - expected),
                });
            }
        }
        return rows;
    }

    static ConcilReportView Statement(Store store, ShiftUserView shiftUser)
    {
        var paid = Invoices(store, shiftUser, Paid);
        return new ConcilReportView
        {
            UserId = shiftUser.UserId,
            UserName = store.FindUser(shiftUser.UserId)?.UserName,
            SalesStatements = BookRows(store, shiftUser),
            Discount = (double)paid.SelectMany(i => i.InvoiceDetails).Where(d => !d.IsVoided).Sum(d => d.DiscountAmount ?? 0),
            Returns = (double)Invoices(store, shiftUser, Return).Sum(i => i.GrandTotal),
            Cash = (double)Payments(store, shiftUser).Where(p => p.Payment.PaymentTypeId == Cash).Sum(p => p.Sign * p.Payment.Amount),
            OpeningBalance = (double)shiftUser.OpeningBalance,
        };
    }

    static List<string> Heading(Store store, ShiftUserView shiftUser, string title)
    {
        var shift = store.Shifts.FirstOrDefault(s => s.Id == shiftUser.ShiftId);
        return new List<string>
        {
            title,
            store.Company.CompanyName ?? "",
            $"Location: {store.Profile.LocationName}   Machine: {shiftUser.MachineName}",
            $"Cashier: {shiftUser.UserId} {store.FindUser(shiftUser.UserId)?.UserName}",
            $"Shift: {shiftUser.ShiftId}   Shift user: {shiftUser.Id}   Started: {shiftUser.StartingDate ?? shift?.StartingDate.ToString("yyyy-MM-dd HH:mm")}",
            $"Printed: {DateTime.Now:yyyy-MM-dd HH:mm}",
            "",
        };
    }

    static List<string> XReportLines(Store store, ShiftUserView shiftUser)
    {
        var statement = Statement(store, shiftUser);
        var paid = Invoices(store, shiftUser, Paid);
        var currency = store.Company.CurrencyName;
        var lines = Heading(store, shiftUser, "X Report");
        lines.Add($"Invoices: {paid.Count}");
        lines.Add($"Sales: {Money(paid.Sum(i => i.GrandTotal))} {currency}");
        lines.Add($"Tax: {Money(paid.Sum(i => i.TaxAmount))} {currency}");
        lines.Add($"Discounts: {Money(statement.Discount)} {currency}");
        lines.Add($"Returns: {Money(statement.Returns)} {currency}");
        lines.Add($"Opening balance: {Money(statement.OpeningBalance)} {currency}");
        lines.Add("");
        lines.Add("Payments by type:");
        lines.AddRange(statement.SalesStatements.Select(r => $"  {RowName(r)}: {Money(r.BookValue)} {r.CurrencyName}"));
        lines.Add("");
        lines.Add($"Cash expected in drawer: {Money(statement.Cash + statement.OpeningBalance)} {currency}");
        return lines;
    }

    static List<string> HandoverLines(Store store, ShiftUserView shiftUser, bool byDenomination)
    {
        var saved = Saved(store, shiftUser);
        var rows = saved?.Header.UserReconciliations ?? BookRows(store, shiftUser);
        var lines = Heading(store, shiftUser, "Cash Handover Report");
        lines.Add(saved == null ? "Reconciliation: not saved" : $"Reconciliation: {saved.Header.Id}");
        lines.Add($"Opening balance: {Money(shiftUser.OpeningBalance)} {store.Company.CurrencyName}");
        lines.Add("");
        foreach (var row in rows)
        {
            lines.Add($"{RowName(row)}: book {Money(row.BookValue)}  counted {Money(row.ActualValue)}  difference {Money(row.GainLoss)} {row.CurrencyName}");
            if (byDenomination)
                lines.AddRange(row.ActualValueDenomination.Where(d => d.Count != 0)
                    .Select(d => $"    {d.Count} x {Money(d.DenominationValue)} {d.DenominationUnit} = {Money(d.Count * d.DenominationValue)}"));
        }
        lines.Add("");
        var total = rows.Sum(r => r.ExchangeRate is { } rate && r.PaymentTypeId == Cash ? r.GainLoss * rate : r.GainLoss);
        lines.Add($"Total difference: {Money(total)} {store.Company.CurrencyName}");
        return lines;
    }

    static string RowName(UserReconciliation row) =>
        row.PaymentTypeId == ForeignCurrency ? $"{row.PaymentTypeName} - {row.CurrencyFullName}" : row.PaymentTypeName;

    static string Money(decimal value) => value.ToString("0.000", CultureInfo.InvariantCulture);
    static string Money(double value) => value.ToString("0.000", CultureInfo.InvariantCulture);
}
