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

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
Program.AddClientServices(builder.Services, builder.Configuration);

var app = builder.Build();

app.MapStaticAssets();
app.UseAntiforgery();
// The sign-in lives in the tab (its session token), so pages check it in the circuit; the HTTP
// request that loads the app carries none.
app.MapRazorComponents<App>().AddInteractiveServerRenderMode().AllowAnonymous();

app.Run();

public partial class Program
{
    /// <summary>The client's services; each browser tab (circuit) gets its own scoped instances.</summary>
    public static void AddClientServices(IServiceCollection services, IConfiguration configuration)
    {
        var settings = configuration.GetSection("ApplicationSettings");
        services.Configure<ApplicationSettings>(settings);
        services.AddBlazoredLocalStorage();
        services.AddBlazoredSessionStorage();
        services.AddBlazoredToast();
        services.AddJSPrintManager();
        services.AddAuthorizationCore();
        services.AddSqliteWasmDbContextFactory<POSDbContext>(options => options.UseSqlite($"Data Source={settings["SqliteFile"]}"));

        // One HttpClient on the back-office server: services inject it raw and through ApiService, and
        // the headers set on it reach both. LocalApiService has its own on the program's address.
        services.AddScoped(_ => new HttpClient { BaseAddress = new Uri(settings["BaseAddress"]!) });
        services.AddScoped(provider => new ApiService(provider.GetRequiredService<HttpClient>()));
        services.AddScoped(_ => new LocalApiService(new HttpClient { BaseAddress = new Uri(settings["LocalBaseAddress"]!) }));

        services.AddScoped<AuthService>();
        services.AddScoped<AuthStateProvider>();
        services.AddScoped<AuthenticationStateProvider>(provider => provider.GetRequiredService<AuthStateProvider>());

        foreach (var type in typeof(Program).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.IsNested
            && t.Namespace is "PointOfSale.Client.Helpers" or "PointOfSale.Client.Services" && t.GetConstructors().Length > 0
            && t != typeof(ApplicationSettings)))
        {
            services.AddScoped(type);
        }
    }
}
