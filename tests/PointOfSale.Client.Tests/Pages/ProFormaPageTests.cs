/*
 * Exercises the pro-forma page as a logged-in online terminal with a started user session,
 * checking results in the server's store. OpenAndScanAsync renders the page and scans each code,
 * waiting for one more row per code. StepOneAsync then fills the customer's name, country and
 * phone, and MorningSlots fills the address step and picks the morning, returning the slot cards
 * shown. Slot tests seed issued pro-formas with delivery times before the page loads, so the
 * offered slots reflect those reservations. Other tests cover voiding a line, a rejected session
 * token, an invalid phone, a culture with another calendar and a refusal at issue.
 */
extern alias server;
using System.Globalization;
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using PointOfSale.Client.Services;
using ProFormaPage = PointOfSale.Client.Pages.ProFormaPage;
using Server = server::PointOfSale.Shared.ViewModels;

namespace PointOfSale.Client.Tests.Pages;

public class ProFormaPageTests : OnlineTerminal
{
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
    server::PosServer.Store Store => PosServer.Services.GetRequiredService<server::PosServer.Store>();

    /// <summary>Logs in, opens the page (no pending pro-forma: the stand-in refuses), scans a line and fills step one.</summary>
    async Task<IRenderedComponent<ProFormaPage>> StepOneAsync(string phone)
    {
        // "2*" puts a quantity of two on the rice line.
        var page = await OpenAndScanAsync("2*6001000000011");
        page.WaitForAssertion(() => Assert.Contains("Rice 1 kg", page.Find("#lines tbody").TextContent), Wait);

        // The issue button opens the customer details step.
        page.Find(".final-button.issue").Click();
        var step = page.WaitForElement(".customer-details-grid", Wait);
        step.QuerySelectorAll("input")[0].Input("Customer One");
        var country = step.QuerySelector("select")!;
        // The country is found by its visible text and set through the option's value.
        country.Change(country.QuerySelectorAll("option").Single(o => o.TextContent == "Egypt").GetAttribute("value"));
        page.Find(".customer-details-grid").QuerySelectorAll("input")[1].Input(phone);
        Button(page, "Next").Click();
        return page;
    }

    async Task<IRenderedComponent<ProFormaPage>> OpenAndScanAsync(params string[] codes)
    {
        await LogInOnlineAsync();
        await Get<PosUserShiftService>().StartUserSession();
        Get<NavigationManager>().NavigateTo("/ProFormaPage");
        var page = Render<ProFormaPage>();
        // The lambda reads i while the loop is still on that iteration, so each wait expects
        // exactly one more row.
        for (var i = 0; i < codes.Length; i++)
        {
            var barcode = page.WaitForElement("#Barcode-line", Wait);
            barcode.Input(codes[i]);
            await barcode.KeyDownAsync(new KeyboardEventArgs { Key = "Enter", Code = "Enter" });
            page.WaitForAssertion(() => Assert.Equal(i + 1, page.FindAll("#lines tbody tr").Count), Wait);
        }
        return page;
    }

    /// <summary>Fills the address and picks the morning: the free slots of tomorrow morning.</summary>
    static IReadOnlyList<IElement> MorningSlots(IRenderedComponent<ProFormaPage> page)
    {
        // The address grid turns visible only once step one has been accepted.
        page.WaitForAssertion(() => Assert.Contains("display: grid", page.FindAll(".customer-details-gridV2")[0].GetAttribute("style")), Wait);
        // The five address inputs are filled in order from the array.
        for (var i = 0; i < 5; i++) page.FindAll(".customer-details-gridV2")[0].QuerySelectorAll("input")[i].Input(new[] { "12", "4", "Nile Road", "Garden City", "11511" }[i]);
        Button(page, "Next").Click();
        var part = page.FindAll(".customer-details-gridV2")[1].QuerySelector("select")!;
        // Choosing "Morning" is what brings up the slot cards.
        part.Change(part.QuerySelectorAll("option").Single(o => o.TextContent == "Morning").GetAttribute("value"));
        page.WaitForElement(".timeslot-grid .e-card", Wait);
        return page.FindAll(".timeslot-grid .e-card");
    }

