/*
 * Drives the minimal billing page through bUnit as a logged-in online terminal and reads results
 * from the rendered markup and from the server's in-memory store. Each test calls OpenAsync to log
 * in, optionally start a user session and render the page. It then feeds barcodes through
 * ScanAsync, which waits until the lines table holds the expected row count before any state is
 * read. The helpers find buttons and numeric pad keys by their text, so a changed label makes
 * First throw rather than fail an assertion. SellAsync and DiscountAsync build a fixed sale that
 * the offline test replays so both runs can be compared; DiscountAsync is internal, reachable from
 * other test classes in the assembly.
 */
extern alias server;
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PointOfSale.Client.Services;
using PosPageMin = PointOfSale.Client.Pages.PosPageMin;
using PointOfSale.Shared.ViewModels;
using ServerInvoice = server::PointOfSale.Shared.ViewModels.InvoiceHeaderViewModel;

namespace PointOfSale.Client.Tests.Pages;

/// <summary>The billing page's jobs, from the screen, after an online login against the stand-in.</summary>
public class PosPageMinTests : OnlineTerminal
{
    /// <summary>
    /// Upper bound for every wait below; WaitForElement and WaitForAssertion throw once it passes
    /// without success.
    /// </summary>
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Resolved from the server host's services on each read, so seeding changes made through it,
    /// as in the ampersand test, act on the same store the server reads.
    /// </summary>
    server::PosServer.Store Store => PosServer.Services.GetRequiredService<server::PosServer.Store>();
    /// <summary>
    /// Fails the test unless the store holds exactly one invoice.
    /// </summary>
    ServerInvoice Invoice => Assert.Single(Store.Invoices);

    /// <summary>
    /// The session is started after login and before rendering; with startSession false the page
    /// renders without one, which OpeningWithoutAUserSessionGoesHome relies on. Navigation comes
    /// before rendering so the NavigationManager's Uri is the page's own address when it starts.
    /// </summary>
    async Task<IRenderedComponent<PosPageMin>> OpenAsync(bool startSession = true)
    {
        await LogInOnlineAsync();
        if (startSession) await Get<PosUserShiftService>().StartUserSession();
        Get<NavigationManager>().NavigateTo("/PosPageMin");
        return RenderPage();
    }

    IRenderedComponent<PosPageMin> RenderPage()
    {
        var page = Render<PosPageMin>();
        // Blocks until the barcode input exists, up to five seconds, so callers can Find it
        // straight away.
        page.WaitForElement("#Barcode-line", Wait);
        return page;
    }

    static async Task ScanAsync(IRenderedComponent<PosPageMin> page, string code, int linesAfter)
    {
        // on the renderer's thread, so a render of the still-loading page cannot come between Find and the event
        await page.InvokeAsync(() => page.Find("#Barcode-line").Input(code));
        await page.InvokeAsync(() => page.Find("#Barcode-line").KeyDownAsync(new KeyboardEventArgs { Key = "Enter", Code = "Enter" }));
        // Row count is the only signal that the scan was handled; a scan that adds no row, such as
        // an unknown code or a loyalty card, passes this wait at once with the same count as
        // before.
        page.WaitForAssertion(() => Assert.Equal(linesAfter, page.FindAll("#lines tbody tr").Count), Wait);
    }

    /// <summary>
    /// Takes the first element under the selector whose text contains the given text; First throws
    /// InvalidOperationException when none matches.
    /// </summary>
    static IElement Button(IRenderedComponent<PosPageMin> page, string selector, string text) =>
        page.FindAll(selector).First(e => e.TextContent.Contains(text));

    static void Keys(IRenderedComponent<PosPageMin> page, params string[] keys)
    {
        // Each key must match a pad key's whole text, and the keys are clicked in the given order.
        foreach (var key in keys)
            page.FindAll(".num-pad .num").First(k => k.TextContent == key).Click();
    }

