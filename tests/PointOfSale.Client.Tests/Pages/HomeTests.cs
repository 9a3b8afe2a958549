/*
 * Drives the dashboard page, Home, after an online login against the in-process server. The tests
 * check which cards show, what each card does, and how sessions, printing, sign-out and language
 * switches reach the server or browser storage. Store exposes the server's data, so a test can
 * change policies, permissions or shift status before or during a run and then check what the
 * client saved. RenderHome navigates to the root first, so URI assertions start from a known
 * place. It then waits for the cards, which appear only after the page's asynchronous loading.
 */
extern alias server;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using PointOfSale.Client.Components;
using PointOfSale.Client.Helpers;
using PointOfSale.Client.Services;
using PointOfSale.Shared.ViewModels;
using Home = PointOfSale.Client.Pages.Home;

namespace PointOfSale.Client.Tests.Pages;

public class HomeTests : OnlineTerminal
{
    NavigationManager Navigation => Get<NavigationManager>();
    /// <summary>
    /// Resolved from the server's own container, so tests read and change the same objects that the
    /// server answers from.
    /// </summary>
    server::PosServer.Store Store => PosServer.Services.GetRequiredService<server::PosServer.Store>();

    /// <summary>Logs user 1 in online on the seeded device and renders the dashboard.</summary>
    async Task<IRenderedComponent<Home>> LogInAndRenderHome()
    {
        await LogInOnlineAsync();
        return RenderHome();
    }

    IRenderedComponent<Home> RenderHome()
    {
        Navigation.NavigateTo("/");
        var page = Render<Home>();
        // Cards appear after the page's calls to the server finish, so their first card is awaited
        // for up to ten seconds.
        page.WaitForElement(".nav-card", TimeSpan.FromSeconds(10));
        return page;
    }

    static Task ClickCard(IRenderedComponent<Home> page, string title) =>
        page.FindAll(".nav-card").Single(c => c.QuerySelector(".nav-card-title")!.TextContent == title).ClickAsync(new());

    static Task ClickButton(IRenderedComponent<Home> page, string text) =>
        page.FindAll(".e-dialog button").Single(b => b.TextContent.Trim() == text).ClickAsync(new());

    static List<string> CardTitles(IRenderedComponent<Home> page) =>
        page.FindAll(".nav-card-title").Select(t => t.TextContent).ToList();

    [Fact]
    public async Task TheBillingCardStartsASessionAndOpensTheMinimalBillingPage()
    {
        var page = await LogInAndRenderHome();

        await ClickCard(page, "Billing");

        // Exactly one session exists on the server and its EndDate is null, so the click started a
        // session that is still open.
        Assert.Null(Assert.Single(Store.Sessions).EndDate);
        Assert.Equal("http://localhost/PosPageMin", Navigation.Uri); // policy 17 is on
    }

    [Fact]
    public async Task TheBillingCardIsMissingWithoutItsPermission()
    {
        // The permission is removed from the server's role before login, so the permissions the
        // client receives at login no longer include it.
        Store.Seed.Roles.Single(r => r.Name == "Supervisor").Permissions.Remove("Billing page");

        var page = await LogInAndRenderHome();

        Assert.DoesNotContain("Billing", CardTitles(page));
        // Price Check still shows, which proves the page rendered its other cards rather than none
        // at all.
        Assert.Contains("Price Check", CardTitles(page));
    }

    [Fact]
    public async Task ChangePasswordRefusesAWrongOldPasswordAndTheNewOneLogsInNextTime()
    {
        var page = await LogInAndRenderHome();
        page.WaitForAssertion(() => Assert.Contains("Password Reset", CardTitles(page)), TimeSpan.FromSeconds(10)); // online
        await ClickCard(page, "Password Reset");
        async Task Submit(string old)
        {
            // The dialog's three password inputs are taken in order as the old password, the new
            // one and its confirmation.
            var boxes = page.FindAll(".e-dialog input[type=password]");
            boxes[0].Input(old);
            page.FindAll(".e-dialog input[type=password]")[1].Input("4321");
            page.FindAll(".e-dialog input[type=password]")[2].Input("4321");
            await ClickButton(page, "Submit");
        }

        await Submit("9999");
        // A wrong old password keeps the dialog open and shows this message.
        Assert.Equal("Unable to Change Password! Please Try Again", page.Find(".e-dialog .text-danger").TextContent);

        await Submit("1111");
        Assert.Empty(page.FindAll(".e-dialog input[type=password]")); // the dialog closed
        // After the change, the old password must fail; ThrowsAnyAsync accepts whatever exception
        // type the login raises.
        await Assert.ThrowsAnyAsync<Exception>(() => LogInOnlineAsync("1111"));
        // The new password logs in without throwing.
        await LogInOnlineAsync("4321");
    }

