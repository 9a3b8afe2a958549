using Microsoft.EntityFrameworkCore;
using PointOfSale.Client.Data;
using PointOfSale.Shared.ViewModels;
using SqliteWasmHelper;

namespace PointOfSale.Client.Services
{
    public class LoyaltyPgrmSettingService(ISqliteWasmDbContextFactory<POSDbContext> dbContextFactory)
    {
        // This LoyaltyPgrmSettings variable holds the loyalty program settings for future uses.
        /// <summary>
        /// This variable will hold the loyalty program settings. And it will be used to retrieve the settings for future uses.
        /// </summary>
        LoyaltyPgrmSettingsView LoyaltyPgrmSettings { get; set; } = null;

        public ISqliteWasmDbContextFactory<POSDbContext> DbContextFactory { get; } = dbContextFactory;

        /// <summary>
        /// Reads the settings from the local database once and keeps them for later calls on this
        /// service.
        /// </summary>
        public async Task<LoyaltyPgrmSettingsView> GetLoyaltySettings()
        {
            // Here we will check if the LoyaltyPgrmSettings object is not null. In the case it will return the LoyaltyPgrmSettings object.
            if (LoyaltyPgrmSettings != null)
            {
                return LoyaltyPgrmSettings;
            }
            // In the case that the LoyaltyPgrmSettings object is null then the loyalty program settings assigned to the LoyaltyPgrmSetting object. This will be useful for future retrieval, this will keep the settings till the user close the PWA window or browser.
            else
            {
                POSDbContext dbContext = await DbContextFactory.CreateDbContextAsync();
                try
                {
                    // Only the first row is read; any further rows are ignored.
                    LoyaltyPgrmSettingsView? loyalty = await dbContext.LoyaltyPgrm.FirstOrDefaultAsync();
                    LoyaltyPgrmSettings = loyalty;
                    return loyalty;
                }
                finally
                {
                    // Disposes the context even when the query throws.
                    await dbContext.DisposeAsync();
                }
            }
        }
    }
}