    /// <summary>Scans rice and the water code, selects the water line and types 150 on the numeric pad: the profile allows 100.</summary>
    async Task<IRenderedComponent<PosPageMin>> TypeAboveTheMaximumAsync(string water)
    {
        var page = await OpenAsync();
        await ScanAsync(page, "6001000000011", 1);
        await ScanAsync(page, water, 2);
        // The second row is the water line; clicking it selects it so the pad keys go to its
        // quantity.
        await page.FindAll("#lines tbody tr")[1].ClickAsync(new());
        Keys(page, "1", "5", "0");
        return page;
    }

    [Fact]
    public async Task OpeningResumesTheOpenInvoiceWithCategoriesAndFocusOnTheBarcodeLine()
    {
        var first = await OpenAsync();
        await ScanAsync(first, "6001000000011", 1);
        // Disposing the rendered components drops the page but keeps the services and the login,
        // so the next render has to pick up the invoice already opened.
        await DisposeComponentsAsync();

        var page = RenderPage();

        // The line shows up only after loading, so it is awaited rather than read straight after
        // rendering.
        page.WaitForAssertion(() => Assert.Contains("Rice 1 kg", page.Find("#lines tbody").TextContent), Wait);
        Assert.Contains(page.FindAll("datalist option"), o => o.GetAttribute("value") == "Bakery");
        // bUnit records each JS interop call by identifier; the page must have asked to focus the
        // element with the barcode input's id.
        Assert.Contains(JSInterop.Invocations["Focus"], i => (string?)i.Arguments[0] == "Barcode-line");
    }

    [Fact]
    public async Task OpeningWithoutAUserSessionGoesHome()
    {
        var page = await OpenAsync(startSession: false);

        // Only the path is compared, so the base address of the test host does not matter.
        page.WaitForAssertion(() => Assert.Equal("/", new Uri(Get<NavigationManager>().Uri).AbsolutePath), Wait);
    }

    [Fact]
    public async Task AfterAnOnlineLoginAScannedBarcodeOpensTheInvoiceWithItsLineAndTotal()
    {
        var page = await OpenAsync();

        // The "2*" prefix sets a quantity of two for the scanned code.
        await ScanAsync(page, "2*6001000000011", 1);

        Assert.Contains("Rice 1 kg", page.Find("#lines tbody").TextContent);
        // Quantity is kept as a string on the server's invoice detail.
        Assert.Equal("2", Assert.Single(Invoice.InvoiceDetails).Quantity);
        // GrandTotal is formatted with three decimals under the current culture, and the summary
        // must show it the same way.
        Assert.Contains(Invoice.GrandTotal.ToString("N3"), page.Find(".summary-lines").TextContent);
    }

    [Fact]
    public async Task AScaleBarcodeGivesWeightAndPriceAndAnUnknownCodeShowsTheErrorAndBeeps()
    {
        var page = await OpenAsync();

        await ScanAsync(page, "2123450015003", 1); // "12345" weighed 1.500 kg at 4.00 + 10 %
        // An unknown code adds no row, so the count stays at 1.
        await ScanAsync(page, "999999", 1);

        var line = Assert.Single(Invoice.InvoiceDetails);
        // Traced from the comment above: 1.5 × 4.00 = 6 for the amount and 10 % of 6 gives the tax
        // of 0.6; the quantity is stored as "1.5", not "1.500".
        Assert.Equal(("1.5", 6m, 0.6m), (line.Quantity, line.Amount, line.Tax));
        Assert.Contains("could not be found", page.Find(".e-dialog").TextContent);
        // Exactly one beep, the unknown code's; the scale barcode must not beep.
        Assert.Single(JSInterop.Invocations["beep"]);
    }

