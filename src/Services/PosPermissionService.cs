/*
 * Supplies the signed-in user's permissions from the local SQLite database and checks single
 * permissions either online or offline. GetUserPermissions reads the user id from the claims via
 * HelperMethods, loads that user's UserPermissins rows and caches them in Perms. CheckPerm asks
 * the server's api/PosAuth endpoint when connectivity reports online, and PosAuthController
 * otherwise.
 */
using Microsoft.EntityFrameworkCore;
using PointOfSale.Client.Data;
using PointOfSale.Client.Helpers;
using PointOfSale.Shared.ViewModels;
using SqliteWasmHelper;

namespace PointOfSale.Client.Services
{
    public class PosPermissionService(ISqliteWasmDbContextFactory<POSDbContext> dbContextFactory, HelperMethods _HelperMethods, HttpClientHelper httpClientHelper, PosAuthController authController, ConnectivityHelper connectivityHelper)
    {
        private readonly ISqliteWasmDbContextFactory<POSDbContext> _dbContextFactory = dbContextFactory;
        private readonly HelperMethods _HelperMethods = _HelperMethods;
        private readonly HttpClientHelper httpClientHelper = httpClientHelper;
        private readonly PosAuthController _authController = authController;
        private readonly ConnectivityHelper _connectivityHelper = connectivityHelper;

        //We declare the user permissions object which will receive data from the method below.
        Dictionary<string, string>? Perms { get; set; } = null;

        public async Task<Dictionary<string, string>> GetUserPermissions()
        {
            POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
            try
            {
                var ids = await _HelperMethods.GetShiftIdAndUserIdFromClaimsAsync();

                var userId = ids.UserId;

                // Both key and value are PermName, so the dictionary acts as a name lookup.
                // ToDictionary throws ArgumentException if the user has two rows with the same
                // PermName.
                var result = (await dbContext.UserPermissins.Where(v => v.UserId == userId).ToListAsync()).ToDictionary(x => x.PermName, x => x.PermName);

                Perms = result;

                return result;

            }
            finally
            {
                // Disposing here releases the context even when the claims lookup or the query
                // throws.
                await dbContext.DisposeAsync();
            }
        }
        public async Task<bool> CheckPerm(CheckPermView checkPermDto)
        {
            if (await _connectivityHelper.IsOnline())
            {
                return await httpClientHelper.Add<bool, CheckPermView>("api/PosAuth", checkPermDto);
            }
            return await _authController.CheckPerm(checkPermDto);

        }
    }
}
