// Stand-in for the third-party package SqliteWasmHelper, written for this project.
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace SqliteWasmHelper
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers ISqliteWasmDbContextFactory&lt;TContext&gt; over an EF Core context factory
        /// configured by <paramref name="options"/>, e.g. opts => opts.UseSqlite("Data Source=pos.db").
        /// </summary>
        public static IServiceCollection AddSqliteWasmDbContextFactory<TContext>(this IServiceCollection services, Action<DbContextOptionsBuilder> options)
            where TContext : DbContext
        {
            services.AddDbContextFactory<TContext>(options);
            services.AddSingleton<ISqliteWasmDbContextFactory<TContext>, SqliteWasmDbContextFactory<TContext>>();
            return services;
        }
    }
}