    [Fact]
    public async Task PlusTheNumericPadAndBackspaceChangeALineAndVoidTakesAnotherOutOfTheTotals()
    {
        var page = await OpenAsync();
        await ScanAsync(page, "6001000000011", 1);
        await ScanAsync(page, "6001000000028", 2);

        // Selects the second row, the second product, before the buttons change its quantity.
        await page.FindAll("#lines tbody tr")[1].ClickAsync(new());
        page.Find(".button.extra-large:has(i.fa-plus)").Click(); // 2
        page.FindAll(".num-pad .num").First(k => k.TextContent == "5").Click(); // replaces: 5
        page.FindAll(".num-pad .num").First(k => k.TextContent == "2").Click(); // 52
        page.Find("[tooltip='Backspace'] button").Click(); // 5, taxed at the line's 0 %
        // Enter on the barcode line commits the edited quantity; the total is checked only after
        // that.
        await page.Find("#Barcode-line").KeyDownAsync(new KeyboardEventArgs { Key = "Enter", Code = "Enter" });
        // Worked: the first line stays at 2.75 and five of the second at 0.30 each give 1.5, so
        // the total is 4.25.
        page.WaitForAssertion(() => Assert.Equal(2.75m + 1.5m, page.Instance.PosInvoice.GrandTotal), Wait); // the header the page stores at payment
        // The typed "1" is the line number the VOID button acts on, here the first line.
        page.Find("#Barcode-line").Input("1");
        await Button(page, ".pos-button", "VOID").ClickAsync(new());

        // Waiting on the server's copy makes sure the void reached it before the totals are read.
        page.WaitForAssertion(() => Assert.True(Invoice.InvoiceDetails[0].IsVoided), Wait);
        Assert.Equal(("5", 1.5m, 0m), (Invoice.InvoiceDetails[1].Quantity, Invoice.InvoiceDetails[1].Amount, Invoice.InvoiceDetails[1].Tax));
        // With the first line voided only the 1.5 of the second remains.
        Assert.Equal(1.5m, Invoice.GrandTotal);
        // The voided row stays in the table, marked by a class containing "void".
        Assert.Contains("void", page.FindAll("#lines tbody tr")[0].ClassName);
    }

    [Fact]
    public async Task ADecimalQuantityOnTheNumericPadKeepsTheZeroAfterThePoint()
    {
        var page = await OpenAsync();
        await ScanAsync(page, "6001000000011", 1);

        await page.Find("#lines tbody tr").ClickAsync(new());
        // Typing 1, point, 0, 5 must give 1.05; dropping the zero after the point would give 1.5.
        Keys(page, "1", ".", "0", "5");
        await page.Find("#Barcode-line").KeyDownAsync(new KeyboardEventArgs { Key = "Enter", Code = "Enter" });

        page.WaitForAssertion(() => Assert.Equal("1.05", Assert.Single(Invoice.InvoiceDetails).Quantity), Wait);
    }

    [Fact]
    public async Task AQuantityAboveTheMaximumLeftForAnotherLineWaitsForTheSupervisorAndCancelPutsItBack()
    {
        // The "3*" prefix gives the water line a quantity of 3 before 150 is typed over it.
        var page = await TypeAboveTheMaximumAsync("3*6001000000028");

        // Moving to another line while the over-limit quantity is pending is what raises the
        // supervisor request.
        await page.FindAll("#lines tbody tr")[0].ClickAsync(new());

        Assert.Contains("a supervisor must confirm it", page.Markup);
        // The server still holds 3: the typed 150 is not sent while it waits for approval.
        Assert.Equal("3", Invoice.InvoiceDetails[1].Quantity);
        await Button(page, ".e-dialog:has(#quantity-supervisor-id) button", "Cancel").ClickAsync(new());
        // Read from the page's own invoice, since Cancel must restore the client copy; 0.9 is
        // three at 0.30.
        var water = page.Instance.PosInvoice.InvoiceDetails[1];
        Assert.Equal(("3", 0.9m), (water.Quantity, water.Amount));
    }

    [Fact]
    public async Task AVoidByLineNumberWhileALineWaitsForTheSupervisorVoidsNothing()
    {
        // Without a prefix the water line starts at 1 before 150 is typed.
        var page = await TypeAboveTheMaximumAsync("6001000000028");

        page.Find("#Barcode-line").Input("1");
        await Button(page, ".pos-button", "VOID").ClickAsync(new());

        Assert.Contains("a supervisor must confirm it", page.Markup);
        // No line is voided: the pending quantity blocks the void by line number.
        Assert.DoesNotContain(Invoice.InvoiceDetails, d => d.IsVoided);
    }

