// Stand-in for the third-party package Blazored.SessionStorage, written for this project.
using Microsoft.Extensions.DependencyInjection;

namespace Blazored.SessionStorage
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers ISessionStorageService as a scoped service.
        /// </summary>
        public static IServiceCollection AddBlazoredSessionStorage(this IServiceCollection services)
        {
            services.AddScoped<ISessionStorageService, SessionStorageService>();
            return services;
        }
    }
}