    [Fact]
    public async Task PriceCheckShowsTheProductsNameAndPriceAndSaysWhenACodeIsUnknown()
    {
        var page = await LogInAndRenderHome();
        await ClickCard(page, "Price Check");
        async Task Check(string code)
        {
            page.Find("#price-check-code").Input(code);
            await ClickButton(page, "Enter");
        }

        // A barcode from the server's catalogue; the price shows with three decimals and the
        // currency label.
        await Check("6001000000011");
        Assert.Contains("Rice 1 kg", page.Find(".e-dialog").TextContent);
        Assert.Contains("2.500 DNR", page.Find(".e-dialog").TextContent);

        // An unknown code shows the not-found text in the same dialog.
        await Check("999");
        Assert.Contains("could not be found", page.Find(".e-dialog").TextContent);
    }

    [Fact]
    public async Task PriceCheckShowsTheStockOnlyUnderItsPolicy()
    {
        await LogInOnlineAsync();
        // Renders the component once with policy 6 off and once with it on; only the pass with the
        // policy on should show the stock quantity.
        foreach (var on in new[] { false, true })
        {
            // PriceCheck is rendered on its own with a profile that carries only policy 6, so no
            // other policy affects what it shows.
            var check = Render<PriceCheck>(p => p.Add(c => c.Visible, true)
                .Add(c => c.posProfile, new PosProfileView { PosProfilePolicies = { new() { PolicyId = 6, IsActive = on } } }));
            check.Find("#price-check-code").Input("6001000000011");
            await check.FindAll(".e-dialog button").Single(b => b.TextContent.Trim() == "Enter").ClickAsync(new());

            Assert.Contains("Rice 1 kg", check.Find(".e-dialog").TextContent);
            Assert.Equal(on, check.Find(".e-dialog").TextContent.Contains("QTY: 200"));
        }
    }

    [Fact]
    public async Task TheCashDrawerCardSendsTheDrawerKickToTheUsersPrinter()
    {
        // A new temporary folder receives print jobs as files, which the test reads back and then
        // deletes.
        var folder = Directory.CreateTempSubdirectory("pos-jobs-").FullName;
        // Set before the login and the render, so the folder is already configured when the
        // printer is used.
        Configuration["PrintManager:OutputFolder"] = folder;
        var page = await LogInAndRenderHome();

        await ClickCard(page, "Connect Printer");
        // The Connect Printer card goes away once the connection is made, which marks that this
        // step finished before the drawer is used.
        page.WaitForAssertion(() => Assert.DoesNotContain("Connect Printer", CardTitles(page)));
        await ClickCard(page, "Cash Drawer");

        // Assert.Single proves that exactly one job file was written.
        var job = Assert.Single(Directory.GetFiles(folder));
        Assert.Contains("Receipt-Printer", Path.GetFileName(job));
        // The job file must hold exactly these five bytes and nothing more.
        Assert.Equal([0x1B, (byte)'p', (byte)'0', 25, 250], File.ReadAllBytes(job));
        Directory.Delete(folder, true);
    }

