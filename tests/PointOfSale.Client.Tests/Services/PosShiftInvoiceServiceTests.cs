using PointOfSale.Client.Services;
using PointOfSale.Shared.ViewModels;

namespace PointOfSale.Client.Tests.Services;

public class PosShiftInvoiceServiceTests : OnlineTerminal
{
    static InvoiceDetailViewModel Line(int productId, string code, decimal price, decimal taxPercent, int quantity, int invoiceId = 0) => new()
    {
        InvoiceHeaderId = invoiceId, ProductBarcodeId = productId, ProductCode = code, Price = price, Quantity = quantity.ToString(),
        Amount = price * quantity, Tax = price * quantity * taxPercent / 100, TaxPercentage = taxPercent,
    };

    [Fact]
    public async Task AnOnlineSaleWithAVoidedLinePaidInCashGivesTheTotalsTheChangeAndPaid()
    {
        await LogInOnlineAsync();
        var invoices = Get<PosShiftInvoiceService>();

        var invoice = await invoices.CreateInvoice(new InvoiceHeaderViewModel { InvoiceDetails = { Line(1, "6001000000011", 2.5m, 10, 2) } }, null, "Billing page");
        await invoices.CreateDetail(Line(2, "6001000000028", 0.3m, 0, 3, invoice.Id), null, "Billing page");
        var bread = await invoices.CreateDetail(Line(3, "6001000000035", 0.5m, 10, 1, invoice.Id), null, "Billing page");
        await invoices.VoidDetail(bread, null!);
        var payment = await invoices.AddPayment(new InvoicePaymentView { InvoiceHeaderId = invoice.Id, PaymentTypeId = 1, PaymentTypeName = "Cash", Amount = 10m });

        var paid = (await invoices.GetInvoiceByGuid(invoice.InvoiceGuid!))!;
        Assert.Equal((6.40m, 3.60m), (payment.Amount, payment.ExtraAmount)); // (5 + 0.50) + 0.90
        Assert.Equal((2, 6.40m, 0.50m, false), (paid.StatusId, paid.GrandTotal, paid.TaxAmount, paid.isMadeOffline)); // made by the server
        Assert.Equal(invoice.Barcode![..^1] + "2", paid.Barcode);
    }
}
