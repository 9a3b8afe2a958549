/*
 * Moves point-of-sale data between the browser's SQLite store and the server. SyncOfflineData
 * reads all local sessions, shifts, shift users and invoices with their payments and details, and
 * posts them in one request together with the current cashier's id. It then marks the sync logs as
 * synced. UpdateLocalData refreshes the local store from the server through the populator helper.
 */
using Blazored.SessionStorage;
using Microsoft.EntityFrameworkCore;
using PointOfSale.Client.Data;
using PointOfSale.Client.Helpers;
using PointOfSale.ViewModels;
using PointOfSale.Shared.ViewModels;
using SqliteWasmHelper;

namespace PointOfSale.Client.Services
{
    public class SyncController
    {
        private readonly ISqliteWasmDbContextFactory<POSDbContext> _dbContextFactory;
        private readonly SQlitePopulatorHelper _SQlitePopulatorHelper;
        private readonly ISessionStorageService _sessionStorageService;
        private readonly HttpClientHelper _httpClientHelper;
        private readonly HelperMethods _helperMethods;

        public SyncController(ISqliteWasmDbContextFactory<POSDbContext> dbContextFactory, SQlitePopulatorHelper SQlitePopulatorHelper, ISessionStorageService sessionStorageService, HttpClientHelper httpClientHelper, HelperMethods helperMethods)
        {
            _dbContextFactory = dbContextFactory;
            _SQlitePopulatorHelper = SQlitePopulatorHelper;
            _sessionStorageService = sessionStorageService;
            _httpClientHelper = httpClientHelper;
            _helperMethods = helperMethods;
        }

        public async Task SyncOfflineData()
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                // Creates the schema if the database is new, so the reads below find empty tables
                // instead of failing.
                dbContext.Database.EnsureCreated();

                var Sessions = await dbContext.UserSessions.ToListAsync();

                var Shifts = await dbContext.Shifts.ToListAsync();
                var ShiftUsers = await dbContext.ShiftUsers.ToListAsync();
                var Invoices = await dbContext.Invoices.Include(v => v.InvoicePayments).Include(v => v.InvoiceDetails).ToListAsync();
                var UserId = (await _helperMethods.GetCashierInfo()).UserId;

                var modelSync = new DataToSync() { UserId = UserId, UserSessions = Sessions, Shifts = Shifts, ShiftUsers = ShiftUsers, Invoices = Invoices };

               await _httpClientHelper.Add<DataToSync, DataToSync>("api/OfflineSync", modelSync);
                var logs = await dbContext.SyncLogs.ToListAsync();
                // Runs only after the post succeeds, so a failed upload leaves every log
                // unflagged; all rows in the table are flagged, not just those tied to the
                // uploaded data.
                logs.ForEach(log => log.IsSynced = true);
                await dbContext.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                //write in console for debugging
                WriteErrorInConsole.WriteToConsole(nameof(SyncOfflineData), nameof(SyncController), ex.Message, ex.InnerException);
                // The caught exception is written to the console and replaced by a generic one, so
                // callers see only this message.
                throw new Exception("Error Syncing Offline Data");
            }
           
        }

        public async Task UpdateLocalData()
        {

            try
            {
             var posProfile =  await _helperMethods.GetPosProfile();

                // The four store steps run one after another, each awaited before the next starts;
                // an exception in any of them skips the rest and is rethrown unchanged.
                await _SQlitePopulatorHelper.StoreShifts(posProfile.Id);
                await _SQlitePopulatorHelper.StoreShiftUser();
                await _SQlitePopulatorHelper.StoreUserSessions();
                await _SQlitePopulatorHelper.UploadCustomersAndInvoices();

            }
            catch (Exception)
            {

                throw;
            }
        }


    }
}
