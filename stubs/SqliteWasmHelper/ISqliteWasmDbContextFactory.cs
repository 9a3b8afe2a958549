// Stand-in for the third-party package SqliteWasmHelper, written for this project.
using Microsoft.EntityFrameworkCore;

namespace SqliteWasmHelper
{
    /// <summary>
    /// Creates contexts on the SQLite database; the database is created on first use.
    /// </summary>
    public interface ISqliteWasmDbContextFactory<TContext> where TContext : DbContext
    {
        Task<TContext> CreateDbContextAsync();
    }
}
