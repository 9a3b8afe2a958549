using PointOfSale.Client.Authentication;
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
        Assert.Empty(JSInterop.Invocations["sessionStorage.setItem"]);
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
        Assert.Equal((ShiftId, UserId), await helpers.GetShiftIdAndUserIdFromClaimsAsync());
        Assert.Equal(Machine, await helpers.SetDeviceInfo());
    }
}
