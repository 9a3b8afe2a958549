/*
 * Runs the billing page, PosPageMin, end to end against the in-process server. It covers payments,
 * change, foreign currency, loyalty points, held, cancelled and pro-forma invoices, credit notes,
 * and the receipts and drawer commands written to a temporary print folder. OpenPage sets the
 * folder, optionally starts printing, logs in, starts a session and waits until the page has
 * loaded. Helpers then type on the barcode line, click elements by their text and read the last
 * receipt PDF as words. Because saves and prints finish after a click returns, assertions on the
 * server's Store and on the folder use WaitForAssertion.
 */
extern alias server;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Neodynamic.Blazor;
using PointOfSale.Client.Pages;
using PointOfSale.Client.Services;
using PointOfSale.Client.Services.HttpClients;
using UglyToad.PdfPig;
using PointOfSale.Shared.ViewModels;
using PosPageMin = PointOfSale.Client.Pages.PosPageMin;

namespace PointOfSale.Client.Tests.Pages;

/// <summary>Issue 9's jobs on the billing page, online against the stand-in, printing into a temporary folder.</summary>
public class PosPageMinPayTests : OnlineTerminal, IClassFixture<WebApplicationFactory<Program>>
{
    /// <summary>
    /// One limit for every wait in this class.
    /// </summary>
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Unique to each test instance, so print jobs from different tests never mix; Dispose deletes
    /// the folder only if it exists.
    /// </summary>
    readonly string jobs = Path.Combine(Path.GetTempPath(), $"pos-jobs-{Guid.NewGuid():N}");

    /// <summary>The program itself serves the receipt templates and the font from its wwwroot.</summary>
    public PosPageMinPayTests(WebApplicationFactory<Program> client)
    {
        CommonPOSFunctions.ShowOptions = false; // shared by every page: a test that stopped with the options open must not hand them on
        // Added after the client's registrations, so this later registration is the one that
        // resolves, over the fixture's in-memory host.
        Services.AddScoped(_ => new LocalApiService(client.CreateClient()));
    }

    server::PosServer.Store Store => PosServer.Services.GetRequiredService<server::PosServer.Store>();

    /// <summary>Logs the supervisor in, starts the print manager (the dashboard's Connect Printer) and opens the page.</summary>
    async Task<IRenderedComponent<PosPageMin>> OpenPage(bool printer = true)
    {
        // Set before anything prints, so jobs land in this test's folder.
        Configuration["PrintManager:OutputFolder"] = jobs;
        // With printer false nothing is started, which the printer-offline test relies on.
        if (printer) Get<JSPrintManager>().Start("", 27443, "127.0.0.1");
        await LogInOnlineAsync();
        // A session is started the way the Billing card does before it navigates.
        await Get<PosUserShiftService>().StartUserSession();
        // Navigating before the render means the page sees its own route as the current URI.
        Get<NavigationManager>().NavigateTo("/PosPageMin");
        return Loaded(Render<PosPageMin>());
    }

