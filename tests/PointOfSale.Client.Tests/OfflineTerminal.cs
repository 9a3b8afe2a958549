/*
 * Builds a bUnit context with the client's own service registrations over a new temporary SQLite
 * file. It seeds that file with just enough data for a cashier to log in with no server.
 * Subclasses use Get and Db to reach services and the local database. LogInAsync performs an
 * offline login and then makes later sessionStorage reads of the token return what that login
 * wrote. Configuration is registered before AddClientServices runs. On disposal, pooled SQLite
 * connections are cleared before the file is deleted.
 */
using System.Text.Json;
using Bunit;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PointOfSale.Client.Data;
using PointOfSale.Client.Helpers;
using PointOfSale.Client.Services;
using PointOfSale.Shared.ViewModels;
using PointOfSale.ViewModels;
using SqliteWasmHelper;

namespace PointOfSale.Client.Tests;

/// <summary>
/// The client's services as Program registers them, offline (getOnlineStatus answers false), on a
/// temporary SQLite file seeded with one company, profile, machine, cashier and started shift user.
/// </summary>
public abstract class OfflineTerminal : BunitContext
{
    /// <summary>
    /// Identifiers that the seed writes and the tests assert against; the login passes UserId as a
    /// string.
    /// </summary>
    protected const int UserId = 7, ShiftId = 3, ShiftUserId = 5;
    protected const string Machine = "TILL-1", Password = "secret";
    protected static readonly DateTime ShiftStart = new(2025, 3, 14, 8, 0, 0);

    /// <summary>
    /// The GUID in the name gives each test instance its own database file, so no two instances
    /// share a local copy.
    /// </summary>
    readonly string dbFile = Path.Combine(Path.GetTempPath(), $"pos-tests-{Guid.NewGuid():N}.db");

    /// <summary>The client's settings; a subclass may point ApplicationSettings elsewhere before services resolve.</summary>
    protected IConfiguration Configuration { get; }

    protected OfflineTerminal() : this(seed: true)
    {
    }

    /// <param name="seed">False leaves the local copy empty (for a test that downloads it).</param>
    protected OfflineTerminal(bool seed)
    {
        // In loose mode, a JS call that has no setup returns a default value instead of failing
        // the test.
        JSInterop.Mode = JSRuntimeMode.Loose;
        var configuration = Configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ApplicationSettings:BaseAddress"] = "http://127.0.0.1:5080/",
            ["ApplicationSettings:LocalBaseAddress"] = "http://127.0.0.1:5000/",
            ["ApplicationSettings:SqliteFile"] = dbFile,
        }).Build();
        Services.AddSingleton<IConfiguration>(configuration); // as the host registers it
        // Uses the registration method that the client's Program uses, so tests run against the
        // app's real service graph rather than hand-made fakes.
        Program.AddClientServices(Services, configuration);
        // A constructor cannot await, so the seed blocks here; it finishes before any test body
        // runs.
        if (seed) Seed().GetAwaiter().GetResult();
    }

    protected T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>
    /// Each call creates a new context from the factory, and the caller disposes it.
    /// </summary>
    protected async Task<POSDbContext> Db() => await Get<ISqliteWasmDbContextFactory<POSDbContext>>().CreateDbContextAsync();

    /// <summary>Logs the cashier in offline and answers sessionStorage.getItem("token") with what it wrote.</summary>
    protected async Task<string> LogInAsync(string password = Password)
    {
        await Get<PosAuthController>().OfflineLogin(new userAuth { Id = UserId.ToString(), Password = password, DeviceInfo = Machine });
        // Single throws if the login wrote the token zero times or more than once, so this also
        // checks that exactly one token write happened.
        var written = JSInterop.Invocations["sessionStorage.setItem"].Single(i => (string?)i.Arguments[0] == "token");
        var json = (string)written.Arguments[1]!;
        // The written value is JSON text; setting it as the answer to getItem lets later code that
        // reads the token find it.
        JSInterop.Setup<string?>("sessionStorage.getItem", "token").SetResult(json);
        // The setItem argument is a JSON-encoded string, so deserializing it once recovers the raw
        // token.
        return JsonSerializer.Deserialize<string>(json)!;
    }

    async Task Seed()
    {
        await using var db = await Db();
        db.Company.Add(new CompanyView { Id = 1, CompanyName = "Shop", MainCurrencyId = 1, DecimalPlaces = 2 });
        db.PosProfile.Add(new PosProfileView
        {
            Id = 1, LocationId = 1, LocationName = "Main",
            PosProfilePolicies = { new PosProfilePolicyView { PolicyId = 2, IsActive = true } }, // 2: voiding allowed
        });
        db.Machines.Add(new MachineView { Id = 1, MachineName = Machine });
        db.PosUsers.Add(new PosUser { UserId = UserId, UserName = "cashier", Email = "cashier@shop.test" });
        db.UserPermissins.Add(new UserPermissions { UserId = UserId, PermName = "Billing page" });
        db.Shifts.Add(new Shift { Id = ShiftId, StartingDate = ShiftStart, PosProfileId = 1 });
        db.ShiftUsers.Add(new ShiftUserView { Id = ShiftUserId, ShiftId = ShiftId, UserId = UserId, MachineId = 1, MachineName = Machine, StatusId = 2 });
        db.PosProducts.AddRange(
            new ProductView { Id = 1, Barcode = "6221000000017", ProductName = "Tea", Price = 10m, Tax = 14m },
            new ProductView { Id = 2, Barcode = "6221000000024", ProductName = "Sugar", Price = 25m, Tax = 14m });
        await db.SaveChangesAsync();
        await Get<HelperMethods>().SavePassword(UserId.ToString(), Password); // as an online login leaves it
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // Clears pooled connections first, so none of them still holds the file open when it is
        // deleted.
        SqliteConnection.ClearAllPools();
        File.Delete(dbFile);
    }
}
