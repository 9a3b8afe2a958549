/*
 * Handles the cashier's work sessions and shifts. For most calls it checks ConnectivityHelper and
 * either calls the server API or falls back to the local ShiftsController. Sessions started or
 * ended online are copied into the local SQLite UserSessions table. Session lists and hours worked
 * are read only from that local table, filtered by the shift and user ids taken from the claims.
 * Each method that touches the database creates its own POSDbContext and disposes it in a finally
 * block, so no context outlives a call. Shift end and reconciliation calls send the cashier info
 * supplied by HelperMethods.
 */
using System.Net.Http;
using System.Net.Http.Json;
using PointOfSale.Client.Helpers;
using PointOfSale.Client.Data;
using System.Security.Claims;
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Components.Authorization;
using PointOfSale.Shared.ViewModels;
using PointOfSale.ViewModels;
using PointOfSale.Client.Services.HttpClients;
using Microsoft.EntityFrameworkCore;
using SqliteWasmHelper;

namespace PointOfSale.Client.Services;

public class PosUserShiftService
{
    private readonly ISqliteWasmDbContextFactory<POSDbContext> _dbContextFactory;
    private readonly HttpClientHelper httpClientHelper;
    private readonly HelperMethods _HerlperMethods;
    private readonly ShiftsController _shiftsController;
    private readonly ConnectivityHelper _connectivityHelper;
    public PosUserShiftService(ISqliteWasmDbContextFactory<POSDbContext> dbContextFactory, HttpClientHelper httpClientHelper, HelperMethods _HerlperMethods , ShiftsController shiftsController, ConnectivityHelper connectivityHelper)
    {
        this._dbContextFactory = dbContextFactory;
        this.httpClientHelper = httpClientHelper;
        this._HerlperMethods = _HerlperMethods;
        this._shiftsController = shiftsController;
        this._connectivityHelper = connectivityHelper;
    }

    /// <summary>
    /// Loads every local session row into memory, then keeps only those whose UserId and ShiftId
    /// both match the current claims.
    /// </summary>
    public async Task<IEnumerable<UserSessionView>> GetSessions()
    {
        POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
        try
        {
            var response = await dbContext.UserSessions.ToListAsync();
            var ( shiftId , userId) = await _HerlperMethods.GetShiftIdAndUserIdFromClaimsAsync();
            return response.Where(v => v.UserId == userId && v.ShiftId == shiftId).ToList();
        }
        finally
        {
            await dbContext.DisposeAsync();
        }
    }

    /// <summary>
    /// Adds up the closed local sessions of the current user and shift. For example, sessions of
    /// 5400 and 3725 seconds give 9125, which becomes 2 h 32 min 5 s.
    /// </summary>
    public async Task<TimeSpan> GetTotalHoursWorked()
    {
        POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
        try
        {
            var (shiftId, userId) = await _HerlperMethods.GetShiftIdAndUserIdFromClaimsAsync();
            // The query keeps only rows with an EndDate. StartDate is checked after loading, and
            // each session is truncated to whole seconds before the int sum.
            int totalSeconds = (await dbContext.UserSessions.Where(v => v.EndDate.HasValue && v.UserId == userId && v.ShiftId == shiftId).ToListAsync()).Where(session => session.StartDate.HasValue && session.EndDate.HasValue).Sum(session => (int)(session.EndDate - session.StartDate).Value.TotalSeconds);
            // This returns early for no closed sessions; the arithmetic below would also produce
            // zero.
            if(totalSeconds == 0)
            {
                return new TimeSpan(0, 0, 0);
            }
            
            // Hours are not capped at 23; the TimeSpan constructor carries any excess into Days.
            var totalHours = totalSeconds / 3600;
            var totalMinutes = totalSeconds % 3600 / 60;
            var totalRemainingSeconds = totalSeconds % 60;

            return new TimeSpan(totalHours, totalMinutes, totalRemainingSeconds);
        }
        finally
        {
            await dbContext.DisposeAsync();
        }
    }

    /// <summary>
    /// When online, the server opens the session and the returned row is stored locally, marked as
    /// not started offline. A null reply stores nothing. When offline, the controller records the
    /// session.
    /// </summary>
    public async Task StartUserSession()
    {
        if (await _connectivityHelper.IsOnline())
        {
            var response = await httpClientHelper.Update<UserSessionView>("api/Shifts/StartSession");
            if (response is not null)
            {
                response.StartedOffline = false;
                POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                try
                {
                    await dbContext.UserSessions.AddAsync(response);
                    await dbContext.SaveChangesAsync();
                }
                finally
                {
                    await dbContext.DisposeAsync();
                }
            }
        }
        else
        {
            await _shiftsController.StartSession();
        }
    }

