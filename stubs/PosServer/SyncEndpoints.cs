// Stand-in for the back-office server, written for this project.
// POST api/OfflineSync takes what a terminal did offline (src/Services/SyncController.cs sends every
// local shift, session, shift user and invoice, each time). Rows the server already has keep their
// ids; the others (made offline, or unknown here) are matched on what the terminal cannot change (an
// invoice's guid, a shift's, shift user's or session's start) so a resend finds them again, or are
// added as made offline under new server ids, and the local ids they are referred by are mapped.
// The api/StandIn routes belong to the stand-in alone: they push the RemoteLogout hub's messages,
// and a price change pushes UpdateProducts.
using System.Globalization;
using Microsoft.AspNetCore.SignalR;
using PointOfSale.Shared.ViewModels;
using PointOfSale.ViewModels;

namespace PosServer;

public static class SyncEndpoints
{
    public const string DateFormat = "yyyy-MM-dd HH:mm:ss";
    static readonly string[] PushMessages = ["InitiateLogout", "UpdateProducts", "UpdateCategories", "CheckConnection"];

    public static void Map(WebApplication app)
    {
        // The token of an offline login is the terminal's own, so the sender is the data's user.
        app.MapPost("api/OfflineSync", (DataToSync data, Store store) =>
        {
            lock (store.Gate)
            {
                if (data == null || store.FindUser(data.UserId) == null) throw new Refusal("Unknown user");
                return Sync(store, data);
            }
        });

        // Sends one hub message to the user's connections, or to every connection without userId.
        app.MapPost("api/StandIn/Push/{message}", async (string message, int? userId, IHubContext<RemoteLogoutHub> hub) =>
        {
            if (!PushMessages.Contains(message)) throw new Refusal("Unknown message " + message);
            var clients = userId == null ? hub.Clients.All : hub.Clients.Group(RemoteLogoutHub.UserGroup(userId.Value));
            await clients.SendAsync(message);
            return Results.Ok();
        });

        // The back office changes a product's price; the terminals are told to reload their products.
        app.MapPost("api/StandIn/ProductPrice/{id}", async (int id, decimal price, Store store, IHubContext<RemoteLogoutHub> hub) =>
        {
            lock (store.Gate)
            {
                var product = store.Seed.Products.FirstOrDefault(p => p.Id == id) ?? throw new Refusal("Product not found", StatusCodes.Status404NotFound);
                product.Price = price;
            }
            await hub.Clients.All.SendAsync("UpdateProducts");
            return Results.Ok();
        });
    }

