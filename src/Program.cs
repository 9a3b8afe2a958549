using Blazored.LocalStorage;
using Blazored.Toast;
using PointOfSale.Client;
using PointOfSale.Client.Helpers;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.Configure<ApplicationSettings>(builder.Configuration.GetSection("ApplicationSettings"));
builder.Services.AddBlazoredLocalStorage();
builder.Services.AddBlazoredToast();

var app = builder.Build();

app.UseStaticFiles();
app.UseAntiforgery();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
// Addresses that are no page still get the app, whose router shows its NotFound content.
app.MapFallback(() => new Microsoft.AspNetCore.Http.HttpResults.RazorComponentResult<App>());

app.Run();

public partial class Program { }
