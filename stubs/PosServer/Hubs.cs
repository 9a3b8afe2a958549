// Stand-in for the back-office server, written for this project.
// The SignalR hubs the client connects to: RemoteLogout (query Token, subdomain) and
// CheckServerConnectivityHub (connectivity only).
using Microsoft.AspNetCore.SignalR;

namespace PosServer;

/// <summary>
/// Client → server: PingResponse, Logout, EditPosUserSession(token).
/// Server → client: InitiateLogout, UpdateProducts, UpdateCategories, CheckConnection.
/// Connections with a valid token join the group "user-{id}".
/// </summary>
public class RemoteLogoutHub(Store store, Tokens tokens) : Hub
{
    public static string UserGroup(int userId) => $"user-{userId}";

    Caller QueryCaller() => tokens.Read(Context.GetHttpContext()?.Request.Query["Token"].ToString());

    public override async Task OnConnectedAsync()
    {
        var caller = QueryCaller();
        if (caller != null)
        {
            Context.Items["caller"] = caller;
            await Groups.AddToGroupAsync(Context.ConnectionId, UserGroup(caller.UserId));
        }
        await base.OnConnectedAsync();
    }

    /// <summary>The client's answer to CheckConnection (and the first half of its logout ping).</summary>
    public Task PingResponse()
    {
        Context.Items["lastPing"] = DateTime.Now;
        return Task.CompletedTask;
    }

    /// <summary>The user signs out on this terminal: the user's open sessions end.</summary>
    public async Task Logout()
    {
        if (Context.Items["caller"] is Caller caller)
        {
            lock (store.Gate)
                foreach (var s in store.OpenSessions(caller.UserId)) s.EndDate = DateTime.Now;
            await Groups.RemoveFromGroupAsync(Context.ConnectionId, UserGroup(caller.UserId));
        }
    }

    /// <summary>
    /// A work page binds the user's newest open session to this connection, so a re-login
    /// elsewhere can send it InitiateLogout.
    /// </summary>
    public async Task EditPosUserSession(string token)
    {
        var caller = tokens.Read(token);
        if (caller == null) return;
        if (Context.Items["caller"] is not Caller)
        {
            Context.Items["caller"] = caller;
            await Groups.AddToGroupAsync(Context.ConnectionId, UserGroup(caller.UserId));
        }
        lock (store.Gate)
        {
            var session = store.Sessions.Where(s => s.UserId == caller.UserId && s.ShiftUserId == caller.ShiftUserId && s.EndDate == null)
                .OrderBy(s => s.Id).LastOrDefault();
            if (session != null) session.ConnectionString = Context.ConnectionId;
        }
    }
}

/// <summary>Nothing is registered on it; the client only watches whether it stays connected.</summary>
public class CheckServerConnectivityHub : Hub
{
}