    /// <summary>
    /// Waits for the categories, which the page loads after the user's permissions: a guarded
    /// button clicked before them asks for a supervisor instead, and leaves the options open.
    /// </summary>
    internal static IRenderedComponent<PosPageMin> Loaded(IRenderedComponent<PosPageMin> page)
    {
        // Bakery is a category from the server's catalogue; its option in the datalist shows that
        // categories have arrived.
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("datalist option"), o => o.GetAttribute("value") == "Bakery"), Wait);
        return page;
    }

    internal static async Task Type(IRenderedComponent<PosPageMin> page, string text)
    {
        await page.InvokeAsync(() => page.Find("#Barcode-line").Input(text));
        // Both steps run on the renderer's dispatcher; Enter on the barcode line is what submits
        // the typed text.
        await page.InvokeAsync(() => page.Find("#Barcode-line").KeyDownAsync(new KeyboardEventArgs { Key = "Enter", Code = "Enter" }));
    }

    /// <summary>Scans the lines, then types the tendered amount, presses PAY and picks the payment type.</summary>
    internal static async Task Sell(IRenderedComponent<PosPageMin> page, string scan)
    {
        await Type(page, scan);
        // Waits for at least one line row, so the scan is processed before the next step.
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("#lines tbody tr")), Wait);
    }

    static async Task Pay(IRenderedComponent<PosPageMin> page, string amount, string type = "Cash")
    {
        // The tendered amount goes into the same barcode line before PAY is pressed.
        await page.InvokeAsync(() => page.Find("#Barcode-line").Input(amount));
        await page.InvokeAsync(() => page.Find(".final-button.pay").ClickAsync(new MouseEventArgs()));
        // Payment types appear only after PAY, and the named one is then clicked.
        page.WaitForElement(".payment-type", Wait);
        await page.FindAll(".payment-type").Single(e => e.TextContent.Trim() == type).ClickAsync(new MouseEventArgs());
    }

    /// <summary>Clicks the page's button, option or dialog button whose text is the one given.</summary>
    internal static Task Click(IRenderedComponent<PosPageMin> page, string text) =>
        page.InvokeAsync(() => page.FindAll(".pos-button, .option-type, .button, .final-button, button, .payment-type")
            .Last(e => e.TextContent.Trim() == text).ClickAsync(new MouseEventArgs()));

    /// <summary>Opens the options dialog and waits for it to show.</summary>
    static async Task OpenOptions(IRenderedComponent<PosPageMin> page)
    {
        await Click(page, "OPTIONS");
        page.WaitForElement(".e-dialog .option-type", Wait);
    }

    /// <summary>Closes the options dialog, whose visibility the pages share, so it does not reach the next test.</summary>
    static Task CloseOptions(IRenderedComponent<PosPageMin> page) =>
        page.InvokeAsync(() => page.Find(".e-dialog:has(.option-type) [title=Close]").ClickAsync(new MouseEventArgs()));

    string Receipt()
    {
        // Takes the PDF whose name sorts last. Joining the words of all pages with single spaces
        // lets assertions match phrases regardless of the PDF's line breaks.
        var file = Directory.GetFiles(jobs, "*.pdf").OrderBy(f => f).Last();
        using var pdf = PdfDocument.Open(file);
        return string.Join(" ", pdf.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
    }

    [Fact]
    public async Task TenPaidOnSevenFiftyGivesTwoFiftyChangeStatusPaidAndAReceiptWithTheLinesAndTheChange()
    {
        var page = await OpenPage();
        await Sell(page, "25*6001000000028"); // 25 x Water 0.300, no tax: 7.500

        // 10 tendered on 7.500 leaves 2.500 in change.
        await Pay(page, "10");

        // The server's only invoice reaching status 2 marks that the payment was saved.
        page.WaitForAssertion(() => Assert.Equal(2, Assert.Single(Store.Invoices).StatusId), Wait);
        var payment = Assert.Single(Store.Invoices[0].InvoicePayments!);
        // The payment holds the bill as Amount and the change as ExtraAmount: 7.5 and 2.5.
        Assert.Equal((7.5m, 2.5m), (payment.Amount, payment.ExtraAmount));
        page.WaitForAssertion(() => Assert.Contains("2.500", page.Find(".balance-info").TextContent), Wait);
        var receipt = Receipt();
        Assert.Contains("Water 1 l", receipt);
        Assert.Contains("Quantity: 25", receipt);
        Assert.Contains("Cash Amount: 7.5 ExtraAmount: 2.5", receipt);
        // The receipt prints the change as a negative balance, -2.5.
        Assert.Contains("Balance: -2.5", receipt);
        Assert.Single(Directory.GetFiles(jobs, "*_commands.bin")); // the drawer opened
        Assert.DoesNotContain("REPRINT", receipt);
        await OpenOptions(page);
        await Click(page, "Print Invoice");
        // Reprinting from the options adds REPRINT to the receipt that is read next.
        page.WaitForAssertion(() => Assert.Contains("REPRINT", Receipt()), Wait);
        await CloseOptions(page);

        Get<PrintingService>().PrinterSettings = null!; // as in another tab of this device
        SetOnline(false);
        // With the server stopped, the next sale can use only the client's local data; three PDFs
        // means the first receipt, the reprint and this sale's receipt.
        await PosServer.StopAsync();
        await Sell(page, "6001000000028");
        // 1 tendered covers the 0.300 water.
        await Pay(page, "1");
        page.WaitForAssertion(() => Assert.Equal(3, Directory.GetFiles(jobs, "*.pdf").Length), Wait); // printed from the local copy
    }

    [Fact]
    public async Task OpenDrawerInAFreshTabSendsTheDrawerKick()
    {
        var page = await OpenPage();

        await OpenOptions(page);
        await Click(page, "Open Drawer");

        // One drawer command file proves the kick was sent, and no printer dialog was raised.
        page.WaitForAssertion(() => Assert.Single(Directory.GetFiles(jobs, "*_commands.bin")), Wait);
        Assert.False(page.Instance.ShowPrinterDialogBox);
        await CloseOptions(page);
    }

    [Fact]
    public async Task DollarsPayAtTheirRateAndTheScannedCustomerEarnsThePoints()
    {
        var page = await OpenPage();
        await Sell(page, "3*6001000000011"); // 3 x Rice 2.500 + 10 % tax: 8.250, 1 % points
        // The customer's card code is scanned on the same barcode line after the goods.
        await Type(page, "100001PB01");

        await Pay(page, "25", "Foreign Currency");
        // The currency is picked after the Foreign Currency payment type.
        await Click(page, "USD");

        page.WaitForAssertion(() => Assert.Equal(2, Assert.Single(Store.Invoices).StatusId), Wait);
        var payment = Assert.Single(Store.Invoices[0].InvoicePayments!);
        // The payment is stored in currency 2 at rate 0.377; multiplied back and rounded to three
        // places, it equals the 8.250 bill.
        Assert.Equal(((byte?)2, 0.377m, 8.25m), (payment.CurrencyId, payment.Rate, Math.Round(payment.Amount * 0.377m, 3)));
        var points = Store.Seed.Customers[0].PosCustomersPts.Last();
        // Points are based on the net 7.5 (3 x 2.5, before the 10 % tax) and linked to the sale by
        // its GUID.
        Assert.Equal((Store.Invoices[0].InvoiceGuid, 7.5m), (points.InvoiceHeaderGuid, points.NetAmount));
        Assert.True(points.PtsReceived > 0);
    }

    [Fact]
    public async Task AnInvoiceDiscountAfterALineWasSelectedLeavesEachLinesPoints()
    {
        var page = await OpenPage();
        await Sell(page, "3*6001000000011"); // 3 x Rice 2.500, 1 % points: 0.075
        await Sell(page, "6001000000028"); // Water, no points
        // Selecting the first line and then leaving it reproduces the order named in the test
        // before the invoice discount is applied.
        await page.InvokeAsync(() => page.Find("#lines tbody tr").ClickAsync(new MouseEventArgs()));
        await Type(page, ""); // Enter leaves the line
        // Uses the discount helper shared with PosPageMinTests.
        await PosPageMinTests.DiscountAsync(page, "1", "0");
        await Type(page, "100001PB01");

        await Pay(page, "10");

        page.WaitForAssertion(() => Assert.Equal(2, Assert.Single(Store.Invoices).StatusId), Wait);
        // The points still equal 1 % of the rice line's 7.5: 0.075.
        Assert.Equal(0.075m, Store.Seed.Customers[0].PosCustomersPts.Last().PtsReceived);
    }

    [Fact]
    public async Task WithThePrintManagerClosedPayingShowsPrinterOffline()
    {
        // The print manager is never started.
        var page = await OpenPage(printer: false);
        await Sell(page, "6001000000028");

        await Pay(page, "1");

        // The sale is still saved with status 2 although printing failed.
        page.WaitForAssertion(() => Assert.Contains("The Printer is Currently Offline!", page.Markup), Wait);
        Assert.Equal(2, Store.Invoices[0].StatusId);
    }

    [Fact]
    public async Task AHeldInvoiceComesBackOpenWithItsLines()
    {
        var page = await OpenPage();
        await Sell(page, "4*6001000000028");

        await Click(page, "HOLD");
        // HOLD saves the invoice with status 3, and its barcode is then used to retrieve it.
        page.WaitForAssertion(() => Assert.Equal(3, Assert.Single(Store.Invoices).StatusId), Wait);
        var held = Store.Invoices[0].Barcode!;
        Assert.Contains("HELD INVOICE", Receipt());
        await OpenOptions(page);
        await Click(page, "Retrieve Hold Invoice");
        page.Find(".e-dialog input.e-textbox").Input(held);
        await Click(page, "Retrieve");

        // Retrieving adds a second invoice on the server rather than reopening the held one.
        page.WaitForAssertion(() => Assert.Equal(2, Store.Invoices.Count), Wait);
        var open = Store.Invoices[1];
        // The new invoice is open (status 1), points back to the held one through
        // CalledInvoiceGuid, and carries its single line with quantity 4.
        Assert.Equal((1, Store.Invoices[0].InvoiceGuid, "4"), (open.StatusId, open.CalledInvoiceGuid, Assert.Single(open.InvoiceDetails).Quantity));
        page.WaitForAssertion(() => Assert.Contains("Water 1 l", page.Find("#lines tbody").TextContent), Wait);
    }

    /// <summary>A pro-forma of ten waters (3.000) for the loyalty customer Layla, issued with a delivery to phone 55509876.</summary>
    async Task<InvoiceHeaderViewModel> IssueProformaAsync()
    {
        var invoices = Get<PosShiftInvoiceService>();
        // Status 7 with customer 1: ten waters at 0.3 come to 3.
        var proforma = await invoices.CreateInvoice(new InvoiceHeaderViewModel { StatusId = 7, PosCustomerId = 1, InvoiceDetails = { new() { ProductBarcodeId = 2, ProductCode = "6001000000028", ProductDescription = "Water 1 l", Price = 0.3m, Quantity = "10", Amount = 3m } } });
        // The delivery's phone is the value the recall dialog searches by.
        await invoices.AddDelivery(new InvoiceDeliveryDetailView { InvoiceHeaderId = proforma.Id, Name = "Layla", Phone = "55509876", DeliveryDateTime = DateTime.Now.AddHours(2) });
        return proforma;
    }

    [Fact]
    public async Task ARecalledProformaIsPaidOnceAndCannotBeRecalledTwice()
    {
        await OpenPage();
        var proforma = await IssueProformaAsync();
        // The page is rendered again after the pro-forma exists.
        var page = Loaded(Render<PosPageMin>());

        await OpenOptions(page);
        await Click(page, "Proforma Invoice");
        // The pro-forma is recalled by its delivery phone number.
        page.Find(".e-dialog input.e-textbox").Input("55509876");
        await Click(page, "Retrieve");
        page.WaitForAssertion(() => Assert.Contains("Water 1 l", page.Find("#lines tbody").TextContent), Wait);
        await Pay(page, "3");

        // Invoices[1] is the sale made from the recalled pro-forma, and it reaches status 2.
        page.WaitForAssertion(() => Assert.Equal(2, Store.Invoices[1].StatusId), Wait);
        Assert.Equal((proforma.InvoiceGuid, 3m), (Store.Invoices[1].CalledInvoiceGuid, Store.Invoices[1].InvoicePayments!.Sum(p => p.Amount)));
        page.WaitForAssertion(() => Assert.Equal(Store.Invoices[1].InvoiceGuid, Store.Seed.Customers[0].PosCustomersPts.Last().InvoiceHeaderGuid), Wait); // Layla earns the sale's points
        // A second recall by the same phone must fail with an already-called message.
        var again = await Assert.ThrowsAnyAsync<Exception>(() => Get<PosShiftInvoiceService>().CallPerformaInvoice("55509876"));
        Assert.Contains("already been called", again.Message);
    }

    [Fact]
    public async Task AnIssuedProformaBrowsedToOnTheBillingPagePrintsAsAProforma()
    {
        await OpenPage();
        var invoices = Get<PosShiftInvoiceService>();
        await invoices.AddInvoiceToList((await invoices.GetInvoiceByGuid((await IssueProformaAsync()).InvoiceGuid!))!); // kept as the pro-forma page keeps an issued one
        var page = Loaded(Render<PosPageMin>()); // browsing from its place

        // The chevron-up button browses to the kept pro-forma before it is printed.
        await page.InvokeAsync(() => page.Find(".button.extra-large:has(i.fa-chevron-up)").ClickAsync(new MouseEventArgs()));
        await OpenOptions(page);
        await Click(page, "Print Invoice");

        // Its receipt carries the pro-forma heading.
        page.WaitForAssertion(() => Assert.Contains("PRO FORMA INVOICE", Receipt()), Wait);
        Assert.Contains("Water 1 l", Receipt());
        await CloseOptions(page);
    }

    [Fact]
    public async Task ACancelledInvoiceIsStatusFourAndTheScreenClears()
    {
        var page = await OpenPage();
        await Sell(page, "6001000000035");
        // The server's own policy object, so switching it takes effect on the next request.
        var policy = Store.Profile.PosProfilePolicies.Single(p => p.PolicyId == 3);
        policy.IsActive = false; // switched off at the back office meanwhile: the server refuses
        await Click(page, "CANCEL");
        page.WaitForAssertion(() => Assert.Contains("Can't Perform Cancel Action", page.Instance.ErrorMessage), Wait);
        // Dismisses the error dialog.
        await Click(page, "Ok");
        await Sell(page, "6001000000028");
        page.WaitForAssertion(() => Assert.Equal(2, Assert.Single(Store.Invoices).InvoiceDetails.Count), Wait); // still open
        policy.IsActive = true;

        // With the policy back on, the cancel succeeds.
        await Click(page, "CANCEL");

        page.WaitForAssertion(() => Assert.Equal(4, Assert.Single(Store.Invoices).StatusId), Wait);
        // The cancelled invoice's barcode ends in 4.
        Assert.EndsWith("4", Store.Invoices[0].Barcode);
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("#lines tbody tr")), Wait);
    }

    [Fact]
    public async Task ASupervisorPasswordWithReservedCharactersCancelsAnInvoiceAndRecallsAProforma()
    {
        await LogInOnlineAsync();
        var invoices = Get<PosShiftInvoiceService>();
        // The sale is created through the client service, so no page render is needed.
        var sale = await invoices.CreateInvoice(new InvoiceHeaderViewModel { InvoiceDetails = { new() { ProductBarcodeId = 2, ProductCode = "6001000000028", ProductDescription = "Water 1 l", Price = 0.3m, Quantity = "1", Amount = 0.3m } } });
        // A pro-forma placed directly in the server's data with status 8 and barcode P-1 to
        // recall.
        Store.Invoices.Add(new server::PointOfSale.Shared.ViewModels.InvoiceHeaderViewModel { StatusId = 8, InvoiceGuid = "issued", Barcode = "P-1" });
        // The password contains &, a space and #, which all have special meaning in URLs.
        Store.FindUser(1).Password = "1&1 #1";
        var supervisor = new userAuth { Username = "1", Password = "1&1 #1" };

        await invoices.CancelInvoice(sale, supervisor);
        // Both supervisor-authorized calls must succeed with that password.
        var recalled = await invoices.CallPerformaInvoice("P-1", supervisor, "Get Performa Invoice");

        Assert.Equal(4, Store.Invoices.Single(i => i.Id == sale.Id).StatusId);
        Assert.Equal("issued", recalled!.CalledInvoiceGuid);
    }

    [Fact]
    public async Task ACreditNoteWorthMoreThanTheSalePaysItAndTheExcessIsRefunded()
    {
        await OpenPage();
        // The credit note is two rice at 2.5 plus 0.5 tax, worth 5.5 against a sale of 3.000.
        var note = await Get<PosShiftInvoiceService>().CreateReplacement(new InvoiceHeaderViewModel { InvoiceDetails = { new() { ProductBarcodeId = 1, ProductCode = "6001000000011", ProductDescription = "Rice 1 kg", Price = 2.5m, Quantity = "2", Amount = 5m, Tax = 0.5m, TaxPercentage = 10 } } });
        var page = Loaded(Render<PosPageMin>());
        await Sell(page, "10*6001000000028"); // 3.000

        await Click(page, "CR NOTE");
        page.Find("#credit-note-barcode").Input(note.Barcode);
        await Click(page, "Retrieve");
        // Change Back shows once the note's value exceeds the sale.
        page.WaitForAssertion(() => Assert.Contains("Change Back", page.Find(".balance-info").TextContent), Wait);
        await Click(page, "REFUND");

        page.WaitForAssertion(() => Assert.Equal(2, Store.Invoices[1].StatusId), Wait);
        var payment = Assert.Single(Store.Invoices[1].InvoicePayments!);
        // The payment links the note's GUID through ReturnInvoiceBarcode, pays the 3 and records
        // the 2.5 excess (5.5 - 3) as ExtraAmount.
        Assert.Equal((note.InvoiceGuid, 3m, 2.5m), (payment.ReturnInvoiceBarcode, payment.Amount, payment.ExtraAmount));
        page.WaitForAssertion(() => Assert.Contains("Amount: 3 ExtraAmount: 2.5", Receipt()), Wait); // printed and kept as stored
    }

    [Fact]
    public async Task ACreditNoteWithoutAPaymentListPrintsItsReceipt()
    {
        var page = await OpenPage();
        var note = await Get<PosShiftInvoiceService>().CreateReplacement(new InvoiceHeaderViewModel { InvoiceDetails = { new() { ProductBarcodeId = 1, ProductCode = "6001000000011", ProductDescription = "Rice 1 kg", Price = 2.5m, Quantity = "1", Amount = 2.5m, Tax = 0.25m, TaxPercentage = 10 } } });
        // A null payment list is the case under test, and printing must still return true.
        note.InvoicePayments = null;

        // Component methods are called on the renderer's dispatcher.
        Assert.True(await page.InvokeAsync(() => page.Instance.PrintReplacementReceipt(note)));
        Assert.Contains("CREDIT NOTE", Receipt());
    }

    [Fact]
    public async Task WithVoidedLinesPrintedTheReceiptsTotalDiscountLeavesThemOut()
    {
        Store.Profile.PosProfilePolicies.Add(new() { Id = 98, PolicyId = 13, IsActive = true }); // voided lines printed
        var page = await OpenPage();
        await using (var db = await Db()) // an invoice design that prints the total discount
        {
            // Saves a receipt design to the local copy that prints TotalDiscount under a Discount
            // label.
            db.PosInvoiceTemplates.Add(new() { ReportName = "POSInvoice.en.txt", PdfData = "TAX INVOICE\nroot2|Discount|TotalDiscount"u8.ToArray() });
            await db.SaveChangesAsync();
        }
        // Two lines with discounts of 0.25 and 0.03; the second is voided, so the printed total
        // discount must be 0.25 and not 0.28.
        var invoice = new InvoiceHeaderViewModel
        {
            InvoiceDetails =
            {
                new() { ProductDescription = "Rice 1 kg", Price = 2.5m, Quantity = "1", DiscountAmount = 0.25m, Amount = 2.25m, Tax = 0.225m, TaxPercentage = 10 },
                new() { ProductDescription = "Water 1 l", Price = 0.3m, Quantity = "1", DiscountAmount = 0.03m, Amount = 0.27m, IsVoided = true },
            },
        };

        Assert.True(await page.InvokeAsync(() => page.Instance.Print(invoice)));
        Assert.Contains("-- Discount -- 0.25", Receipt());
    }

    protected override void Dispose(bool disposing)
    {
        // The base class disposes first; the folder exists only if something was printed.
        base.Dispose(disposing);
        if (Directory.Exists(jobs)) Directory.Delete(jobs, true);
    }
}
