using Blazored.LocalStorage;
using Blazored.SessionStorage;
using Blazored.Toast;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.EntityFrameworkCore;
using Neodynamic.Blazor;
using PointOfSale.Client;
using PointOfSale.Client.Auth;
using PointOfSale.Client.Data;
using PointOfSale.Client.Helpers;
using PointOfSale.Client.Services;
using PointOfSale.Client.Services.HttpClients;
using SqliteWasmHelper;

var builder = WebApplication.CreateBuilder(args);
var settings = builder.Configuration.GetSection("ApplicationSettings");

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.Configure<ApplicationSettings>(settings);
builder.Services.AddBlazoredLocalStorage();
builder.Services.AddBlazoredSessionStorage();
builder.Services.AddBlazoredToast();
builder.Services.AddJSPrintManager();
builder.Services.AddAuthorizationCore();
builder.Services.AddSqliteWasmDbContextFactory<POSDbContext>(options => options.UseSqlite($"Data Source={settings["SqliteFile"]}"));

// One HttpClient on the back-office server: services inject it raw and through ApiService, and
// the headers set on it reach both. LocalApiService has its own on the program's address.
builder.Services.AddScoped(_ => new HttpClient { BaseAddress = new Uri(settings["BaseAddress"]!) });
builder.Services.AddScoped(services => new ApiService(services.GetRequiredService<HttpClient>()));
builder.Services.AddScoped(_ => new LocalApiService(new HttpClient { BaseAddress = new Uri(settings["LocalBaseAddress"]!) }));

builder.Services.AddScoped<AuthService>();
builder.Services.AddScoped<AuthStateProvider>();
builder.Services.AddScoped<AuthenticationStateProvider>(services => services.GetRequiredService<AuthStateProvider>());

foreach (var type in typeof(Program).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.IsNested
    && t.Namespace is "PointOfSale.Client.Helpers" or "PointOfSale.Client.Services" && t.GetConstructors().Length > 0
    && t != typeof(ApplicationSettings)))
{
    builder.Services.AddScoped(type);
}

var app = builder.Build();

app.UseStaticFiles();
app.UseAntiforgery();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
// Addresses that are no page still get the app, whose router shows its NotFound content.
app.MapFallback(() => new Microsoft.AspNetCore.Http.HttpResults.RazorComponentResult<App>());

app.Run();

public partial class Program { }
