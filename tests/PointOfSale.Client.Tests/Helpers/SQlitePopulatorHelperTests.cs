using Microsoft.EntityFrameworkCore;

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
}
