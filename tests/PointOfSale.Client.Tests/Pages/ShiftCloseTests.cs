/*
 * Closes a cashier's shift, covering both the dashboard's lock button and the reconciliation
 * report component. Sell writes invoices straight into the server's Store, so a test can set up
 * sales of a given status without going through any page. With the reconciliation policy turned
 * off, closing shows the X report as a PDF in an iframe and then signs the user out. The other
 * tests save the user's cash handover figures and check the reconciliation rows the server stores.
 */
extern alias server;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using PointOfSale.Client.Components;
using PointOfSale.Client.Services;
using UglyToad.PdfPig;
using Home = PointOfSale.Client.Pages.Home;

namespace PointOfSale.Client.Tests.Pages;

/// <summary>User 1 (seeded shift user 1 of shift 1) closes the shift from the dashboard.</summary>
public class ShiftCloseTests : OnlineTerminal
{
    server::PosServer.Store Store => PosServer.Services.GetRequiredService<server::PosServer.Store>();
    /// <summary>
    /// Shift user 1 is the one the logged-in cashier works as, so its status shows whether the
    /// close took effect.
    /// </summary>
    server::PointOfSale.ViewModels.ShiftUserView ShiftUser => Store.ShiftUsers.Single(s => s.Id == 1);

    /// <summary>An invoice of the shift user with that status, paid 30 in cash and 20 by card.</summary>
    void Sell(byte status) => Store.Invoices.Add(new server::PointOfSale.Shared.ViewModels.InvoiceHeaderViewModel
    {
        // Ids follow the count of invoices already stored. Each invoice is worth 50, with 30 paid
        // by payment type 1 and 20 by payment type 2, which the page shows as Card.
        Id = Store.Invoices.Count + 1, StatusId = status, UserId = 1, ShiftId = 1, ShiftUserId = 1, GrandTotal = 50m, TaxAmount = 5m,
        InvoicePayments = [new() { PaymentTypeId = 1, Amount = 30m }, new() { PaymentTypeId = 2, Amount = 20m }],
    });

    async Task<IRenderedComponent<Home>> CloseFromDashboardAsync()
    {
        await LogInOnlineAsync();
        var home = Render<Home>();
        home.WaitForElement(".lock-button", TimeSpan.FromSeconds(5));
        // The lock button sits inside a pos-button, so the test clicks the button that wraps it
        // and then confirms with Yes.
        await home.FindAll(".pos-button").Single(b => b.QuerySelector(".lock-button") != null).ClickAsync(new());
        await home.FindAll(".e-dialog button").Single(b => b.TextContent.Contains("Yes")).ClickAsync(new());
        return home;
    }

    [Fact]
    public async Task APendingInvoiceRefusesTheClose()
    {
        // An invoice with status 1 is the pending invoice that stops the close.
        Sell(1);
        await LogInOnlineAsync();

        var refusal = await Assert.ThrowsAnyAsync<Exception>(() => Get<PosUserShiftService>().EndUserShiftFromTheErp());
        // The expected text keeps the double space found in the server's message.
        Assert.Contains("User Has A Pending  Invoice", refusal.Message);
        // The shift user keeps status 2 because the close was refused.
        Assert.Equal(2, ShiftUser.StatusId);
    }

    [Fact]
    public async Task WithoutReconciliationTheXReportIsShownAndClosingItEndsTheShiftAndSignsOut()
    {
        // Policy 22 is turned off, which sends the close down the path that shows the X report
        // without a reconciliation.
        Store.Profile.PosProfilePolicies.Single(p => p.PolicyId == 22).IsActive = false;
        Sell(2);

        var home = await CloseFromDashboardAsync();

        var iframe = home.WaitForElement("iframe", TimeSpan.FromSeconds(5));
        // The iframe's src is a data URI, so the PDF bytes are the base64 text after its comma.
        var base64 = iframe.GetAttribute("src")!.Split(',')[1];
        using (var pdf = PdfDocument.Open(Convert.FromBase64String(base64)))
        {
            var text = string.Join("\n", pdf.GetPage(1).GetWords().Select(w => w.Text));
            Assert.Contains("Report", text);
            Assert.Contains("50.000", text); // sales; cash expected = 30 + opening balance 50 = 80
            Assert.Contains("80.000", text);
        }
        await home.Find(".e-dlg-closeicon-btn").ClickAsync(new());

        // Closing the report dialog ends the shift and goes to the login page. The longer wait
        // allows for the sign out.
        home.WaitForAssertion(() => Assert.Equal("http://localhost/Login", Get<NavigationManager>().Uri), TimeSpan.FromSeconds(10));
        // Status 3 is what the shift user is left with once the shift has ended.
        Assert.Equal(3, ShiftUser.StatusId);
    }