    [Fact]
    public async Task TheSessionsTableKeepsTodaysOpenSessionAndDropsYesterdays()
    {
        // Yesterday's session runs from 9:00 to 10:00 on the previous day, so it is already ended.
        var yesterday = DateTime.Today.AddDays(-1);
        Store.Sessions.Add(new server::PointOfSale.Shared.ViewModels.UserSessionView { Id = 1, UserId = 1, ShiftId = 1, ShiftUserId = 1, StartDate = yesterday.AddHours(9), EndDate = yesterday.AddHours(10) });
        await LogInOnlineAsync("1111");
        // Starts today's session through the client, so the server now holds yesterday's ended
        // session and today's open one.
        await Get<PointOfSale.Client.Services.PosUserShiftService>().StartUserSession();

        var page = RenderHome();

        var row = page.WaitForElement("tbody tr", TimeSpan.FromSeconds(10));
        // Only one row shows: yesterday's session is filtered out and today's open one is listed
        // as Active.
        Assert.Single(page.FindAll("tbody tr"));
        Assert.Contains("Active", row.TextContent);
    }

    [Fact]
    public async Task TheReturnCardOnADeviceWithNoStoredNameSaysItIsNotAuthorized()
    {
        // Policy 16 is switched off on the server before login, so the profile the client receives
        // has it inactive.
        Store.Profile.PosProfilePolicies.Single(p => p.PolicyId == 16).IsActive = false;
        var page = await LogInAndRenderHome();
        // The Machine key is removed after the render, so the later Return click finds no stored
        // device name.
        await Get<Blazored.LocalStorage.ILocalStorageService>().RemoveItemAsync("Machine");
        page.WaitForAssertion(() => Assert.Contains("Return", CardTitles(page)), TimeSpan.FromSeconds(10)); // online

        await ClickCard(page, "Return");

        Assert.Contains("The device is not authorized to access returns", page.Find(".e-dialog").TextContent);
        // The URI stays at the root, because the refusal shows a dialog instead of navigating.
        Assert.Equal("http://localhost/", Navigation.Uri);
    }

    [Fact]
    public async Task TheReturnAndProformaCardsShowTheServersRefusalToStartASession()
    {
        var page = await LogInAndRenderHome();
        page.WaitForAssertion(() => Assert.Contains("Return", CardTitles(page)), TimeSpan.FromSeconds(10)); // online
        // The shift user's status changes on the server after the page has loaded. The client
        // still shows the cards, but the server refuses to start a session.
        Store.ShiftUsers.Single(s => s.Id == 1).StatusId = (byte)PointOfSale.Client.Enums.StatusEnum.ReconsilationRequiredBalanced; // closed elsewhere

        foreach (var card in new[] { "Return", "Proforma" })
        {
            await ClickCard(page, card);

            Assert.Contains("User has no shifts!", page.Find(".e-dialog").TextContent);
            Assert.Equal("http://localhost/", Navigation.Uri);
            // Closes the dialog, so the next card's message is read from a new dialog.
            await page.Find(".e-dialog .e-dlg-closeicon-btn").ClickAsync(new());
        }
    }

    [Fact]
    public async Task SignOutRemovesTheTokenAndGoesBackToLogin()
    {
        var page = await LogInAndRenderHome();

        await page.Find(".logout-button").ClickAsync(new());

        // The recorded JS calls must include a removeItem call for the token key.
        Assert.Contains(JSInterop.Invocations["sessionStorage.removeItem"], i => (string?)i.Arguments[0] == "token");
        Assert.Equal("http://localhost/Login", Navigation.Uri);
    }

    [Fact]
    public async Task AfterTheLanguageSwitchTheNextRequestsAskForTheNewLanguage()
    {
        var page = await LogInAndRenderHome(); // the login asked in English
        var http = Get<HttpClientHelper>();
        // Reads the langcode header that the shared HttpClient sends; Single fails if a switch
        // added a second value instead of replacing the first.
        string LangCode() => http.HttpClient.DefaultRequestHeaders.GetValues("langcode").Single();

        await page.Find(".language-button").ClickAsync(new());
        // A GET made after the first switch must carry the Arabic code.
        await http.Get<bool>("api/Shifts/CheckSession");
        Assert.Equal("ar", LangCode());

        await page.Find(".language-button").ClickAsync(new());
        // The second switch goes back to English and is checked on a different HTTP method than
        // the first.
        await Get<PosUserShiftService>().StartUserSession(); // a PUT
        Assert.Equal("en", LangCode());
    }
}
