/*
 * Checks the offline shift flow. After a local login, starting a session must attach it to the
 * logged-in shift's shift user. Ending the shift from the ERP without reconciling must leave no
 * active session.
 */
using PointOfSale.Client.Services;
using PointOfSale.ViewModels;

namespace PointOfSale.Client.Tests.Services;

public class ShiftsControllerTests : OfflineTerminal
{
    [Fact]
    public async Task OfflineASessionStartsOnTheShiftUserOfTheLoggedInShift()
    {
        // A second row for the same user and machine is saved before login, so the session has to
        // match the logged-in shift rather than any row of that user.
        await using (var db = await Db())
        {
            db.ShiftUsers.Add(new ShiftUserView { Id = 4, ShiftId = 2, UserId = UserId, MachineId = 1, MachineName = Machine, StatusId = 4 }); // an earlier, reconciled shift
            await db.SaveChangesAsync();
        }
        await LogInAsync();

        var session = await Get<ShiftsController>().StartSession();

        Assert.Equal((ShiftId, ShiftUserId), (session.ShiftId, session.ShiftUserId));
    }

    [Fact]
    public async Task OfflineEndingTheShiftWithoutReconcilingEndsTheUsersSession()
    {
        await LogInAsync();
        var shifts = Get<PosUserShiftService>();
        // A session is opened first, so the assertion shows that ending the shift closed it.
        await shifts.StartUserSession();

        await shifts.EndUserShiftFromTheErp();

        Assert.False(await shifts.CheckUserHasActiveSession());
    }
}
