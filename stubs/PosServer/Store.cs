// Stand-in for the back-office server, written for this project.
// The in-memory data of the stand-in, seeded from seed.json at start.
using System.Text.Json;
using System.Text.Json.Nodes;
using PointOfSale.Client.Enums;
using PointOfSale.Shared.ViewModels;
using PointOfSale.ViewModels;

namespace PosServer;

/// <summary>A user of the back office, with the password and roles the seed gives it.</summary>
public class SeedUser
{
    public int Id { get; set; }
    public string UserName { get; set; }
    public string Email { get; set; }
    public string Password { get; set; }
    public List<string> Roles { get; set; } = new();
}

/// <summary>A role: a named set of permission names.</summary>
public class SeedRole
{
    public string Name { get; set; }
    public List<string> Permissions { get; set; } = new();
}

/// <summary>The shape of seed.json.</summary>
public class SeedData
{
    public CompanyView Company { get; set; }
    public PosProfileView Profile { get; set; }
    public List<PosOpeningBalanceByDenominationDto> OpeningBalanceDenominations { get; set; } = new();
    public List<PaymentType> PaymentTypes { get; set; } = new();
    public List<Currency> Currencies { get; set; } = new();
    public List<MachineView> Machines { get; set; } = new();
    public List<SeedRole> Roles { get; set; } = new();
    public List<SeedUser> Users { get; set; } = new();
    public List<PosCategoryView> Categories { get; set; } = new();
    public List<ProductView> Products { get; set; } = new();
    public List<PosCustomerView> Customers { get; set; } = new();
    public List<PosShortcutsView> Shortcuts { get; set; } = new();
    public PrinterView Printer { get; set; }
    public JsonNode LoyaltySettings { get; set; }
    public JsonNode InvoiceDesign { get; set; }
    public List<Shift> Shifts { get; set; } = new();
    public List<ShiftUserView> ShiftUsers { get; set; } = new();
}

/// <summary>
/// All the stand-in's data. Every read and write of the mutable lists happens under <see cref="Gate"/>.
/// </summary>
public class Store
{
    public object Gate { get; } = new();
    public SeedData Seed { get; }

    public CompanyView Company => Seed.Company;
    public PosProfileView Profile => Seed.Profile;
    public List<SeedUser> Users => Seed.Users;
    public List<MachineView> Machines => Seed.Machines;
    public List<Shift> Shifts => Seed.Shifts;
    public List<ShiftUserView> ShiftUsers => Seed.ShiftUsers;
    public List<UserSessionView> Sessions { get; } = new();
    public List<InvoiceHeaderViewModel> Invoices { get; } = new();
    public List<SavedReconciliation> Reconciliations { get; } = new();

    public static readonly JsonSerializerOptions SeedJson = new(JsonSerializerDefaults.Web);

    public Store(string seedPath)
    {
        Seed = JsonSerializer.Deserialize<SeedData>(File.ReadAllText(seedPath), SeedJson)
               ?? throw new InvalidOperationException("Empty seed file " + seedPath);
        // Child rows carry the ids of their parents, as the server's tables do.
        foreach (var p in Profile.PosProfilePolicies) p.PosProfileId = Profile.Id;
        foreach (var p in Profile.PosProfilePayments) p.PosProfileId = Profile.Id;
        foreach (var d in Profile.CustomerServiceDevices) d.PosProfileId = Profile.Id;
        if (Profile.PosDeliveryPolicies != null) Profile.PosDeliveryPolicies.PosProfileId = Profile.Id;
        foreach (var d in Seed.OpeningBalanceDenominations) d.PosProfileId = Profile.Id;
        foreach (var c in Seed.Currencies)
            foreach (var d in c.PosCurrencyDenominations) d.PosCurrenciesId = c.Id;
        foreach (var c in Seed.Customers)
            foreach (var pt in c.PosCustomersPts) pt.PosCustomersId = c.Id;
        if (Seed.Printer != null)
            foreach (var l in Seed.Printer.Lines) l.PrinterId = Seed.Printer.Id;
        // Seeded shifts without a date start today.
        foreach (var s in Shifts.Where(s => s.StartingDate == default)) s.StartingDate = DateTime.Today;
        foreach (var su in ShiftUsers.Where(su => string.IsNullOrEmpty(su.StartingDate)))
            su.StartingDate = Shifts.First(s => s.Id == su.ShiftId).StartingDate.ToString("yyyy-MM-dd HH:mm:ss");
    }

    public SeedUser FindUser(int id) => Users.FirstOrDefault(u => u.Id == id);

    /// <summary>A user by numeric id or by user name (supervisor checks send either).</summary>
    public SeedUser FindUser(string idOrName)
    {
        if (string.IsNullOrWhiteSpace(idOrName)) return null;
        if (int.TryParse(idOrName.Trim(), out var id)) return FindUser(id);
        return Users.FirstOrDefault(u => string.Equals(u.UserName, idOrName.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    public IEnumerable<string> PermissionsOf(SeedUser user) =>
        Seed.Roles.Where(r => user.Roles.Contains(r.Name)).SelectMany(r => r.Permissions).Distinct();

    public bool HasPermission(SeedUser user, string permission) =>
        user != null && PermissionsOf(user).Contains(permission);

    public bool PolicyActive(int policyId) =>
        Profile.PosProfilePolicies.Any(p => p.PolicyId == policyId && p.IsActive);

    public MachineView FindMachine(string name) =>
        string.IsNullOrWhiteSpace(name) ? null
        : Machines.FirstOrDefault(m => string.Equals(m.MachineName?.Trim(), name.Trim(), StringComparison.OrdinalIgnoreCase));

    public List<int> ActiveShiftIds() => Shifts.Where(s => !s.IsClosed).Select(s => s.Id).ToList();

    public int NextShiftId() => Shifts.Count == 0 ? 1 : Shifts.Max(s => s.Id) + 1;
    public int NextShiftUserId() => ShiftUsers.Count == 0 ? 1 : ShiftUsers.Max(s => s.Id) + 1;
    public int NextSessionId() => Sessions.Count == 0 ? 1 : Sessions.Max(s => s.Id) + 1;

    /// <summary>The user's started shift-user row in an open shift, newest first (the login rule).</summary>
    public ShiftUserView ActiveShiftUser(int userId)
    {
        var active = ActiveShiftIds();
        return ShiftUsers.OrderByDescending(s => s.Id)
            .FirstOrDefault(s => s.UserId == userId && active.Contains(s.ShiftId) && s.StatusId == (byte)ShiftUserStatusesEnum.enStarted);
    }

    public List<UserSessionView> OpenSessions(int userId) =>
        Sessions.Where(s => s.UserId == userId && s.EndDate == null).ToList();
}
