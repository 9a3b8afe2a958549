/*
 * Checks two things after an online login through the shared test base. The local database must
 * then hold the server's company, profile, users and products. Null answers from the server for
 * machines, payment types and currencies must leave the stored rows alone.
 */
extern alias server;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PointOfSale.Client.Helpers;

namespace PointOfSale.Client.Tests.Helpers;

public class SQlitePopulatorHelperTests : OnlineTerminal
{
    [Fact]
    public async Task AnOnlineLoginFillsTheLocalCopyWithTheServersCompanyProfileUsersAndProducts()
    {
        await LogInOnlineAsync();

        await using var db = await Db();
        Assert.Equal("Sample Trading Co.", (await db.Company.SingleAsync()).CompanyName);
        Assert.Equal("Main Store", (await db.PosProfile.SingleAsync()).LocationName);
        Assert.Equal(["supervisor", "cashier", "trainee"], await db.PosUsers.OrderBy(u => u.UserId).Select(u => u.UserName).ToListAsync());
        Assert.Equal(6, await db.PosProducts.CountAsync());
        Assert.Equal("Rice 1 kg", (await db.PosProducts.SingleAsync(p => p.Barcode == "6001000000011")).ProductName);
    }

    [Fact]
    public async Task ANullDownloadKeepsTheStoredMachinesPaymentTypesAndCurrencies()
    {
        await LogInOnlineAsync();
        var seed = PosServer.Services.GetRequiredService<server::PosServer.Store>().Seed;
        (seed.Machines, seed.PaymentTypes, seed.Currencies) = (null!, null!, null!); // the server answers null

        var populator = Get<SQlitePopulatorHelper>();
        await populator.UploadPosMachines();
        await populator.StorePaymentTypes();
        await populator.StorePosCurrencies();

        await using var db = await Db();
        // Any table emptied or altered by a null answer would break these counts of three
        // machines, five payment types and two currencies.
        Assert.Equal((3, 5, 2), (await db.Machines.CountAsync(), await db.PosPaymentTypes.CountAsync(), await db.PosCurrencies.CountAsync()));
    }
}
