/*
 * Reads the shortcut table from the client's local SQLite database through a context factory,
 * creating a fresh context on each call and disposing of it afterwards.
 */
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using PointOfSale.Client.Data;
using PointOfSale.Shared.ViewModels;
using SqliteWasmHelper;
using System.Net.Http;


namespace PointOfSale.Client.Services
{
    public class PosShortcutsService
    {
        private readonly ISqliteWasmDbContextFactory<PointOfSale.Client.Data.POSDbContext> _dbContextFactory;

        public PosShortcutsService(ISqliteWasmDbContextFactory<PointOfSale.Client.Data.POSDbContext> dbContextFactory)
        {
            this._dbContextFactory = dbContextFactory;
        }


        /// <summary>
        /// ToListAsync loads every row before the finally block disposes of the context, so the
        /// returned list stays usable afterwards, and an empty table gives an empty list.
        /// </summary>
        public async Task<IEnumerable<PosShortcutsView>?> GetShortcuts()
        {
            var appDbContext = await _dbContextFactory.CreateDbContextAsync();
            try
            {
                return await appDbContext.PosShortcuts.ToListAsync();
            }
            finally
            {
                if (appDbContext is not null)
                    await appDbContext.DisposeAsync();

            }
        }
    }
}
