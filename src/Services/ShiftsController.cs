/*
 * Opens, checks and closes a cashier's work sessions and ends or reconciles their shift rows in
 * the local POSDbContext. Each method creates its own context from the factory and disposes it
 * before returning. The shift and user come from claims through HelperMethods, or from the
 * ShiftUserView passed in. StartSession inserts a UserSessions row tied to the user's not-ended
 * ShiftUsers row, and CheckUserSessions reports whether such a session is still open. EndShift and
 * ReconcilShiftFromPos refuse while invoices are pending, then set the shift status through
 * UpdateUserShift. Only EndShift goes on to close the user's sessions.
 */
using PointOfSale.Client.Enums;
using Microsoft.EntityFrameworkCore;
using PointOfSale.Client.Data;
using PointOfSale.Client.Helpers;
using PointOfSale.Shared.ViewModels;
using PointOfSale.ViewModels;
using SqliteWasmHelper;

namespace PointOfSale.Client.Services;
public class ShiftsController
{
    private readonly HelperMethods _helperMethods;
    private readonly ISqliteWasmDbContextFactory<POSDbContext> _dbContextFactory;
    /// <summary>
    /// Only the factory is kept, not a context, so no tracked entities are shared between calls.
    /// </summary>
    public ShiftsController(HelperMethods helperMethods, ISqliteWasmDbContextFactory<POSDbContext> dbContextFactory)
    {
        _helperMethods=helperMethods;
        _dbContextFactory=dbContextFactory;
    }
    public async Task<UserSessionView> StartSession()
    {
        try
        {
            using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
            (int shiftId, int userId) = await _helperMethods.GetShiftIdAndUserIdFromClaimsAsync();
            // The user's row in the shift taken from the claims is accepted when it is not ended
            // (StatusId 3).
            ShiftUserView? checkUserInShift = dbContext.ShiftUsers.FirstOrDefault(v => v.UserId==userId && v.ShiftId==shiftId && v.StatusId!=3);
            if (checkUserInShift==null)
            {
                throw new Exception("User has no shifts!");
            }

            // With Id 0 the database assigns the key on insert, so the returned entity carries the
            // new Id after saving. StartDate uses local time, not UTC.
            UserSessionView userSession = new ()
            {
                Id=0,
                ShiftId=shiftId,
                UserId=userId,
                ShiftUserId=checkUserInShift.Id,
                StartDate=DateTime.Now,
                EndDate=null,
                ConnectionString=string.Empty,
                StartedOffline=true,
            };

            // AddAsync only starts tracking the row. Nothing is written until SaveChangesAsync
            // runs on the next line.
            var Response = await dbContext.UserSessions.AddAsync(userSession);
            await dbContext.SaveChangesAsync();
            return Response.Entity;
        }
        catch (Exception ex)
        {
            WriteErrorInConsole.WriteToConsole("StartSession", "ShiftsController", ex.Message, ex.InnerException);
            // Logging happens first, then the original exception is rethrown with its stack
            // intact.
            throw;
        }
    }
    public async Task<UserSessionView> EndSession()
    {
        try
        { 
            // All of the work is done by HelperMethods.EndSession. The private EndUserSession
            // below is a separate path, reached only from EndShift.
            return await _helperMethods.EndSession();
        }
        catch (Exception ex)
        {
            WriteErrorInConsole.WriteToConsole("EndSession", "ShiftsController", ex.Message, ex.InnerException);
            throw;
        }
    }
    public async Task<bool> CheckUserSessions()
    {
        // The context is created outside the try, so a failure here is neither caught nor
        // disposed. Failures inside the try are not logged and reach the caller after disposal.
        POSDbContext dbContext= await _dbContextFactory.CreateDbContextAsync();
        try
        {
            (int shiftId, int userId) = await _helperMethods.GetShiftIdAndUserIdFromClaimsAsync();
            // Any session with no EndDate for this user and shift counts, whatever its ShiftUserId
            // is.
            UserSessionView? session =await dbContext.UserSessions.FirstOrDefaultAsync(v => v.UserId==userId && v.ShiftId==shiftId && v.EndDate==null);
            return (session!=null);
            
        }
        finally
        {
            if (dbContext!=null)
            {
                await dbContext.DisposeAsync();
            }
        }

    }
    public async Task<ShiftUserView> EndShift(ShiftUserView shift, bool ReconcilShift)
    {
        try
        {
            var PendingInvoice = await _helperMethods.UserHasPendingInvoice(shift.UserId,shift.Id,InvoiceStatuses.Pending);
            var PendingProforma =await _helperMethods.UserHasPendingInvoice(shift.UserId,shift.Id,InvoiceStatuses.PerformaPending);
            // With a pending regular invoice the message reads "User Has A Pending  Invoice", with
            // two spaces. With only a proforma pending it reads "User Has A Pending Proforma
            // Invoice". When both are pending, the regular wording is used.
            if (PendingInvoice||PendingProforma)
            {
                throw new Exception($"User Has A Pending {(PendingInvoice?"":"Proforma")} Invoice");
            }
            // The new shift status is saved before any session is closed. Errors from
            // EndUserSession are swallowed, so the updated shift is returned even when no open
            // session could be found.
            shift = await UpdateUserShift(shift,ReconcilShift);
            try
            {
                
                await EndUserSession(shift.UserId);
            }
            catch (Exception)
            {
            }
            return shift;
        }
        catch (Exception ex)
        {
            WriteErrorInConsole.WriteToConsole("EndShift", "ShiftsController", ex.Message, ex.InnerException);
            throw;
        }
    }
    public async Task<ShiftUserView> ReconcilShiftFromPos( ShiftUserView shift)
    {
        try
        {
            var PendingInvoice = await _helperMethods.UserHasPendingInvoice(shift.UserId,shift.Id,InvoiceStatuses.Pending);
            var PendingProforma =await _helperMethods.UserHasPendingInvoice(shift.UserId,shift.Id,InvoiceStatuses.PerformaPending);
            if (PendingInvoice||PendingProforma)
            {
                throw new Exception($"User Has A Pending {(PendingInvoice?"":"Proforma")} Invoice");
            }
            // The shift is always marked as reconciled, and unlike EndShift no session is closed
            // here. Errors are logged under the "EndShift" label.
            return await UpdateUserShift(shift,true);
        }
        catch (Exception ex)
        {
            WriteErrorInConsole.WriteToConsole("EndShift", "ShiftsController", ex.Message, ex.InnerException);
            throw;
        }
    }
    private async Task<UserSessionView> EndUserSession(int userId)
    {
        try
        {
            using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();

            var ActiveShifts =await _helperMethods.ActiveShifts();
            if (ActiveShifts == null)
            {
                ActiveShifts = new List<int>();
            }
            // The shift row has just been ended (StatusId 3) or reconciled (4) by EndShift, so any
            // status matches. When several active shifts match, the one with the highest ShiftId
            // is taken. If ActiveShifts returns null it becomes an empty list, so nothing matches
            // and the method throws.
            var currShift = await dbContext.ShiftUsers.Where(v => ActiveShifts.Contains(v.ShiftId) && v.UserId==userId).OrderByDescending(x=>x.ShiftId).FirstOrDefaultAsync();
            
            if (currShift==null)
            {
                throw new Exception("User has no shifts");
            }
            // Ordering by Id and taking the last row picks the newest open session for that exact
            // shift row.
            UserSessionView ?CurrentSession = await dbContext.UserSessions.Where(v => v.EndDate==null && v.UserId ==currShift.UserId && v.ShiftId== currShift.ShiftId && v.ShiftUserId==currShift.Id).OrderBy(s=>s.Id).LastOrDefaultAsync();
            if (CurrentSession==null)
            {
                throw new Exception("User has no open session");
            }

            CurrentSession.EndDate=DateTime.Now;

            // This query covers every open session of the user across all shifts. EF Core returns
            // the already-tracked instance for CurrentSession, so that session is stamped again in
            // the loop.
            List<UserSessionView> OpenUserSessions = await dbContext.UserSessions.Where(v => v.UserId ==userId && v.EndDate==null).ToListAsync();

            if (OpenUserSessions.Count>0)
            {
                foreach (var item in OpenUserSessions)
                {
                    item.EndDate = DateTime.Now;
                }
            }

            // A single SaveChangesAsync commits all the EndDate changes together.
            await dbContext.SaveChangesAsync();

            return CurrentSession;

        }
        catch (Exception ex)
        {
            WriteErrorInConsole.WriteToConsole("EndSession", "ShiftsController", ex.Message, ex.InnerException);
            throw;
        }
    }
    private async Task<ShiftUserView> UpdateUserShift(ShiftUserView shift, bool isReconcile)
    {
        try
        {
            using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
            // Only invoices with the Pending status are checked here, matched by shift.ShiftId.
            // Proforma-pending invoices do not block this step.
            var hasPendingInvoice =await dbContext.Invoices.AnyAsync(v => v.StatusId==InvoiceStatuses.Pending &&v.ShiftId ==shift.ShiftId && v.UserId==shift.UserId);
            
            if (hasPendingInvoice)
            {
                throw new Exception("User has a pending invoice, can't end his shift");
            }
            // Filtering on the row key Id yields at most one row, so the ordering does not change
            // which row is returned.
            ShiftUserView? session = await dbContext.ShiftUsers.Where(v => v.UserId ==shift.UserId && v.ShiftId==shift.ShiftId && v.Id == shift.Id).OrderByDescending(v=>v.Id).FirstOrDefaultAsync();
            
            if (session==null)
            {
                throw new Exception("User Session not available");
            }
            // A shift row still in the pending status can be neither ended nor reconciled.
            if (session.StatusId==(byte)ShiftUserStatusesEnum.enPending)
            {
                throw new Exception("Session is pending");
            }

            // StatusId 4 marks a reconciled shift and 3 an ended one; StartSession treats only 3
            // as finished, so a reconciled shift still counts as one the user can open a session
            // on.
            session.StatusId = isReconcile == true ? (byte)4 : (byte)3;
            // EndingDate is stored as text in the current culture's default date format.
            session.EndingDate =DateTime.Now.ToString();
            await dbContext.SaveChangesAsync();
            return session;
        }
        catch (Exception ex)
        {

            WriteErrorInConsole.WriteToConsole("UpdateUserShift", "ShiftsController", ex.Message, ex.InnerException);
            throw;
        }
    }


}
