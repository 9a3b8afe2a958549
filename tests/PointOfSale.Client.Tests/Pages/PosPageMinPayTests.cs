extern alias server;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Neodynamic.Blazor;
using PointOfSale.Client.Auth;
using PointOfSale.Client.Services;
using PointOfSale.Client.Services.HttpClients;
using PointOfSale.Shared.ViewModels;
using UglyToad.PdfPig;
using PosPageMin = PointOfSale.Client.Pages.PosPageMin;

namespace PointOfSale.Client.Tests.Pages;

/// <summary>Issue 9's jobs on the billing page, online against the stand-in, printing into a temporary folder.</summary>
public class PosPageMinPayTests : OnlineTerminal, IClassFixture<WebApplicationFactory<Program>>
{
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
    readonly string jobs = Path.Combine(Path.GetTempPath(), $"pos-jobs-{Guid.NewGuid():N}");

    /// <summary>The program itself serves the receipt templates and the font from its wwwroot.</summary>
    public PosPageMinPayTests(WebApplicationFactory<Program> client)
    {
        Services.AddScoped(_ => new LocalApiService(client.CreateClient()));
    }

    server::PosServer.Store Store => PosServer.Services.GetRequiredService<server::PosServer.Store>();

    async Task<IRenderedComponent<PosPageMin>> OpenPage(string user = "1", string password = "1111")
    {
        Configuration["PrintManager:OutputFolder"] = jobs;
        Get<JSPrintManager>().Start("", 27443, "127.0.0.1");
        await Get<AuthService>().Login(new userAuth { Id = user, Password = password, DeviceInfo = "GalneZa POS" });
        await Get<PosUserShiftService>().StartUserSession();
        Get<NavigationManager>().NavigateTo("/PosPageMin");
        var page = Render<PosPageMin>();
        page.WaitForElement("#Barcode-line", Wait);
        return page;
    }

    static async Task Type(IRenderedComponent<PosPageMin> page, string text)
    {
        var box = page.Find("#Barcode-line");
        box.Input(text);
        await page.Find("#Barcode-line").KeyDownAsync(new KeyboardEventArgs { Key = "Enter", Code = "Enter" });
    }

    /// <summary>Scans the lines, then types the tendered amount, presses PAY and picks the payment type.</summary>
    static async Task Sell(IRenderedComponent<PosPageMin> page, string scan)
    {
        await Type(page, scan);
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("#lines tbody tr")), Wait);
    }

    static async Task Pay(IRenderedComponent<PosPageMin> page, string amount, string type = "Cash")
    {
        page.Find("#Barcode-line").Input(amount);
        await page.Find(".final-button.pay").ClickAsync(new MouseEventArgs());
        page.WaitForElement(".payment-type", Wait);
        await page.FindAll(".payment-type").Single(e => e.TextContent.Trim() == type).ClickAsync(new MouseEventArgs());
    }

    string Receipt()
    {
        var file = Directory.GetFiles(jobs, "*.pdf").OrderBy(f => f).Last();
        using var pdf = PdfDocument.Open(file);
        return string.Join(" ", pdf.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
    }

    [Fact]
    public async Task TenPaidOnSevenFiftyGivesTwoFiftyChangeStatusPaidAndAReceiptWithTheLinesAndTheChange()
    {
        var page = await OpenPage();
        await Sell(page, "25*6001000000028"); // 25 x Water 0.300, no tax: 7.500

        await Pay(page, "10");

        page.WaitForAssertion(() => Assert.Equal(2, Assert.Single(Store.Invoices).StatusId), Wait);
        var payment = Assert.Single(Store.Invoices[0].InvoicePayments!);
        Assert.Equal((7.5m, 2.5m), (payment.Amount, payment.ExtraAmount));
        page.WaitForAssertion(() => Assert.Contains("2.500", page.Find(".balance-info").TextContent), Wait);
        var receipt = Receipt();
        Assert.Contains("Water 1 l", receipt);
        Assert.Contains("Quantity: 25", receipt);
        Assert.Contains("Cash Amount: 7.5 ExtraAmount: 2.5", receipt);
        Assert.Contains("Balance: -2.5", receipt);
        Assert.Single(Directory.GetFiles(jobs, "*_commands.bin")); // the drawer opened
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (Directory.Exists(jobs)) Directory.Delete(jobs, true);
    }
}
