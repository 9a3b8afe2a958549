// Stand-in for the back-office server, written for this project.
// Login, re-login, device-name permission, opening a shift, supervisor checks and password change.
// The rules mirror the client's offline twins in src/Services/PosAuthController.cs.
using Microsoft.AspNetCore.SignalR;
using PointOfSale.Client.Enums;
using PointOfSale.Shared.ViewModels;
using PointOfSale.ViewModels;

namespace PosServer;

public static class AuthEndpoints
{
    public static void Map(WebApplication app)
    {
        app.MapPost("api/PosAuth/Login", async (userAuth auth, Store store, Tokens tokens, IHubContext<RemoteLogoutHub> hub) =>
            Results.Json(await LoginAsync(store, tokens, hub, auth, endActiveSession: false)));

        app.MapPost("api/PosAuth/ReLogin", async (userAuth auth, Store store, Tokens tokens, IHubContext<RemoteLogoutHub> hub) =>
            Results.Json(await LoginAsync(store, tokens, hub, auth, endActiveSession: true)));

        app.MapPost("api/PosAuth/CheckPOSNameChangePermission", (userAuth auth, Store store) =>
        {
            lock (store.Gate)
            {
                var user = CheckCredentials(store, Convert.ToString(auth?.Id), auth?.Password);
                if (!store.HasPermission(user, "Change POS Device Name"))
                    throw new LoginRefusal("You Do Not Have Permission to Change Device");
                return new PosNameChangeResponseDto { IsSuccessfull = true, HasPermission = true, IsSessionActive = false, Message = string.Empty };
            }
        });

        app.MapPost("api/PosAuth/UserProfileOpeningBalance", (userAuth auth, Store store) =>
        {
            lock (store.Gate)
            {
                var user = CheckCredentials(store, Convert.ToString(auth?.Id), auth?.Password);
                CheckMayOpenShift(store, user);
                var profile = store.Profile;
                var company = store.Company;
                var dto = new UserProfileOpeningBalanceDto
                {
                    ProfileId = profile.Id,
                    LocationId = profile.LocationId,
                    LocationName = profile.LocationName,
                    DefaultOpeningBalance = (double)profile.DefaultOpeningBalance,
                    OpeningBalanceByDenomaination = store.PolicyActive(Policies.CashHandoverBasedOnCurrencyDenominations),
                    PosOpeningBalanceByDenomination = store.Seed.OpeningBalanceDenominations.Where(d => d.PosProfileId == profile.Id).ToList(),
                    CurrencyId = company.MainCurrencyId,
                    CompanyId = (short?)company.Id,
                    PosCurrency = store.Seed.Currencies.FirstOrDefault(c => c.Id == company.MainCurrencyId),
                };
                return new List<UserProfileOpeningBalanceDto> { dto };
            }
        });

        app.MapPost("api/PosAuth/CreateUserPosShift", (NewUserShiftView request, Store store, Tokens tokens) =>
            Results.Json(CreateUserPosShift(store, tokens, request)));

        // Supervisor override: true when that user has the permission and the password is right.
        app.MapPost("api/PosAuth", (CheckPermView check, Store store) =>
        {
            lock (store.Gate)
            {
                var user = store.FindUser(check?.Id);
                return user != null && user.Password == check.Password && store.HasPermission(user, check.Claim);
            }
        });

        app.MapPost("api/Auth/ChangePassword", (ChangePasswordView change, HttpContext context, Store store) =>
        {
            var caller = context.Caller();
            if (string.IsNullOrEmpty(change?.OldPassword) || string.IsNullOrEmpty(change.NewPassword))
                throw new Refusal("All Fields Are Required!");
            if (change.ConfirmPassword != null && change.ConfirmPassword != change.NewPassword)
                throw new Refusal("The new password and its confirmation do not match");
            lock (store.Gate)
            {
                var user = store.FindUser(caller.UserId) ?? throw new Refusal("Invalid user Id");
                if (user.Password != change.OldPassword) return false;
                user.Password = change.NewPassword;
                return true;
            }
        });
    }

