// Stand-in for the back-office server, written for this project.
// The invoice endpoints the client calls (src/Services/PosShiftInvoiceService.cs, TimeSlotService.cs);
// the rules and refusals mirror the offline twin src/Services/PosInvoicesController.cs. Creds and
// permission come in the query (UserName or Id, Password, perms), see Invoicing.CheckPerms.
using PointOfSale.Client.Enums;
using PointOfSale.Shared.ViewModels;
using static PosServer.Invoicing;

namespace PosServer;

public static class InvoiceEndpoints
{
    const string Route = "api/PosInvoices";

    public static void Map(WebApplication app)
    {
        // The user's open invoice, or 204.
        app.MapGet(Route, (HttpContext c, Store s) =>
        {
            var caller = c.Caller();
            lock (s.Gate)
                return Reply(Answer(s, s.Invoices.FirstOrDefault(i => i.UserId == caller.UserId && i.StatusId == InvoiceStatuses.Pending)));
        });

        // The user's pending pro-forma; none is refused, as offline.
        app.MapGet(Route + "/RecentPerformaInvoice", (HttpContext c, Store s) =>
        {
            var caller = c.Caller();
            lock (s.Gate)
                return Answer(s, s.Invoices.FirstOrDefault(i => i.UserId == caller.UserId && i.StatusId == InvoiceStatuses.PerformaPending)
                                 ?? throw new Refusal("User has no incomplete performa invoices"));
        });

        // A new sale (status 1) or pro-forma (status 7) with its first lines.
        app.MapPost(Route, (InvoiceHeaderViewModel invoice, HttpContext c, Store s) => NewInvoice(c, s, invoice, InvoiceStatuses.Pending));
        app.MapPost(Route + "/CreatePerformaInvoice", (InvoiceHeaderViewModel invoice, HttpContext c, Store s) => NewInvoice(c, s, invoice, InvoiceStatuses.PerformaPending));

        // A line; null (204) when the invoice is paid.
        app.MapPost(Route + "/AddDetail", (InvoiceDetailViewModel line, HttpContext c, Store s) =>
        {
            var caller = c.Caller();
            lock (s.Gate)
            {
                CheckPerms(c, s, caller);
                if (line.Price < 0m) throw new Refusal("Price can't be less than zero");
                if (s.IsPaid(line.InvoiceHeaderId)) return Results.NoContent();
                var invoice = s.Invoice(line.InvoiceHeaderId) ?? throw new Refusal("Invoice not Found");
                line.Id = s.NextDetailId();
                invoice.InvoiceDetails.Add(line);
                Recompute(invoice);
                return Results.Json(line.Clone());
            }
        });

        // Quantity, tax, amount and price of a line; without perms the line comes back as sent.
        app.MapPut(Route + "/UpdateDetail", (InvoiceDetailViewModel line, HttpContext c, Store s) =>
        {
            var caller = c.Caller();
            if (string.IsNullOrEmpty(c.Request.Query["perms"])) return line;
            lock (s.Gate)
            {
                CheckPerms(c, s, caller);
                if (s.IsPaid(line.InvoiceHeaderId)) throw new Refusal("Invoice is Paid Already! Please Double Check the Invoice");
                var invoice = s.Invoices.FirstOrDefault(i => i.InvoiceDetails.Any(d => d.Id == line.Id));
                var saved = invoice?.InvoiceDetails.First(d => d.Id == line.Id) ?? throw new Refusal("Invoice Detail Couldn't be Updated Successfully");
                saved.Quantity = line.Quantity;
                saved.Tax = line.Tax;
                saved.Amount = line.Amount;
                saved.Price = line.Price;
                Recompute(invoice);
                return saved.Clone();
            }
        });

        // Voids a line (policy 2); null (204) when the invoice is paid.
        app.MapPut(Route + "/VoidDetail", (InvoiceDetailViewModel line, HttpContext c, Store s) =>
        {
            var caller = c.Caller();
            lock (s.Gate)
            {
                CheckPerms(c, s, caller);
                if (!s.PolicyActive(Policies.AllowItemVoid)) throw new Refusal("Can't peform Void Action");
                var invoice = s.Invoices.FirstOrDefault(i => i.InvoiceDetails.Any(d => d.Id == line.Id));
                var saved = invoice?.InvoiceDetails.First(d => d.Id == line.Id) ?? throw new Refusal("Invoice Detail Couldn't be Voided Successfully");
                if (invoice.StatusId == InvoiceStatuses.Paid) return Results.NoContent();
                saved.IsVoided = true;
                Recompute(invoice);
                return Results.Json(saved.Clone());
            }
        });

        // The discounted lines and the header totals, as the client worked them out.
        app.MapPut(Route + "/ApplyDiscountToInvoice", (InvoiceHeaderViewModel sent, HttpContext c, Store s) =>
        {
            var caller = c.Caller();
            lock (s.Gate)
            {
                CheckPerms(c, s, caller);
                var invoice = s.Invoice(sent.Id) ?? throw new Refusal("Invoice Coudn't Be Found! Please Try Again");
                if (invoice.InvoiceDetails.Count > 0)
                {
                    if (sent.InvoiceDetails.Any(d => invoice.InvoiceDetails.All(v => v.Id != d.Id)))
                        throw new Refusal("Invoice Detail Couldn't be Found");
                    foreach (var d in sent.InvoiceDetails)
                    {
                        var saved = invoice.InvoiceDetails.First(v => v.Id == d.Id);
                        saved.Tax = d.Tax;
                        saved.Price = d.Price;
                        saved.Amount = d.Amount;
                        saved.DiscountAmount = d.DiscountAmount;
                        saved.IsDiscountByPercent = d.IsDiscountByPercent;
                    }
                }
                invoice.GrandTotal = sent.GrandTotal;
                invoice.TaxAmount = sent.TaxAmount;
                invoice.TaxInclusiveDiscountAmt = sent.TaxInclusiveDiscountAmt;
                return Answer(s, invoice);
            }
        });

        app.MapPost(Route + "/AddCustomertoInvoice", (InvoiceHeaderViewModel sent, HttpContext c, Store s) =>
        {
            c.Caller();
            lock (s.Gate)
            {
                var invoice = s.Invoice(sent.Id) ?? throw new Refusal("The Invoice Couldn't be Found");
                invoice.PosCustomerId = sent.PosCustomerId;
                return Answer(s, invoice);
            }
        });

        // Comment and reference of the open invoice with that barcode; 204 when there is none.
        app.MapPost(Route + "/AddorUpdateInvoiceReference", (InvoiceHeaderViewModel sent, HttpContext c, Store s) =>
        {
            c.Caller();
            lock (s.Gate)
            {
                var invoice = s.Invoices.FirstOrDefault(i => i.Barcode != null && i.Barcode == sent.Barcode && i.StatusId == InvoiceStatuses.Pending);
                if (invoice == null) return Results.NoContent();
                invoice.Comment = sent.Comment;
                invoice.Reference = sent.Reference;
                return Results.Json(Answer(s, invoice));
            }
        });

        app.MapPost(Route + "/AddPayment", (InvoicePaymentView line, HttpContext c, Store s) =>
        {
            c.Caller();
            lock (s.Gate) return Reply(Invoicing.AddPayment(s, line)?.Clone());
        });

        app.MapPut(Route + "/Hold", (InvoiceHeaderViewModel sent, HttpContext c, Store s) =>
        {
            var caller = c.Caller();
            lock (s.Gate)
            {
                CheckPerms(c, s, caller);
                if (!s.PolicyActive(Policies.AllowInvoiceHold)) throw new Refusal("Can't perform Hold Action");
                var invoice = s.Invoice(sent.Id) ?? throw new Refusal("Invoice Couldn't be Holded Successfully");
                SetStatus(invoice, InvoiceStatuses.Hold);
                return Answer(s, invoice);
            }
        });

        // Today's held invoice with that barcode, not yet called, into a new open invoice; the held
        // one becomes Called (5).
        app.MapPut(Route + "/CallHolded/{code}", (string code, HttpContext c, Store s) =>
        {
            var caller = c.Caller();
            lock (s.Gate)
            {
                CheckPerms(c, s, caller);
                var held = s.Invoices.FirstOrDefault(i => i.Barcode == code && i.StatusId == InvoiceStatuses.Hold && i.InvoiceDate.Date == DateTime.Today);
                if (held == null || s.HasBeenCalled(held.InvoiceGuid)) throw new Refusal("No Holded Invoice is Found");
                var copy = CopyForNew(held);
                var created = Create(s, caller, copy);
                SetStatus(held, InvoiceStatuses.Called);
                return new TwoInvoicesResponeDto { CalledInvoice = Answer(s, held), NewInvoice = Answer(s, created) };
            }
        });

        // An issued pro-forma (8) found by barcode, customer phone or delivery phone, into a new open
        // invoice linked to it by CalledInvoiceGuid; a pro-forma is called once.
        app.MapPut(Route + "/CallPerformaInvoice/{reference}", (string reference, HttpContext c, Store s) =>
        {
            var caller = c.Caller();
            lock (s.Gate)
            {
                CheckPerms(c, s, caller);
                var matches = s.Invoices.Where(i => i.StatusId == InvoiceStatuses.PerformaIssued && (i.Barcode == reference
                    || (s.Seed.Customers.FirstOrDefault(x => x.Id == i.PosCustomerId)?.Contact?.Contains(reference) ?? false)
                    || (i.InvoiceDeliveryDetail ?? new()).Any(d => d.Phone != null && d.Phone.Contains(reference)))).ToList();
                if (matches.Count == 0) throw new Refusal("No Invoice With that Reference");
                var proforma = matches.FirstOrDefault(i => !s.HasBeenCalled(i.InvoiceGuid))
                               ?? throw new Refusal("Performa Invoice has already been called");
                var copy = CopyForNew(proforma);
                return Answer(s, Create(s, caller, copy));
            }
        });

        // Cancel (policy 3): status 4; a paid invoice only when it was paid with a credit note.
        app.MapPut(Route + "/Cancel", (InvoiceHeaderViewModel sent, HttpContext c, Store s) =>
        {
            var caller = c.Caller();
            lock (s.Gate)
            {
                CheckPerms(c, s, caller);
                if (!s.PolicyActive(Policies.AllowInvoiceCancelation)) throw new Refusal("Can't Perform Cancel Action");
                var invoice = s.Invoice(sent.Id) ?? throw new Refusal("Invoice Couldn't be Cancelled Successfully");
                if (invoice.StatusId == InvoiceStatuses.Paid && invoice.InvoicePayments?.Count > 0
                    && !invoice.InvoicePayments.Any(p => p.PaymentTypeName == "Credit Note" && p.ReturnInvoiceBarcode != null))
                    return Answer(s, invoice);
                SetStatus(invoice, InvoiceStatuses.Cancelled);
                return Answer(s, invoice);
            }
        });

        // A paid, not yet returned invoice by barcode, each line's OriginalQuantity the quantity sold.
        app.MapGet(Route + "/InvoiceBarcode/{code}", (string code, HttpContext c, Store s) =>
        {
            c.Caller();
            lock (s.Gate)
            {
                var invoice = s.Invoices.FirstOrDefault(i => i.Barcode == code) ?? throw new Refusal("No Invoice with Matching Barcode Found");
                if (invoice.StatusId != InvoiceStatuses.Paid)
                    throw new Refusal("The Invoice is Not Valid - " + InvoiceStatuses.GetStatusName(invoice.StatusId) + " Invoice");
                if (s.Invoices.Any(v => v.StatusId == InvoiceStatuses.Return && !string.IsNullOrEmpty(v.CalledInvoiceGuid) && v.CalledInvoiceGuid.Contains(invoice.InvoiceGuid)))
                    throw new Refusal("Invoice Has Already Been Called For Return");
                var answer = Answer(s, invoice);
                foreach (var d in answer.InvoiceDetails) d.OriginalQuantity = d.IsVoided ? 0m : Quantity(d);
                return answer;
            }
        });

        app.MapGet(Route + "/InvoiceGuid/{guid}", (string guid, HttpContext c, Store s) =>
        {
            c.Caller();
            lock (s.Gate) return Answer(s, s.InvoiceByGuid(guid) ?? throw new Refusal("Requested Invoice is Not Found"));
        });

        // The credit note (status 6) of returned lines of a paid bill.
        app.MapPost(Route + "/Replacement", (InvoiceHeaderViewModel note, HttpContext c, Store s) =>
        {
            var caller = c.Caller();
            lock (s.Gate)
            {
                if (s.Profile.ReplacementExpiryPeriod <= 0) throw new Refusal("Invoice Replacement is Disabled.");
                if (!string.IsNullOrEmpty(note.CalledInvoiceGuid))
                {
                    var original = s.InvoiceByGuid(note.CalledInvoiceGuid);
                    if (original?.StatusId != InvoiceStatuses.Paid) throw new Refusal("The invoice called for replacement is not paid");
                    if (s.HasBeenCalled(note.CalledInvoiceGuid)) throw new Refusal("This invoice has already been used for another replacement");
                    var sold = original.InvoiceDetails.Where(d => !d.IsVoided).GroupBy(d => (d.ProductBarcodeId, d.ProductCode)).ToDictionary(g => g.Key, g => g.Sum(Quantity));
                    if (note.InvoiceDetails.GroupBy(d => (d.ProductBarcodeId, d.ProductCode))
                        .Any(g => g.Sum(Quantity) > sold.GetValueOrDefault(g.Key)))
                        throw new Refusal("The returned quantity is more than the quantity sold");
                }
                note.StatusId = InvoiceStatuses.Return;
                note.InvoiceCode = string.Empty;
                note.InvoicePayments?.Clear();
                return Answer(s, Create(s, caller, note, checkPending: false));
            }
        });

        // A credit note as a payment (policy 8): type 21 for the value of its unvoided lines; stored when Id is set.
        app.MapPut(Route + "/Replacement", (ReplacementReqView request, HttpContext c, Store s) =>
        {
            var caller = c.Caller();
            lock (s.Gate)
            {
                CheckPerms(c, s, caller);
                if (!s.PolicyActive(Policies.AllowReplacements)) throw new Refusal("Can't Perform Replacement Action");
                var note = s.Invoices.FirstOrDefault(i => i.Barcode == request.Barcode && i.StatusId == InvoiceStatuses.Return)
                           ?? throw new Refusal("Credit Note Doesn't Exists");
                if (s.Invoices.Any(v => v.StatusId != InvoiceStatuses.Cancelled && (v.InvoicePayments ?? new())
                        .Any(p => p.ReturnInvoiceBarcode == request.Barcode || p.ReturnInvoiceBarcode == note.InvoiceGuid)))
                    throw new Refusal("Credit note is already used");
                var payment = new InvoicePaymentView
                {
                    InvoiceHeaderId = request.Id,
                    ReturnInvoiceBarcode = note.InvoiceGuid,
                    PaymentTypeId = 21,
                    PaymentTypeName = "Credit Note",
                    Amount = note.InvoiceDetails.Where(x => !x.IsVoided).Sum(x => x.Amount + x.Tax),
                };
                if (request.Id != 0)
                    payment = Invoicing.AddPayment(s, payment) ?? throw new Refusal("Invoice is Already Paid");
                return new InvoicereturnedpaymentView
                {
                    Id = payment.Id,
                    InvoiceHeaderId = payment.InvoiceHeaderId,
                    PaymentTypeId = payment.PaymentTypeId,
                    PaymentTypeName = payment.PaymentTypeName,
                    Amount = payment.Amount,
                    Rate = payment.Rate,
                    CurrencyId = payment.CurrencyId,
                    CurrencyName = payment.CurrencyName,
                    ReturnInvoiceBarcode = payment.ReturnInvoiceBarcode,
                    OldBarcode = request.Barcode,
                    PosCustomer = Answer(s, note).PosCustomer,
                };
            }
        });

        // Pays out the excess of a credit-note payment: the refund expiry period applies to a
        // positive excess; the invoice is then paid when its payments cover it.
        app.MapPut(Route + "/ConfirmRefund", (InvoicePaymentView line, HttpContext c, Store s) =>
        {
            c.Caller();
            lock (s.Gate)
            {
                var note = line.ReturnInvoiceBarcode == null ? null : s.InvoiceByGuid(line.ReturnInvoiceBarcode);
                if (note == null) throw new Refusal("Credit Note Not Set Properly");
                var invoice = s.Invoice(line.InvoiceHeaderId) ?? throw new Refusal("Invoice not Found");
                var saved = invoice.InvoicePayments?.FirstOrDefault(p => p.Id == line.Id && line.Id != 0) ?? line;
                var difference = invoice.InvoiceDetails.Where(v => !v.IsVoided).Sum(v => v.Amount + v.Tax)
                                 - (invoice.InvoicePayments ?? new()).Sum(v => v.Amount * (v.Rate ?? 1m));
                var extra = difference < 0m ? Math.Abs(difference) : saved.ExtraAmount;
                if ((DateTime.Now - note.InvoiceDate).TotalDays > s.Profile.RefundExpiryPeriod && extra > 0)
                    throw new Refusal("Refund Period Exceeded! Whole Amount can't be refunded ");
                if (extra < 0m) throw new Refusal("No amount to refund");
                if (invoice.StatusId == InvoiceStatuses.Paid) return Results.NoContent();
                if (difference < 0m)
                {
                    saved.ExtraAmount = extra;
                    saved.Amount -= extra;
                }
                Pay(s, invoice);
                return Results.Json(saved.Clone());
            }
        });

        // Delivery of a pending pro-forma, which issues it (status 8).
        app.MapPost(Route + "/AddDelivery", (InvoiceDeliveryDetailView delivery, HttpContext c, Store s) =>
        {
            c.Caller();
            lock (s.Gate)
            {
                var invoice = s.Invoice(delivery.InvoiceHeaderId) ?? throw new Refusal("Invoice not Found");
                if (invoice.StatusId != InvoiceStatuses.PerformaPending)
                    throw new Refusal("The Invoice is Not Valid - " + InvoiceStatuses.GetStatusName(invoice.StatusId) + " Invoice");
                delivery.Id = s.NextDeliveryId();
                (invoice.InvoiceDeliveryDetail ??= new()).Add(delivery);
                SetStatus(invoice, InvoiceStatuses.PerformaIssued);
                return delivery.Clone();
            }
        });

        // The newest delivery to that phone, or 204.
        app.MapGet(Route + "/OldDelivery", (string PhoneNumber, HttpContext c, Store s) =>
        {
            c.Caller();
            lock (s.Gate)
                return Reply(s.Invoices.SelectMany(i => i.InvoiceDeliveryDetail ?? new())
                    .Where(d => !string.IsNullOrEmpty(PhoneNumber) && d.Phone == PhoneNumber.Trim()).OrderByDescending(d => d.Id).FirstOrDefault()?.Clone());
        });

        // Deliveries of invoices not cancelled whose time is in [start, end); a called invoice's
        // delivery is counted on the invoice that called it.
        app.MapGet(Route + "/OldReservations", (string start, string end, HttpContext c, Store s) =>
        {
            c.Caller();
            DateTime Read(string v) => DateTime.TryParse(v, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d)
                ? d : throw new Refusal("Invalid date: " + v);
            var (from, to) = (Read(start), Read(end));
            lock (s.Gate)
                return s.Invoices.Where(i => i.StatusId != InvoiceStatuses.Cancelled && !s.HasBeenCalled(i.InvoiceGuid)).SelectMany(i => i.InvoiceDeliveryDetail ?? new())
                    .Where(d => d.DeliveryDateTime >= from && d.DeliveryDateTime < to).Select(d => d.Clone()).ToList();
        });
    }

    /// <summary>NewInvoice / CreatePerformaInvoice: perms, a called guid starts one invoice, no payments, the pending check.</summary>
    static InvoiceHeaderViewModel NewInvoice(HttpContext c, Store s, InvoiceHeaderViewModel invoice, byte status)
    {
        var caller = c.Caller();
        lock (s.Gate)
        {
            CheckPerms(c, s, caller);
            if (!string.IsNullOrEmpty(invoice.CalledInvoiceGuid) && s.HasBeenCalled(invoice.CalledInvoiceGuid))
                throw new Refusal("Invoice Has Been Called Already");
            invoice.StatusId = status;
            if (status == InvoiceStatuses.Pending) invoice.InvoiceCode = string.Empty;
            invoice.InvoicePayments?.Clear();
            return Answer(s, Create(s, caller, invoice));
        }
    }
}
