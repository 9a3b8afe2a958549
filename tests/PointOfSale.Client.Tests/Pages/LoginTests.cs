/*
 * Exercises the Login page against the in-process server. It covers online and offline credential
 * checks, ending a session that is active elsewhere, opening a new shift with its opening balance,
 * the page's connectivity handler and renaming the device. Success is judged from the navigation
 * URI and from the claims of the last token the client wrote to sessionStorage, decoded with the
 * client's JwtParser. Values are typed into the rendered inputs and submitted through the form
 * element, so the page's own handlers run as they would for a user.
 */
extern alias server;
using Blazored.LocalStorage;
using Blazored.SessionStorage;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using PointOfSale.Client.Authentication;
using PointOfSale.Client.Helpers;
using PointOfSale.Client.Services;
using Login = PointOfSale.Client.Pages.Login;

namespace PointOfSale.Client.Tests.Pages;

public class LoginTests : OnlineTerminal
{
    NavigationManager Navigation => Get<NavigationManager>();
    server::PosServer.Store Store => PosServer.Services.GetRequiredService<server::PosServer.Store>();

    IRenderedComponent<Login> RenderLogin()
    {
        Navigation.NavigateTo("/Login");
        var page = Render<Login>();
        // Waiting for the form ensures the page has rendered it before anything is typed.
        page.WaitForElement("form", TimeSpan.FromSeconds(5));
        return page;
    }

    static void Type(IRenderedComponent<Login> page, string id, string password)
    {
        page.Find("input[placeholder='ID']").Input(id);
        // The ID input is found by its placeholder and the only password input by its type.
        page.Find("input[type=password]").Input(password);
    }

    static async Task SubmitAsync(IRenderedComponent<Login> page, string id, string password)
    {
        Type(page, id, password);
        await page.Find("form").SubmitAsync();
    }

    static Task ClickAsync(IRenderedComponent<Login> page, string text) =>
        page.FindAll("button").Single(b => b.TextContent.Trim() == text).ClickAsync(new());

    static string Message(IRenderedComponent<Login> page) => page.Find("div.message").TextContent;

    /// <summary>The claims of the token the client last wrote to session storage.</summary>
    Dictionary<string, string> TokenClaims()
    {
        // Last picks the latest token write, since a test may log in more than once; the value is
        // JSON text, so it is deserialized to the raw JWT.
        var json = (string)JSInterop.Invocations["sessionStorage.setItem"].Last(i => (string?)i.Arguments[0] == "token").Arguments[1]!;
        return JwtParser.ParseClaimsFromJwt(System.Text.Json.JsonSerializer.Deserialize<string>(json)!).ToDictionary(c => c.Type, c => c.Value);
    }

    /// <summary>On the dashboard, with a token of that user on that device in session storage.</summary>
    void AssertLoggedInAs(string userId, string machine)
    {
        Assert.Equal("http://localhost/", Navigation.Uri);
        var claims = TokenClaims();
        // Comparing tuples checks both claims in a single assertion and shows both values if it
        // fails.
        Assert.Equal((userId, machine), (claims["id"], claims["machine"]));
    }

    [Fact]
    public async Task OnlineTheRightPasswordLogsInAndAWrongOneShowsTheMessage()
    {
        var page = RenderLogin();

        // A known user with a wrong password: the message shows and the page does not navigate.
        await SubmitAsync(page, "1", "9999");
        Assert.Equal("Invalid Id or Password!", Message(page));
        Assert.Equal("http://localhost/Login", Navigation.Uri);
        // A non-numeric id is refused with a different message than a wrong password.
        await SubmitAsync(page, "one", "1111");
        Assert.Equal("Invalid Credentials", Message(page));

        await SubmitAsync(page, "1", "1111");
        AssertLoggedInAs("1", Device);
    }

    [Fact]
    public async Task OfflineTheLocalCopyOfAnOnlineLoginLogsInAndAWrongPasswordIsRefused()
    {
        // The online login leaves a local password record, which the offline login below is
        // checked against.
        await LogInOnlineAsync();
        SetOnline(false);
        var page = RenderLogin();
        await using (var db = await Db())
            Assert.DoesNotContain("1111", db.OfflinePaswords.Single(p => p.PosUserId == "1").PasswordHash); // no plain password kept

        await SubmitAsync(page, "1", "9999");
        Assert.Equal("Invalid Id or Password!", Message(page));
        Assert.Equal("http://localhost/Login", Navigation.Uri);

        await SubmitAsync(page, "1", "1111");
        AssertLoggedInAs("1", Device);
        // Two token writes: one from the online login at the start and one from the offline login
        // here.
        Assert.Equal(2, JSInterop.Invocations["sessionStorage.setItem"].Count(i => (string?)i.Arguments[0] == "token"));
    }

