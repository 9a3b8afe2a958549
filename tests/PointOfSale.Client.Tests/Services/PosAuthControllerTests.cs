/*
 * Runs the offline auth controller against the local database set up by OfflineTerminal. The tests
 * check that a wrong password is refused on each path, and that a good login writes a JWT carrying
 * the shift user's claims.
 */
using PointOfSale.Client.Authentication;
using PointOfSale.Client.Data;
using PointOfSale.Client.Helpers;
using PointOfSale.Client.Services;
using PointOfSale.Shared.ViewModels;
using JsonException = PointOfSale.Client.Shared.ViewModels.JsonException;

namespace PointOfSale.Client.Tests.Services;

public class PosAuthControllerTests : OfflineTerminal
{
    [Fact]
    public async Task OfflineLoginRefusesAWrongPassword()
    {
        var error = await Assert.ThrowsAsync<JsonException>(() =>
            Get<PosAuthController>().OfflineLogin(new userAuth { Id = UserId.ToString(), Password = "wrong", DeviceInfo = Machine }));

        Assert.Equal("Invalid Id or Password!", error.Message);
        // No sessionStorage.setItem call is made, so a refused login leaves nothing stored in the
        // session.
        Assert.Empty(JSInterop.Invocations["sessionStorage.setItem"]);
    }

    [Fact]
    public async Task OfflineTheDeviceNameTheOpeningBalanceAndASupervisorCheckRefuseAWrongPassword()
    {
        await using (var db = await Db())
        {
            // Granting this permission means the right password can pass CheckNamePermission, so a
            // wrong password is the only reason left for it to fail.
            db.UserPermissins.Add(new UserPermissions { UserId = UserId, PermName = "Change POS Device Name" });
            await db.SaveChangesAsync();
        }
        var auth = Get<PosAuthController>();
        var wrong = new userAuth { Id = UserId.ToString(), Password = "wrong" };

        Assert.Equal("Invalid Id or Password!", (await Assert.ThrowsAsync<JsonException>(() => auth.CheckNamePermission(wrong))).Message);
        Assert.Equal("Invalid Id or Password!", (await Assert.ThrowsAsync<JsonException>(() => auth.GetUserProfileOpeningBalance(wrong))).Message);
        // A failed supervisor check returns false, where the two calls before it throw.
        Assert.False(await auth.CheckPerm(new CheckPermView { Id = UserId.ToString(), Password = "wrong", Claim = "Billing page" }));
        Assert.True((await auth.CheckNamePermission(new userAuth { Id = UserId.ToString(), Password = Password })).HasPermission);
        Assert.True(await auth.CheckPerm(new CheckPermView { Id = UserId.ToString(), Password = Password, Claim = "Billing page" }));
    }

    [Fact]
    public async Task OfflineLoginWritesATokenCarryingTheShiftUsersClaims()
    {
        var claims = JwtParser.ParseClaimsFromJwt(await LogInAsync()).ToDictionary(c => c.Type, c => c.Value);

        Assert.Equal(UserId.ToString(), claims["id"]);
        Assert.Equal(ShiftId.ToString(), claims["shiftId"]);
        Assert.Equal(ShiftUserId.ToString(), claims["shiftUserId"]);
        Assert.Equal(ShiftStart.ToShortDateString(), claims["date"]);
        Assert.Equal(Machine, claims["machine"]);
        Assert.Equal("cashier", claims["unique_name"]);
        var helpers = Get<HelperMethods>();
        // The helpers read the shift and user ids and the device back out of the token that was
        // just written.
        Assert.Equal((ShiftId, UserId), await helpers.GetShiftIdAndUserIdFromClaimsAsync());
        Assert.Equal(Machine, await helpers.SetDeviceInfo());
    }
}
