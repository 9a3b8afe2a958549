/*
 * Runs the billing flow from the home screen to a printed receipt against a running copy of the
 * program, which serves the receipt templates over HTTP. The constructor starts that host with
 * Kestrel on a free loopback port and points the client's local base address at it; Dispose shuts
 * it down after the base class. The single test opens the printer and billing cards, sells one
 * product, pays in cash and reads the PDF written to a temporary output folder.
 */
extern alias server;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using UglyToad.PdfPig;
using Home = PointOfSale.Client.Pages.Home;
using PosPage = PointOfSale.Client.Pages.PosPage;

namespace PointOfSale.Client.Tests.Pages;

public class PosPageTests : OnlineTerminal
{
    server::PosServer.Store Store => PosServer.Services.GetRequiredService<server::PosServer.Store>();
    readonly WebApplicationFactory<Program> client = new();

    /// <summary>The receipt templates come from the program's own address: the program serves them on a loopback port.</summary>
    public PosPageTests()
    {
        // Port 0 lets the operating system pick a free port; the address can only be read after
        // StartServer.
        client.UseKestrel(0);
        client.StartServer();
        // The trailing slash makes relative template paths resolve under the host's address.
        Configuration["ApplicationSettings:LocalBaseAddress"] = client.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First() + "/";
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        client.Dispose();
    }

    /// <summary>
    /// Single throws unless exactly one card carries the title.
    /// </summary>
    static Task ClickCard(IRenderedComponent<Home> home, string title) =>
        home.FindAll(".nav-card").Single(c => c.QuerySelector(".nav-card-title")!.TextContent == title).ClickAsync(new());

    [Fact]
    public async Task WithoutPolicy17TheBillingCardOpensThePageWhereAProductIsSoldPaidAndItsReceiptPrinted()
    {
        // A fresh folder per run, so the PDF found below can only be this test's.
        var folder = Directory.CreateTempSubdirectory("pos-jobs-").FullName;
        Configuration["PrintManager:OutputFolder"] = folder;
        Store.Profile.PosProfilePolicies.Single(p => p.PolicyId == 17).IsActive = false;
        await LogInOnlineAsync();
        Get<NavigationManager>().NavigateTo("/");
        var home = Render<Home>();
        home.WaitForElement(".nav-card", TimeSpan.FromSeconds(10));
        await ClickCard(home, "Connect Printer");
        await ClickCard(home, "Billing");
        Assert.Equal("http://localhost/PosPage", Get<NavigationManager>().Uri);

        var page = Render<PosPage>();
        var barcode = page.WaitForElement("#Barcode-line", TimeSpan.FromSeconds(5));
        barcode.Input("6001000000011");
        await barcode.KeyDownAsync(new KeyboardEventArgs { Key = "Enter", Code = "Enter" });
        page.WaitForAssertion(() => Assert.Contains("Rice 1 kg", page.Find("#lines tbody").TextContent), TimeSpan.FromSeconds(5));
        var invoice = Assert.Single(Store.Invoices);
        // An amount typed in before paying; the summary then shows change back.
        page.Find("#Barcode-line").Input("5");
        await page.Find(".final-button.pay").ClickAsync(new());
        await page.FindAll(".payment-type").Single(t => t.TextContent == "Cash").ClickAsync(new());

        page.WaitForAssertion(() => Assert.Equal(2, invoice.StatusId), TimeSpan.FromSeconds(5)); // paid
        Assert.Contains("Change Back", page.Find(".summary-lines").TextContent);
        // Exactly one PDF must have been written; the text of its pages is joined for the checks.
        using var receipt = PdfDocument.Open(Assert.Single(Directory.GetFiles(folder, "*.pdf")));
        var text = string.Concat(receipt.GetPages().Select(p => p.Text));
        Assert.Contains("Rice 1 kg", text);
        Assert.Contains("Cash", text);
        Directory.Delete(folder, true);
    }
}
