/*
 * Keeps the browser's SQLite copy of point-of-sale data in step with the server. Most methods
 * download one resource through httpClientHelper and, when the download is not null, delete the
 * matching local rows and insert the new ones. Each method opens its own context from the factory,
 * so no tracked state is shared between calls. StorePosProfile needs a shift id, StoreShifts a
 * profile id, StorePosUsers a location id, and UploadCustomersAndInvoices reads the shift user id
 * from the user's claims and publishes the invoice list on _HelperMethods. Report templates and
 * fonts work the other way: the local table is read first, and a file is downloaded through
 * localHttpClientHelper only when it is missing.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using PointOfSale.client.Extensions;
using PointOfSale.Client;
using PointOfSale.Client.Data;
using PointOfSale.Client.Enums;
using PointOfSale.Client.Services;
using PointOfSale.Shared.ViewModels;
using PointOfSale.ViewModels;
using Serilog;
using SqliteWasmHelper;
using System.Net.Http.Json;
using System.Security.Claims;

namespace PointOfSale.Client.Helpers
{
    public class SQlitePopulatorHelper
    {
        /// <summary>
        /// Each method creates a short-lived context from this factory and disposes it before
        /// returning, so entities tracked in one method are never seen by another.
        /// </summary>
        private readonly ISqliteWasmDbContextFactory<POSDbContext> _dbContextFactory;
        private readonly HttpClientHelper httpClientHelper;
        /// <summary>
        /// Only IsEnglish is read, to decide in StoreCompanyInfo whether the company name and
        /// address pairs must be swapped.
        /// </summary>
        private readonly DictionaryService dictionaryService;
        /// <summary>
        /// Supplies the user's claims and receives the invoice list that UploadCustomersAndInvoices
        /// builds.
        /// </summary>
        private readonly HelperMethods _HelperMethods;
        /// <summary>
        /// Used only to fetch template and font files; every api endpoint goes through
        /// httpClientHelper.
        /// </summary>
        private readonly LocalHttpClientHelper localHttpClientHelper;

        public SQlitePopulatorHelper(ISqliteWasmDbContextFactory<POSDbContext> _dbContextFactory, HttpClientHelper httpClientHelper, DictionaryService dictionaryService, HelperMethods _HelperMethods, LocalHttpClientHelper localHttpClientHelper)
        {
            this._dbContextFactory = _dbContextFactory;
            this.httpClientHelper = httpClientHelper;
            this.dictionaryService = dictionaryService;
            this._HelperMethods = _HelperMethods;
            this.localHttpClientHelper = localHttpClientHelper;
        }

        /// <summary>
        /// Returns the stored company when the download succeeds, null when the server returns
        /// nothing, and an empty CompanyView when an exception is caught, so callers can tell a
        /// missing download from a failed one.
        /// </summary>
        public async Task<CompanyView> StoreCompanyInfo()
        {
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
                string languageCode = dictionaryService.IsEnglish ? "EN" : "AR";
                var response = await httpClientHelper.Get<CompanyView>("api/PosDownloads/CompanyPOSInfo");

                if (response != null)
                {
                    // Swaps so that CompanyName holds the name in the current UI language.
                    // Example: with the UI in English and LanguageId 2, CompanyName "A" and
                    // ForeignCompanyName "B" become "B" and "A"; in any other combination nothing
                    // changes.
                    if ((languageCode == "EN" && response.LanguageId == 2)
                        || (languageCode == "AR" && response.LanguageId == (byte)LanguagesEnum.English))
                    {
                        // Each pair is swapped only when both sides are non-empty, so a missing
                        // translation never leaves the primary name or address blank.
                        if (!string.IsNullOrEmpty(response.CompanyName) && !string.IsNullOrEmpty(response.ForeignCompanyName))
                            (response.CompanyName, response.ForeignCompanyName) = (response.ForeignCompanyName, response.CompanyName);
                        if (!string.IsNullOrEmpty(response.CompanyAddress) && !string.IsNullOrEmpty(response.ForeignCompanyAddress))
                            (response.ForeignCompanyAddress, response.CompanyAddress) = (response.CompanyAddress, response.ForeignCompanyAddress);
                    }

                    // SingleOrDefaultAsync throws when the table holds more than one row; that
                    // ends in the catch and returns an empty CompanyView.
                    var company = await dbContext.Company.SingleOrDefaultAsync();
                    if (company is null)
                    {
                        await dbContext.Company.AddAsync(response);
                    }
                    else
                    {
                        // The old row is removed and the downloaded one added in the same save, so
                        // the table holds exactly the downloaded company afterwards.
                        dbContext.Company.Remove(company);
                        await dbContext.Company.AddAsync(response);
                    }

                    await dbContext.SaveChangesAsync();
                    return response;
                }

                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred --StoreCompanyInfo--: " + ex.Message);
                // An empty object, not null, marks the error case.
                return new CompanyView();
            }
        }

        public async Task StoreLoyaltyPgrmSetting()
        {
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

                // Creates the schema when it does not exist yet, so the raw DELETE below finds its
                // table.
                dbContext.Database.EnsureCreated();
                var response = await httpClientHelper.Get<LoyaltyPgrmSettingsView>("api/PosLoyaltyPgrm/Settings");
                if (response != null)
                {
                    // ExecuteSqlRawAsync runs at once, outside change tracking; the following
                    // SaveChangesAsync has nothing pending and the rows are already gone before
                    // the insert.
                    await dbContext.Database.ExecuteSqlRawAsync("DELETE FROM LoyaltyPgrm");
                    await dbContext.SaveChangesAsync();

                    // The single settings object is passed as a one-element params array.
                    await dbContext.LoyaltyPgrm.AddRangeAsync(response);
                    await dbContext.SaveChangesAsync();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred --StoreLoyaltyPgrmSetting--: " + ex.Message);

            }
        }
        public async Task UploadPosMachines()
        {
            // The context is created outside the try, so a failure to open it reaches the caller
            // instead of being logged.
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            {
                try
                {
                    dbContext.Database.EnsureCreated();

                    List<MachineView> Machines = await httpClientHelper.Get<List<MachineView>>("api/Machines/GetAllMachines");
                    List<MachineView> Exisit_Machines = await dbContext.Machines.ToListAsync();

                    // Only a downloaded list replaces the old machines; a null result keeps them.
                    if (Machines != null)
                    {
                        // The removal is saved on its own, so an empty download leaves the
                        // Machines table empty.
                        dbContext.Machines.RemoveRange(Exisit_Machines);
                        await dbContext.SaveChangesAsync();

                        if (Machines.Any())
                        {
                            await dbContext.Machines.AddRangeAsync(Machines);
                            await dbContext.SaveChangesAsync();
                        }
                    }

                }
                catch (Exception ex)
                {
                    // The error is logged and not rethrown; the caller cannot tell that the
                    // machines were left unchanged.
                    WriteErrorInConsole.WriteToConsole("UploadPosMachines", "SQlitePopulatorHelper", ex.Message, ex.InnerException, null);
                }
            }
        }
        public async Task StoreUserPermissions()
        {
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

                dbContext.Database.EnsureCreated();
                var response = await httpClientHelper.Get<List<UserPermissions>>("api/PosPermission/ShiftUser");
                if (response != null)
                {
                    // The raw DELETE is executed immediately and apart from the later save, so it
                    // stands even if the insert is not saved.
                    await dbContext.Database.ExecuteSqlRawAsync("DELETE FROM UserPermissins");
                    await dbContext.UserPermissins.AddRangeAsync(response);
                    await dbContext.SaveChangesAsync();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred --StoreUserPermissions--: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the downloaded profile, null when the server returns nothing, or null when any
        /// step throws.
        /// </summary>
        public async Task<PosProfileView> StorePosProfile(int ShiftId)
        {
            try
            {

                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
                dbContext.Database.EnsureCreated();
                var response = await httpClientHelper.Get<PosProfileView>($"api/PosProfile/ShiftProfile/{ShiftId}");
                if (response != null)
                {
                    // Every profile-related table is emptied and saved one at a time before
                    // PosProfile itself, so each delete is committed before the next table is
                    // touched and before the new profile is added.
                    var profilePayment = await dbContext.PosProfilePayment.ToListAsync();
                    dbContext.PosProfilePayment.RemoveRange(profilePayment);
                    await dbContext.SaveChangesAsync();

                    var profilePolicies = await dbContext.PosProfilePolicies.ToListAsync();
                    dbContext.PosProfilePolicies.RemoveRange(profilePolicies);
                    await dbContext.SaveChangesAsync();

                    var profileDelivery = await dbContext.PosDeliveryProfiles.ToListAsync();
                    dbContext.PosDeliveryProfiles.RemoveRange(profileDelivery);
                    await dbContext.SaveChangesAsync();

                    var profileProducts = await dbContext.PosProfileProducts.ToListAsync();
                    dbContext.PosProfileProducts.RemoveRange(profileProducts);
                    await dbContext.SaveChangesAsync();

                    var customerServiceDevices = await dbContext.CustomerServiceDevices.ToListAsync();
                    dbContext.CustomerServiceDevices.RemoveRange(customerServiceDevices);
                    await dbContext.SaveChangesAsync();

                    var profiles = await dbContext.PosProfile.ToListAsync();
                    dbContext.PosProfile.RemoveRange(profiles);
                    await dbContext.SaveChangesAsync();

                    // The new profile is saved before the denominations are requested; their URL
                    // uses the downloaded profile's Id.
                    await dbContext.PosProfile.AddAsync(response);
                    await dbContext.SaveChangesAsync();

                    // If this request throws, the catch returns null even though the new profile
                    // is already saved.
                    var ProfileOBDenominations = await httpClientHelper.Get<IEnumerable<PosOpeningBalanceByDenominationDto>>($"api/PosAuth/ProfileOBDenominations/{response.Id}");
                    // A null result keeps the existing opening-balance denominations; only a
                    // downloaded list replaces them.
                    if (ProfileOBDenominations != null)
                    {
                        var ExisitOBDenominations = await dbContext.OpeningBalanceDenominations.ToListAsync();
                        dbContext.OpeningBalanceDenominations.RemoveRange(ExisitOBDenominations);
                        await dbContext.SaveChangesAsync();

                        await dbContext.OpeningBalanceDenominations.AddRangeAsync(ProfileOBDenominations);
                        await dbContext.SaveChangesAsync();
                    }
                }

                return response;
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("SQlitePopulatorHelper", "StorePosProfile", ex.Message, ex.InnerException, null);
                return null;
            }
        }
        public async Task StorePaymentTypes()
        {
            try
            {
                // No EnsureCreated call here, so the PosPaymentTypes table must already exist;
                // otherwise the DELETE throws and the error is only logged.
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

                var response = await httpClientHelper.Get<IEnumerable<PaymentType>>("api/PosProfile/PaymentTypes");
                // Only a non-null response replaces the payment types. An empty list still clears
                // them.
                if (response != null)
                {
                    await dbContext.Database.ExecuteSqlRawAsync("DELETE FROM PosPaymentTypes");
                }

                if (!response.IsNullOrEmpty())
                {
                    await dbContext.PosPaymentTypes.AddRangeAsync(response);
                }
                // Runs in every case; with nothing added it has nothing to write, since the delete
                // above was already executed.
                await dbContext.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred --StorePaymentTypes--: " + ex.Message);

            }
        }
        public async Task StorePosCurrencies()
        {
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
                dbContext.Database.EnsureCreated();
                var response = await httpClientHelper.Get<IEnumerable<Currency>>("api/PosCurrency");

                // Only a downloaded list replaces the currencies; a null or empty one keeps them.
                if (!response.IsNullOrEmpty())
                {
                    // Denomination rows are deleted together with the currencies, before the new
                    // currency list is added.
                    await dbContext.Database.ExecuteSqlRawAsync("DELETE FROM PosCurrencyDenominations");
                    await dbContext.Database.ExecuteSqlRawAsync("DELETE FROM PosCurrencies");
                    await dbContext.SaveChangesAsync();

                    await dbContext.PosCurrencies.AddRangeAsync(response);
                    await dbContext.SaveChangesAsync();
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred --StorePosCurrencies--: " + ex.Message);
            }
        }
        public async Task StorePosShortcuts()
        {
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

                dbContext.Database.EnsureCreated();
                var response = await httpClientHelper.Get<IEnumerable<PosShortcutsView>>("api/PosShortcuts/GetPosShortcuts");

                if (response != null)
                {
                    await dbContext.Database.ExecuteSqlRawAsync("DELETE FROM PosShortcuts");
                    // ToList materializes the sequence before it is added, and the delete, insert
                    // and save run only for a non-null response.
                    await dbContext.PosShortcuts.AddRangeAsync(response.ToList());
                    await dbContext.SaveChangesAsync();
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred --StorePosShortcuts--: " + ex.Message);
            }
        }
        public async Task UploadProductInformation()
        {
            // The context is created outside the try, so a failure to open it propagates to the
            // caller.
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            {
                try
                {
                    var ProductsResponse = await httpClientHelper.Get<IEnumerable<ProductView>>("api/PosProducts");

                    // Builds ProductTagsList only for products that have tags; products without
                    // tags keep whatever list they arrived with.
                    foreach (var product in ProductsResponse.Where(v => !string.IsNullOrEmpty(v.ProductTags)))
                    {
                        if (string.IsNullOrEmpty(product.ProductTags)) continue;  // Skip if null or empty

                        // Split the tags on "#", remove duplicates, and build a tag for each unique one
                        product.ProductTagsList = product.ProductTags
                                            .Split('#', StringSplitOptions.RemoveEmptyEntries)   // Split into a list
                                            .Distinct()   // we don't want repeated terms, egs: #suhoor, #suhoor, #suhoor
                                            .Select(tag => new TagVM()
                                            {
                                                Id = 0, //if you want to SaveChanges of EF Core make sure Id = 0 in order to generate new ids using IDENTITY(1,1)
                                                ProductId = product.Id,
                                                TagName = tag
                                            })
                                            .ToList(); // Convert to list
                    }

                    if (ProductsResponse != null)
                    {
                        // The raw delete runs immediately; the new products are inserted in the
                        // following save.
                        await dbContext.Database.ExecuteSqlRawAsync("DELETE FROM PosProducts;");
                        await dbContext.PosProducts.AddRangeAsync(ProductsResponse);
                        await dbContext.SaveChangesAsync();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("An error occurred --UploadProductInformation--: " + ex.Message);
                }
            }
        }
        public async Task StoreCategories()
        {
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

                dbContext.Database.EnsureCreated();
                var response = await httpClientHelper.Get<IEnumerable<PosCategoryView>>("api/PosProducts/Categories");
                if (response != null)
                {
                    // Old categories are removed and the new ones added in one SaveChangesAsync
                    // call, unlike the separate delete-then-save steps used elsewhere.
                    var categories = await dbContext.PosCategories.ToListAsync();
                    dbContext.PosCategories.RemoveRange(categories);

                    await dbContext.PosCategories.AddRangeAsync(response);
                    await dbContext.SaveChangesAsync();
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred --StoreCategories--: " + ex.Message);

            }
        }
        public async Task StoreUserSessions()
        {
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

                dbContext.Database.EnsureCreated();
                var response = await httpClientHelper.Get<IEnumerable<UserSessionView>>("api/Shifts/ShiftSessions");

                // Only a non-null response replaces the stored sessions.
                if (response != null)
                {
                    await dbContext.Database.ExecuteSqlRawAsync("DELETE FROM UserSessions");
                    // Every downloaded session is marked as not started offline before it is
                    // stored.
                    response.ToList().ForEach(item => item.StartedOffline = false);
                    await dbContext.UserSessions.AddRangeAsync(response);
                    await dbContext.SaveChangesAsync();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred --StoreUserSessions--: " + ex.Message);
            }
        }
        public async Task UploadCustomersAndInvoices()
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            dbContext.Database.EnsureCreated();

            // The claims are read outside the try, so a missing shiftUserId claim or a value that
            // int.Parse rejects throws to the caller without any table being touched.
            IEnumerable<Claim> claims = await _HelperMethods.GetUserClaimsAsync();
            int shiftUserId = int.Parse(claims.First(c => c.Type.Equals("shiftUserId")).Value);
            {
                try
                {
                    var Customers = await httpClientHelper.Get<IEnumerable<PosCustomerView>>("api/PosCustomer/Customers");
                    // Both downloads finish before anything is deleted, so a failed request leaves
                    // the local customers and invoices untouched.
                    var InvoicesReceived = await httpClientHelper.Get<IEnumerable<InvoiceHeaderViewModel>>($"api/PosInvoices/GetAllInvoices/{shiftUserId}");
                    // A null download fails like an error, before anything is cleared.
                    if (Customers == null || InvoicesReceived == null)
                        throw new Exception("Customers or invoices could not be downloaded");

                    // All customer and invoice tables, including details, payments and delivery
                    // details, are cleared, and the removals are saved together before anything
                    // new is added.
                    var customerPts = await dbContext.PosCustomersPts.ToListAsync();
                    dbContext.PosCustomersPts.RemoveRange(customerPts);

                    var posCustomers = await dbContext.PosCustomers.ToListAsync();
                    dbContext.PosCustomers.RemoveRange(posCustomers);

                    var invoiceDetails = await dbContext.InvoiceDetails.ToListAsync();
                    dbContext.InvoiceDetails.RemoveRange(invoiceDetails);

                    var payments = await dbContext.InvoicePayments.ToListAsync();
                    dbContext.InvoicePayments.RemoveRange(payments);

                    var invoicesDeliveries = await dbContext.InvoiceDeliveryDetail.ToListAsync();
                    dbContext.InvoiceDeliveryDetail.RemoveRange(invoicesDeliveries);

                    var invoices = await dbContext.Invoices.ToListAsync();
                    dbContext.Invoices.RemoveRange(invoices);
                    await dbContext.SaveChangesAsync();

                    if (Customers.Any())
                    {
                        await dbContext.PosCustomers.AddRangeAsync(Customers);
                    }

                    // The customer and points-distribution navigations are cleared so that adding
                    // the invoices does not also add the objects attached to each invoice;
                    // customers come only from the separate Customers list.
                    InvoicesReceived.ToList().ForEach(i =>
                    {
                        i.PosCustomer = null;
                        i.PtsDistribution = null;
                    });
                    if (InvoicesReceived.Any())
                    {
                        await dbContext.Invoices.AddRangeAsync(InvoicesReceived);

                        // Publishes the downloaded invoices that are not pending, newest Id first.
                        _HelperMethods.Invoices = InvoicesReceived.Where(i => i.StatusId != InvoiceStatuses.Pending).OrderByDescending(v => v.Id).ToList();
                    }

                    // Customers and invoices are inserted in this single save.
                    await dbContext.SaveChangesAsync();
                }
                catch (Exception ex)
                {
                    // On failure the published list is rebuilt from the local tables, filtered to
                    // this shift user and non-pending invoices, with payments, details, delivery
                    // details, points distribution and customer loaded. It is not ordered. If the
                    // failure came after the deletions were saved, this read finds no invoices.
                    _HelperMethods.Invoices = await dbContext.Invoices.Include(v => v.InvoicePayments).Include(v => v.InvoiceDetails).Include(v => v.InvoiceDeliveryDetail)
                        .Include(i => i.PtsDistribution).Include(i => i.PosCustomer).Where(r => r.ShiftUserId == shiftUserId && r.StatusId != InvoiceStatuses.Pending).ToListAsync();

                    WriteErrorInConsole.WriteToConsole("UploadCustomersAndInvoices", "SQlitePopulatorHelper", ex.Message, ex.InnerException, null);
                }
            }

        }
        /// <summary>
        /// Returns the current shift user when it is downloaded and stored, null when the server
        /// returns nothing, and null when any step throws.
        /// </summary>
        public async Task<ShiftUserView> StoreShiftUser()
        {
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

                dbContext.Database.EnsureCreated();
                var CurrentUser = await httpClientHelper.Get<ShiftUserView>("api/Shifts/ShiftUser");
                if (CurrentUser != null)
                {
                    // The other users are requested with the current user's UserId. A null result
                    // makes the Any call below throw, which ends in the catch with nothing saved.
                    var OtherUsers = await httpClientHelper.Get<List<ShiftUserView>>($"api/Shifts/OtherShiftUsers?userId={CurrentUser.UserId}");

                    var shiftUsers = await dbContext.ShiftUsers.ToListAsync();
                    // The current and other users replace all stored shift users in one save.
                    dbContext.ShiftUsers.RemoveRange(shiftUsers);

                    await dbContext.ShiftUsers.AddAsync(CurrentUser);

                    if (OtherUsers.Any())
                    {
                        await dbContext.ShiftUsers.AddRangeAsync(OtherUsers);
                    }


                    await dbContext.SaveChangesAsync();
                }
                return CurrentUser;
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("StoreShiftUser", "SQlitePopulatorHelper", ex.Message, ex.InnerException, null);
                return null;
            }
        }
        public async Task StoreShifts(short ProfileId)
        {
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

                dbContext.Database.EnsureCreated();
                var response = await httpClientHelper.Get<List<Shift>>($"api/Shifts/GetActiveShifts/{ProfileId}");
                if (response != null)
                {
                    var shifts = await dbContext.Shifts.ToListAsync();
                    dbContext.Shifts.RemoveRange(shifts);

                    await dbContext.Shifts.AddRangeAsync(response);
                    await dbContext.SaveChangesAsync();
                }

            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("StoreShifts", "SQlitePopulatorHelper", ex.Message, ex.InnerException, null);
                // This is the only catch in the class that rethrows, so callers of StoreShifts
                // must handle the failure themselves.
                throw;
            }
        }
        public async Task<IEnumerable<PosUser>> StorePosUsers(short LocationId)
        {
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
                dbContext.Database.EnsureCreated();
                var response = await httpClientHelper.Get<IEnumerable<PosUser>>($"api/PosPermission/GetAllUsersWithPosRoles/{LocationId}");
                if (response != null)
                {
                    // Permissions stored by StoreUserPermissions are removed here as well, in the
                    // same save as the user replacement, so this call discards whatever that
                    // method wrote before it.
                    var Permissions = await dbContext.UserPermissins.ToListAsync();
                    dbContext.UserPermissins.RemoveRange(Permissions);

                    var users = await dbContext.PosUsers.ToListAsync();
                    dbContext.PosUsers.RemoveRange(users);

                    await dbContext.PosUsers.AddRangeAsync(response);
                    await dbContext.SaveChangesAsync();
                }
                // Null is returned both when the server returns nothing and when an exception is
                // caught.
                return response;
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred in --StorePosUsers--: " + ex.Message);
                return null;
            }
        }
        public async Task StorePosInvoiceDesign()
        {
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

                dbContext.Database.EnsureCreated();
                var response = await httpClientHelper.Get<PosInvoiceDesignerView>("api/PosInvoiceDesigner");
                if (response != null)
                {
                    var Designs = await dbContext.PosInvoiceDesign.ToListAsync();
                    // Old designs are removed and the single downloaded design added in one save,
                    // leaving one row.
                    dbContext.PosInvoiceDesign.RemoveRange(Designs);

                    await dbContext.PosInvoiceDesign.AddAsync(response);
                    await dbContext.SaveChangesAsync();
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred --StorePosInvoiceDesign--: " + ex.Message);
            }
        }
        /// <summary>
        /// The returned array lines up with PosReports by index. Example: for two report names
        /// where only the first is stored, element 0 comes from the table and element 1 is
        /// downloaded, and one new row is queued for the final save.
        /// </summary>
        public async Task<byte[][]> StorePosInvoiceTemplates(string ReportPath, string[] PosReports)
        {
            try
            {
                byte[][] objectBytes = new byte[PosReports.Length][];
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

                dbContext.Database.EnsureCreated();

                // use the stored template when it exists, otherwise download it and store it
                for (int i = 0; i < PosReports.Length; i++)
                {
                    // Names are matched case-insensitively by comparing upper-cased values. A name
                    // listed twice in one call is downloaded and added twice, because the query
                    // reads the database, not rows added but not yet saved.
                    var InvoiceJsonTemplate = await dbContext.PosInvoiceTemplates.FirstOrDefaultAsync(v => v.ReportName.ToUpper() == PosReports[i].ToUpper());
                    if (InvoiceJsonTemplate is not null)
                    {
                        objectBytes[i] = InvoiceJsonTemplate.PdfData;
                    }
                    else
                    {
                        // ReportPath and the report name are joined by plain concatenation, so
                        // ReportPath must already end with any separator the URL needs.
                        var reportBytes = await localHttpClientHelper.GetReport(ReportPath + PosReports[i]);

                        PosInvoiceTemplate posInvoiceTemplate = new()
                        {
                            ReportId = 0,
                            ReportName = PosReports[i],
                            PdfData = reportBytes ?? new byte[0]
                        };

                        objectBytes[i] = reportBytes ?? new byte[0];
                        await dbContext.PosInvoiceTemplates.AddAsync(posInvoiceTemplate);
                    }
                }

                // Every new template from the loop is written in this one save.
                await dbContext.SaveChangesAsync();

                return objectBytes;
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred --StorePosInvoiceTemplates--: " + ex.Message);
                // On error an array of the same length is returned, with every element null.
                return new byte[PosReports.Length][];
            }
        }
        public async Task<byte[]> StorePosInvoiceFonts(string FontPath, string FontName)
        {
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
                dbContext.Database.EnsureCreated();

                // Fonts are matched by name case-insensitively, the same way as templates.
                var savedFont = await dbContext.PosInvoiceFonts.Where(v => v.FontName.ToUpper() == FontName.ToUpper())
                                                               .FirstOrDefaultAsync();
                if (savedFont != null)
                {
                    return savedFont.FontData;
                }
                else
                {
                    // A null download becomes an empty array, which is stored and returned; later
                    // calls then return the stored empty bytes.
                    var reportFont = await localHttpClientHelper.GetReport(FontPath) ?? new byte[0];

                    PosInvoiceFont posInvoiceFont = new()
                    {
                        FontId = 0,
                        FontName = FontName,
                        FontData = reportFont
                    };

                    await dbContext.PosInvoiceFonts.AddAsync(posInvoiceFont);
                    await dbContext.SaveChangesAsync();

                    return reportFont;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred --StorePosInvoiceFonts--: " + ex.Message);
                // An empty array, not null, is returned when an exception is caught.
                return new byte[0];
            }
        }
    }
}
