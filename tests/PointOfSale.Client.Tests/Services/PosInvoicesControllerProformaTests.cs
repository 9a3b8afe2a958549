/*
 * Checks the offline proforma recall. A proforma is created, marked as issued in the database, and
 * then recalled by its barcode or by its customer's contact number. Recalling it makes a new open
 * invoice linked to the proforma's guid.
 */
using Microsoft.EntityFrameworkCore;
using PointOfSale.Client.Services;
using PointOfSale.Shared.ViewModels;

namespace PointOfSale.Client.Tests.Services;

public class PosInvoicesControllerProformaTests : OfflineTerminal
{
    [Fact]
    public async Task OfflineAnIssuedProformaIsRecalledOnceIntoANewOpenInvoiceLinkedToIt()
    {
        await LogInAsync();
        var invoices = Get<PosInvoicesController>();
        var proforma = (await invoices.CreatePerformaInvoice(new InvoiceHeaderViewModel
        {
            InvoiceDetails = { new() { ProductBarcodeId = 1, ProductCode = "6221000000017", ProductDescription = "Tea", Price = 10m, Quantity = "1", Amount = 10m, Tax = 1.4m, TaxPercentage = 14m } },
        }))!;
        await using (var db = await Db())
            await db.Invoices.Where(i => i.Id == proforma.Id).ExecuteUpdateAsync(i => i.SetProperty(v => v.StatusId, (byte)8)); // issued

        var recalled = (await invoices.CallPerformaInvoice(proforma.Barcode!))!;

        Assert.NotEqual(proforma.Id, recalled.Id);
        // The new invoice is open with status 1 and is worth the proforma's 10 + 1.4 = 11.4.
        Assert.Equal((1, proforma.InvoiceGuid, 11.4m), (recalled.StatusId, recalled.CalledInvoiceGuid, recalled.GrandTotal));
        // The proforma can be recalled only once, so a second call throws.
        await Assert.ThrowsAnyAsync<Exception>(() => invoices.CallPerformaInvoice(proforma.Barcode!));
    }

    [Fact]
    public async Task OfflineAProformaWithACustomerIsRecalledWithIt()
    {
        await LogInAsync();
        await using (var db = await Db())
        {
            db.PosCustomers.Add(new PosCustomerView { Id = 1, Name = "Layla", Contact = "55501234" });
            await db.SaveChangesAsync();
        }
        var invoices = Get<PosInvoicesController>();
        var proforma = (await invoices.CreatePerformaInvoice(new InvoiceHeaderViewModel
        {
            PosCustomerId = 1,
            InvoiceDetails = { new() { ProductBarcodeId = 1, ProductCode = "6221000000017", ProductDescription = "Tea", Price = 10m, Quantity = "1", Amount = 10m, Tax = 1.4m, TaxPercentage = 14m } },
        }))!;
        await using (var db = await Db())
            await db.Invoices.Where(i => i.Id == proforma.Id).ExecuteUpdateAsync(i => i.SetProperty(v => v.StatusId, (byte)8)); // issued

        // The recall looks the proforma up by the customer's contact number, not by its barcode.
        var recalled = (await invoices.CallPerformaInvoice("55501234"))!;

        Assert.Equal(((byte)1, (int?)1, "Layla", proforma.InvoiceGuid), (recalled.StatusId, recalled.PosCustomerId, recalled.PosCustomer?.Name, recalled.CalledInvoiceGuid));
    }
}
