extern alias server;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using PointOfSale.Client.Pages;
using PointOfSale.Client.Services;
using PosPageMin = PointOfSale.Client.Pages.PosPageMin;
using PointOfSale.Shared.ViewModels;

namespace PointOfSale.Client.Tests.Pages;

public class ReplacementPageTests : OnlineTerminal
{
    server::PosServer.Store Store => PosServer.Services.GetRequiredService<server::PosServer.Store>();

    /// <summary>Signed in with a session; three units of rice (2.500 + 10% tax, 0.075 points) sold and paid in cash. Returns the bill's code.</summary>
    async Task<string> SellThreeRiceAsync()
    {
        await LogInOnlineAsync();
        await Get<PosUserShiftService>().StartUserSession();
        var invoices = Get<PosShiftInvoiceService>();
        var invoice = await invoices.CreateInvoice(new InvoiceHeaderViewModel
        {
            InvoiceDetails = { new() { ProductBarcodeId = 1, ProductCode = "6001000000011", Price = 2.5m, Quantity = "3", Amount = 7.5m, Tax = 0.75m, TaxPercentage = 10, RoyaltyPts = 0.075m } },
        }, null, "Billing page");
        await invoices.AddPayment(new InvoicePaymentView { InvoiceHeaderId = invoice.Id, PaymentTypeId = 1, PaymentTypeName = "Cash", Amount = 10m });
        return (await invoices.GetInvoiceByGuid(invoice.InvoiceGuid!))!.Barcode!;
    }

    async Task<IRenderedComponent<ReplacementPage>> FindBillAsync(string code)
    {
        var page = Render<ReplacementPage>();
        page.WaitForElement("input[placeholder='BILL CODE']", TimeSpan.FromSeconds(5)).Input(code);
        await page.Find("section.page-container").KeyDownAsync(new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Key = "Enter", Code = "Enter" });
        return page;
    }

    static Task ClickAsync(IRenderedComponent<ReplacementPage> page, string selector) => page.Find(selector).ClickAsync(new());

    static string[] Quantities(IRenderedComponent<ReplacementPage> page, string table) =>
        page.FindAll($"[id='{table}'] tbody tr td:nth-child(4)").Select(td => td.TextContent).ToArray();

    [Fact]
    public async Task FromTheBillingPageTwoOfThreeUnitsComeBackAsACreditNoteThatPaysTheOngoingSale()
    {
        Store.Profile.PosProfilePolicies.Single(p => p.PolicyId == 1).IsActive = true; // stock told
        Store.Profile.PosProfilePolicies.Add(new() { Id = 99, PolicyId = 38, IsActive = true }); // credit note made from the billing page
        var rice = Store.Seed.Products.Single(p => p.Id == 1);
        var stock = rice.Quantity;
        var code = await SellThreeRiceAsync();
        Get<NavigationManager>().NavigateTo("/PosPageMin");
        var billing = Render<PosPageMin>();
        billing.WaitForElement("#Barcode-line", TimeSpan.FromSeconds(5));
        await PosPageMinPayTests.Sell(billing, "10*6001000000028"); // 3.000
        await PosPageMinPayTests.Click(billing, "CR NOTE");
        await PosPageMinPayTests.Click(billing, "Create Credit Note");

        var page = await FindBillAsync(code);
        page.WaitForAssertion(() => Assert.Equal(["3"], Quantities(page, "1")), TimeSpan.FromSeconds(5));
        await ClickAsync(page, "[id='1'] tbody tr");
        await ClickAsync(page, "div.tool:has(.fa-angle-right)");
        await ClickAsync(page, "[id='2'] tbody tr");
        await page.FindAll("div.num").Single(d => d.TextContent == "2").ClickAsync(new());
        Assert.Equal(["2"], Quantities(page, "2"));
        page.Find("input[placeholder='Reason for replacement']").Input("Too many");
        await ClickAsync(page, "div.final-button.replace");

        page.WaitForAssertion(() => Assert.Contains(Store.Invoices, v => v.StatusId == 6), TimeSpan.FromSeconds(5));
        var original = Store.Invoices.Single(v => v.Barcode == code);
        var note = Store.Invoices.Single(v => v.StatusId == 6);
        Assert.Equal((original.InvoiceGuid, 5.5m, 0.5m, "Too many"), (note.CalledInvoiceGuid, note.GrandTotal, note.TaxAmount, note.Comment)); // 2 x 2.500 + 10%
        Assert.Equal("2", Assert.Single(note.InvoiceDetails).Quantity);
        Assert.Equal(stock + 2, rice.Quantity);
        await page.FindAll(".e-dialog button").Single(b => b.TextContent.Trim() == "Yes").ClickAsync(new());
        Assert.EndsWith("/PosPageMin?Referrer=CRNote", Get<NavigationManager>().Uri);

        billing = Render<PosPageMin>();
        billing.WaitForAssertion(() => Assert.Equal(note.Barcode, billing.Find("#credit-note-barcode").GetAttribute("value")), TimeSpan.FromSeconds(5));
        await PosPageMinPayTests.Click(billing, "Retrieve");
        billing.WaitForAssertion(() => Assert.Contains("Change Back", billing.Find(".balance-info").TextContent), TimeSpan.FromSeconds(5));
        await PosPageMinPayTests.Click(billing, "REFUND");
        var sale = Store.Invoices.Single(v => v.InvoiceDetails.Any(d => d.ProductCode == "6001000000028"));
        billing.WaitForAssertion(() => Assert.Equal(2, sale.StatusId), TimeSpan.FromSeconds(5));
        var payment = Assert.Single(sale.InvoicePayments!);
        Assert.Equal((note.InvoiceGuid, 3m, 2.5m), (payment.ReturnInvoiceBarcode, payment.Amount, payment.ExtraAmount));
    }

    /// <summary>Sells three rice, finds the bill, moves its line to the return and types a quantity key on the numeric pad.</summary>
    async Task<IRenderedComponent<ReplacementPage>> ReturnAllAsync(string quantityKey)
    {
        var page = await FindBillAsync(await SellThreeRiceAsync());
        page.WaitForAssertion(() => Assert.Equal(["3"], Quantities(page, "1")), TimeSpan.FromSeconds(5));
        await ClickAsync(page, "div.tool:has(.fa-angles-right)");
        await ClickAsync(page, "[id='2'] tbody tr");
        await page.FindAll("div.num").Single(d => d.TextContent == quantityKey).ClickAsync(new());
        return page;
    }

    [Fact]
    public async Task AReturnedQuantityAboveTheOneSoldIsRefused()
    {
        var page = await ReturnAllAsync("4");
        await ClickAsync(page, "div.button:has(.fa-plus)");

        Assert.Equal(["3"], Quantities(page, "2"));
    }

    [Fact]
    public async Task APartialReturnTakesBackThePointsOfTheUnitsReturned()
    {
        var page = await ReturnAllAsync("2");
        page.Find("input[placeholder='Reason for replacement']").Input("Too many");
        await ClickAsync(page, "div.final-button.replace");

        page.WaitForAssertion(() => Assert.Equal(0.05m, Assert.Single(Store.Invoices.Single(v => v.StatusId == 6).InvoiceDetails).RoyaltyPts), TimeSpan.FromSeconds(5));
    }
}
