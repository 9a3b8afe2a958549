/*
 * Checks the offline invoice controller against the local database. LineOf builds a one-unit line
 * from a stored product, Stored reads back what was saved, and Allow turns on a profile policy.
 * Tea (product 1) is 10 + 1.40 tax, and product 2 is 25 + 3.50. The tests cover totals, barcodes,
 * cancelling, credit notes used as payment, and recalling held invoices.
 */
using Microsoft.EntityFrameworkCore;
using PointOfSale.Client.Services;
using PointOfSale.Shared.ViewModels;

namespace PointOfSale.Client.Tests.Services;

public class PosInvoicesControllerTests : OfflineTerminal
{
    async Task<InvoiceDetailViewModel> LineOf(int productId, int invoiceId = 0)
    {
        await using var db = await Db();
        var product = await db.PosProducts.SingleAsync(p => p.Id == productId);
        return new InvoiceDetailViewModel
        {
            InvoiceHeaderId = invoiceId, ProductBarcodeId = product.Id, ProductCode = product.Barcode, ProductDescription = product.ProductName,
            Price = product.Price, Quantity = "1", Amount = product.Price, Tax = product.Price * product.Tax / 100, TaxPercentage = product.Tax,
        };
    }

    async Task<InvoiceHeaderViewModel> Stored(int invoiceId)
    {
        await using var db = await Db();
        // Reads without tracking, so the test sees the saved row and not an entity left in that
        // context.
        return await db.Invoices.AsNoTracking().SingleAsync(i => i.Id == invoiceId);
    }

    async Task Allow(int policyId)
    {
        await using var db = await Db();
        // Adds an active policy row to profile 1. The tests call it before the actions that the
        // policy controls.
        db.PosProfilePolicies.Add(new PosProfilePolicyView { PosProfileId = 1, PolicyId = policyId, IsActive = true });
        await db.SaveChangesAsync();
    }

    [Fact]
    public async Task AnInvoiceOpenedWithALineAndGivenASecondTotalsBothUnderA16DigitBarcode()
    {
        await LogInAsync();
        var invoices = Get<PosInvoicesController>();

        var invoice = await invoices.NewInvoice(new InvoiceHeaderViewModel { InvoiceDetails = { await LineOf(1) } }, null!, "Billing page");
        Assert.NotNull(await invoices.AddDetail(await LineOf(2, invoice.Id), null!, "Billing page"));

        var stored = await Stored(invoice.Id);
        Assert.Equal(39.90m, stored.GrandTotal);  // (10 + 1.40) + (25 + 3.50)
        Assert.Equal(4.90m, stored.TaxAmount);
        Assert.Equal((1, UserId, ShiftId, ShiftUserId), (stored.StatusId, stored.UserId, stored.ShiftId, stored.ShiftUserId));
        // Leading digits pad the barcode to 16 characters, and it ends with the shift, user and
        // invoice ids and a 1. For example, shift 5, user 7 and invoice 3 give the ending 5731, so
        // 12 digits come before it.
        Assert.Matches($"^[0-9]{{{16 - $"{ShiftId}{UserId}{invoice.Id}1".Length}}}{ShiftId}{UserId}{invoice.Id}1$", stored.Barcode);
    }

    [Fact]
    public async Task AVoidedLineLeavesTheTotals()
    {
        await LogInAsync();
        var invoices = Get<PosInvoicesController>();
        var invoice = await invoices.NewInvoice(new InvoiceHeaderViewModel { InvoiceDetails = { await LineOf(1) } }, null!, "Billing page");
        var sugar = await invoices.AddDetail(await LineOf(2, invoice.Id), null!, "Billing page");

        await invoices.VoidDetail(sugar, null!);

        var stored = await Stored(invoice.Id);
        // Only the tea's 10 + 1.40 is left once the line for product 2 is voided.
        Assert.Equal(11.40m, stored.GrandTotal);
        Assert.Equal(1.40m, stored.TaxAmount);
    }

    [Fact]
    public async Task ALinesNewQuantityIsInTheTotals()
    {
        await LogInAsync();
        var invoices = Get<PosInvoicesController>();
        var invoice = await invoices.NewInvoice(new InvoiceHeaderViewModel { InvoiceDetails = { await LineOf(1) } }, null!, "Billing page");
        var tea = invoice.InvoiceDetails.Single();
        (tea.Quantity, tea.Amount, tea.Tax) = ("2", 20m, 2.80m);

        await invoices.UpdateDetail(tea, null!, "Billing page");

        var stored = await Stored(invoice.Id);
        // Two units of tea come to 20 + 2.80 = 22.80.
        Assert.Equal((22.80m, 2.80m), (stored.GrandTotal, stored.TaxAmount));
    }

