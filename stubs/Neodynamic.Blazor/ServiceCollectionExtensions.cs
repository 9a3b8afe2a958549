// Stand-in for the third-party package Neodynamic.Blazor (JSPrintManager), written for this project.
using Microsoft.Extensions.DependencyInjection;

namespace Neodynamic.Blazor
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers JSPrintManager as a scoped service.
        /// </summary>
        public static IServiceCollection AddJSPrintManager(this IServiceCollection services)
        {
            services.AddScoped<JSPrintManager>();
            return services;
        }
    }
}