    [Fact]
    public async Task CtrlArrowUpAndDownChangeTheSelectedLinesQuantity()
    {
        var page = await OpenAsync();
        await ScanAsync(page, "6001000000011", 1);
        await page.Find("#lines tbody tr").ClickAsync(new());

        // Ctrl+ArrowUp twice then Ctrl+ArrowDown once, sent on the main screen element: 1 → 2 → 3
        // → 2.
        foreach (var key in new[] { "ArrowUp", "ArrowUp", "ArrowDown" })
            await page.Find("#MainScreen").KeyDownAsync(new KeyboardEventArgs { Key = key, CtrlKey = true });
        // Enter commits the changed quantity so the server's copy can be checked.
        await page.Find("#Barcode-line").KeyDownAsync(new KeyboardEventArgs { Key = "Enter", Code = "Enter" });

        page.WaitForAssertion(() => Assert.Equal("2", Assert.Single(Invoice.InvoiceDetails).Quantity), Wait);
    }

    /// <summary>Scans rice, 3 water and bread, voids bread by its line number, then gives 10 % off.</summary>
    static async Task SellAsync(IRenderedComponent<PosPageMin> page)
    {
        await ScanAsync(page, "6001000000011", 1);
        await ScanAsync(page, "3*6001000000028", 2);
        await ScanAsync(page, "6001000000035", 3);
        // Line number 3 is the bread line, the third one scanned.
        page.Find("#Barcode-line").Input("3");
        await Button(page, ".pos-button", "VOID").ClickAsync(new());
        // Waits for the void to show on the third row, so the discount dialog opens only after the
        // void is applied.
        page.WaitForAssertion(() => Assert.Contains("void", page.FindAll("#lines tbody tr")[2].ClassName), Wait);
        // Pressing 1 then 0 enters 10 %.
        await DiscountAsync(page, "1", "0");
    }

    internal static async Task DiscountAsync(IRenderedComponent<PosPageMin> page, params string[] percentKeys)
    {
        // When the discount dialog is already open, as after the refused 60 % in the discount test
        // or after the approval in the ampersand test, the opening steps are skipped and the keys
        // go into the open dialog.
        if (page.FindAll("#Discount").Count == 0)
        {
            await Button(page, ".pos-button", "DISCOUNT").ClickAsync(new());
            await page.FindAll("#Discount button.md-button")[1].ClickAsync(new()); // by percentage
            // Focuses the amount field so the number keys type into it.
            await page.Find("#Discount .discount-input").ClickAsync(new());
        }
        foreach (var key in percentKeys)
        {
            await page.FindAll("#Discount .num-key").First(k => k.TextContent == key).ClickAsync(new());
        }
        // Confirms with the footer button of the dialog holding #Discount; a refusal leaves that
        // dialog open, which the next call relies on.
        await page.Find(".e-dialog:has(#Discount) .e-footer-content button").ClickAsync(new());
    }

    [Fact]
    public async Task ADiscountOverTheProfileMaximumIsRefusedAndTenPercentIsSpreadOverTheLines()
    {
        var page = await OpenAsync();
        await ScanAsync(page, "6001000000011", 1);
        await ScanAsync(page, "3*6001000000028", 2);

        await DiscountAsync(page, "6", "0"); // the profile allows 50 %
        Assert.Contains("Discount Percentage Exceeded", page.Markup);
        // "C" clears the 60 still in the field, so the next keys do not append to it.
        page.FindAll("#Discount .num-key").First(k => k.TextContent == "C").Click();
        await DiscountAsync(page, "1", "0");

        // Worked: rice 2.75 plus three water at 0.30 is 3.65; 10 % of it is 0.365, which leaves
        // 3.285.
        page.WaitForAssertion(() => Assert.Equal(3.285m, Invoice.GrandTotal), Wait); // (2.75 + 0.90) less 10 %
        // The tax-inclusive discount is the 0.365 above; 0.225 is the invoice's tax once the
        // discount is taken.
        Assert.Equal((0.225m, 0.365m), (Invoice.TaxAmount, Invoice.TaxInclusiveDiscountAmt));
        // Only the first line's own share of the discount is checked: 0.25.
        Assert.Equal(0.25m, Invoice.InvoiceDetails[0].DiscountAmount);
    }

