// Stand-in for the back-office server, written for this project.
// The invoice rules shared by the endpoints: ids, totals, the barcode with its status digit,
// creating, paying and the query-string permission check. They mirror the offline twin
// src/Services/PosInvoicesController.cs (and its helpers in src/Helpers/HelperMethods.cs).
// Every member is called under Store.Gate.
using System.Globalization;
using PointOfSale.Client.Enums;
using PointOfSale.Shared.ViewModels;

namespace PosServer;

public static class Invoicing
{
    public const int BarcodeLength = 16;

    public static IResult Reply(object answer) => answer == null ? Results.NoContent() : Results.Json(answer);

    public static int NextInvoiceId(this Store s) => s.Invoices.Select(i => i.Id).DefaultIfEmpty().Max() + 1;
    public static int NextDetailId(this Store s) => s.Invoices.SelectMany(i => i.InvoiceDetails).Select(d => d.Id).DefaultIfEmpty().Max() + 1;
    public static int NextPaymentId(this Store s) => s.Invoices.SelectMany(i => i.InvoicePayments ?? new()).Select(p => p.Id).DefaultIfEmpty().Max() + 1;
    public static int NextDeliveryId(this Store s) => s.Invoices.SelectMany(i => i.InvoiceDeliveryDetail ?? new()).Select(d => d.Id).DefaultIfEmpty().Max() + 1;

    public static InvoiceHeaderViewModel Invoice(this Store s, int id) => s.Invoices.FirstOrDefault(i => i.Id == id);
    public static InvoiceHeaderViewModel InvoiceByGuid(this Store s, string guid) =>
        guid == null ? null : s.Invoices.FirstOrDefault(i => i.InvoiceGuid == guid);

    /// <summary>True when any invoice names this guid as its called invoice (InvoiceHasBeenCalled).</summary>
    public static bool HasBeenCalled(this Store s, string? guid) => guid != null && s.Invoices.Any(i => i.CalledInvoiceGuid == guid);

    public static bool IsPaid(this Store s, int id) => s.Invoices.Any(i => i.Id == id && i.StatusId == InvoiceStatuses.Paid);

    /// <summary>A line's quantity as a number ("" or unreadable counts 0).</summary>
    public static decimal Quantity(InvoiceDetailViewModel d) =>
        decimal.TryParse(d.Quantity, NumberStyles.Number, CultureInfo.InvariantCulture, out var q) ? q : 0m;

    /// <summary>GrandTotal, TaxAmount and TaxInclusiveDiscountAmt over the unvoided lines (GetinvoiceHeaderSummary).</summary>
    public static void Recompute(InvoiceHeaderViewModel invoice)
    {
        var lines = invoice.InvoiceDetails.Where(d => !d.IsVoided).ToList();
        if (invoice.InvoiceDetails.Count == 0) return;
        invoice.GrandTotal = lines.Sum(d => d.Amount + d.Tax);
        invoice.TaxAmount = lines.Sum(d => d.Tax);
        invoice.TaxInclusiveDiscountAmt = lines.Sum(d => d.DiscountAmount.GetValueOrDefault() + d.DiscountAmount.GetValueOrDefault() * (d.TaxPercentage / 100));
    }

    /// <summary>Sets the status and rewrites the barcode's last character, its status digit.</summary>
    public static void SetStatus(InvoiceHeaderViewModel invoice, byte status)
    {
        invoice.StatusId = status;
        invoice.Barcode = (string.IsNullOrEmpty(invoice.Barcode) ? string.Empty : invoice.Barcode[..^1]) + status;
    }

