/*
 * Serves a browser-hosted point-of-sale client with helpers for a local SQLite store accessed
 * through EF Core, browser session and local storage, and JavaScript interop. Each data method
 * opens its own context from the factory and disposes it before returning, so no tracked entities
 * carry over between calls. Shift, user and permission lookups read the JWT stored under "token"
 * in session storage through GetShiftIdAndUserIdFromClaimsAsync, so a token must be saved before
 * those methods run. The rest covers offline password hashes, invoice totals, insert-or-update of
 * invoices and customers, rounding and small string utilities.
 */
using Blazored.LocalStorage;
using Blazored.SessionStorage;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using PointOfSale.Client.Enums;
using PointOfSale.client.Extensions;
using PointOfSale.Client.Authentication;
using PointOfSale.Client.Data;
using PointOfSale.Client.Services;
using PointOfSale.Shared.ViewModels;
using PointOfSale.ViewModels;
using SqliteWasmHelper;
using System.Data;
using System.Security.Claims;
using System.Security.Cryptography;

namespace PointOfSale.Client.Helpers
{
    public class HelperMethods
    {
        /// <summary>
        /// Source of a fresh, short-lived context per call; because nothing stays tracked between
        /// calls, the upsert methods below must look up existence again every time.
        /// </summary>
        private readonly ISqliteWasmDbContextFactory<POSDbContext> _dbContextFactory;
        private readonly ISessionStorageService sessionStorageService;
        private readonly IJSRuntime jsRuntime;
        private readonly ILocalStorageService localStorageService;

        public List<InvoiceHeaderViewModel> Invoices { get; set; } = new();
        public HelperMethods(ISqliteWasmDbContextFactory<POSDbContext> _dbContextFactory, ISessionStorageService sessionStorageService, IJSRuntime jsRuntime, ILocalStorageService localStorageService)
        {
            this._dbContextFactory = _dbContextFactory;
            this.sessionStorageService = sessionStorageService;
            this.jsRuntime = jsRuntime;
            this.localStorageService = localStorageService;
        }

        /// <summary>
        /// The answer comes from the page's "getOnlineStatus" JavaScript function through interop,
        /// not from a network request made here.
        /// </summary>
        public async Task<bool> IsConnectedToInternetAsync()
        {
            return await jsRuntime.InvokeAsync<bool>("getOnlineStatus");
        }

        /// <summary>
        /// Any failure, such as a missing table or an unopenable database, is swallowed and
        /// reported as an empty list, so callers cannot tell "no logs" from "error".
        /// </summary>
        public async Task<List<SyncLog>> GetAllSyncLogs()
        {
            try
            {
                using var dbContext = await _dbContextFactory.CreateDbContextAsync();
                return await dbContext.SyncLogs.ToListAsync();


            }
            catch (Exception ex)
            {
                return new List<SyncLog>();
            }
        }

        /// <summary>
        /// Records the moment connectivity was lost in local time, flagged as not yet synced,
        /// committed at once in its own context.
        /// </summary>
        public async Task AddSyncLog()
        {
            using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            var log = new SyncLog
            {
                DisconnectionTime = DateTime.Now,
                IsSynced = false
            };
            await dbContext.SyncLogs.AddAsync(log);
            await dbContext.SaveChangesAsync();
        }

        public async Task<List<PosUser>> GetAllPOSUsers()
        {
            using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            return await dbContext.PosUsers.ToListAsync();
        }

        /// <summary>
        /// Loads every user and compares the string form of UserId with Id; a null Id or no match
        /// both yield null.
        /// </summary>
        public async Task<PosUser> ValidateUser(string Id)
        {
            if (Id is null)
            {
                return null;
            }
            var users = await GetAllPOSUsers();
            return users.FirstOrDefault(u => u.UserId.ToString() == Id);
        }

