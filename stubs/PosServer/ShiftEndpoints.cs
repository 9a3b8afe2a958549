// Stand-in for the back-office server, written for this project.
// Sessions and shift users of the token's user; the rules mirror src/Services/ShiftsController.cs.
using PointOfSale.Client.Enums;
using PointOfSale.Shared.ViewModels;
using PointOfSale.ViewModels;

namespace PosServer;

public static class ShiftEndpoints
{
    public static void Map(WebApplication app)
    {
        // Opens a session on the token's shift user (refused when that shift user has ended).
        app.MapPut("api/Shifts/StartSession", (HttpContext context, Store store) =>
        {
            var caller = context.Caller();
            lock (store.Gate)
            {
                var shiftUser = store.ShiftUsers.FirstOrDefault(v => v.Id == caller.ShiftUserId && v.UserId == caller.UserId
                    && v.StatusId != (byte)StatusEnum.ReconsilationRequiredBalanced);
                if (shiftUser == null) throw new Refusal("User has no shifts!");
                var session = new UserSessionView
                {
                    Id = store.NextSessionId(),
                    ShiftId = shiftUser.ShiftId,
                    UserId = caller.UserId,
                    ShiftUserId = shiftUser.Id,
                    StartDate = DateTime.Now,
                    EndDate = null,
                    ConnectionString = string.Empty,
                    StartedOffline = false,
                };
                store.Sessions.Add(session);
                return session;
            }
        });

        // Ends the newest open session of the user's current shift user, and every other open
        // session of the user. 204 when there was none.
        app.MapPut("api/Shifts/EndSession", (HttpContext context, Store store) =>
        {
            var caller = context.Caller();
            lock (store.Gate)
            {
                var shiftUser = store.ShiftUsers.FirstOrDefault(v => v.Id == caller.ShiftUserId)
                    ?? store.ShiftUsers.Where(v => v.UserId == caller.UserId && v.StatusId != (byte)StatusEnum.ReconsilationRequiredBalanced)
                                       .OrderByDescending(v => v.ShiftId).FirstOrDefault();
                var current = shiftUser == null ? null : store.Sessions
                    .Where(s => s.EndDate == null && s.UserId == caller.UserId && s.ShiftId == shiftUser.ShiftId && s.ShiftUserId == shiftUser.Id)
                    .OrderBy(s => s.Id).LastOrDefault();
                if (current == null) return Results.NoContent();
                var now = DateTime.Now;
                foreach (var s in store.OpenSessions(caller.UserId)) s.EndDate = now;
                return Results.Json(current);
            }
        });

        app.MapGet("api/Shifts/CheckSession", (HttpContext context, Store store) =>
        {
            var caller = context.Caller();
            lock (store.Gate)
                return store.Sessions.Any(s => s.UserId == caller.UserId && s.ShiftId == caller.ShiftId && s.EndDate == null);
        });

        app.MapGet("api/Shifts/ShiftUser", (HttpContext context, Store store) =>
        {
            var caller = context.Caller();
            lock (store.Gate)
                return store.ShiftUsers.FirstOrDefault(v => v.Id == caller.ShiftUserId)
                       ?? throw new Refusal("User Session not available");
        });

        // The shift users of open shifts other than the given user's (the local copy needs them
        // for offline logins on this terminal).
        app.MapGet("api/Shifts/OtherShiftUsers", (int userId, HttpContext context, Store store) =>
        {
            context.Caller();
            lock (store.Gate)
            {
                var active = store.ActiveShiftIds();
                return store.ShiftUsers.Where(v => v.UserId != userId && active.Contains(v.ShiftId)).ToList();
            }
        });

        // Sessions in the open shifts; the client filters them by user and shift.
        app.MapGet("api/Shifts/ShiftSessions", (HttpContext context, Store store) =>
        {
            context.Caller();
            lock (store.Gate)
            {
                var active = store.ActiveShiftIds();
                return store.Sessions.Where(s => active.Contains(s.ShiftId)).ToList();
            }
        });

        // Closing the token's shift user (the body's fields are not trusted: the client sends only
        // ShiftUserBaseView). EndShift → status 3 and the user's sessions end; the reconcile
        // routes → status 4. Refused while the user has a pending sale or pro-forma invoice.
        app.MapPut("api/Shifts/EndShift", (HttpContext context, Store store) => CloseShiftUser(context, store, reconcile: false));
        app.MapPut("api/Shifts/ReconcilShiftFromPos", (HttpContext context, Store store) => CloseShiftUser(context, store, reconcile: true));
        app.MapPut("api/Shifts/ReconcilShift", (HttpContext context, Store store) => CloseShiftUser(context, store, reconcile: true));

        app.MapGet("api/Shifts/GetActiveShifts/{profileId}", (short profileId, HttpContext context, Store store) =>
        {
            context.Caller();
            lock (store.Gate)
                return store.Shifts.Where(s => !s.IsClosed && s.PosProfileId == profileId).ToList();
        });
    }

    static ShiftUserView CloseShiftUser(HttpContext context, Store store, bool reconcile)
    {
        var caller = context.Caller();
        lock (store.Gate)
        {
            var shiftUser = store.ShiftUsers.FirstOrDefault(v => v.Id == caller.ShiftUserId && v.UserId == caller.UserId)
                ?? throw new Refusal("User Session not available");
            bool Pending(byte status) => store.Invoices.Any(i => i.UserId == caller.UserId && i.ShiftUserId == shiftUser.Id && i.StatusId == status);
            bool pendingSale = Pending(1), pendingProforma = Pending(7);
            if (pendingSale || pendingProforma)
                throw new Refusal($"User Has A Pending {(pendingSale ? "" : "Proforma")} Invoice");
            if (shiftUser.StatusId == (byte)ShiftUserStatusesEnum.enPending) throw new Refusal("Session is pending");
            shiftUser.StatusId = reconcile ? (byte)StatusEnum.ReconsilationRequiredUnbalanced : (byte)StatusEnum.ReconsilationRequiredBalanced;
            shiftUser.EndingDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            if (!reconcile)
                foreach (var s in store.OpenSessions(caller.UserId)) s.EndDate = DateTime.Now;
            return shiftUser;
        }
    }
}
