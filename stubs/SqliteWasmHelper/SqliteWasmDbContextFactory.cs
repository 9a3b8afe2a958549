// Stand-in for the third-party package SqliteWasmHelper, written for this project.
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace SqliteWasmHelper
{
    public class SqliteWasmDbContextFactory<TContext> : ISqliteWasmDbContextFactory<TContext> where TContext : DbContext
    {
        private readonly IDbContextFactory<TContext> _factory;
        private readonly SemaphoreSlim _initLock = new(1, 1);
        private bool _initialized;

        public SqliteWasmDbContextFactory(IDbContextFactory<TContext> factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Unlike the package, which keeps the database file in browser storage through JavaScript,
        /// this stub uses a file on disk, creating its folder and schema once.
        /// </summary>
        public async Task<TContext> CreateDbContextAsync()
        {
            if (!_initialized)
            {
                await _initLock.WaitAsync();
                try
                {
                    if (!_initialized)
                    {
                        using TContext context = await _factory.CreateDbContextAsync();
                        EnsureFolder(context.Database.GetConnectionString());
                        await context.Database.EnsureCreatedAsync();
                        _initialized = true;
                    }
                }
                finally
                {
                    _initLock.Release();
                }
            }
            return await _factory.CreateDbContextAsync();
        }

        /// <summary>
        /// SQLite creates the database file but not its folder.
        /// </summary>
        private static void EnsureFolder(string? connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                return;
            string dataSource = new SqliteConnectionStringBuilder(connectionString).DataSource;
            if (string.IsNullOrEmpty(dataSource) || dataSource == ":memory:")
                return;
            string? folder = Path.GetDirectoryName(Path.GetFullPath(dataSource));
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
        }
    }
}
