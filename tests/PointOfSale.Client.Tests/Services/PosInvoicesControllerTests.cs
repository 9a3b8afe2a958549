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
        return await db.Invoices.AsNoTracking().SingleAsync(i => i.Id == invoiceId);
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
        Assert.Equal(11.40m, stored.GrandTotal);
        Assert.Equal(1.40m, stored.TaxAmount);
    }
}
