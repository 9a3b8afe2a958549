/*
 * Starts the whole program in memory and checks that the page it serves at the root references
 * both the Blazor web script and the app's own script.
 */
using Microsoft.AspNetCore.Mvc.Testing;

namespace PointOfSale.Client.Tests;

public class HostTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    [Fact]
    public async Task TheHostServesThePageThatLoadsBlazor()
    {
        var html = await factory.CreateClient().GetStringAsync("/");

        Assert.Contains("_framework/blazor.web.js", html);
        Assert.Contains("js/app.js", html);
    }
}