    /// <summary>
    /// When online, the server's ended session replaces any local row with the same Id and is
    /// returned, even when null. When offline, the controller's result is returned. Any exception
    /// is logged and rethrown.
    /// </summary>
    public async Task<UserSessionView> EndUserSession()
    {
        try
        {
            if (await _connectivityHelper.IsOnline())
            {
                var response = await httpClientHelper.Update<UserSessionView>("api/Shifts/EndSession");
                POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                try
                {
                    if (response is not null)
                    {
                        var entity = await dbContext.UserSessions.Where(v => v.Id == response.Id).FirstOrDefaultAsync();
                        if(entity is not null)
                        {
                            // The old row is deleted and saved before the insert, so the server
                            // copy can go in under the same Id without a key clash.
                            dbContext.UserSessions.Remove(entity);
                            await dbContext.SaveChangesAsync();
                        }
                        await dbContext.UserSessions.AddAsync(response);
                        await dbContext.SaveChangesAsync();
                    }
                    return response;
                }
                finally
                {
                    await dbContext.DisposeAsync();
                }
            }
            return await _shiftsController.EndSession();
        }
        catch (Exception ex)
        {
            WriteErrorInConsole.WriteToConsole("EndSession", "PosUserShiftService", ex.Message, ex.InnerException);
            throw;
        }
    }

    /// <summary>
    /// Online, the server's answer is used; offline, the answer comes from local session data
    /// through the controller.
    /// </summary>
    public async Task<bool> CheckUserHasActiveSession()
    {
        if (await _connectivityHelper.IsOnline())
        {
            return await httpClientHelper.Get<bool>("api/Shifts/CheckSession");
        }
        else
        {
            return await _shiftsController.CheckUserSessions();
        }
    }

    /// <summary>
    /// Sends the cashier info to end the shift. Offline, the controller ends it with ReconcilShift
    /// set to false.
    /// </summary>
    public async Task<ShiftUserBaseView> EndUserShiftFromTheErp()
    {
        ShiftUserView Info = await _HerlperMethods.GetCashierInfo();
        if (await _connectivityHelper.IsOnline())
        {
            // The cashier info is posted, and the server returns the updated shift.
            return await httpClientHelper.Update<ShiftUserBaseView, ShiftUserBaseView>("api/Shifts/EndShift",Info);
        }
        else
        {
            return await _shiftsController.EndShift(Info , ReconcilShift: false);
        }
    }
    
    /// <summary>
    /// Posts the cashier info to the server's ReconcilShiftFromPos endpoint, or, when offline,
    /// passes it to the controller method of the same name.
    /// </summary>
    public async Task<ShiftUserBaseView> UpdateUserShiftFromTheErp()
    {
        ShiftUserView Info = await _HerlperMethods.GetCashierInfo();
        if (await _connectivityHelper.IsOnline())
        {
            return await httpClientHelper.Update<ShiftUserBaseView, ShiftUserBaseView>("api/Shifts/ReconcilShiftFromPos",Info);
        }
        else
        {
            return await _shiftsController.ReconcilShiftFromPos(Info);
        }
    }

    /// <summary>
    /// Has no connectivity branch of its own; it hands the flag, false by default, straight to
    /// HelperMethods.EndCashierShift.
    /// </summary>
    public async Task<ShiftUserView> EndUserShift(bool ReconcilationRequired = false)
    {
        return await _HerlperMethods.EndCashierShift(ReconcilationRequired);
    }

    /// <summary>
    /// Offline, this ends the shift through the controller with the reconcile flag set to true,
    /// unlike EndUserShiftFromTheErp, which passes false.
    /// </summary>
    public async Task<ShiftUserView> ReconcilUserSesion()
    {
        ShiftUserView Info = await _HerlperMethods.GetCashierInfo();
        if (await _connectivityHelper.IsOnline())
        {
            return await httpClientHelper.Update<ShiftUserView, ShiftUserView>("api/Shifts/ReconcilShift",Info);
        }
        else
        {
            return await _shiftsController.EndShift(Info , true);
        }
    }

    /// <summary>
    /// Always calls the server, with no offline fallback. The query uses the claim ids plus the
    /// cashier info Id as UserShiftId.
    /// </summary>
    public async Task<string> GenerateXReportFromERP()
    {
        var (ShiftId, UserId) = await _HerlperMethods.GetShiftIdAndUserIdFromClaimsAsync();
        var User = await _HerlperMethods.GetCashierInfo();
        return await httpClientHelper.Get<string>($"api/PosReports/UserXReport?ShiftId={ShiftId}&UserId={UserId}&UserShiftId={User.Id}");
    }

    /// <summary>
    /// Online, the change request is posted to the server and its bool result is returned.
    /// </summary>
    public async Task<bool> ChangePasswrod(ChangePasswordView changePassword)
    {
        if (await _connectivityHelper.IsOnline())
        {
            return await httpClientHelper.Add<bool, ChangePasswordView>("api/Auth/ChangePassword" ,changePassword);
        }
        else
        {
            // Offline, no local attempt is made; the caller always gets this exception.
            throw new Exception("Password Reset Cannot Be Done Offline!");
        }
    }
}