    /// <summary>
    /// Single throws when no button, or more than one, has exactly this trimmed text.
    /// </summary>
    static IElement Button(IRenderedComponent<ProFormaPage> page, string text) =>
        page.FindAll("button").Single(b => b.TextContent.Trim() == text);

    [Fact]
    public async Task AProFormaBuiltAndIssuedWithADeliverySlotIsIssuedOnTheServer()
    {
        var page = await StepOneAsync("+20 100 123 4567");
        var slots = MorningSlots(page);
        // The morning's first slot starts at 9:00 AM.
        Assert.Contains("9:00 AM", slots[0].TextContent);
        // The part's setter and the list's change event both look the slots up: pick once the list is rendered anew.
        page.WaitForAssertion(() => { page.Find(".timeslot-grid .e-card").Click(); Assert.Contains("Selected Delivery Slot", page.Find(".customer-details").TextContent); }, Wait);
        Button(page, "Done").Click();

        // Done sends the pro-forma for issuing; the server's single invoice must reach status 8.
        page.WaitForAssertion(() => Assert.Equal(8, Assert.Single(Store.Invoices).StatusId), Wait);
        var delivery = Assert.Single(Store.Invoices[0].InvoiceDeliveryDetail!);
        // The phone is stored without its spaces; name and road come from the steps above.
        Assert.Equal(("Customer One", "+201001234567", "Nile Road"), (delivery.Name, delivery.Phone, delivery.Road));
        // The first morning slot: tomorrow at 9:00.
        Assert.Equal(DateTime.Today.AddDays(1).AddHours(9), delivery.DeliveryDateTime);
        Assert.EndsWith("8", Store.Invoices[0].Barcode);
        page.WaitForAssertion(() => Assert.Contains("Selected Delivery Slot", page.Find("#lines").TextContent), Wait);
    }

    [Fact]
    public async Task ALineOfAPendingProFormaCanBeSelectedAndVoided()
    {
        var page = await OpenAndScanAsync("6001000000011", "6001000000028");

        // Selecting the second row makes VOID act on it, so only that row is marked.
        page.FindAll("#lines tbody tr")[1].Click();
        await page.FindAll(".pos-button").Single(b => b.TextContent.Contains("VOID")).ClickAsync(new());

        page.WaitForAssertion(() => Assert.Contains("void", page.FindAll("#lines tbody tr")[1].ClassName), Wait);
        Assert.DoesNotContain("void", page.FindAll("#lines tbody tr")[0].ClassName);
    }

    [Fact]
    public async Task ASlotWithAReservationForEveryDriverIsNotOffered()
    {
        var tenOClock = DateTime.Today.AddDays(1).AddHours(10);
        // One reservation per driver fills the 10:00 slot.
        var drivers = Store.Profile.PosDeliveryPolicies!.DriverCount;
        Store.Invoices.Add(new Server.InvoiceHeaderViewModel
        {
            StatusId = 8,
            InvoiceDeliveryDetail = Enumerable.Range(0, drivers).Select(_ => new Server.InvoiceDeliveryDetailView { DeliveryDateTime = tenOClock }).ToList(),
        });

        var starts = MorningSlots(await StepOneAsync("+20 100 123 4567")).Select(s => s.QuerySelector("h5")!.TextContent).ToList();

        // With every driver booked at ten, only 9:00 and 11:00 remain.
        Assert.Equal(["9:00 AM", "11:00 AM"], starts);
    }

