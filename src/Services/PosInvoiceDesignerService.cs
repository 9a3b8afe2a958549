using Microsoft.EntityFrameworkCore;
using PointOfSale.Client.Data;
using PointOfSale.Shared.ViewModels;
using SqliteWasmHelper;

namespace PointOfSale.Client.Services;

/// <summary>The receipt design the local copy holds (stored at login by SQlitePopulatorHelper).</summary>
public class PosInvoiceDesignerService(ISqliteWasmDbContextFactory<POSDbContext> dbContextFactory)
{
    public async Task<PosInvoiceDesignerView?> GetPosInvoiceDesign()
    {
        await using var dbContext = await dbContextFactory.CreateDbContextAsync();
        return await dbContext.PosInvoiceDesign.AsNoTracking().FirstOrDefaultAsync();
    }
}