        /// <summary>
        /// Only the first profile row is read, with its policies loaded eagerly; an empty table
        /// gives null.
        /// </summary>
        public async Task<PosProfileView?> GetPosProfile()
        {
            using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            return await dbContext.PosProfile.Include(v => v.PosProfilePolicies).FirstOrDefaultAsync();
        }
        public async Task<List<PosOpeningBalanceByDenominationDto>> GetOBDenomintaions(short PosProfileId)
        {
            using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            return await dbContext.OpeningBalanceDenominations.Where(p => p.PosProfileId == PosProfileId).ToListAsync();
        }
        /// <summary>
        /// Ids of every shift whose IsClosed flag is false; more than one can be returned.
        /// </summary>
        public async Task<List<int>> ActiveShifts()
        {
            using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            return await dbContext.Shifts.Where(s => s.IsClosed == false).Select(s => s.Id).ToListAsync();
        }
        /// <summary>
        /// Takes the newest row (highest Id) for the token's user and shift; when none exists an
        /// empty ShiftUserView is returned instead of null, so callers need no null check.
        /// </summary>
        public async Task<ShiftUserView> GetCashierInfo()
        {
            var (shiftId, userId) = await GetShiftIdAndUserIdFromClaimsAsync();
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            var entities = await dbContext.ShiftUsers.OrderByDescending(v => v.Id).FirstOrDefaultAsync(v => v.UserId == userId && v.ShiftId == shiftId);
            return entities ?? new ShiftUserView();

        }
        /// <summary>
        /// Marks the token's shift-user row as needing reconciliation: true selects the unbalanced
        /// status, false the balanced one. With no matching row nothing is saved and an empty view
        /// is returned.
        /// </summary>
        public async Task<ShiftUserView> EndCashierShift(bool ReconcilationRequired = false)
        {
            // Get the current user's shiftId and userId from the token claims
            var (shiftId, userId) = await GetShiftIdAndUserIdFromClaimsAsync();
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            var entity = await dbContext.ShiftUsers.FirstOrDefaultAsync(v => v.UserId == userId && v.ShiftId == shiftId);
            if (entity != null)
            {
                entity.StatusId = (byte)(ReconcilationRequired ? StatusEnum.ReconsilationRequiredUnbalanced : StatusEnum.ReconsilationRequiredBalanced);
                await dbContext.SaveChangesAsync();
                return entity;
            }
            else
            {
                return new ShiftUserView();
            }

        }


        /// <summary>
        /// Reads the token from session storage and pulls the "shiftId" and "id" claims. A missing
        /// claim makes First throw, and a non-numeric value makes int.Parse throw, so callers
        /// without their own catch see the exception.
        /// </summary>
        public async Task<(int ShiftId, int UserId)> GetShiftIdAndUserIdFromClaimsAsync()
        {

            var jwt = await sessionStorageService.GetItemAsync<string>("token");
            var data = JwtParser.ParseClaimsFromJwt(jwt);
            int shiftId = int.Parse(data.First(c => c.Type.Equals("shiftId")).Value);
            int userId = int.Parse(data.First(c => c.Type.Equals("id")).Value);

            return (shiftId, userId);
        }

        public async Task<IEnumerable<Claim>> GetUserClaimsAsync()
        {
            var jwt = await sessionStorageService.GetItemAsync<string>("token");
            return JwtParser.ParseClaimsFromJwt(jwt);
        }

        /// <summary>
        /// Returns true when the password does not match, false when it does. Hashing the input
        /// with the stored salt and comparing the full "salt:hash" strings is what lets the
        /// comparison work; a user with no offline row causes an exception rather than a result.
        /// </summary>
        public async Task<bool> WrongPassword(string UserId, string password)
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            OfflinePassword dbPassword = await dbContext.OfflinePaswords.FirstOrDefaultAsync(p => p.PosUserId == UserId.ToString());
            if (dbPassword == null)
            {
                throw new Exception("You must login at least Once Online to be able to work Offline Mode");
            }