    [Fact]
    public async Task ASessionActiveElsewhereIsEndedOnConfirmAndTheUserLoggedIn()
    {
        await LogInOnlineAsync();
        // Starting a session makes it active on the server, so the next login through the page
        // detects it.
        await Get<PosUserShiftService>().StartUserSession();
        var page = RenderLogin();

        await SubmitAsync(page, "1", "1111");
        Assert.Contains("We Have Detected An Active Session", page.Find(".e-dialog").TextContent);
        Assert.Equal("http://localhost/Login", Navigation.Uri);

        // Confirming ends the other session and completes the login.
        await ClickAsync(page, "Ok");
        AssertLoggedInAs("1", Device);
        Assert.NotNull(Assert.Single(Store.Sessions).EndDate); // the session elsewhere was ended
    }

    [Fact]
    public async Task OfflineConfirmingEndsTheActiveSessionAndLogsTheUserIn()
    {
        await LogInOnlineAsync();
        await Get<PosUserShiftService>().StartUserSession();
        await Get<ISessionStorageService>().RemoveItemAsync("token"); // the session is another tab's
        var page = RenderLogin();
        await SubmitAsync(page, "1", "1111");
        // Going offline only after the submit means the session was detected online, but ending it
        // on confirm must happen in the local copy, which the assertion reads.
        SetOnline(false);

        await ClickAsync(page, "Ok");

        AssertLoggedInAs("1", Device);
        await using var db = await Db();
        Assert.NotNull(Assert.Single(db.UserSessions).EndDate);
    }

    [Fact]
    public async Task AUserWithoutAShiftOpensOneWithItsOpeningBalanceAndIsLoggedIn()
    {
        // Sets the stored device name before rendering, so this login and its new shift use
        // POS-02.
        await Get<ILocalStorageService>().SetItemAsync("Machine", "POS-02");
        var page = RenderLogin();

        await SubmitAsync(page, "2", "2222");
        Assert.Contains("Do You Want To Add a New Shift?", page.Find(".e-dialog").TextContent);
        await ClickAsync(page, "Yes");
        page.WaitForAssertion(() => Assert.Contains("Total", page.Find(".e-dialog").TextContent)); // denominations loaded (policy 30)
        await ClickAsync(page, "Ok");

        AssertLoggedInAs("2", "POS-02");
        var shiftUser = Store.ShiftUsers.Single(s => s.UserId == 2);
        // The new shift user's machine must be the device, and its id must equal the shiftUserId
        // claim in the issued token.
        Assert.Equal(("POS-02", TokenClaims()["shiftUserId"]), (shiftUser.MachineName, shiftUser.Id.ToString()));
        Assert.Equal(50m, shiftUser.OpeningBalance); // the profile's denominations: 3 x 10 + 1 x 20
    }

    [Fact]
    public async Task EachVisitToTheLoginPageLeavesOneConnectivityHandler()
    {
        RenderLogin();
        // Disposing the first page before rendering a second one checks that its connectivity
        // handler was removed.
        await DisposeComponentsAsync();

        RenderLogin();

        // OnConnect must hold exactly one delegate, the second page's.
        Assert.Single(Get<ConnectivityHelper>().OnConnect!.GetInvocationList());
    }

    [Fact]
    public async Task ConfigureRenamesTheDeviceForAUserWithThePermissionAndRefusesOneWithout()
    {
        var page = RenderLogin();
        // Configure is the div.Machine entry whose text contains the word; it is clicked after
        // credentials are typed, so the page checks that user's permission.
        var configure = () => page.FindAll("div.Machine").Single(d => d.TextContent.Contains("Configure")).ClickAsync(new());

        // User 3 lacks the permission: the message shows and no rename dialog opens.
        Type(page, "3", "3333");
        await configure();
        Assert.Equal("You Do Not Have Permission to Change Device", Message(page));
        Assert.Empty(page.FindAll(".e-dialog"));

        // User 1 has the permission, so the dialog opens and takes the new name.
        Type(page, "1", "1111");
        await configure();
        page.Find("input[placeholder='Point Of Sale Name']").Input("POS-03");
        await ClickAsync(page, "Ok");

        var saved = JSInterop.Invocations["localStorage.setItem"].Last(i => (string?)i.Arguments[0] == "Machine");
        // Blazored local storage stores values as JSON, which is why the saved value is a quoted
        // string.
        Assert.Equal("\"POS-03\"", saved.Arguments[1]);
        // The page shows the new name without a reload.
        Assert.Contains("POS-03", page.FindAll("div.Machine")[0].TextContent);
    }
}
