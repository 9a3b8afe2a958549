/*
 * Drives the bill replacement page through bUnit against an in-process server, checking the credit
 * notes and stock changes it records there. SellThreeRiceAsync records a paid sale through the
 * client services, and FindBillAsync then opens the page and looks that bill up. From there each
 * test moves lines from table 1 to table 2, sets a quantity on the numeric pad and presses
 * replace, or starts from the billing page and returns to it. The server's Store is read directly,
 * so the tests assert on saved invoices, stock and points rather than on markup.
 */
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
    /// <summary>
    /// Resolved on each access from the server's services, so every read sees the server's current
    /// in-memory data.
    /// </summary>
    server::PosServer.Store Store => PosServer.Services.GetRequiredService<server::PosServer.Store>();

    /// <summary>Signed in with a session; three units of rice (2.500 + 10% tax, 0.075 points), less the discount, sold to the customer and paid in cash. Returns the bill's code.</summary>
    async Task<string> SellThreeRiceAsync(decimal discount = 0m, int? customerId = null)
    {
        await LogInOnlineAsync();
        await Get<PosUserShiftService>().StartUserSession();
        var invoices = Get<PosShiftInvoiceService>();
        // Line amounts follow the discount: with a discount of 0.75, Amount is 7.5 - 0.75 = 6.75
        // and Tax is 6.75 / 10 = 0.675.
        var invoice = await invoices.CreateInvoice(new InvoiceHeaderViewModel
        {
            PosCustomerId = customerId,
            InvoiceDetails = { new() { ProductBarcodeId = 1, ProductCode = "6001000000011", Price = 2.5m, Quantity = "3", DiscountAmount = discount, Amount = 7.5m - discount, Tax = (7.5m - discount) / 10, TaxPercentage = 10, RoyaltyPts = 0.075m } },
        }, null, "Billing page");
        // The 10 in cash covers the 7.50 total with no discount, so the sale is paid before it is
        // looked up.
        await invoices.AddPayment(new InvoicePaymentView { InvoiceHeaderId = invoice.Id, PaymentTypeId = 1, PaymentTypeName = "Cash", Amount = 10m });
        // The code is read back from the invoice fetched by its guid, and that code is what the
        // page's bill code box takes.
        return (await invoices.GetInvoiceByGuid(invoice.InvoiceGuid!))!.Barcode!;
    }

    /// <summary>
    /// Waits up to five seconds for the bill code box, because the page renders it only after it
    /// has loaded.
    /// </summary>
    async Task<IRenderedComponent<ReplacementPage>> FindBillAsync(string code)
    {
        var page = Render<ReplacementPage>();
        page.WaitForElement("input[placeholder='BILL CODE']", TimeSpan.FromSeconds(5)).Input(code);
        // Enter is sent to the page container, not to the input, so the lookup is started by the
        // container's key handler.
        await page.Find("section.page-container").KeyDownAsync(new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Key = "Enter", Code = "Enter" });
        return page;
    }

    /// <summary>Finds and clicks in one turn of the renderer, so a render in between cannot take the handler away.</summary>
    static Task ClickAsync(IRenderedComponent<ReplacementPage> page, string selector) => page.InvokeAsync(() => page.Find(selector).ClickAsync(new()));

    /// <summary>
    /// Reads the fourth cell of each row as the line's quantity. Attribute selectors are used
    /// because a CSS id selector cannot begin with a digit, and these tables have the ids "1" and
    /// "2".
    /// </summary>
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
        // The billing page starts the credit note, but the test renders the replacement page
        // itself and does not follow a navigation.
        await PosPageMinPayTests.Click(billing, "CR NOTE");
        await PosPageMinPayTests.Click(billing, "Create Credit Note");

        var page = await FindBillAsync(code);
        page.WaitForAssertion(() => Assert.Equal(["3"], Quantities(page, "1")), TimeSpan.FromSeconds(5));
        // Selects the bill's only line, so the single arrow moves just that line into the return
        // table.
        await ClickAsync(page, "[id='1'] tbody tr");
        await ClickAsync(page, "div.tool:has(.fa-angle-right)");
        await ClickAsync(page, "[id='2'] tbody tr");
        // The pad key is found and clicked in one renderer call for the same reason as ClickAsync.
        await page.InvokeAsync(() => page.FindAll("div.num").Single(d => d.TextContent == "2").ClickAsync(new()));
        Assert.Equal(["2"], Quantities(page, "2"));
        page.Find("input[placeholder='Reason for replacement']").Input("Too many");
        await ClickAsync(page, "div.final-button.replace");

        // The note is saved asynchronously, so the test waits until an invoice with status 6
        // appears before reading it.
        page.WaitForAssertion(() => Assert.Contains(Store.Invoices, v => v.StatusId == 6), TimeSpan.FromSeconds(5));
        var original = Store.Invoices.Single(v => v.Barcode == code);
        var note = Store.Invoices.Single(v => v.StatusId == 6);
        Assert.Equal((original.InvoiceGuid, 5.5m, 0.5m, "Too many"), (note.CalledInvoiceGuid, note.GrandTotal, note.TaxAmount, note.Comment)); // 2 x 2.500 + 10%
        Assert.Equal("2", Assert.Single(note.InvoiceDetails).Quantity);
        // Two units come back to stock, not three, because only the returned quantity is counted.
        Assert.Equal(stock + 2, rice.Quantity);
        await page.FindAll(".e-dialog button").Single(b => b.TextContent.Trim() == "Yes").ClickAsync(new());
        // Answering Yes goes back to the billing page with the CRNote referrer, which the
        // re-rendered billing page then uses to prefill the note's code.
        Assert.EndsWith("/PosPageMin?Referrer=CRNote", Get<NavigationManager>().Uri);

        billing = Render<PosPageMin>();
        billing.WaitForAssertion(() => Assert.Equal(note.Barcode, billing.Find("#credit-note-barcode").GetAttribute("value")), TimeSpan.FromSeconds(5));
        await PosPageMinPayTests.Click(billing, "Retrieve");
        // The 5.50 note is more than the 3.000 sale, so the balance shows change to give back.
        billing.WaitForAssertion(() => Assert.Contains("Change Back", billing.Find(".balance-info").TextContent), TimeSpan.FromSeconds(5));
        await PosPageMinPayTests.Click(billing, "REFUND");
        var sale = Store.Invoices.Single(v => v.InvoiceDetails.Any(d => d.ProductCode == "6001000000028"));
        billing.WaitForAssertion(() => Assert.Equal(2, sale.StatusId), TimeSpan.FromSeconds(5));
        var payment = Assert.Single(sale.InvoicePayments!);
        // The refund is recorded as one payment of 3 against the sale, with 5.5 - 3 = 2.5 as the
        // excess. ReturnInvoiceBarcode holds the note's guid.
        Assert.Equal((note.InvoiceGuid, 3m, 2.5m), (payment.ReturnInvoiceBarcode, payment.Amount, payment.ExtraAmount));
    }

    /// <summary>Sells three rice, finds the bill, moves its line to the return and types a quantity key on the numeric pad.</summary>
    async Task<IRenderedComponent<ReplacementPage>> ReturnAllAsync(string quantityKey, decimal discount = 0m)
    {
        var page = await FindBillAsync(await SellThreeRiceAsync(discount));
        page.WaitForAssertion(() => Assert.Equal(["3"], Quantities(page, "1")), TimeSpan.FromSeconds(5));
        // The double arrow moves every line of the bill at once, so no line has to be selected
        // first.
        await ClickAsync(page, "div.tool:has(.fa-angles-right)");
        await ClickAsync(page, "[id='2'] tbody tr");
        await page.InvokeAsync(() => page.FindAll("div.num").Single(d => d.TextContent == quantityKey).ClickAsync(new()));
        return page;
    }

    [Fact]
    public async Task AReturnedQuantityAboveTheOneSoldIsRefused()
    {
        var page = await ReturnAllAsync("4");
        // Neither the 4 key nor the plus button raises the return above the 3 units sold.
        await ClickAsync(page, "div.button:has(.fa-plus)");

        Assert.Equal(["3"], Quantities(page, "2"));
    }

    [Fact]
    public async Task APartialReturnTakesBackThePointsOfTheUnitsReturned()
    {
        var page = await ReturnAllAsync("2");
        page.Find("input[placeholder='Reason for replacement']").Input("Too many");
        await ClickAsync(page, "div.final-button.replace");

        // Points follow the share returned: 0.075 x 2 / 3 = 0.05.
        page.WaitForAssertion(() => Assert.Equal(0.05m, Assert.Single(Store.Invoices.Single(v => v.StatusId == 6).InvoiceDetails).RoyaltyPts), TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task ADiscountedLineLoweredAndRaisedBackReturnsItsWholeDiscount()
    {
        // Key 1 lowers the return to one unit of the three, and the two plus clicks that follow
        // bring it back to three.
        var page = await ReturnAllAsync("1", discount: 0.75m);
        await ClickAsync(page, "div.button:has(.fa-plus)");
        await ClickAsync(page, "div.button:has(.fa-plus)");
        page.Find("input[placeholder='Reason for replacement']").Input("Wrong size");
        await ClickAsync(page, "div.final-button.replace");

        page.WaitForAssertion(() => Assert.Contains(Store.Invoices, v => v.StatusId == 6), TimeSpan.FromSeconds(5));
        var line = Assert.Single(Store.Invoices.Single(v => v.StatusId == 6).InvoiceDetails);
        // After going down and back up, the whole 0.75 discount comes back and the amount is 7.5 -
        // 0.75 = 6.75.
        Assert.Equal(("3", 0.75m, 6.75m), (line.Quantity, line.DiscountAmount, line.Amount));
    }

    [Fact]
    public async Task AReturnRefusedBecauseAnotherTillReturnedTheBillKeepsTheReasonAndTakesNoPoints()
    {
        var customer = Store.Seed.Customers.Single(c => c.Id == 1);
        var code = await SellThreeRiceAsync(customerId: customer.Id);
        var page = await FindBillAsync(code);
        page.WaitForAssertion(() => Assert.Equal(["3"], Quantities(page, "1")), TimeSpan.FromSeconds(5));
        await ClickAsync(page, "div.tool:has(.fa-angles-right)");
        page.Find("input[placeholder='Reason for replacement']").Input("Too many");
        // The points are counted before the other till's return, so any points the refused return
        // took would show as a change.
        var points = customer.PosCustomersPts.Count;
        await Get<PosShiftInvoiceService>().CreateReplacement(new InvoiceHeaderViewModel // at another till
        {
            CalledInvoiceGuid = Store.Invoices.Single(v => v.Barcode == code).InvoiceGuid,
            InvoiceDetails = { new() { ProductBarcodeId = 1, ProductCode = "6001000000011", Price = 2.5m, Quantity = "1", Amount = 2.5m, Tax = 0.25m, TaxPercentage = 10 } },
        });

        // The page still holds its loaded bill, so the server has to refuse a second return of it.
        await ClickAsync(page, "div.final-button.replace");

        page.WaitForAssertion(() => Assert.Contains("already been used for another replacement", page.Markup), TimeSpan.FromSeconds(5));
        Assert.Equal("Too many", page.Find("input[placeholder='Reason for replacement']").GetAttribute("value"));
        // The reason stays typed in, and the customer has the same number of point entries as
        // before.
        Assert.Equal(points, customer.PosCustomersPts.Count);
    }

    [Fact]
    public async Task AScrollArrowReleasedElsewhereStopsScrollingWithTheNextPressOnIt()
    {
        // Matches every ScrollTop call whatever its arguments, so each scroll step is counted.
        var scrolls = JSInterop.SetupVoid("ScrollTop", _ => true);
        await LogInOnlineAsync();
        await Get<PosUserShiftService>().StartUserSession();
        var page = Render<ReplacementPage>();
        page.WaitForElement("input[placeholder='BILL CODE']", TimeSpan.FromSeconds(5));

        // on the renderer's thread, so a render of the still-loading page cannot come between Find and the event
        await page.InvokeAsync(() => page.Find("i.fa-angle-up").MouseDownAsync(new())); // released outside the arrow
        // A fresh press and release on the arrow has to end the scrolling left running by the
        // earlier press.
        await page.InvokeAsync(() => page.Find("i.fa-angle-up").MouseDownAsync(new()));
        await page.InvokeAsync(() => page.Find("i.fa-angle-up").MouseUpAsync(new()));
        await Task.Delay(500);
        var scrolled = scrolls.Invocations.Count;
        await Task.Delay(500);

        // The count is taken after half a second and again after a second half second, and the
        // test passes only if no scroll call came between the two.
        Assert.Equal(scrolled, scrolls.Invocations.Count);
    }
}