            if (HashPassword(password, dbPassword.PasswordHash) == dbPassword.PasswordHash)
            {
                return false;
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// Inserts or replaces the user's offline hash; each save draws a new random salt, so
        /// saving the same password twice stores different strings that still verify.
        /// </summary>
        public async Task SavePassword(string UserId, string password)
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            OfflinePassword passwordEntity = await dbContext.OfflinePaswords.FirstOrDefaultAsync(p => p.PosUserId == UserId);
            if (passwordEntity == null)
            {
                await dbContext.OfflinePaswords.AddAsync(new OfflinePassword
                {
                    PosUserId = UserId,
                    PasswordHash = HashPassword(password)
                });
            }
            else
            {
                passwordEntity.PasswordHash = HashPassword(password);
            }

            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// The offline copy keeps only a salted PBKDF2 hash, as "salt:hash" in base64. With a stored
        /// value its salt is reused, so the result equals it only for the same password.
        /// </summary>
        static string HashPassword(string password, string? stored = null)
        {
            var parts = stored?.Split(':');
            // A stored value that is null or does not split into exactly two parts gets a fresh
            // random 16-byte salt, so the result cannot equal that stored value.
            var salt = parts?.Length == 2 ? Convert.FromBase64String(parts[0]) : RandomNumberGenerator.GetBytes(16);
            // 100,000 SHA-256 iterations with a 32-byte output; saving and checking must use the
            // same settings or earlier hashes stop matching.
            var hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, 100_000, HashAlgorithmName.SHA256, 32);
            return $"{Convert.ToBase64String(salt)}:{Convert.ToBase64String(hash)}";
        }
        /// <summary>
        /// Returns the raw "salt:hash" string, or an empty string when the user has no offline row.
        /// </summary>
        public async Task<string> GetPassword(string UserId)
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            OfflinePassword passwordEntity = await dbContext.OfflinePaswords.FirstOrDefaultAsync(p => p.PosUserId == UserId);
            return passwordEntity?.PasswordHash ?? string.Empty;
        }

