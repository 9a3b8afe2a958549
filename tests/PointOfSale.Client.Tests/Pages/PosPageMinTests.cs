extern alias server;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using PointOfSale.Client.Auth;
using PointOfSale.Client.Services;
using PointOfSale.Shared.ViewModels;
using PosPageMin = PointOfSale.Client.Pages.PosPageMin;

namespace PointOfSale.Client.Tests.Pages;

public class PosPageMinTests : OnlineTerminal
{
    server::PosServer.Store Store => PosServer.Services.GetRequiredService<server::PosServer.Store>();

    [Fact]
    public async Task AfterAnOnlineLoginAScannedBarcodeOpensTheInvoiceWithItsLineAndTotal()
    {
        await Get<AuthService>().Login(new userAuth { Id = "1", Password = "1111", DeviceInfo = "GalneZa POS" });
        await Get<PosUserShiftService>().StartUserSession();
        Get<NavigationManager>().NavigateTo("/PosPageMin");
        var page = Render<PosPageMin>();
        var barcode = page.WaitForElement("#Barcode-line", TimeSpan.FromSeconds(5));

        barcode.Input("2*6001000000011");
        await barcode.KeyDownAsync(new KeyboardEventArgs { Key = "Enter", Code = "Enter" });

        page.WaitForAssertion(() => Assert.Contains("Rice 1 kg", page.Find("#lines tbody").TextContent), TimeSpan.FromSeconds(5));
        var invoice = Assert.Single(Store.Invoices);
        Assert.Equal("2", Assert.Single(invoice.InvoiceDetails).Quantity);
        Assert.Contains(invoice.GrandTotal.ToString("N3"), page.Find(".summary-lines").TextContent);
    }
}