    [Fact]
    public async Task AReconciliationSavedTwiceKeepsItsRowIdsAndDifferences()
    {
        Sell(2);
        await LogInOnlineAsync();
        var page = Render<PosConcilReportUser>(p => p.Add(c => c.Id, 1).Add(c => c.ShiftId, 1).Add(c => c.ShiftUserId, 1));
        page.WaitForAssertion(() => Assert.Contains("Total Difference", page.Markup), TimeSpan.FromSeconds(5)); // loaded
        // The card row and its input are found again on each call, because a render replaces the
        // elements found earlier.
        var card = () => page.FindAll("tbody tr").Single(r => r.TextContent.Contains("Card")).QuerySelector("input:not([disabled])")!;
        var save = async () =>
        {
            var button = () => page.FindAll("button").Single(b => b.TextContent.Contains("Save"));
            await button().ClickAsync(new());
            await button().ClickAsync(new()); // confirms
        };

        await card().ChangeAsync(new ChangeEventArgs { Value = "15" });
        await save();
        // Maps the row ids to payment names after the first save, so the second save can be
        // checked for keeping the same rows.
        var saved = Store.Reconciliations.Single().Header.UserReconciliations.ToDictionary(r => r.Id, r => r.PaymentTypeName);
        await card().ChangeAsync(new ChangeEventArgs { Value = "18" });
        await save();

        var rows = Store.Reconciliations.Single().Header.UserReconciliations;
        Assert.Equal(saved, rows.ToDictionary(r => r.Id, r => r.PaymentTypeName));
        // The card's book value is the 20 paid by card, and 18 - 20 gives a difference of -2.
        Assert.Equal((20d, 18d, -2d), rows.Where(r => r.PaymentTypeId == 2).Select(r => (r.BookValue, r.ActualValue, r.GainLoss)).Single());
        Assert.Contains("Cash Handover Fields Saved", page.Markup);
    }

    [Fact]
    public async Task SaveAndCloseSavesAChangeMadeAfterAnEarlierSave()
    {
        Sell(2);
        await LogInOnlineAsync();
        // The ShiftUser parameter is given a no-op callback so that Save and Close has something
        // to call when it finishes.
        var page = Render<PosConcilReportUser>(p => p.Add(c => c.Id, 1).Add(c => c.ShiftId, 1).Add(c => c.ShiftUserId, 1).Add(c => c.ShiftUser, _ => { }));
        page.WaitForAssertion(() => Assert.Contains("Total Difference", page.Markup), TimeSpan.FromSeconds(5)); // loaded
        var card = () => page.FindAll("tbody tr").Single(r => r.TextContent.Contains("Card")).QuerySelector("input:not([disabled])")!;
        var saveAndClose = () => page.FindAll("button").Single(b => b.TextContent.Contains("Save and Close User Shift")).ClickAsync(new());

        await card().ChangeAsync(new ChangeEventArgs { Value = "15" });
        await saveAndClose();
        await card().ChangeAsync(new ChangeEventArgs { Value = "18" }); // the report stays open beside the page
        await saveAndClose();

        // Only the figure from the second Save and Close, 18, is stored.
        Assert.Equal(18d, Store.Reconciliations.Single().Header.UserReconciliations.Single(r => r.PaymentTypeId == 2).ActualValue);
    }
}