    /// <summary>
    /// The UserName (or Id) and Password of the query, when both are given, must be a user's; the
    /// permission in "perms", when given, must be that user's, else the token user's.
    /// </summary>
    public static void CheckPerms(HttpContext context, Store s, Caller caller)
    {
        var query = context.Request.Query;
        string name = query["UserName"].FirstOrDefault(v => !string.IsNullOrEmpty(v)) ?? query["Id"].FirstOrDefault();
        string password = query["Password"].FirstOrDefault();
        string perms = query["perms"].FirstOrDefault();
        var user = s.FindUser(caller.UserId);
        if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(password))
        {
            user = s.FindUser(name);
            if (user == null || user.Password != password) throw new Refusal("Invalid Id or Password!");
        }
        if (!string.IsNullOrEmpty(perms) && !s.HasPermission(user, perms))
            throw new Refusal("User Doesn't Have Permission!");
    }

    /// <summary>
    /// Stores the invoice for the caller's shift user (CreateInvoice): number, guid, date, new ids
    /// for it and its rows, totals when it has lines, and the 16-character barcode
    /// [random digits][shift id][user id][id tail][status digit]. With checkPending, a user with an
    /// open invoice in this shift is refused.
    /// </summary>
    public static InvoiceHeaderViewModel Create(Store s, Caller caller, InvoiceHeaderViewModel invoice, bool checkPending = true)
    {
        var shiftUser = s.ShiftUsers.FirstOrDefault(v => v.Id == caller.ShiftUserId && v.UserId == caller.UserId && v.StatusId == (byte)ShiftUserStatusesEnum.enStarted)
            ?? throw new Refusal("User has no shifts!");
        if (checkPending && s.Invoices.Any(v => v.UserId == caller.UserId && v.ShiftUserId == shiftUser.Id && v.StatusId == InvoiceStatuses.Pending))
            throw new Refusal("User Has A Pending " + (invoice.StatusId == InvoiceStatuses.PerformaPending ? "Proforma" : "") + " Invoice");

        invoice.Id = s.NextInvoiceId();
        invoice.InvoiceGuid = Guid.NewGuid().ToString();
        invoice.UserId = caller.UserId;
        invoice.InvoiceNo = (s.Invoices.Where(v => v.UserId == caller.UserId).OrderByDescending(v => v.Id).FirstOrDefault()?.InvoiceNo ?? 0) + 1;
        invoice.InvoiceDate = DateTime.Now;
        invoice.ShiftId = shiftUser.ShiftId;
        invoice.ShiftUserId = shiftUser.Id;
        invoice.isMadeOffline = false;
        invoice.IsRePrint = false;
        if (invoice.PosCustomerId == null && invoice.PosCustomer?.Id > 0) invoice.PosCustomerId = invoice.PosCustomer.Id;
        invoice.PosCustomer = null;
        invoice.PtsDistribution = null;
        invoice.InvoiceDetails ??= new();
        AssignRowIds(s, invoice);
        Recompute(invoice);

        var barcode = $"{shiftUser.ShiftId}{caller.UserId}{invoice.StatusId}";
        var remaining = BarcodeLength - barcode.Length;
        if (remaining > 0)
        {
            var id = invoice.Id.ToString();
            barcode = $"{shiftUser.ShiftId}{caller.UserId}{(id.Length > remaining ? id[^remaining..] : id)}{invoice.StatusId}";
            remaining = BarcodeLength - barcode.Length;
        }
        if (remaining > 0)
            barcode = string.Concat(Enumerable.Range(0, remaining).Select(_ => (char)('0' + Random.Shared.Next(10)))) + barcode;
        invoice.Barcode = barcode;
        s.Invoices.Add(invoice);
        return invoice;
    }

    /// <summary>New ids for the invoice's lines, payments and delivery rows, pointing at it.</summary>
    static void AssignRowIds(Store s, InvoiceHeaderViewModel invoice)
    {
        var nextDetail = s.NextDetailId();
        foreach (var d in invoice.InvoiceDetails) { d.Id = nextDetail++; d.InvoiceHeaderId = invoice.Id; }
        var nextPayment = s.NextPaymentId();
        foreach (var p in invoice.InvoicePayments ?? new()) { p.Id = nextPayment++; p.InvoiceHeaderId = invoice.Id; }
        var nextDelivery = s.NextDeliveryId();
        foreach (var d in invoice.InvoiceDeliveryDetail ?? new()) { d.Id = nextDelivery++; d.InvoiceHeaderId = invoice.Id; }
    }

    /// <summary>
    /// Stores a payment (AddPayment): ordinary ones are capped at what is due (in the payment's
    /// currency when it has one) and the rest is ExtraAmount, the change; then the invoice is paid
    /// when the payments cover it. Credit-note payments are stored in full. Null when already paid.
    /// </summary>
    public static InvoicePaymentView AddPayment(Store s, InvoicePaymentView line)
    {
        if (s.IsPaid(line.InvoiceHeaderId)) return null;
        var invoice = s.Invoice(line.InvoiceHeaderId) ?? throw new Refusal("Invoice not Found");
        invoice.InvoicePayments ??= new();
        if (line.ReturnInvoiceBarcode == null)
        {
            var due = invoice.InvoiceDetails.Where(v => !v.IsVoided).Sum(v => v.Amount + v.Tax)
                      - invoice.InvoicePayments.Sum(v => v.Amount * (v.Rate ?? 1m));
            if (line.CurrencyId != null) due /= line.Rate ?? 1m;
            var tendered = line.Amount;
            line.Amount = tendered > due ? due : tendered;
            line.ExtraAmount = tendered - line.Amount;
        }
        line.Id = s.NextPaymentId();
        invoice.InvoicePayments.Add(line);
        if (line.ReturnInvoiceBarcode == null) Pay(s, invoice);
        return line;
    }

    /// <summary>Status 2 (digit 2) once the payments, at their rates, cover the unvoided total, both rounded to the company's places.</summary>
    public static void Pay(Store s, InvoiceHeaderViewModel invoice)
    {
        int places = s.Company.DecimalPlaces;
        var total = Math.Round(invoice.InvoiceDetails.Where(v => !v.IsVoided).Sum(v => v.Amount + v.Tax), places);
        var paid = Math.Round((invoice.InvoicePayments ?? new()).Sum(v => v.Amount * (v.Rate ?? 1m)), places);
        if (total - paid > 0) return;
        SetStatus(invoice, InvoiceStatuses.Paid);
    }

    /// <summary>A copy to send: its lists copied and its customer filled from the customers.</summary>
    public static InvoiceHeaderViewModel Answer(Store s, InvoiceHeaderViewModel invoice)
    {
        if (invoice == null) return null;
        var copy = invoice.Clone();
        var customer = invoice.PosCustomerId == null ? null : s.Seed.Customers.FirstOrDefault(c => c.Id == invoice.PosCustomerId);
        copy.PosCustomer = CustomerEndpoints.Copy(customer);
        return copy;
    }

    /// <summary>
    /// A copy of an invoice with no ids on it or its rows, for making a new open invoice that calls
    /// it (Pending, CalledInvoiceGuid the source's).
    /// </summary>
    public static InvoiceHeaderViewModel CopyForNew(InvoiceHeaderViewModel source)
    {
        var copy = source.Clone();
        copy.Id = 0;
        copy.CalledInvoiceGuid = source.InvoiceGuid;
        copy.StatusId = InvoiceStatuses.Pending;
        foreach (var d in copy.InvoiceDetails) { d.Id = 0; d.InvoiceHeaderId = 0; }
        foreach (var p in copy.InvoicePayments ?? new()) { p.Id = 0; p.InvoiceHeaderId = 0; }
        foreach (var d in copy.InvoiceDeliveryDetail ?? new()) { d.Id = 0; d.InvoiceHeaderId = 0; }
        return copy;
    }
}
