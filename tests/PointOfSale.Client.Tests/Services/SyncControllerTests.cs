/*
 * Runs the client against an in-process server to check synchronisation, reading the server's
 * Store service so tests can assert on what it received. One test makes an invoice while the
 * terminal is offline and syncs twice once it is back online. It then checks that the server holds
 * exactly one copy, tied to the active shift user and to a session marked as started offline. The
 * other drives the sync dialog through upload and re-login, and watches the hub connection the
 * whole time to prove it never drops.
 */
extern alias server;
using Bunit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PointOfSale.Client.Components;
using PointOfSale.Client.Helpers;
using PointOfSale.Client.Services;

using PointOfSale.Shared.ViewModels;
namespace PointOfSale.Client.Tests.Services;

public class SyncControllerTests : OnlineTerminal
{
    server::PosServer.Store Store => PosServer.Services.GetRequiredService<server::PosServer.Store>();

    [Fact]
    public async Task AnInvoiceMadeOfflineReachesTheServerOnceHoweverOftenItIsSynced()
    {
        await LogInOnlineAsync();
        // Going offline after an online login means the session and the invoice below are created
        // only in the local database.
        SetOnline(false);
        await Get<ShiftsController>().StartSession();
        await using (var db = await Db())
        {
            var rice = await db.PosProducts.SingleAsync(p => p.Id == 1);
            var line = new InvoiceDetailViewModel { ProductBarcodeId = rice.Id, ProductCode = rice.Barcode, Price = rice.Price, Quantity = "2", Amount = 2 * rice.Price, Tax = 0.5m, TaxPercentage = rice.Tax };
            await Get<PosInvoicesController>().NewInvoice(new InvoiceHeaderViewModel { InvoiceDetails = { line } }, null!, "Billing page");
        }
        SetOnline(true);

        // The second sync is the point of the test: it must not upload the invoice again, which
        // Assert.Single on the server's invoices enforces.
        await Get<SyncController>().SyncOfflineData();
        await Get<SyncController>().SyncOfflineData();

        await using var local = await Db();
        var made = await local.Invoices.SingleAsync();
        var stored = Assert.Single(Store.Invoices);
        Assert.Equal((made.InvoiceGuid, true, 5.50m, 1), (stored.InvoiceGuid, stored.isMadeOffline, stored.GrandTotal, stored.InvoiceDetails.Count));
        // The server must link the offline invoice and session to its own shift user, not to local
        // ids.
        var shiftUser = Store.ActiveShiftUser(1);
        Assert.Equal((shiftUser.ShiftId, shiftUser.Id), (stored.ShiftId, stored.ShiftUserId));
        var session = Assert.Single(Store.Sessions);
        Assert.Equal((true, shiftUser.Id), (session.StartedOffline, session.ShiftUserId));
    }

    [Fact]
    public async Task AfterTheUploadTheSyncDialogAsksForThePasswordToSignBackIn()
    {
        await LogInOnlineAsync();
        // A sync log entry gives the dialog something to upload; after SYNC every log must be
        // marked as synced.
        await Get<HelperMethods>().AddSyncLog();
        var dialog = Render<OfflineSync>();

        await dialog.FindAll(".e-dialog button").Single(b => b.TextContent.Contains("SYNC")).ClickAsync(new());

        dialog.WaitForAssertion(() => Assert.Contains("Re-Login to continue Shift", dialog.Markup), TimeSpan.FromSeconds(5));
        Assert.All(await Get<HelperMethods>().GetAllSyncLogs(), log => Assert.True(log.IsSynced));
        dialog.Find("input[placeholder='User ID']").Input("1");
        dialog.Find("input[type=password]").Input("1111");
        var hub = Get<SignalrConnectionHelper>();
        Assert.True(hub.IsConnected());
        using var signedIn = new CancellationTokenSource(TimeSpan.FromSeconds(20)); // the watch ends even if the re-login fails
        var hubReadDown = Task.Run(() => // read throughout the re-login, as the connectivity monitor does
        {
            // Down stays true once any single read sees the hub disconnected. The loop spins until
            // the token is cancelled, either after the dialog closes or after 20 seconds.
            var down = false;
            while (!signedIn.IsCancellationRequested) down |= !hub.IsConnected();
            return down;
        });
        await dialog.FindAll(".e-dialog button").Single(b => b.TextContent.Contains("Submit")).ClickAsync(new());
        // The dialog disappearing marks the end of the re-login, so the watch is stopped right
        // after it.
        dialog.WaitForAssertion(() => Assert.Empty(dialog.FindAll(".e-dialog")), TimeSpan.FromSeconds(10));
        signedIn.Cancel();
        Assert.False(await hubReadDown); // the live hub is kept, not replaced by one not yet started
    }
}