    /// <summary>Required fields, numeric id, known user and right password, with the offline twin's messages.</summary>
    public static SeedUser CheckCredentials(Store store, string id, string password)
    {
        if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(password))
            throw new LoginRefusal("All Fields Are Required!");
        if (!int.TryParse(id.Trim(), out var userId))
            throw new LoginRefusal("Invalid user Id");
        var user = store.FindUser(userId);
        if (user == null || user.Password != password)
            throw new LoginRefusal("Invalid Id or Password!");
        return user;
    }

    static bool MayOpenShift(Store store, SeedUser user) =>
        store.HasPermission(user, "Allow Opening Shift From POS") && store.PolicyActive(Policies.AllowingOpeningShiftFromThePOS);

    static void CheckMayOpenShift(Store store, SeedUser user)
    {
        if (!MayOpenShift(store, user))
            throw new LoginRefusal("You Do Not Have Permission to Open a New Shift");
    }

    /// <summary>
    /// Login (OfflineLogin) and re-login (OfflineReLogin): the user's started shift in an open shift,
    /// the device, then the active-session rule. Re-login ends the open sessions and tells their
    /// connections to log out.
    /// </summary>
    static async Task<string> LoginAsync(Store store, Tokens tokens, IHubContext<RemoteLogoutHub> hub, userAuth auth, bool endActiveSession)
    {
        string token;
        var endedConnections = new List<string>();
        lock (store.Gate)
        {
            var user = CheckCredentials(store, Convert.ToString(auth?.Id), auth?.Password);
            if (store.FindMachine(auth.DeviceInfo) == null)
                throw new LoginRefusal("Machine does not exist in the records.");

            var shiftUser = store.ActiveShiftUser(user.Id);
            if (shiftUser == null)
                throw new LoginRefusal("User Has No Active Shift!", canOpenNewSession: MayOpenShift(store, user));

            if (!store.PolicyActive(Policies.AllowDifferentMachineLogin)
                && !string.Equals(auth.DeviceInfo.Trim(), shiftUser.MachineName?.Trim(), StringComparison.OrdinalIgnoreCase))
                throw new LoginRefusal("Machine Allocation Does Not Match.");

            var active = store.ActiveShiftIds();
            var open = store.OpenSessions(user.Id).Where(s => active.Contains(s.ShiftId)).ToList();
            if (open.Count > 0)
            {
                if (endActiveSession)
                {
                    foreach (var session in store.OpenSessions(user.Id))
                    {
                        session.EndDate = DateTime.Now;
                        if (!string.IsNullOrEmpty(session.ConnectionString)) endedConnections.Add(session.ConnectionString);
                    }
                }
                else if (!auth.ByPassSessionValidation)
                {
                    throw new LoginRefusal("User Has An Active Session!", isSessionActive: true);
                }
            }

            var shift = store.Shifts.First(s => s.Id == shiftUser.ShiftId);
            token = tokens.Issue(user, shift, shiftUser);
            shiftUser.OfflineLoginToken = token;
        }
        foreach (var connection in endedConnections.Distinct())
            await hub.Clients.Client(connection).SendAsync("InitiateLogout");
        return token;
    }

    /// <summary>
    /// Opens (or reuses) the open shift of the profile and starts the user on it with the opening
    /// balance, with the offline twin's refusals (CreateUserPosShift). Returns a token.
    /// </summary>
    static string CreateUserPosShift(Store store, Tokens tokens, NewUserShiftView request)
    {
        lock (store.Gate)
        {
            var user = CheckCredentials(store, Convert.ToString(request?.Id), request?.Password);
            var machine = store.FindMachine(request.DeviceInfo)
                          ?? throw new LoginRefusal("Machine does not exist in the records.");
            CheckMayOpenShift(store, user);

            var profile = store.Profile;
            var active = store.ActiveShiftIds();
            var shift = store.Shifts.FirstOrDefault(s => active.Contains(s.Id) && s.PosProfileId == profile.Id);

            var elsewhere = store.ShiftUsers.FirstOrDefault(v => v.UserId == user.Id && active.Contains(v.ShiftId)
                && (shift == null || v.ShiftId != shift.Id)
                && (v.StatusId == (byte)ShiftUserStatusesEnum.enPending || v.StatusId == (byte)ShiftUserStatusesEnum.enStarted));
            if (elsewhere != null)
                throw new LoginRefusal("User already has a session in another location!");

            if (shift != null)
            {
                var here = store.ShiftUsers.FirstOrDefault(v => v.UserId == user.Id && v.ShiftId == shift.Id
                    && (v.StatusId == (byte)ShiftUserStatusesEnum.enPending || v.StatusId == (byte)ShiftUserStatusesEnum.enStarted));
                if (here != null)
                    throw new LoginRefusal("User already has a session in location: " + profile.LocationName + "!");

                var busy = store.ShiftUsers.FirstOrDefault(v => v.MachineId == machine.Id && v.ShiftId == shift.Id
                    && v.StatusId != (byte)StatusEnum.ReconsilationRequiredBalanced && v.StatusId != (byte)StatusEnum.ReconsilationRequiredUnbalanced);
                if (busy != null)
                    throw new LoginRefusal("Machine is being used by another employee!");
            }
            else
            {
                shift = new Shift { Id = store.NextShiftId(), StartingDate = DateTime.Now, PosProfileId = profile.Id, IsClosed = false, CreatedOffline = false };
                store.Shifts.Add(shift);
            }

            var shiftUser = new ShiftUserView
            {
                Id = store.NextShiftUserId(),
                ShiftId = shift.Id,
                UserId = user.Id,
                StatusId = (byte)ShiftUserStatusesEnum.enStarted,
                MachineId = machine.Id,
                MachineName = machine.MachineName,
                LocationName = profile.LocationName,
                OpeningBalance = (decimal)request.OpeningBalance,
                StartedOffline = false,
                StartingDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            };
            store.ShiftUsers.Add(shiftUser);
            var token = tokens.Issue(user, shift, shiftUser);
            shiftUser.OfflineLoginToken = token;
            return token;
        }
    }
}