    [Fact]
    public async Task ACustomerFoundByPhoneIsAttachedToTheInvoice()
    {
        var page = await OpenAsync();
        await ScanAsync(page, "6001000000011", 1);

        // The summary line carrying a tooltip opens the customer search.
        await page.Find(".summary-line.payment-info[tooltip]").ClickAsync(new());
        page.WaitForElement("#customer-search", Wait).Input("55501234");
        await Button(page, ".e-dialog button", "Search").ClickAsync(new());
        // The Attach button sits beside the found customer, under the same parent element.
        await page.WaitForElement(".customer-found", Wait).ParentElement!.QuerySelectorAll("button").First(b => b.TextContent.Contains("Attach")).ClickAsync(new());

        // The found customer's id in the seeded data is 1.
        page.WaitForAssertion(() => Assert.Equal(1, Invoice.PosCustomerId), Wait);
        Assert.Contains("Layla Example", page.Find(".summary-lines").TextContent);
    }

    [Fact]
    public async Task ALoyaltyCardScanAttachesItsCustomerToTheInvoice()
    {
        var page = await OpenAsync();
        await ScanAsync(page, "6001000000011", 1);

        // A loyalty card code adds no line, so one row remains.
        await ScanAsync(page, "100001PB01", 1);

        page.WaitForAssertion(() => Assert.Equal(1, Invoice.PosCustomerId), Wait);
        Assert.Contains("Layla Example", page.Find(".summary-lines").TextContent);
    }

    [Fact]
    public async Task TheReferenceAndCommentAreSavedOnTheInvoice()
    {
        var page = await OpenAsync();
        await ScanAsync(page, "6001000000011", 1);

        // REFERENCE is matched among .button elements, not .pos-button.
        await Button(page, ".button", "REFERENCE").ClickAsync(new());
        page.WaitForElement("#invoice-reference", Wait).Input("PO-778");
        page.Find("#invoice-comment").Input("back door");
        await Button(page, ".e-dialog:has(#invoice-reference) button", "Save").ClickAsync(new());

        // Both values come from the one Save, so they are checked together.
        page.WaitForAssertion(() => Assert.Equal(("PO-778", "back door"), (Invoice.Reference, Invoice.Comment)), Wait);
    }

    [Fact]
    public async Task ACustomServiceAndAServiceAtATypedPriceAreAdded()
    {
        var page = await OpenAsync();

        // The custom service dialog takes a name and a price.
        await Button(page, ".pos-button", "SERVICE").ClickAsync(new());
        page.WaitForElement("#service-name", Wait).Input("Gift wrapping");
        page.Find("#service-price").Input("3");
        await Button(page, ".e-dialog:has(#service-name) button", "Save").ClickAsync(new());
        // The first service line must be in the table before the next scan expects one row.
        page.WaitForAssertion(() => Assert.Single(page.FindAll("#lines tbody tr")), Wait);
        await ScanAsync(page, "9000000000017", 1); // policy 37: asks the price first
        page.WaitForElement("#service-new-price", Wait).Input("7.5");
        await Button(page, ".e-dialog:has(#service-new-price) button", "Save").ClickAsync(new());

        page.WaitForAssertion(() => Assert.Equal(2, Invoice.InvoiceDetails.Count), Wait);
        // Each service is taxed at one tenth of its amount, 3 → 0.3 and 7.5 → 0.75; the priced one
        // keeps the description "Service".
        Assert.Equal([("Gift wrapping", 3m, 0.3m), ("Service", 7.5m, 0.75m)], Invoice.InvoiceDetails.Select(d => (d.ProductDescription, d.Amount, d.Tax)));
    }