    [Fact]
    public async Task APaidInvoiceIsNotCancelled()
    {
        await LogInAsync();
        await Allow(3);
        var invoices = Get<PosInvoicesController>();
        var invoice = await invoices.NewInvoice(new InvoiceHeaderViewModel { InvoiceDetails = { await LineOf(1) } }, null!, "Billing page");
        await invoices.AddPayment(new InvoicePaymentView { InvoiceHeaderId = invoice.Id, PaymentTypeId = 1, Amount = 11.40m });

        await invoices.CancelInvoice(invoice, null!);

        // The payment of 11.40 covers the invoice, and the cancel leaves it at status 2.
        Assert.Equal(2, (await Stored(invoice.Id)).StatusId);
    }

    [Fact]
    public async Task ACreditNoteIsWorthItsLinesThatAreNotVoidedAndARefundLeavesAnInvoiceItDoesNotCoverOpen()
    {
        await LogInAsync();
        await Allow(8);
        var invoices = Get<PosInvoicesController>();
        var sugar = await LineOf(2);
        sugar.IsVoided = true;
        // The voided line is left out, so the note is worth only the tea's 11.40.
        var note = await invoices.CreateReplacement(new InvoiceHeaderViewModel { InvoiceDetails = { await LineOf(1), sugar } });
        var invoice = await invoices.NewInvoice(new InvoiceHeaderViewModel { InvoiceDetails = { await LineOf(2) } }, null!, "Billing page");

        var payment = await invoices.AddCreditNotePayment(new ReplacementReqView { Id = invoice.Id, Barcode = note.Barcode });
        await invoices.ConfirmRefund(payment);

        Assert.Equal(11.40m, payment.Amount);
        var stored = await Stored(invoice.Id);
        // The 11.40 refund does not cover the 28.50 invoice, so the invoice keeps status 1 and its
        // barcode still ends in 1.
        Assert.Equal((1, '1'), (stored.StatusId, stored.Barcode![^1]));
    }

    [Fact]
    public async Task ARefundedCreditNoteIsStoredAtTheInvoicesTotalWithTheExcessPaidBack()
    {
        await LogInAsync();
        await Allow(8);
        var invoices = Get<PosInvoicesController>();
        var note = await invoices.CreateReplacement(new InvoiceHeaderViewModel { InvoiceDetails = { await LineOf(2) } });
        var invoice = await invoices.NewInvoice(new InvoiceHeaderViewModel { InvoiceDetails = { await LineOf(1) } }, null!, "Billing page");
        var payment = await invoices.AddCreditNotePayment(new ReplacementReqView { Id = invoice.Id, Barcode = note.Barcode });

        var refunded = await invoices.ConfirmRefund(payment);

        var stored = await Stored(invoice.Id);
        Assert.Equal(2, stored.StatusId);
        await using var db = await Db();
        var saved = await db.InvoicePayments.SingleAsync(p => p.InvoiceHeaderId == invoice.Id);
        // The note is worth 28.50, but the payment is stored at the invoice's 11.40, with 28.50 -
        // 11.40 = 17.10 as the excess.
        Assert.Equal((11.40m, 17.10m), (saved.Amount, saved.ExtraAmount));
        Assert.Equal((11.40m, 17.10m), (refunded!.Amount, refunded.ExtraAmount)); // the page keeps and prints what it gets back
    }

    [Fact]
    public async Task AHeldInvoiceWithACustomerIsRecalledWithIt()
    {
        await LogInAsync();
        await Allow(7);
        await using (var db = await Db())
        {
            db.PosCustomers.Add(new PosCustomerView { Id = 1, Name = "Layla", Contact = "55501234" });
            await db.SaveChangesAsync();
        }
        var invoices = Get<PosInvoicesController>();
        var invoice = await invoices.NewInvoice(new InvoiceHeaderViewModel { PosCustomerId = 1, InvoiceDetails = { await LineOf(1) } }, null!, "Billing page");
        var held = await invoices.HoldInvoice(invoice, null!);

        var recalled = await invoices.CallHolded(held.Barcode!);

        // The recalled invoice is open again, keeps the customer, and links back to the held
        // invoice's guid.
        Assert.Equal(((byte)1, (int?)1, "Layla", held.InvoiceGuid), (recalled.StatusId, recalled.PosCustomerId, recalled.PosCustomer?.Name, recalled.CalledInvoiceGuid));
    }
}
