/*
 * Reads the company record from the local SQLite database, creating and disposing a fresh context
 * on each call.
 */
using Microsoft.EntityFrameworkCore;
using PointOfSale.Client.Data;
using PointOfSale.Shared.ViewModels;
using SqliteWasmHelper;

namespace PointOfSale.Client.Services
{ 
    public class CompanyService
    {
        private readonly ISqliteWasmDbContextFactory<POSDbContext> _dbContextFactory;
        public CompanyService(ISqliteWasmDbContextFactory<POSDbContext> dbContextFactory)
        {
            this._dbContextFactory = dbContextFactory;
        }

        public async Task<CompanyView> GetCompanyInfo()
        {
            using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
            // Ordering by Id makes the lowest-Id row the result when several exist; an empty table
            // yields null.
            return await dbContext.Company.OrderBy(v => v.Id).FirstOrDefaultAsync();
        }
    }
}