    [Fact]
    public async Task TheProductGridListsACategoryAndAPickAddsTheProduct()
    {
        var page = PosPageMinPayTests.Loaded(await OpenAsync());

        // Choosing the category through the combobox's change event fills the product grid.
        await page.Find("input.e-combobox").ChangeAsync(new ChangeEventArgs { Value = "Bakery" });
        page.WaitForAssertion(() => Assert.Equal(["Bread loaf", "Discontinued cake"], page.FindAll("#products-grid .product-name").Select(n => n.TextContent)), Wait);
        // Cards are titled with their barcode; this one is the bread.
        await page.Find("#products-grid .product-card[title='6001000000035']").ClickAsync(new());

        page.WaitForAssertion(() => Assert.Equal("Bread loaf", Assert.Single(Invoice.InvoiceDetails).ProductDescription), Wait);
    }

    [Fact]
    public async Task AddVoidAndDiscountOfflineGiveTheSameTotalsAsOnline()
    {
        var page = await OpenAsync();
        await SellAsync(page);
        // The discount is the last step of SellAsync, so a nonzero discount amount shows the whole
        // sale has reached the server.
        page.WaitForAssertion(() => Assert.NotEqual(0m, Invoice.TaxInclusiveDiscountAmt), Wait);
        var online = (Invoice.GrandTotal, Invoice.TaxAmount, Invoice.TaxInclusiveDiscountAmt);
        // The page is disposed before the local database is cleared and the offline sale begins.
        await DisposeComponentsAsync();
        await using var db = await Db();
        db.Invoices.RemoveRange(db.Invoices.Include(i => i.InvoiceDetails)); // the online copy kept locally
        await db.SaveChangesAsync();

        // Offline, the same steps must be computed by the client and stored only in the local
        // database.
        SetOnline(false);
        var offlinePage = RenderPage();
        await SellAsync(offlinePage);

        // Polls the local database without tracking, so each try reads the saved row afresh rather
        // than an entity the context already holds.
        InvoiceHeaderViewModel offline = null!;
        offlinePage.WaitForAssertion(() =>
        {
            offline = db.Invoices.AsNoTracking().Single();
            Assert.NotEqual(0m, offline.TaxInclusiveDiscountAmt);
        }, Wait);
        // The flag marks the invoice as made on the offline path.
        Assert.True(offline.isMadeOffline);
        Assert.Equal(online, (offline.GrandTotal, offline.TaxAmount, offline.TaxInclusiveDiscountAmt));
        // Pins both runs to the worked totals of the discount test.
        Assert.Equal((3.285m, 0.225m, 0.365m), online);
    }

    [Fact]
    public async Task ADiscountApprovedByAUserWhosePasswordHasAnAmpersandIsSaved()
    {
        // Takes the Discount permission from the Supervisor role and gives it to the Cashier role
        // before login.
        Store.Seed.Roles.Single(r => r.Name == "Supervisor").Permissions.Remove("Discount");
        Store.Seed.Roles.Single(r => r.Name == "Cashier").Permissions.Add("Discount");
        // User 2's password gets an ampersand; the discount below is saved only if this ID and
        // password are accepted.
        Store.Users.Single(u => u.Id == 2).Password = "2&2";
        var page = await OpenAsync();
        await ScanAsync(page, "6001000000011", 1);

        await Button(page, ".pos-button", "DISCOUNT").ClickAsync(new());
        page.Find(".e-dialog input[placeholder=ID]").Input("2");
        page.Find(".e-dialog input[placeholder=Password]").Input("2&2");
        // Single requires exactly one Submit button among the dialogs.
        await page.FindAll(".e-dialog button").Single(b => b.TextContent.Contains("Submit")).ClickAsync(new());
        await page.FindAll("#Discount button.md-button")[1].ClickAsync(new()); // by percentage
        await page.Find("#Discount .discount-input").ClickAsync(new());
        await DiscountAsync(page, "1", "0");

        // 0.25 is 10 % off the rice line, as in the discount test.
        page.WaitForAssertion(() => Assert.Equal(0.25m, Assert.Single(Invoice.InvoiceDetails).DiscountAmount), Wait);
    }
}