    [Fact]
    public async Task AProFormaCalledForPaymentHasItsDeliveryCountedOnce()
    {
        Store.Invoices.Add(new Server.InvoiceHeaderViewModel
        {
            StatusId = 8, InvoiceGuid = "issued", Barcode = "P-1",
            InvoiceDeliveryDetail = [new() { DeliveryDateTime = DateTime.Today.AddDays(1).AddHours(10) }],
        });
        var page = await StepOneAsync("+20 100 123 4567");
        // Calling the issued pro-forma for payment must not count its 10:00 delivery a second
        // time.
        Assert.NotNull(await Get<PosShiftInvoiceService>().CallPerformaInvoice("P-1"));

        var starts = MorningSlots(page).Select(s => s.QuerySelector("h5")!.TextContent).ToList();

        // Worked: one reservation at ten against two drivers leaves one free, so 10:00 is still
        // offered; counting it twice would drop it.
        Assert.Equal(["9:00 AM", "10:00 AM", "11:00 AM"], starts); // one of two drivers still free at ten
    }

    [Fact]
    public async Task APageWhoseSessionCheckFailsSendsTheUserHome()
    {
        await LogInOnlineAsync();
        await Get<PosUserShiftService>().StartUserSession();
        await Get<Blazored.SessionStorage.ISessionStorageService>().SetItemAsync("token", "expired"); // the server no longer takes it
        Get<NavigationManager>().NavigateTo("/ProFormaPage");

        var page = Render<ProFormaPage>();

        // The failed session check ends on the home address.
        page.WaitForAssertion(() => Assert.Equal("http://localhost/", Get<NavigationManager>().Uri), Wait);
    }

    [Fact]
    public async Task ReservationsAreFoundUnderACultureWithAnotherCalendar()
    {
        var tenOClock = DateTime.Today.AddDays(1).AddHours(10);
        Store.Invoices.Add(new Server.InvoiceHeaderViewModel { StatusId = 8, InvoiceDeliveryDetail = [new() { DeliveryDateTime = tenOClock }] });
        await LogInOnlineAsync();
        var culture = CultureInfo.CurrentCulture;
        // ar-SA uses the Umm al-Qura calendar by default, so dates formatted under it differ from
        // Gregorian ones while the reservation must still be found.
        CultureInfo.CurrentCulture = new CultureInfo("ar-SA");
        try
        {
            Assert.Single(await Get<TimeSlotService>().GetReservations(tenOClock, tenOClock.AddHours(1)));
        }
        finally
        {
            // Restored in finally so a failed assertion does not leave the culture set for later
            // code on this thread.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public async Task AnInvalidPhoneStopsStepOneWithItsMessage()
    {
        var page = await StepOneAsync("0100 123");

        // The message appears on the customer details step.
        page.WaitForAssertion(() => Assert.Contains("Phone Number or Country Is Not Valid", page.Find(".customer-details").TextContent), Wait);
        // The address grid stays hidden, so step two was never reached.
        Assert.Contains("display: none", page.FindAll(".customer-details-gridV2")[0].GetAttribute("style"));
        // The server's invoice keeps status 7 and is not issued.
        Assert.Equal(7, Assert.Single(Store.Invoices).StatusId);
    }

    [Fact]
    public async Task AProFormaTheServerNoLongerHoldsPendingIsNotIssuedAndTheRefusalIsShown()
    {
        var page = await StepOneAsync("+20 100 123 4567");
        MorningSlots(page);
        page.WaitForAssertion(() => { page.Find(".timeslot-grid .e-card").Click(); Assert.Contains("Selected Delivery Slot", page.Find(".customer-details").TextContent); }, Wait);
        // The server's copy changes status after the slot is chosen, so the refusal comes only at
        // Done.
        Store.Invoices[0].StatusId = 4;

        Button(page, "Done").Click();

        page.WaitForAssertion(() => Assert.Contains("The Invoice is Not Valid", page.Find(".customer-details").TextContent), Wait);
        // No delivery detail is stored for the refused invoice.
        Assert.Empty(Store.Invoices[0].InvoiceDeliveryDetail!);
        // The lines area shows no issued notice.
        Assert.DoesNotContain("Proforma Issued", page.Find("#lines").TextContent);
    }
}