    /// <summary>Stores the data (under the store's gate) and returns it with the server's ids.</summary>
    static DataToSync Sync(Store store, DataToSync data)
    {
        var shiftIds = new Dictionary<int, int>();
        foreach (var shift in data.Shifts ?? new())
        {
            var known = (shift.CreatedOffline ? null : store.Shifts.FirstOrDefault(s => s.Id == shift.Id))
                ?? store.Shifts.FirstOrDefault(s => s.CreatedOffline && s.PosProfileId == shift.PosProfileId && s.StartingDate == shift.StartingDate);
            if (known == null)
            {
                known = new Shift { Id = store.NextShiftId(), StartingDate = shift.StartingDate, PosProfileId = shift.PosProfileId, IsClosed = shift.IsClosed, CreatedOffline = true };
                store.Shifts.Add(known);
            }
            shiftIds[shift.Id] = known.Id;
            shift.Id = known.Id;
        }
        int ShiftOf(int id) => shiftIds.TryGetValue(id, out var mapped) ? mapped : id;

        var shiftUserIds = new Dictionary<int, int>();
        foreach (var shiftUser in data.ShiftUsers ?? new())
        {
            shiftUser.ShiftId = ShiftOf(shiftUser.ShiftId);
            shiftUser.StartingDate = Normalise(shiftUser.StartingDate);
            shiftUser.EndingDate = Normalise(shiftUser.EndingDate);
            var known = (shiftUser.StartedOffline ? null : store.ShiftUsers.FirstOrDefault(s => s.Id == shiftUser.Id))
                ?? store.ShiftUsers.FirstOrDefault(s => s.StartedOffline && s.UserId == shiftUser.UserId && s.ShiftId == shiftUser.ShiftId
                    && s.MachineId == shiftUser.MachineId && s.StartingDate == shiftUser.StartingDate);
            if (known == null)
            {
                known = new ShiftUserView
                {
                    Id = store.NextShiftUserId(), ShiftId = shiftUser.ShiftId, UserId = shiftUser.UserId, MachineId = shiftUser.MachineId,
                    MachineName = shiftUser.MachineName, LocationName = shiftUser.LocationName ?? store.Profile.LocationName,
                    OpeningBalance = shiftUser.OpeningBalance, StartedOffline = true, StartingDate = shiftUser.StartingDate,
                };
                store.ShiftUsers.Add(known);
            }
            if (shiftUser.StatusId > known.StatusId)
            {
                known.StatusId = shiftUser.StatusId;
                known.EndingDate = shiftUser.EndingDate;
            }
            shiftUserIds[shiftUser.Id] = known.Id;
            shiftUser.Id = known.Id;
        }
        int ShiftUserOf(int id) => shiftUserIds.TryGetValue(id, out var mapped) ? mapped : id;

        foreach (var session in data.UserSessions ?? new())
        {
            session.ShiftId = ShiftOf(session.ShiftId);
            session.ShiftUserId = ShiftUserOf(session.ShiftUserId);
            var known = (session.StartedOffline ? null : store.Sessions.FirstOrDefault(s => s.Id == session.Id))
                ?? store.Sessions.FirstOrDefault(s => s.StartedOffline && s.UserId == session.UserId && s.ShiftUserId == session.ShiftUserId && s.StartDate == session.StartDate);
            if (known == null)
            {
                known = new UserSessionView
                {
                    Id = store.NextSessionId(), ShiftId = session.ShiftId, UserId = session.UserId, ShiftUserId = session.ShiftUserId,
                    StartDate = session.StartDate, ConnectionString = string.Empty, StartedOffline = true,
                };
                store.Sessions.Add(known);
            }
            known.EndDate ??= session.EndDate;
            session.Id = known.Id;
        }

        foreach (var invoice in data.Invoices ?? new())
        {
            if (string.IsNullOrEmpty(invoice.InvoiceGuid)) continue;
            invoice.ShiftId = ShiftOf(invoice.ShiftId);
            invoice.ShiftUserId = ShiftUserOf(invoice.ShiftUserId);
            var known = store.Invoices.FirstOrDefault(i => i.InvoiceGuid == invoice.InvoiceGuid);
            invoice.Id = known?.Id ?? (store.Invoices.Count == 0 ? 1 : store.Invoices.Max(i => i.Id) + 1);
            invoice.PosCustomer = null;
            invoice.PtsDistribution = null;
            int detailId = store.Invoices.SelectMany(i => i.InvoiceDetails).Select(d => d.Id).DefaultIfEmpty().Max();
            int paymentId = store.Invoices.SelectMany(i => i.InvoicePayments ?? new()).Select(p => p.Id).DefaultIfEmpty().Max();
            int deliveryId = store.Invoices.SelectMany(i => i.InvoiceDeliveryDetail ?? new()).Select(d => d.Id).DefaultIfEmpty().Max();
            // A resent invoice keeps the ids its rows got the first time (same place, same id).
            for (int n = 0; n < invoice.InvoiceDetails.Count; n++)
            {
                invoice.InvoiceDetails[n].Id = known != null && n < known.InvoiceDetails.Count ? known.InvoiceDetails[n].Id : ++detailId;
                invoice.InvoiceDetails[n].InvoiceHeaderId = invoice.Id;
            }
            for (int n = 0; n < (invoice.InvoicePayments?.Count ?? 0); n++)
            {
                invoice.InvoicePayments[n].Id = known?.InvoicePayments != null && n < known.InvoicePayments.Count ? known.InvoicePayments[n].Id : ++paymentId;
                invoice.InvoicePayments[n].InvoiceHeaderId = invoice.Id;
            }
            for (int n = 0; n < (invoice.InvoiceDeliveryDetail?.Count ?? 0); n++)
                invoice.InvoiceDeliveryDetail[n].Id = known?.InvoiceDeliveryDetail != null && n < known.InvoiceDeliveryDetail.Count ? known.InvoiceDeliveryDetail[n].Id : ++deliveryId;
            // The terminal's copy is the newest: it replaces the stored one.
            if (known != null) store.Invoices[store.Invoices.IndexOf(known)] = invoice;
            else store.Invoices.Add(invoice);
        }
        return data;
    }

    /// <summary>
    /// A shift user's date as the terminal wrote it (DateTime.ToString() in its culture, or the
    /// server's own format) in the server's format; null or unreadable stays as sent.
    /// </summary>
    public static string Normalise(string date)
    {
        if (string.IsNullOrWhiteSpace(date)) return date;
        if (DateTime.TryParseExact(date, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)
            || DateTime.TryParse(date, CultureInfo.CurrentCulture, DateTimeStyles.None, out parsed)
            || DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
            return parsed.ToString(DateFormat, CultureInfo.InvariantCulture);
        return date;
    }
}
