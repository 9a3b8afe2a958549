/*
 * Authenticates point-of-sale users against a local SQLite database and manages their offline
 * shift sessions. The sign-in methods follow one sequence: check the id and password, load the
 * user and the POS profile, find or create a shift and a shift-user row, then issue a signed JWT.
 * That token is saved to session storage and set as the shared HttpClient's "token" header, the
 * "langcode" header is set, and the authentication state provider is notified. Each helper opens
 * its own short-lived database context from the factory, so rows saved by one helper are read back
 * fresh by the next. Validation failures are thrown as JsonException carrying flags such as
 * CanOpenNewSession, and the public methods rebuild them with the same fields.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using PointOfSale.Client.Auth;
using PointOfSale.Client.Data;
using PointOfSale.Client.Enums;
using PointOfSale.Client.Helpers;
using PointOfSale.Client.Shared.ViewModels;
using PointOfSale.Shared.ViewModels;
using Blazored.SessionStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.AspNetCore.Components;
using PointOfSale.client.Extensions;
using PointOfSale.ViewModels;
using SqliteWasmHelper;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;

namespace PointOfSale.Client.Services
{
    /// <summary>
    /// Holds no state of its own beyond the injected services it coordinates, so each call depends
    /// only on what those services and the local database currently hold.
    /// </summary>
    public class PosAuthController
    {
        readonly AuthenticationStateProvider _authStateProvider;
        readonly HelperMethods _helperMethods;
        readonly ISessionStorageService _sessionStorageService;
        /// <summary>
        /// Shared client whose default headers are rewritten after every successful sign-in, so
        /// later requests carry the new token and language code.
        /// </summary>
        readonly HttpClient _httpClient;
        readonly DictionaryService _dictionaryService;
        /// <summary>
        /// Creates a fresh POSDbContext for each operation; every method disposes its context with
        /// using, so no tracked entities are carried from one call to the next.
        /// </summary>
        readonly SqliteWasmHelper.ISqliteWasmDbContextFactory<POSDbContext> _dbContextFactory;
        readonly CompanyService _companyService;
        readonly PosProfileService _posProfileService;

        ///-----------------------------
        /// Public Methods
        ///-----------------------------

        public PosAuthController(AuthenticationStateProvider authStateProvider,
                                 HelperMethods helperMethods,
                                 ISessionStorageService sessionStorageService,
                                 HttpClient httpClient, 
                                 DictionaryService dictionaryService,
                                 SqliteWasmHelper.ISqliteWasmDbContextFactory<POSDbContext> dbContextFactory,
                                 CompanyService companyService,
                                 PosProfileService posProfileService)
                                 
        {
            _authStateProvider = authStateProvider;
            _helperMethods = helperMethods;
            _sessionStorageService = sessionStorageService;
            _httpClient = httpClient;
            _dictionaryService = dictionaryService;
            _dbContextFactory = dbContextFactory;
            _companyService = companyService;
            _posProfileService = posProfileService;
        }
       
        /// <summary>
        /// Returns true only when the password matches and the user holds the named claim. If Id is
        /// not numeric, TryParse leaves id at 0 and CheckUserPerms receives that value, while
        /// WrongPassword still gets the raw string. Any exception is logged and turned into false,
        /// so callers see an error the same way as a denial.
        /// </summary>
        public async Task<bool> CheckPerm(CheckPermView checkPermDto)
        {
            try
            {
                int.TryParse(checkPermDto.Id, out var id);
                return !await _helperMethods.WrongPassword(checkPermDto.Id, checkPermDto.Password ?? "") && await _helperMethods.CheckUserPerms(checkPermDto.Claim, id);
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("EndSession", "ShiftsController", ex.Message, ex.InnerException);
                return false;
            }
        }
        /// <summary>
        /// Succeeds only for a known user with the correct password who holds the "Change POS
        /// Device Name" permission. Every other outcome is thrown as a JsonException rather than
        /// returned, so callers must catch it to learn the reason.
        /// </summary>
        public async Task<PosNameChangeResponseDto> CheckNamePermission(userAuth userAuth)
        {
            try
            {

                var user = await _helperMethods.ValidateUser(userAuth.Id);
                // The null check short-circuits, so WrongPassword is not called for an unknown id;
                // an unknown id and a wrong password both produce the same message.
                if (user == null || await _helperMethods.WrongPassword(userAuth.Id, userAuth.Password ?? ""))
                {
                throw new JsonException(false, false, "Invalid Id or Password!");
                }
                var flag = await _helperMethods.CheckUserPerms("Change POS Device Name", user.UserId);
                if (flag)
                {
                    return new PosNameChangeResponseDto()
                    {
                        IsSuccessfull = true,
                        HasPermission = true,
                        IsSessionActive = false,
                        Message = string.Empty
                    };
                }
                throw new JsonException(false, false, "You Do Not Have Permission to Change Device");
            }
            catch (JsonException ex)
            {
                // Rebuilds the exception with the same flags and message so the specific reason
                // reaches the caller instead of the generic message in the catch below.
                throw new JsonException(ex.IsSuccessfull, ex.IsSessionActive, ex.Message, ex.CanOpenNewSession);
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("CheckNamePermission", "PosAuthController", ex.Message, ex.InnerException);
                // Unexpected errors are logged and replaced by a generic permission message; the
                // original message appears only in the console.
                throw new JsonException(false, false, $"Configuration Error - Not Enough Permission");
            }
        }

        
        /// <summary>
        /// Builds what a user needs to open a new shift. It first checks the credentials, the
        /// locally stored profile and company settings, the user's permission and the profile
        /// policy. It then returns a one-element list that describes the opening balance, its
        /// denominations and the main currency.
        /// </summary>
        public async Task<IEnumerable<UserProfileOpeningBalanceDto>> GetUserProfileOpeningBalance(userAuth credentials)
        {
            try
            {

                PosUser userExist = null;
                int UserId = 0;
                // A null or empty Id or Password is rejected before any database lookup.
                if (credentials.Id.IsNullOrEmpty() || credentials.Password.IsNullOrEmpty())
                {
                    throw new JsonException(false, false, "All Fields Are Required!");
                }
                // Id must parse as an int; for example "abc" is rejected with "Invalid user Id",
                // while "12" looks up user 12 in the local PosUsers table.
                if (int.TryParse(credentials.Id,out UserId))
                {
                    userExist = await GetUserIfExists(UserId);
                }else
                {
                    throw new JsonException(false, false, "Invalid user Id");
                }
                if (userExist == null || await _helperMethods.WrongPassword(credentials.Id, credentials.Password ?? ""))
                {
                throw new JsonException(false, false, "Invalid Id or Password!");
                }

                var posProfile = await _helperMethods.GetPosProfile();
                var company = await _companyService.GetCompanyInfo();

                // Both settings are read locally; if either is absent the shift cannot be
                // described, so the user is told to reconnect.
                if (posProfile == null || company == null)
                {
                    throw new JsonException(false, false, "Missing Settings -- Please Connect to the Internet");
                }

                bool hasPermission = await _helperMethods.CheckUserPerms("Allow Opening Shift From POS", UserId);
                // Opening a shift needs both the user permission and an active
                // AllowingOpeningShiftFromThePOS policy on the profile; missing either one gives
                // the same error.
                bool IsPolicyActive = posProfile?.PosProfilePolicies.Any(p => p.PolicyId == Policies.AllowingOpeningShiftFromThePOS && p.IsActive) ?? false;

                if (!hasPermission || !IsPolicyActive)
                {
                    throw new JsonException(false, false, "You Do Not Have Permission to Open a New Shift");
                }

                var denomenations = await _helperMethods.GetOBDenomintaions(posProfile.Id);

                // Selects the currency whose Id equals the company's main currency; PosCurrency
                // stays null when no currency matches.
                var posCurrency = (await _posProfileService.GetCurrencies()).FirstOrDefault(c => c.Id ==
                                                                    (int?)company.MainCurrencyId);
                // OpeningBalanceByDenomaination is true only when the
                // CashHandoverBasedOnCurrencyDenominations policy is active, while the
                // denominations list is filled in either way.
                var OBVM = new UserProfileOpeningBalanceDto()
                {
                    ProfileId = posProfile.Id,
                    LocationId = posProfile.LocationId,
                    LocationName = posProfile.LocationName,
                    DefaultOpeningBalance = (double)posProfile.DefaultOpeningBalance,
                    OpeningBalanceByDenomaination = posProfile.PosProfilePolicies.Any(v => v.PolicyId == Policies.CashHandoverBasedOnCurrencyDenominations && v.IsActive),
                    PosOpeningBalanceByDenomination = denomenations,
                    CurrencyId = company.MainCurrencyId,
                    CompanyId = (short?)company.Id,
                    PosCurrency = posCurrency,
                };


                // Wrapped in a list to fit the IEnumerable return type; on success it holds
                // exactly one item.
                return new List<UserProfileOpeningBalanceDto>() { OBVM };

            }
            catch (JsonException ex)
            {
                throw new JsonException(ex.IsSuccessfull, ex.IsSessionActive, ex.Message, ex.CanOpenNewSession);
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("GetUserProfileOpeningBalance", "PosAuthController", ex.Message, ex.InnerException);
                // Other errors are logged and rethrown as a plain Exception with the same message;
                // the original exception type and stack trace are not carried over.
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// Signs in a user who already has a started shift-user row on an active shift. The order
        /// is: check the credentials, require a POS profile, find the active session, check the
        /// machine, then issue a token, store it on the session row and in session storage, set the
        /// headers and notify the auth provider.
        /// </summary>
        public async Task OfflineLogin(userAuth credentials)
        {
            try
            {
                // used for the object.dispose() command
                using (POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync())
                {
                    PosUser userExist = null;
                    int UserId = 0;

                    if (credentials.Id.IsNullOrEmpty() || credentials.Password.IsNullOrEmpty())
                    {
                        throw new JsonException(false, false, "All Fields Are Required!");
                    }

                    if (int.TryParse(credentials.Id, out UserId))
                    {
                        userExist = await GetUserIfExists(UserId);
                    }
                    else
                    {
                        throw new JsonException(false, false, "Invalid user Id");
                    }

                    
                    if (userExist == null || (await _helperMethods.WrongPassword(credentials.Id, credentials.Password ?? "")))
                    {
                        throw new JsonException(false, false, "Invalid Id or Password!");
                    }

                    PosProfileView Profile = await _helperMethods.GetPosProfile();

                    if (Profile == null)
                    {
                       throw new JsonException(false, false, "Missing Pos Profile Information, Please Connect to the Internet");
                    }
                    // Finds the newest started shift-user row for this user among the active shift
                    // ids; an error during that lookup is logged there and also comes back as
                    // null.
                    ShiftUserView shift = await GetActiveUserShiftWithChecks(UserId);

                    // With no active session, CanOpenNewSession is set to true only if the user
                    // holds the open-shift permission and the profile policy allows it, so the
                    // caller can offer the open-shift flow; the message is the same in both cases.
                    if (shift == null)
                    {
                        var hasPermission = await _helperMethods.CheckUserPerms("Allow Opening Shift From POS", UserId);
                        var IsPolicyActive = Profile?.PosProfilePolicies.Any(p => p.PolicyId == Policies.AllowingOpeningShiftFromThePOS && p.IsActive) ?? false;
                            if (hasPermission && IsPolicyActive)
                            {
                                throw new JsonException(false, false, "User Has No Active Shift!", true);
                            }
                            throw new JsonException(false, false, "User Has No Active Shift!");

                    }
                    // Passes the shift-user row's Id; the check passes when the
                    // AllowDifferentMachineLogin policy is active, or when the device name matches
                    // that row's machine name ignoring case.
                    if (!await IsMachineAllocationMatching(shift.Id, credentials.DeviceInfo, Profile))
                    {
                        throw new JsonException(false, false, "Machine Allocation Does Not Match.");
                    }
                    // The token is created before it is written to the row; UpdateUserShiftToken
                    // accepts only a started row and throws otherwise.
                    string token = await GenerateToken(userExist, shift);
                    await UpdateUserShiftToken(shift, token);

                    await _sessionStorageService.SetItemAsync("token", token);
                    // Remove comes before Add because HttpHeaders.Add appends a value to an
                    // existing header, which would send both the old and the new token.
                    _httpClient.DefaultRequestHeaders.Remove("token");
                    _httpClient.DefaultRequestHeaders.Add("token", token);

                    // The language header is "en" when the dictionary is in English and "ar"
                    // otherwise.
                    var langCode = _dictionaryService.IsEnglish ? "en" : "ar";
                    _httpClient.DefaultRequestHeaders.Remove("langcode");
                    _httpClient.DefaultRequestHeaders.Add("langcode", langCode);

                    // The cast requires the registered provider to be AuthStateProvider; any other
                    // type throws InvalidCastException, which the generic catch logs and rewraps.
                    if (!string.IsNullOrEmpty(token))
                    {
                        ((AuthStateProvider)_authStateProvider).NotifyUserAuthentication(token);
                    }
                }


            }
            catch(JsonException ex)
            {
                throw new JsonException(ex.IsSuccessfull, ex.IsSessionActive, ex.Message, ex.CanOpenNewSession);
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("OfflineLogin", "PosAuthController", ex.Message, ex.InnerException);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Opens a new offline session. It checks the credentials and the device, reuses or creates
        /// the active shift for this POS profile, and refuses if the user or the machine is already
        /// busy. It then inserts a pending shift-user row, starts it, and signs the user in the
        /// same way OfflineLogin does.
        /// </summary>
        public async Task CreateUserPosShift(NewUserShiftView credentials)
        {
            try
            {
                using (POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync())
                {
                    PosUser userExist = null;
                    int Id = 0;

                    if (credentials.Id.IsNullOrEmpty() || credentials.Password.IsNullOrEmpty())
                    {
                        throw new JsonException(false, false, "All Fields Are Required!");
                    }
                    if (int.TryParse(credentials.Id,out Id))
                    {
                        userExist = await GetUserIfExists(Id);
                    }else
                    {
                        throw new JsonException(false, false, "Invalid user Id");
                    }

                    if (userExist == null || (await _helperMethods.WrongPassword(credentials.Id,credentials.Password??"")))
                    {
                        throw new JsonException(false, false, "Invalid Id or Password!");
                    }

                    // Machine names are compared after trimming and upper-casing both sides, so "
                    // till1 " matches "TILL1".
                    MachineView machine = await dbContext.Machines.FirstOrDefaultAsync(m => m.MachineName.Trim().ToUpper() == credentials.DeviceInfo.Trim().ToUpper());

                    if (machine == null)
                    {
                        throw new JsonException(false, false, "Machine does not exist in the records.");
                    }

                    // A null result from ActiveShifts becomes an empty list, so no shift counts as
                    // active and the queries below match nothing.
                    List<int> ActiveShifts = await _helperMethods.ActiveShifts() ?? new List<int>();

                    PosProfileView profile = await _helperMethods.GetPosProfile();

                    if (profile == null)
                    {
                        throw new JsonException(false, false, "Missing Pos Profile Information, Please Connect to the Internet");
                    }

                    // SingleOrDefaultAsync throws if more than one active shift belongs to this
                    // profile, and the generic catch reports that; finding none leads to creating
                    // a new shift.
                    var LocationShift = await dbContext.Shifts.Where(s => ActiveShifts.Contains(s.Id) && s.PosProfileId == profile.Id).SingleOrDefaultAsync();

                    if (LocationShift == null)
                    {
                        // CreateShift checks again, in its own context, for an open shift on this
                        // profile and throws if it finds one.
                        LocationShift = await CreateShift(profile.Id);
                    }

                    if (LocationShift == null)
                    {
                        throw new Exception("Error Creating Shift");
                    }

                    /// Check User has a session in another location
                    var usersession = await dbContext.ShiftUsers.FirstOrDefaultAsync(v => v.UserId == userExist.UserId &&
                                            v.ShiftId != LocationShift.Id && ActiveShifts.Contains(v.ShiftId));

                    // This row comes from a different active shift; a pending or started row
                    // blocks the user, while a row in any other status does not. Only the first
                    // matching row's status is examined.
                    if (usersession != null)
                    {
                        if (usersession.StatusId == (byte)ShiftUserStatusesEnum.enPending || usersession.StatusId == (byte)ShiftUserStatusesEnum.enStarted) 
                        { 
                            throw new JsonException(false, false, "User already has a session in another location"); 
                        }
                    }

                    /// Check User has a session in this location
                   var lusersession = await dbContext.ShiftUsers.FirstOrDefaultAsync(v => v.UserId == userExist.UserId && 
                                                v.ShiftId == LocationShift.Id && ActiveShifts.Contains(v.ShiftId));
                    
                    // The same test against this location's shift, so a user cannot hold two live
                    // sessions here either.
                    if (lusersession != null)
                    {
                        if (lusersession.StatusId == (byte)ShiftUserStatusesEnum.enPending || lusersession.StatusId == (byte)ShiftUserStatusesEnum.enStarted)
                        {
                            throw new JsonException(false, false, "User already has a session in location: " + profile.LocationName + "!");
                        }
                    }

                    /// Check Machine is being used
                     var machineUser = await dbContext.ShiftUsers.FirstOrDefaultAsync(v => v.MachineId == machine.Id &&
                                                 v.ShiftId == LocationShift.Id && (v.StatusId != 3 && v.StatusId != 4) && ActiveShifts.Contains(v.ShiftId));
                    
                    // Any row on this shift using the same machine, with a status other than 3 or
                    // 4, blocks the request; rows with status 3 or 4 do not.
                    if (machineUser != null)
                    {
                        throw new JsonException(false, false, "Machine is being used by another employee!");
                    }


                    // Id 0 lets the database assign the key on insert; the opening balance is
                    // converted to decimal for the row.
                    ShiftUserView ShiftUser = new ShiftUserView()
                    {
                        Id = 0,
                        ShiftId = LocationShift.Id,
                        UserId = userExist.UserId,
                        StatusId = (byte)ShiftUserStatusesEnum.enPending,
                        MachineId = machine.Id,
                        MachineName = machine.MachineName,
                        OpeningBalance = (decimal)credentials.OpeningBalance,
                        StartedOffline = true
                    };

                    // Each step saves in its own context and returns the stored row.
                    // StartUserShift finds the row by the Id that AddUserToShift generated, and
                    // the token is built from the started row.
                    ShiftUser = await AddUserToShift(ShiftUser);
                    ShiftUser = await StartUserShift(ShiftUser);
                    string token = await GenerateToken(userExist, ShiftUser);
                    await UpdateUserShiftToken(ShiftUser, token);

                    await _sessionStorageService.SetItemAsync("token", token);
                    _httpClient.DefaultRequestHeaders.Remove("token");
                    _httpClient.DefaultRequestHeaders.Add("token", token);

                    var langCode = _dictionaryService.IsEnglish ? "en" : "ar";
                    _httpClient.DefaultRequestHeaders.Remove("langcode");
                    _httpClient.DefaultRequestHeaders.Add("langcode", langCode);

                    if (!string.IsNullOrEmpty(token))
                    {
                        ((AuthStateProvider)_authStateProvider).NotifyUserAuthentication(token);
                    }

                }


            }
            catch(JsonException ex)
            {
                throw new JsonException(ex.IsSuccessfull, ex.IsSessionActive, ex.Message, ex.CanOpenNewSession);
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("CreateUserPosShift", "PosAuthController", ex.Message, ex.InnerException);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the Pos User if they exist
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        private async Task<PosUser> GetUserIfExists(int userId)
        {
            // Returns null when no local user has this id; any database error is logged and
            // rethrown unchanged.
            try
            {
                using (var dbContext = await _dbContextFactory.CreateDbContextAsync())
                {
                    // EnsureCreated creates the local schema on first use, so the query runs
                    // against an existing table rather than failing.
                    dbContext.Database.EnsureCreated();

                    var user = await dbContext.PosUsers.FirstOrDefaultAsync(u => u.UserId == userId);

                    if (user == null)
                    {
                        return null;
                    }
                    return user;
                }

            }
            catch(Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("GetUserIfExists", "PosAuthController", ex.Message, ex.InnerException);
                throw;
            }
           
        }

        /// <summary>
        /// Generates a token for user session
        /// </summary>
        /// <param name="User"></param>
        /// <returns></returns>
        private async Task<string> GenerateToken(PosUser User, ShiftUserView shiftUser, int NoOfDays = 1)
        {
            // Builds an HMAC-SHA256 JWT whose claims carry the user, the shift, the shift-user
            // row, the shift's start date and the machine name. Expiry is NoOfDays from now in
            // UTC, one day by default. The date claim uses the current culture's short date
            // format, so its text depends on culture.
            using (var dbContext = await _dbContextFactory.CreateDbContextAsync())
            {
                // FirstAsync throws if the shift or machine row is missing, so both rows must
                // exist before a token can be issued.
                var shift = await dbContext.Shifts.FirstAsync(s => s.Id == shiftUser.ShiftId);
                var machine = await dbContext.Machines.FirstAsync(s => s.Id == shiftUser.MachineId);

                string Key = "TOKEN_KEY_PLACEHOLDER";
                var tokenHandler = new JwtSecurityTokenHandler();
                // Hashing the key's ASCII bytes with SHA-256 always gives a 32-byte signing key,
                // whatever the length of Key.
                var tokenKey = System.Security.Cryptography.SHA256.HashData(Encoding.ASCII.GetBytes(Key));
                var tokenDescriptor = new SecurityTokenDescriptor
                {
                    Subject = new ClaimsIdentity(new Claim[]
                    {
                        new Claim("id", User.UserId.ToString()),
                        new Claim(ClaimTypes.Email, User.Email),
                        new Claim(ClaimTypes.Name, User.UserName),
                        new Claim("shiftId", shift.Id.ToString()),
                        new Claim("shiftUserId", shiftUser.Id.ToString()),
                        new Claim("date", shift.StartingDate.ToShortDateString()),
                        new Claim("machine", machine.MachineName)
                    }),
                    Expires = DateTime.UtcNow.AddDays(NoOfDays),
                    SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(tokenKey), SecurityAlgorithms.HmacSha256Signature)
                };
                SecurityToken secToken = tokenHandler.CreateToken(tokenDescriptor);
                return tokenHandler.WriteToken(secToken);
            }
        }

        /// <summary>
        /// Create a users shift for this location
        /// </summary>
        /// <param name="PosProfileId"></param>
        /// <returns></returns>
        private async Task<Shift> CreateShift(short PosProfileId)
        {
            // Adds a new open shift for the profile and returns the saved entity with its
            // generated Id. It refuses when an active shift already exists for the profile. A
            // JsonException is rebuilt with the same fields; other errors are logged and rethrown
            // unchanged.
            List<int> ActiveShifts;
            try
            {
                using (var dbContext = await _dbContextFactory.CreateDbContextAsync())
                {

                    ActiveShifts = await _helperMethods.ActiveShifts() ?? new List<int>();

                    if (await dbContext.Shifts.AnyAsync(s => ActiveShifts.Contains(s.Id) && s.PosProfileId == PosProfileId))
                    {
                        throw new Exception("Can't start a new shift with an old shift still open");
                    }


                    var CreatedShift = await dbContext.Shifts.AddAsync(new Shift()
                    {
                        StartingDate = DateTime.Now,
                        PosProfileId = PosProfileId,
                        IsClosed = false,
                        CreatedOffline = true
                    });

                    // Saving before the entity is returned is what fills in the database-generated
                    // Id that the caller uses as ShiftId.
                    await dbContext.SaveChangesAsync();

                    return CreatedShift.Entity;
                }
                
            }
            catch (JsonException ex)
            {
                throw new JsonException(ex.IsSuccessfull, ex.IsSessionActive, ex.Message, ex.CanOpenNewSession);
            }
            catch (Exception e)
            {
                WriteErrorInConsole.WriteToConsole("CreateUserPosShift", "PosAuthController", e.Message, e.InnerException);
                throw;
            }
        }

        /// <summary>
        /// Forces the row to pending with no start or end date before inserting, whatever the
        /// caller set, so StartUserShift's pending check holds for a new row.
        /// </summary>
        private async Task<ShiftUserView> AddUserToShift(ShiftUserView shift)
        {
            using (var dbContext = await _dbContextFactory.CreateDbContextAsync())
            {
                shift.StatusId = (byte)ShiftUserStatusesEnum.enPending;
                shift.StartingDate = null;
                shift.EndingDate = null;


                var result = await dbContext.ShiftUsers.AddAsync(shift);

                await dbContext.SaveChangesAsync();

                return result.Entity;
            }
        }

        /// <summary>
        /// Finds the row by user, shift and Id, requires it to be pending, then marks it started
        /// and records the current local time as text. A second call on the same row throws
        /// "Session is not pending".
        /// </summary>
        private async Task<ShiftUserView> StartUserShift(ShiftUserView shift)
        {
            using (var dbContext = await _dbContextFactory.CreateDbContextAsync())
            {
                var session = await dbContext.ShiftUsers.Where(v => v.UserId == shift.UserId && v.ShiftId == shift.ShiftId && v.Id == shift.Id)
                                        .OrderByDescending(v => v.Id).FirstOrDefaultAsync();
                if (session == null)
                {
                    throw new Exception("User Session not available");
                }
                if (session.StatusId != (byte)ShiftUserStatusesEnum.enPending)
                {
                    throw new Exception("Session is not pending");
                }

                session.StatusId = (byte)ShiftUserStatusesEnum.enStarted;
                session.StartingDate = DateTime.Now.ToString();

                await dbContext.SaveChangesAsync();

                return session;
            }
        }

        /// <summary>
        /// Stores the token on the row. Only a started row is accepted, so for new sessions this
        /// call must follow StartUserShift.
        /// </summary>
        private async Task<ShiftUserView> UpdateUserShiftToken(ShiftUserView shift,string token)
        {
            using (var dbContext = await _dbContextFactory.CreateDbContextAsync())
            {
                var session = await dbContext.ShiftUsers.Where(v => v.UserId == shift.UserId && v.ShiftId == shift.ShiftId && v.Id == shift.Id)
                                        .OrderByDescending(v => v.Id).FirstOrDefaultAsync();

                if (session == null)
                {
                    throw new Exception("User Session not available");
                }
                if (session.StatusId != (byte)ShiftUserStatusesEnum.enStarted)
                {
                    throw new Exception("Session is not Started");
                }

                session.OfflineLoginToken = token;

                await dbContext.SaveChangesAsync();

                return session;
            }
        }



        /// <summary>
        /// Checks if a machine name is being used
        /// </summary>
        /// <param name="shiftuser"></param>
        /// <param name="deviceInfo"></param>
        /// <param name="posProfile"></param>
        /// <returns></returns>
        private async Task<bool> IsMachineAllocationMatching(int shiftuser, string deviceInfo, PosProfileView posProfile)
        {
            // Example: device "till1" with machine "TILL1" on the row passes. If no row is found,
            // the device name is compared with an empty string, so any non-empty name fails unless
            // the different-machine policy is active.
            using (var dbContext = await _dbContextFactory.CreateDbContextAsync())
            {
                var MachineUser = await dbContext.ShiftUsers.Where(u => u.Id == shiftuser).FirstOrDefaultAsync();
                return posProfile.PosProfilePolicies.Any(policy => policy.PolicyId == Policies.AllowDifferentMachineLogin && policy.IsActive == true) ||
                         deviceInfo.ToUpper() == (MachineUser?.MachineName?.ToUpper() ?? string.Empty);
            }
        }

        /// <summary>
        /// Returns the started row with the highest Id for the user on any active shift. It returns
        /// null when none exists, or when anything throws, after logging the error.
        /// </summary>
        private async Task<ShiftUserView> GetActiveUserShiftWithChecks(int userId)
        {
            List<int> ActiveShifts;
            try
            {
                using (var dbContext = await _dbContextFactory.CreateDbContextAsync())
                {
                    dbContext.Database.EnsureCreated();
                    ActiveShifts = await _helperMethods.ActiveShifts();
                    return await dbContext.ShiftUsers.OrderByDescending(s => s.Id)
                            .FirstOrDefaultAsync(s => s.UserId == userId && ActiveShifts.Contains(s.ShiftId) && s.StatusId == (byte)ShiftUserStatusesEnum.enStarted);


                   
                }
                
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("GetActiveUserShiftWithChecks", "PosAuthController", ex.Message, ex.InnerException);
                return null;
            }
        }
        /// <summary>
        /// Runs the same lookup as GetActiveUserShiftWithChecks and returns the user's latest
        /// started row without changing it; errors are logged and give null.
        /// </summary>
        private async Task<ShiftUserView> CloseShift(int userId)
        {
            List<int> ActiveShifts;
            try
            {
                using (var dbContext = await _dbContextFactory.CreateDbContextAsync())
                {
                    dbContext.Database.EnsureCreated();
                    ActiveShifts = await _helperMethods.ActiveShifts();
                    return await dbContext.ShiftUsers.OrderByDescending(s => s.Id)
                            .FirstOrDefaultAsync(s => s.UserId == userId && ActiveShifts.Contains(s.ShiftId) && s.StatusId == (byte)ShiftUserStatusesEnum.enStarted);
                }

            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("GetActiveUserShiftWithChecks", "PosAuthController", ex.Message, ex.InnerException);
                return null;
            }
        }

        /// <summary>
        /// Signs a user in again when they already have a started session. After the same
        /// credential, shift, profile and machine checks as OfflineLogin, it issues a fresh token
        /// and ends any open user session that CheckActiveSession finds. It then sets the headers
        /// and notifies the provider. It does not write the token to the shift-user row.
        /// </summary>
        public async Task OfflineReLogin(userAuth credentials)
        {
            try
            {
                using (var dbContext = await _dbContextFactory.CreateDbContextAsync())
                {
                    PosUser userExist = null;
                    int UserId = 0;

                    if (credentials.Id.IsNullOrEmpty() || credentials.Password.IsNullOrEmpty())
                    {
                        throw new JsonException(false, false, "All Fields Are Required!");
                    }

                    if (int.TryParse(credentials.Id, out UserId))
                    {
                        userExist = await GetUserIfExists(UserId);
                    }
                    else
                    {
                       throw new JsonException(false, false, "Invalid user Id");
                    }


                    if (userExist == null || (await _helperMethods.WrongPassword(credentials.Id, credentials.Password ?? "")))
                    {
                        throw new JsonException(false, false, "Invalid Id or Password!");
                    }

                    ShiftUserView shift = await GetActiveUserShiftWithChecks(UserId);
                    if (shift == null)
                    {
                        throw new JsonException(false, false, "User Has No Active Shift!");
                    }

                    PosProfileView posProfile = await _helperMethods.GetPosProfile();

                    if (posProfile == null)
                    {
                        throw new JsonException(false, false, "Missing Pos Profile Information, Please Connect to the Internet");
                    }

                    if (!await IsMachineAllocationMatching(shift.Id, credentials.DeviceInfo, posProfile))
                    {
                        throw new JsonException(false, false, "Machine Allocation Does Not Match.");
                    }

                    // EndSession reads the user from the stored token, so the token is stored first.
                    string token = await GenerateToken(userExist, shift);

                    await _sessionStorageService.SetItemAsync("token", token);
                    // A started row was already found above, so CheckActiveSession's own
                    // started-row check normally passes; a null result means no open user session,
                    // and EndSession is skipped.
                    var posActiveSession = await CheckActiveSession(userExist.UserId);
                    if (posActiveSession != null)
                    {
                        try
                        {
                            await _helperMethods.EndSession();
                        }catch (Exception)
                        {
                            throw;
                        }
                    }
                    _httpClient.DefaultRequestHeaders.Remove("token");
                    _httpClient.DefaultRequestHeaders.Add("token", token);

                    var langCode = _dictionaryService.IsEnglish ? "en" : "ar";
                    _httpClient.DefaultRequestHeaders.Remove("langcode");
                    _httpClient.DefaultRequestHeaders.Add("langcode", langCode);

                    if (!string.IsNullOrEmpty(token))
                    {
                        ((AuthStateProvider)_authStateProvider).NotifyUserAuthentication(token);
                    }
                }


            }
            catch (JsonException ex)
            {
                throw new JsonException(ex.IsSuccessfull, ex.IsSessionActive, ex.Message, ex.CanOpenNewSession);
            }catch(Exception ex)
            {
                // Non-validation errors are rewrapped with only their message and are not logged
                // to the console here.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the open user session (EndDate null) on the shift of the user's started row, or
        /// null if none is open. It throws InvalidOperationException when the user has no started
        /// row. It uses the first started row the query returns, with no ordering applied.
        /// </summary>
        public async Task<UserSessionView> CheckActiveSession(int userId)
        {
            
                using (var dbContext = await _dbContextFactory.CreateDbContextAsync())
                {
                    var activeShift = await dbContext.ShiftUsers.FirstOrDefaultAsync(su => su.UserId == userId &&
                                                                su.StatusId == (byte)ShiftUserStatusesEnum.enStarted);

                if (activeShift == null) { throw new InvalidOperationException("Shift Status Pending Or Ended!"); }

                return await dbContext.UserSessions.FirstOrDefaultAsync(pus => pus.UserId == userId &&
                                                                                    pus.ShiftId == activeShift.ShiftId && pus.EndDate == null);
                }
        }
    }
}