        /// <summary>
        /// Any storage failure is written to the console and turned into an empty string rather
        /// than rethrown.
        /// </summary>
        public async Task<string> GetUserToken()
        {
            try
            {
                return await sessionStorageService.GetItemAsync<string>("token");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.GetType().FullName);
                Console.WriteLine(ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// With no userId the token's user is used. The check is an exact, case-sensitive match of
        /// PermName in the C# sense; any exception, including a missing or unreadable token, is
        /// logged and reported as false.
        /// </summary>
        public async Task<bool> CheckUserPerms(string claim, int? userId = null)
        {
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
                if (userId is null)
                {
                    var (_, uId) = await GetShiftIdAndUserIdFromClaimsAsync();
                    userId = uId;
                }
                return await dbContext.UserPermissins.Where(v => v.UserId == userId).AnyAsync(x => x.PermName == claim);
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole(nameof(CheckUserPerms), nameof(HelperMethods), ex.Message, ex.InnerException, null!);
                return false;
            }
        }
        /// <summary>
        /// Username and password are added only when both are non-empty, each escaped; perms is
        /// inserted as given, so it must already be query-safe. Example: user "a b", password
        /// "x&amp;y", perms "P1" gives "UserName=a%20b&amp;Password=x%26y&amp;perms=P1"; with
        /// neither part it gives an empty string.
        /// </summary>
        public string BuildQueryParams(userAuth userAuth, string perms)
        {
            List<string> queryParams = new List<string>();
            if (userAuth is not null)
            {
                if (!string.IsNullOrEmpty(userAuth.Username) && !string.IsNullOrEmpty(userAuth.Password))
                {
                    queryParams.Add($"UserName={Uri.EscapeDataString(userAuth.Username)}");
                    queryParams.Add($"Password={Uri.EscapeDataString(userAuth.Password)}");
                }
            }

            if (!string.IsNullOrEmpty(perms))
            {
                queryParams.Add($"perms={perms}");
            }

            return string.Join("&", queryParams);
        }
        /// <summary>
        /// Finds the user's latest shift-user row (highest ShiftId) that is not in the
        /// balanced-reconciliation status, then the last open session for that row. If one exists
        /// it is closed along with every other open session of the user, all in one save; otherwise
        /// nothing changes and null is returned.
        /// </summary>
        public async Task<UserSessionView?> EndSession()
        {
            try
            {
                using var dbContext = await _dbContextFactory.CreateDbContextAsync();
                var (_, userID) = await GetShiftIdAndUserIdFromClaimsAsync();

                var currShift = await dbContext.ShiftUsers.Where(v => v.UserId == userID && v.StatusId != (int)StatusEnum.ReconsilationRequiredBalanced)
                    .OrderByDescending(x => x.ShiftId).FirstOrDefaultAsync();

                UserSessionView? existingSession = currShift == null ? null : await dbContext.UserSessions.Where(s => s.EndDate == null).OrderBy(s => s.Id)
                       .LastOrDefaultAsync(v => v.UserId == userID && v.ShiftId == currShift.ShiftId && v.ShiftUserId == currShift.Id);

                if (existingSession != null)
                {
                    existingSession.EndDate = DateTime.Now;
                    // This query also returns the session found above as the same tracked
                    // instance, so it is simply stamped again; each session gets its own
                    // DateTime.Now, so times may differ slightly.
                    var TimedOutSessions = await dbContext.UserSessions.Where(v => v.UserId == userID && v.EndDate == null).ToListAsync();
                    if (TimedOutSessions.Count > 0)
                    {
                        TimedOutSessions.ForEach(session =>
                        {
                            session.EndDate = DateTime.Now;
                        });
                    }
                    await dbContext.SaveChangesAsync();
                }

                return existingSession;
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole(nameof(EndSession), nameof(ShiftsController), ex.Message, ex.InnerException, null!);
                throw;
            }
        }


        /// <summary>
        /// Returns false only when the text ends with ";base64," in any case, that is a data URI
        /// header with no payload; for example "data:image/png;base64," gives false and
        /// "data:image/png;base64,AAAA" gives true. Input must not be null.
        /// </summary>
        public bool IsValidbase64(string input)
        {
            if (input.EndsWith(";base64,", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Math.Round here rounds halves to even, and binary doubles may not hold the scaled value
        /// exactly, so results at a midpoint can go either way.
        /// </summary>
        public double RoundValue(double value, int decimalPlaces)
        {
            var multiplier = Math.Pow(10, decimalPlaces);
            return Math.Round(value * multiplier) / multiplier;
        }

        public decimal RoundValue(decimal value, int decimalPlaces)
        {
            return DecimalRoundingCalculation(value, decimalPlaces);
        }
        public string RoundValueString(decimal value, int decimalPlaces)
        {
            // The format pads to the exact number of places, so 2.5 at 2 places prints "2.50".
            return DecimalRoundingCalculation(value, decimalPlaces).ToString("0." + new string('0', decimalPlaces));
        }

        /// <summary>
        /// Scales, rounds to a whole number with halves to even, and scales back: 2.345 at 2 places
        /// becomes 234.5, rounds to 234, giving 2.34, while 2.355 gives 2.36.
        /// </summary>
        private decimal DecimalRoundingCalculation(decimal value, int decimalPlaces)
        {
            var multiplier = (decimal)Math.Pow(10, decimalPlaces);
            return Math.Round(value * multiplier) / multiplier;
        }


        /// <summary>
        /// The device name is cached in local storage under "Machine"; only when that key is absent
        /// is it derived from the token and cached.
        /// </summary>
        public async Task<string> GetDeviceInfo()
        {
            string key = $"Machine";
            if (await localStorageService.ContainKeyAsync(key))
            {
                return await localStorageService.GetItemAsync<string>(key);
            }
            //retrieve from claims
            return await SetDeviceInfo();
        }

        /// <summary>
        /// Uses the token's "machine" claim when present and non-empty, otherwise a built-in
        /// default name, then writes the result to local storage so later GetDeviceInfo calls skip
        /// the token.
        /// </summary>
        public async Task<string> SetDeviceInfo()
        {
            try
            {
                string DeviceInfo = "GalneZa POS";
                var claims = await GetUserClaimsAsync();
                if (claims != null)
                {
                    var machineClaim = claims.FirstOrDefault(c => c.Type.Equals("machine"));
                    if (machineClaim != null)
                    {
                        DeviceInfo = machineClaim.Value.IsNullOrEmpty() ? DeviceInfo : machineClaim.Value;
                    }
                }


                await localStorageService.SetItemAsync("Machine", DeviceInfo);
                return DeviceInfo;
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole(nameof(SetDeviceInfo), "Helpermethods", ex.Message, ex.InnerException, null!);
                throw;
            }
        }

        /// <summary>
        /// First shift-user row for the user with the Open status, or null if none.
        /// </summary>
        public async Task<ShiftUserView?> GetActiveShiftUser(int UserId)
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            return await dbContext.ShiftUsers.Where(v => v.UserId == UserId && v.StatusId == (int)StatusEnum.Open).FirstOrDefaultAsync();
        }

        /// <summary>
        /// By default checks for pending invoices on the given shift-user; another status can be
        /// passed to test for that one instead.
        /// </summary>
        public async Task<bool> UserHasPendingInvoice(int UserId, int ShiftUserId, byte? InvoiceStatus = InvoiceStatuses.Pending)
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            return await dbContext.Invoices.AnyAsync(v => v.UserId == UserId && v.ShiftUserId == ShiftUserId && v.StatusId == (int?)InvoiceStatus);
        }
        /// <summary>
        /// Next number follows the user's most recently inserted invoice (highest Id): a last
        /// InvoiceNo of 41 gives 42, no invoices gives 1. The last invoice's InvoiceNo must have a
        /// value.
        /// </summary>
        public async Task<int> GetUserInvoiceNo(int UserId)
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            var lastInvoice = await dbContext.Invoices.OrderByDescending(v => v.Id).FirstOrDefaultAsync(v => v.UserId == UserId);
            return lastInvoice == null ? 1 : lastInvoice.InvoiceNo.Value + 1;
        }
        /// <summary>
        /// Each character is drawn independently, so leading zeros occur and the result must stay a
        /// string; length 0 gives an empty string.
        /// </summary>
        public string GenerateRandomNumericString(int length)
        {
            Random random = new Random();
            string numericChars = "0123456789";
            char[] randomString = new char[length];

            for (int i = 0; i < length; i++)
            {
                randomString[i] = numericChars[random.Next(numericChars.Length)];
            }

            return new string(randomString);
        }
        /// <summary>
        /// Returns the last n characters whatever they are: "INV12345" with 3 gives "345", and n =
        /// 0 gives an empty string.
        /// </summary>
        public string TakeDigitsFromEnd(string input, int n)
        {
            if (input.Length >= n)
            {
                int startIndex = input.Length - n;
                return input.Substring(startIndex, n);
            }
            else
            {
                return input; // If the input is shorter than n, return the entire string
            }
        }

        /// <summary>
        /// Totals are recomputed and saved only when the header exists and has at least one detail
        /// line; otherwise the stored totals are left unchanged.
        /// </summary>
        public async Task UpdateinvoiceHeaderSummary(int HeaderId)
        {

            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            var invoiceHeader = await dbContext.Invoices.Include(v => v.InvoiceDetails).FirstOrDefaultAsync(j => j.Id == HeaderId);
            if (invoiceHeader is not null && !invoiceHeader.InvoiceDetails.IsNullOrEmpty())
            {
                (invoiceHeader.GrandTotal, invoiceHeader.TaxAmount, invoiceHeader.TaxInclusiveDiscountAmt) = GetinvoiceHeaderSummary(invoiceHeader);

                await dbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Voided lines are excluded from every sum. For a line with Amount 100, Tax 15 and a
        /// discount of 10 at 15%, GrandTotal is 115, TaxAmount 15 and the discount with tax is 10 +
        /// 10 × 0.15 = 11.5. A missing discount counts as 0, and no details give all zeros.
        /// </summary>
        public (decimal GrandTotal, decimal TaxAmount, decimal TaxInclusiveDiscountAmt) GetinvoiceHeaderSummary(InvoiceHeaderViewModel invoiceHeader)
        {
            decimal GrandTotal = 0, TaxAmount = 0, TaxInclusiveDiscountAmt = 0;
            if (!invoiceHeader.InvoiceDetails.IsNullOrEmpty())
            {
                GrandTotal = invoiceHeader.InvoiceDetails.Where(det => det.IsVoided == false).Sum(v => v.Amount + v.Tax);
                TaxAmount = invoiceHeader.InvoiceDetails.Where(det => det.IsVoided == false).Sum(v => v.Tax);
                TaxInclusiveDiscountAmt = invoiceHeader.InvoiceDetails.Where(v => v.IsVoided == false).Sum(v =>
                                             ((v.DiscountAmount.GetValueOrDefault()) + ((v.DiscountAmount.GetValueOrDefault()) * (v.TaxPercentage / 100))));

            }

            return (GrandTotal, TaxAmount, TaxInclusiveDiscountAmt);

        }

        /// <summary>
        /// InvoiceId takes precedence when both are given; with neither, an exception is thrown
        /// instead of returning false.
        /// </summary>
        public async Task<bool> IsInvoicePaid(int? InvoiceId = null, string? InvoiceGuid = null)
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            if (InvoiceId.HasValue)
            {
                return await dbContext.Invoices.AnyAsync(v => v.Id == InvoiceId && v.StatusId == InvoiceStatuses.Paid);
            }
            else if (InvoiceGuid != null)
            {
                return await dbContext.Invoices.AnyAsync(v => v.InvoiceGuid == InvoiceGuid && v.StatusId == InvoiceStatuses.Paid);
            }
            else
            {
                throw new Exception("Invalid Invoice Information");
            }
        }

        public async Task RemoveInvoiceTemplatesAndFonts()
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            // Creates the local schema first, so a fresh database has the tables before they are
            // queried and emptied.
            dbContext.Database.EnsureCreated();
            //Delete template

            var templates = await dbContext.PosInvoiceTemplates.ToListAsync();
            dbContext.PosInvoiceTemplates.RemoveRange(templates);

            var fonts = await dbContext.PosInvoiceFonts.ToListAsync();
            dbContext.PosInvoiceFonts.RemoveRange(fonts);
            // Templates and fonts are deleted together in this one save.
            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Insert-or-update of a header. The existence check uses AsNoTracking so no second
        /// instance with the same key is tracked next to the one passed to Update, which EF would
        /// reject.
        /// </summary>
        public async Task UpdateInvoicesLists(InvoiceHeaderViewModel invoice)
        {
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

                if (await dbContext.Invoices.AsNoTracking().FirstOrDefaultAsync(p => p.Id == invoice.Id) is not null)
                {
                    dbContext.Invoices.Update(invoice);
                }
                else
                {
                    // Add marks the whole object graph as new, so the customer reference is
                    // cleared to avoid inserting the customer again; the caller's object loses
                    // that reference.
                    invoice.PosCustomer = null!;
                    await dbContext.Invoices.AddAsync(invoice);
                }

                await dbContext.SaveChangesAsync();

            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole(nameof(UpdateInvoicesLists), nameof(HelperMethods), ex.Message, ex.InnerException, ex.StackTrace);
                throw;
            }

        }

        /// <summary>
        /// Same no-tracking existence check then Update or Add as for invoice headers, applied to
        /// one detail line.
        /// </summary>
        public async Task UpdateInvoiceDetails(InvoiceDetailViewModel invoicedetail)
        {
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

                if (await dbContext.InvoiceDetails.AsNoTracking().FirstOrDefaultAsync(p => p.Id == invoicedetail.Id) is not null)
                {
                    dbContext.InvoiceDetails.Update(invoicedetail);
                }
                else
                {
                    await dbContext.InvoiceDetails.AddAsync(invoicedetail);
                }

                await dbContext.SaveChangesAsync();

            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole(nameof(UpdateInvoiceDetails), nameof(HelperMethods), ex.Message, ex.InnerException, null!);
                throw;
            }
        }
        /// <summary>
        /// Same insert-or-update pattern for a single payment record.
        /// </summary>
        public async Task UpdateInvoicePayments(InvoicePaymentView payment)
        {
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

                if (await dbContext.InvoicePayments.AsNoTracking().FirstOrDefaultAsync(p => p.Id == payment.Id) is not null)
                {
                    dbContext.InvoicePayments.Update(payment);
                }
                else
                {
                    await dbContext.InvoicePayments.AddAsync(payment);
                }

                await dbContext.SaveChangesAsync();

            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole(nameof(UpdateInvoicePayments), nameof(HelperMethods), ex.Message, ex.InnerException, null!);
                throw;
            }
        }

        /// <summary>
        /// Same insert-or-update pattern for a single delivery detail record.
        /// </summary>
        public async Task UpdateInvoiceDeliveryDetails(InvoiceDeliveryDetailView deliveryDetail)
        {
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

                if (await dbContext.InvoiceDeliveryDetail.AsNoTracking().FirstOrDefaultAsync(p => p.Id == deliveryDetail.Id) is not null)
                {
                    dbContext.InvoiceDeliveryDetail.Update(deliveryDetail);
                }
                else
                {
                    await dbContext.InvoiceDeliveryDetail.AddAsync(deliveryDetail);
                }

                await dbContext.SaveChangesAsync();

            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole(nameof(UpdateInvoiceDeliveryDetails), nameof(HelperMethods), ex.Message, ex.InnerException, null!);
                throw;
            }
        }






        /// <summary>
        /// The points list is detached before saving, so the customer is stored without its points,
        /// and the points are then saved in a second context with customer.Id read after the first
        /// save. The caller's customer object keeps an empty points list afterwards.
        /// </summary>
        public async Task UpdateCustomers(PosCustomerView customer)
        {
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
                var existingCustomer = await dbContext.PosCustomers.AsNoTracking().FirstOrDefaultAsync(p => p.Id == customer.Id);
                var pts = customer.PosCustomersPts;
                customer.PosCustomersPts = new List<PosCustomerPtsView>();
                if (existingCustomer is not null)
                {
                    dbContext.PosCustomers.Update(customer);
                }
                else
                {
                    await dbContext.PosCustomers.AddAsync(customer);
                }

                await dbContext.SaveChangesAsync();
                if (pts.Any())
                {
                    await UpdateCustomerPts(pts, customer.Id);
                }

            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole(nameof(UpdateCustomers), nameof(HelperMethods), ex.Message, ex.InnerException, null!);
                throw;
            }

        }
        /// <summary>
        /// Existing point rows are loaded into memory once; each incoming row whose Id matches one
        /// of them is updated and every other row is added, with both groups saved together.
        /// </summary>
        public async Task UpdateCustomerPts(List<PosCustomerPtsView> customerpts, int PosCustomersId)
        {
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
                var ExistingCustomerPts = dbContext.PosCustomersPts.AsNoTracking().Where(p => p.PosCustomersId == PosCustomersId).ToList();
                var recordsToModify = customerpts.Where(c => ExistingCustomerPts.Any(p => p.Id == c.Id));
                var recordsToAdd = customerpts.Where(c => !ExistingCustomerPts.Any(p => p.Id == c.Id));

                if (recordsToModify is not null)
                {
                    dbContext.PosCustomersPts.UpdateRange(recordsToModify);
                }
                if (recordsToAdd is not null)
                {
                    dbContext.PosCustomersPts.AddRange(recordsToAdd);
                }

                await dbContext.SaveChangesAsync();

            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole(nameof(UpdateCustomerPts), nameof(HelperMethods), ex.Message, ex.InnerException, null!);
                throw;
            }

        }

    }
}
