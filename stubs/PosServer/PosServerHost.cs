// Stand-in for the back-office server, written for this project.
// Builds the whole stand-in (services, endpoints, hubs) so that both Program and tests can host it.
using System.Text.Json.Serialization;

namespace PosServer;

public static class PosServerHost
{
    /// <summary>The folder holding the stand-in's assembly, its settings file and seed.json.</summary>
    public static string BaseDirectory => Path.GetDirectoryName(typeof(PosServerHost).Assembly.Location)!;

    /// <summary>
    /// Builds the app. Settings come from PosServer.appsettings.json beside the assembly
    /// (Urls, PosServer:JwtKey, PosServer:SeedFile); command-line arguments (e.g. --urls) win.
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        args ??= Array.Empty<string>();
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = BaseDirectory,
            ApplicationName = typeof(PosServerHost).Assembly.GetName().Name,
        });
        builder.Configuration.AddJsonFile(Path.Combine(BaseDirectory, "PosServer.appsettings.json"), optional: true);
        builder.Configuration.AddCommandLine(args);

        var seedFile = builder.Configuration["PosServer:SeedFile"] ?? "seed.json";
        if (!Path.IsPathRooted(seedFile)) seedFile = Path.Combine(BaseDirectory, seedFile);
        var jwtKey = builder.Configuration["PosServer:JwtKey"] ?? "stand-in-back-office-signing-key-0123456789abcdef";

        builder.Services.AddSingleton(new Store(seedFile));
        builder.Services.AddSingleton(new Tokens(jwtKey));
        builder.Services.ConfigureHttpJsonOptions(o =>
        {
            o.SerializerOptions.ReferenceHandler = ReferenceHandler.IgnoreCycles;
        });
        builder.Services.AddSignalR();
        builder.Services.AddCors();

        var app = builder.Build();
        app.UseCors(p => p.SetIsOriginAllowed(_ => true).AllowAnyHeader().AllowAnyMethod().AllowCredentials());

        // Refusals become 400 (plain-text message, or the JsonException shape for logins);
        // anything else is a 500 whose body is the message, which the client shows.
        app.Use(async (context, next) =>
        {
            try
            {
                await next(context);
            }
            catch (LoginRefusal r)
            {
                context.Response.Clear();
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                await context.Response.WriteAsJsonAsync(r.Body);
            }
            catch (Refusal r)
            {
                context.Response.Clear();
                context.Response.StatusCode = r.Status;
                context.Response.ContentType = "text/plain; charset=utf-8";
                await context.Response.WriteAsync(r.Message);
            }
            catch (Exception e) when (!context.Response.HasStarted)
            {
                app.Logger.LogError(e, "Unhandled error on {Path}", context.Request.Path);
                context.Response.Clear();
                context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                context.Response.ContentType = "text/plain; charset=utf-8";
                await context.Response.WriteAsync(e.Message);
            }
        });

        app.MapGet("/", () => "Back-office server stand-in");
        AuthEndpoints.Map(app);
        ShiftEndpoints.Map(app);
        DownloadEndpoints.Map(app);
        InvoiceEndpoints.Map(app);
        CustomerEndpoints.Map(app);
        StockEndpoints.Map(app);
        app.MapHub<RemoteLogoutHub>("/RemoteLogout");
        app.MapHub<CheckServerConnectivityHub>("/CheckServerConnectivityHub");
        return app;
    }

    /// <summary>The caller of the request's "token" header; refuses with 401 when it is missing or invalid.</summary>
    public static Caller Caller(this HttpContext context)
    {
        var token = context.Request.Headers["token"].ToString();
        var caller = context.RequestServices.GetRequiredService<Tokens>().Read(token);
        return caller ?? throw new Refusal("Invalid or expired token", StatusCodes.Status401Unauthorized);
    }
}
