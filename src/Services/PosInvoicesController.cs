/*
 * Runs the point-of-sale invoice lifecycle against a SQLite database reached through EF Core and
 * ISqliteWasmDbContextFactory: opening invoices, adding, editing and voiding lines, taking
 * payments, holding, cancelling, discounting, recalling held and proforma invoices, and handling
 * credit notes and refunds. Every new header is inserted by CreateInvoice, which takes the user
 * from claims and assigns shift, number, guid and a barcode that ends in the status. HoldInvoice,
 * CancelInvoice and PayInvoice replace that last character when they change StatusId. Ordinary
 * payments go through AddPayment, which caps them at the balance and calls PayInvoice; credit-note
 * payments skip that step and are settled later by ConfirmRefund, RefundAmountValidation and
 * RefundPaymentLine. Recalls copy an invoice into a new row whose CalledInvoiceGuid holds the
 * original's guid, and that column is what blocks a second recall or return.
 */
using Microsoft.EntityFrameworkCore;
using PointOfSale.Client.Data;
using PointOfSale.Client.Helpers;
using PointOfSale.Shared.ViewModels;
using SqliteWasmHelper;
using System.Security.Claims;
using PointOfSale.ViewModels;
using System.Web;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using PointOfSale.Client.Enums;
using PointOfSale.Client;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using PointOfSale.client.Extensions;
using Blazored.SessionStorage;

namespace PointOfSale.Client.Services
{
    /// <summary>
    /// Methods that write open their own POSDbContext from the factory, except CreateInvoice, which
    /// takes the caller's context so that entities attached there, such as a recalled customer, are
    /// saved in the same unit. Most methods log failures to the console through WriteErrorInConsole
    /// and then either rethrow or return null, so callers must handle both outcomes.
    /// </summary>
    public class PosInvoicesController
    {
        /// <summary>
        /// Each method creates a short-lived context and disposes it with using, so entities handed
        /// back to callers are no longer tracked.
        /// </summary>
        private readonly ISqliteWasmDbContextFactory<POSDbContext> _dbContextFactory;
        /// <summary>
        /// Every claim lookup, permission check, paid-state check, header recalculation and invoice
        /// numbering in this class goes through this helper.
        /// </summary>
        private readonly HelperMethods _helperMethods;
        /// <summary>
        /// Read only in PayInvoice, to get the number of decimal places used to round both totals
        /// before the paid test.
        /// </summary>
        private readonly CompanyService _companyService;

        /// <summary>
        /// Target length of generated barcodes. CreateInvoice fills up to this length with digits
        /// of the new row id and then with random digits. When shift id, user id and status alone
        /// are already longer, the barcode stays longer than this.
        /// </summary>
        private int BarcodeLength { get; set; } = 16;
        public PosInvoicesController(ISqliteWasmDbContextFactory<POSDbContext> dbContextFactory, HelperMethods helperMethods, CompanyService companyService)
        {
            _dbContextFactory = dbContextFactory;
            _helperMethods = helperMethods;
            _companyService = companyService;
        }



        /// <summary>
        /// Returns the signed-in user's first Pending invoice with its children, or null when there
        /// is none or any step fails. The shift id from the claims is not part of the filter, so an
        /// open invoice from another shift is also found.
        /// </summary>
        public async Task<InvoiceHeaderViewModel> GetRecentInvoice()
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                (int shiftId, int userId) = await _helperMethods.GetShiftIdAndUserIdFromClaimsAsync();
                // ToListAsync runs first, so every invoice and all five included collections are
                // loaded, and the user and status filter then runs in memory. There is no
                // ordering, so when several Pending invoices match, the first one in the list
                // order is returned.
                return (await dbContext.Invoices.Include(v => v.InvoicePayments).Include(v => v.InvoiceDetails).Include(v => v.InvoiceDeliveryDetail).Include(i => i.PtsDistribution).Include(i => i.PosCustomer).ToListAsync()).FirstOrDefault(u => u.UserId == userId && u.StatusId == InvoiceStatuses.Pending);

            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a null result means either that no invoice
                // is open or that the lookup failed.
                WriteErrorInConsole.WriteToConsole("GetRecentInvoice", "PosInvoicesController", ex.Message, ex.InnerException);
                   return null;
            }
        }

        /// <summary>
        /// Looks up a paid invoice by exact barcode so that it can be the source of a return, and
        /// rejects it when it cannot be used. Every rejection is thrown, logged and rethrown to the
        /// caller.
        /// </summary>
        public async Task<InvoiceHeaderViewModel> InvoiceBarcode(string InvoiceBarcode)
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                // EnsureCreated creates the database schema when none exists. It runs at the start
                // of most methods, so the first call on a fresh database does not fail on missing
                // tables.
                dbContext.Database.EnsureCreated();
                var Invoice = await dbContext.Invoices
                                .Include(v => v.InvoicePayments)
                                .Include(v => v.InvoiceDetails)
                                .Include(v => v.InvoiceDeliveryDetail)
                                .Include(i => i.PtsDistribution)
                                .Include(i => i.PosCustomer)
                                .Where(v => v.Barcode.Equals(InvoiceBarcode)).FirstOrDefaultAsync();

                // A missing barcode and an unpaid invoice raise different exception types, and
                // both leave the method through the catch below.
                if (Invoice == null)
                    throw new Exception("No Invoice with Matching Barcode Found");
                if (Invoice.StatusId != InvoiceStatuses.Paid)
                    throw new ApplicationException("The Invoice is Not Valid - " + InvoiceStatuses.GetStatusName(Invoice.StatusId) + " Invoice");
                
                // Blocks a second return. Any Return invoice whose CalledInvoiceGuid contains this
                // guid counts, and because the test is Contains rather than equality, a
                // CalledInvoiceGuid that holds more text than this one guid still matches.
                if (await dbContext.Invoices.AnyAsync(v => !string.IsNullOrEmpty(v.CalledInvoiceGuid) && v.CalledInvoiceGuid.Contains(Invoice.InvoiceGuid) && v.StatusId == InvoiceStatuses.Return))
                    throw new ApplicationException("Invoice Has Already Been Called For Return");
              
                return Invoice;
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("InvoiceBarcode", "PosInvoicesController", ex.Message, ex.InnerException);
                throw;
            }
        }
         
        /// <summary>
        /// Returns the invoice with the given guid and its children, turning a null from
        /// GetInvoiceByGuid into an exception. GetInvoiceByGuid also returns null when its own
        /// query fails, so such failures surface here as "not found".
        /// </summary>
        public async Task<InvoiceHeaderViewModel> InvoiceGuid(string Guid)
        {
            try
            {
                InvoiceHeaderViewModel Invoice = await GetInvoiceByGuid(Guid);
                if (Invoice == null)
                    throw new Exception("Requested Invoice is Not Found");
                                  
                return Invoice;
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("InvoiceGuid", "PosInvoicesController", ex.Message, ex.InnerException);
                throw;
            }
        }

        /// <summary>
        /// Starts a new Pending invoice for the signed-in user from the caller's header and lines.
        /// The permission check runs only when perms is given. An invoice that recalls another one
        /// is refused when that guid was already recalled. CreateInvoice then fills identity,
        /// numbering, totals and barcode, and refuses when the user already has a Pending invoice
        /// in the current shift-user record.
        /// </summary>
        public async Task<InvoiceHeaderViewModel> NewInvoice(InvoiceHeaderViewModel invoice, userAuth userAuth = null, string perms = null)
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                dbContext.Database.EnsureCreated();
                if (!string.IsNullOrEmpty(perms))
                {
                    if (!await _helperMethods.CheckUserPerms(perms ?? string.Empty))
                    {
                        throw new Exception("User Doesn't Have Permission!");
                    }
                }

                if (!string.IsNullOrEmpty(invoice.CalledInvoiceGuid))
                {
                    if (await InvoiceHasBeenCalled(invoice.CalledInvoiceGuid))
                        throw new Exception("Invoice Has Been Called Already");
                }
				// Status and code are reset whatever the caller sent, and any payments are
				// dropped, so the new invoice starts unpaid; payments are added later through
				// AddPayment.
				invoice.StatusId = InvoiceStatuses.Pending;
                invoice.InvoiceCode = string.Empty;

                invoice.InvoicePayments?.Clear();
                int userId = (await _helperMethods.GetShiftIdAndUserIdFromClaimsAsync()).UserId;
                return await CreateInvoice(dbContext,invoice, userId);
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("NewInvoice", "PosInvoicesController", ex.Message, ex.InnerException);
                throw;
            }
        }

        /// <summary>
        /// Adds one line to an existing invoice and returns the stored line, or null. Null comes
        /// back for a paid invoice and also for every error, including a refused permission and a
        /// negative price, because the catch swallows them.
        /// </summary>
        public async Task<InvoiceDetailViewModel> AddDetail(InvoiceDetailViewModel invoiceDetail, userAuth userAuth = null, string perms = null)
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                dbContext.Database.EnsureCreated();
                if (!string.IsNullOrEmpty(perms))
                {
                    if (!await _helperMethods.CheckUserPerms(perms ?? string.Empty))
                    {
                        throw new Exception("User Doesn't Have Permission!");
                    }
                }
                // A price of zero is allowed; only negative prices are refused.
                if (invoiceDetail.Price < 0.0M)
                {
                    throw new Exception("Price can't be less than zero");
                }
                // Lines are not added to a paid invoice, and the caller gets null with no message.
                if (await _helperMethods.IsInvoicePaid(invoiceDetail.InvoiceHeaderId))
                {
                    return null;
                }
                var Result = await dbContext.InvoiceDetails.AddAsync(invoiceDetail);
                // The line is saved before the header summary call, which is given only the header
                // id, so that the new row already exists in the database when the summary is
                // updated.
                await dbContext.SaveChangesAsync();
                await _helperMethods.UpdateinvoiceHeaderSummary(invoiceDetail.InvoiceHeaderId);
                return Result.Entity;
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("AddDetail", "PosInvoicesController", ex.Message, ex.InnerException);
                return null;
            }
        }

        /// <summary>
        /// Copies Quantity, Tax, Amount and Price from the caller onto the stored line. Anything
        /// happens only when perms is non-empty; without it, the input object comes back unchanged
        /// and nothing is saved. Other fields, such as IsVoided and the discount fields, are not
        /// copied.
        /// </summary>
        public async Task<InvoiceDetailViewModel> UpdateDetail(InvoiceDetailViewModel invoiceDetail, userAuth userAuth = null, string perms = null)
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                dbContext.Database.EnsureCreated();
                int userId = (await _helperMethods.GetShiftIdAndUserIdFromClaimsAsync()).UserId;
                if (!string.IsNullOrEmpty(perms))
                {
                    if (!await _helperMethods.CheckUserPerms(perms,userId))
                    {
                        throw new Exception("User Doesn't Have Permission!");
                    }
                    // A paid invoice throws here, while AddDetail and VoidDetail return null for
                    // the same case; the catch below turns this exception into a null as well.
                    if (await dbContext.Invoices.AnyAsync(i => i.Id == invoiceDetail.InvoiceHeaderId && i.StatusId == InvoiceStatuses.Paid))
                    {
                        throw new Exception("Invoice is Paid Already! Please Double Check the Invoice");
                    }
                    // FindAsync looks up by primary key, so the caller's Id must belong to a
                    // stored line.
                    InvoiceDetailViewModel LineEdit = await dbContext.InvoiceDetails.FindAsync(invoiceDetail.Id);
                    if (LineEdit == null)
                    {
                        throw new Exception("Invoice Detail Couldn't be Updated Successfully");
                    }
                    LineEdit.Quantity = invoiceDetail.Quantity;
                    LineEdit.Tax = invoiceDetail.Tax;
                    LineEdit.Amount = invoiceDetail.Amount;
                    LineEdit.Price = invoiceDetail.Price;
                    await dbContext.SaveChangesAsync();
                    // Uses the stored line's header id, not the one the caller sent.
                    await _helperMethods.UpdateinvoiceHeaderSummary(LineEdit.InvoiceHeaderId);
                    return LineEdit;
                }
                else
                {
                    return invoiceDetail;
                }
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("UpdateDetail", "PosInvoicesController", ex.Message, ex.InnerException);
                return null;
            }
        }

        /// <summary>
        /// Records a payment line. For an ordinary payment (ReturnInvoiceBarcode null), the amount
        /// is capped at what is still owed, the surplus moves to ExtraAmount, and PayInvoice then
        /// marks the invoice paid once payments cover the total. A credit-note payment skips both
        /// the cap and the paid check. Returns null for a paid invoice and for any error.
        /// </summary>
        public async Task<InvoicePaymentView> AddPayment(InvoicePaymentView line)
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                dbContext.Database.EnsureCreated();
                if (await _helperMethods.IsInvoicePaid(line.InvoiceHeaderId))
                {
                    return null;
                }
                else
                {
                    if (line.ReturnInvoiceBarcode == null)
                    {
                        InvoiceHeaderViewModel invoice = await dbContext.Invoices.Include(v => v.InvoiceDetails).Include(v => v.InvoicePayments).FirstOrDefaultAsync(v => v.Id == line.InvoiceHeaderId);

                        if (invoice == null)
                        {
                            throw new Exception("Invoice not Found");
                        }
                        // The amount owed is the sum of Amount plus Tax over lines that are not
                        // voided. Earlier payments are converted with their Rate, and a missing
                        // Rate counts as 1.
                        decimal InvoiceTotal = invoice.InvoiceDetails.Where(v => !v.IsVoided).Sum(v => v.Amount + v.Tax);

                        decimal totalAmount = invoice.InvoicePayments == null ? 0.0M :
                            invoice.InvoicePayments.Sum(v => v.Amount * (v.Rate ?? 1.0M));

                        decimal Difference = InvoiceTotal - totalAmount;
                        // For a foreign-currency line, the remaining balance is divided by the
                        // line's Rate to express it in that currency. Example: total 165 with
                        // earlier payments of 50 leaves 115 owed; a line at Rate 2 may pay at most
                        // 57.5, so a tendered 60 becomes Amount 57.5 with ExtraAmount 2.5.
                        if (line.CurrencyId != null)
                        {
                            Difference = Difference / (line.Rate ?? 1.0M);
                        }

                        // The tendered amount is kept before capping so that the excess can be
                        // recorded. When the line is at or under the balance, ExtraAmount becomes
                        // 0.
                        decimal lineAmt = line.Amount;
                        line.Amount = lineAmt > Difference ? Difference : line.Amount;
                        line.ExtraAmount = lineAmt - line.Amount;
                    }
                    var CreatedLine = await dbContext.InvoicePayments.AddAsync(line);
                    await dbContext.SaveChangesAsync();

                    // Only ordinary payments can close the invoice here. A credit-note payment
                    // leaves the status as it was, and RefundPaymentLine calls PayInvoice for that
                    // case.
                    if (line.ReturnInvoiceBarcode == null)
                    {
                        await PayInvoice(line.InvoiceHeaderId);
                    }
                    return CreatedLine.Entity;
                }
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("AddPayment", "PosInvoicesController", ex.Message, ex.InnerException);
                return null;
            }
        }

        /// <summary>
        /// Moves an invoice to Hold so that CallHolded can recall it later. This is allowed only
        /// when an active AllowInvoiceHold policy row exists.
        /// </summary>
        public async Task<InvoiceHeaderViewModel> HoldInvoice(InvoiceHeaderViewModel invoice, userAuth userAuth, string perms = "Get hold receipt" )
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                dbContext.Database.EnsureCreated();
                // The policy table is checked for any active row with this PolicyId and no other
                // filter, so one active row anywhere in the table enables the action.
                if (!dbContext.PosProfilePolicies.Where(policy => policy.PolicyId == Policies.AllowInvoiceHold && policy.IsActive == true).Any())
                {
                    throw new Exception("Can't perform Hold Action");
                }
                InvoiceHeaderViewModel InvoiceToUpdate = await dbContext.Invoices.FirstOrDefaultAsync(p => p.Id == invoice.Id);

                if (InvoiceToUpdate == null)
                {
                    throw new Exception("Invoice Couldn't be Holded Successfully");
                }

                InvoiceToUpdate.StatusId = InvoiceStatuses.Hold;
                // The barcode's last character carries the status, so it is cut off and the new
                // StatusId is appended in its place; a null barcode becomes just the status.
                InvoiceToUpdate.Barcode = (InvoiceToUpdate.Barcode?.Remove(InvoiceToUpdate.Barcode.Length - 1) ?? string.Empty) + InvoiceToUpdate.StatusId;
                await dbContext.SaveChangesAsync();
                return InvoiceToUpdate;
                    
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("HoldInvoice", "PosInvoicesController", ex.Message, ex.InnerException);
                throw;
            }
        }
         
        /// <summary>
        /// Cancels an invoice when an active AllowInvoiceCancelation policy exists. A paid invoice
        /// that has payments is returned untouched and still paid, unless one of its payments is a
        /// credit note with ReturnInvoiceBarcode set. Any other invoice, including a pending one,
        /// becomes Cancelled and has its barcode's status character replaced.
        /// </summary>
        public async Task<InvoiceHeaderViewModel> CancelInvoice(InvoiceHeaderViewModel invoice, userAuth userAuth)
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                dbContext.Database.EnsureCreated();
                if (!(dbContext.PosProfilePolicies.Where(policy => policy.PolicyId == Policies.AllowInvoiceCancelation && policy.IsActive == true).Any()))
                {
                    throw new Exception("Can't Perform Cancel Action");
                }
                InvoiceHeaderViewModel Invoice = await dbContext.Invoices.Include(v => v.InvoicePayments).FirstOrDefaultAsync(v => v.Id == invoice.Id);
                if (Invoice == null)
                {
                    throw new Exception("Invoice Couldn't be Cancelled Successfully");
                }
                // Example: a paid invoice settled only in cash meets neither credit-note
                // condition, so it comes back unchanged, and the caller must check StatusId to see
                // that nothing happened. The same invoice with a "Credit Note" payment that
                // carries a return reference is cancelled.
                if (Invoice.StatusId == InvoiceStatuses.Paid && !Invoice.InvoicePayments.IsNullOrEmpty())
                {
                    // The payment type is recognized by its display name "Credit Note", the same
                    // text that AddCreditNotePayment writes.
                    if (!Invoice.InvoicePayments.Where(i => i.PaymentTypeName == "Credit Note" && i.ReturnInvoiceBarcode != null).Any())
                    {
                        return Invoice;
                    }
                }
                Invoice.StatusId = InvoiceStatuses.Cancelled;
                Invoice.Barcode = (Invoice.Barcode?.Remove(Invoice.Barcode.Length - 1) ?? string.Empty) + Invoice.StatusId;
                await dbContext.SaveChangesAsync();
                return Invoice;
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("CancelInvoice", "PosInvoicesController", ex.Message, ex.InnerException);
                throw;
            }
        }

        /// <summary>
        /// Writes discounted line values and header totals, as prepared by the caller, onto the
        /// stored invoice. Nothing is recalculated here; the values are copied as given.
        /// </summary>
        public async Task<InvoiceHeaderViewModel> ApplyDiscountToInvoice(InvoiceHeaderViewModel invoiceHeader, userAuth userAuth = null, string perms = null)
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                dbContext.Database.EnsureCreated();
                InvoiceHeaderViewModel Invoice = await dbContext.Invoices.Include(v => v.InvoiceDetails).Include(v => v.InvoicePayments).FirstOrDefaultAsync(v => v.Id == invoiceHeader.Id);
                if (Invoice == null)
                {
                    throw new Exception("Invoice Coudn't Be Found! Please Try Again");
                }

                if (!Invoice.InvoiceDetails.IsNullOrEmpty())
                {
                    // Iterates the caller's lines, not the stored ones. First throws when a caller
                    // line's Id is not on the stored invoice, and that exception is logged and
                    // rethrown. Stored lines missing from the caller's list keep their values. The
                    // loop is skipped when the stored invoice has no lines, but the header totals
                    // are still copied.
                    foreach (InvoiceDetailViewModel DiscountedInvoiceDetail in invoiceHeader.InvoiceDetails)
                    {
                        InvoiceDetailViewModel detailToUpdate = Invoice.InvoiceDetails.First(v => v.Id == DiscountedInvoiceDetail.Id);
                        detailToUpdate.Tax = DiscountedInvoiceDetail.Tax;
                        detailToUpdate.Price = DiscountedInvoiceDetail.Price;
                        detailToUpdate.Amount = DiscountedInvoiceDetail.Amount;
                        detailToUpdate.DiscountAmount = DiscountedInvoiceDetail.DiscountAmount;
                        detailToUpdate.IsDiscountByPercent = DiscountedInvoiceDetail.IsDiscountByPercent;
                    }
                }
                Invoice.GrandTotal = invoiceHeader.GrandTotal;
                Invoice.TaxAmount = invoiceHeader.TaxAmount;
                Invoice.TaxInclusiveDiscountAmt = invoiceHeader.TaxInclusiveDiscountAmt;

                await dbContext.SaveChangesAsync();
                return Invoice;
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("ApplyDiscountToInvoice", "PosInvoicesController", ex.Message, ex.InnerException);
                throw;
            }

        }

        /// <summary>
        /// Updates Comment and Reference on the Pending invoice with the caller's barcode. Returns
        /// null when no Pending invoice has that barcode, so a held or paid invoice cannot be
        /// edited this way.
        /// </summary>
        public async Task<InvoiceHeaderViewModel> AddorUpdateInvoiceReference(InvoiceHeaderViewModel invoice)
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                dbContext.Database.EnsureCreated();
                InvoiceHeaderViewModel Invoice = await dbContext.Invoices.FirstOrDefaultAsync(v => v.Barcode != null && v.Barcode.Equals(invoice.Barcode) && v.StatusId == InvoiceStatuses.Pending);
                if (Invoice == null)
                {
                    return null;
                }
                Invoice.Comment = invoice.Comment;
                Invoice.Reference = invoice.Reference;
                await dbContext.SaveChangesAsync();
                return Invoice;
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("AddorUpdateInvoiceReference", "PosInvoicesController", ex.Message, ex.InnerException);
                throw;
            }
        }


        /// <summary>
        /// Marks one line as voided, after checking the AllowItemVoid policy. The row stays in the
        /// database, and voided lines drop out of every line sum computed in this class, since each
        /// one sums only lines with IsVoided false. Returns null when the invoice is already paid.
        /// </summary>
        public async Task<InvoiceDetailViewModel> VoidDetail(InvoiceDetailViewModel invoiceDetail, userAuth userAuth, string perms = "Void")
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                dbContext.Database.EnsureCreated();
                
                
                if(!(dbContext.PosProfilePolicies.Where(policy =>  policy.PolicyId == Policies.AllowItemVoid &&  policy.IsActive == true).Any()))
                {
                    throw new Exception("Can't peform Void Action");
                }
                InvoiceDetailViewModel LineEdit = await dbContext.InvoiceDetails.FindAsync(invoiceDetail.Id);
                if (LineEdit == null)
                {
                    throw new Exception("Invoice Detail Couldn't be Voided Successfully");
                }
                // The paid check comes after the lookup because it needs the stored line's header
                // id, not the caller's.
                if (await _helperMethods.IsInvoicePaid(LineEdit.InvoiceHeaderId))
                {
                    return null;
                }
                LineEdit.IsVoided = true;
                await dbContext.SaveChangesAsync();
                await _helperMethods.UpdateinvoiceHeaderSummary(LineEdit.InvoiceHeaderId);
                return LineEdit;
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("VoidDetail", "PosInvoicesController", ex.Message, ex.InnerException);
                throw;
            }
        }

        /// <summary>
        /// Sets PosCustomerId on an invoice and returns the invoice with its children. The customer
        /// id is not checked here.
        /// </summary>
        public async Task<InvoiceHeaderViewModel> AddCustomerToInvoice(InvoiceHeaderViewModel invoice)
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                dbContext.Database.EnsureCreated();
                InvoiceHeaderViewModel ExistingInvoice = await dbContext.Invoices.Include(v => v.InvoicePayments).Include(v => v.InvoiceDetails).
                    Include(v => v.InvoicePayments).Include(v => v.InvoiceDeliveryDetail).Include(i => i.PtsDistribution).Include(i => i.PosCustomer).FirstOrDefaultAsync(u => u.Id == invoice.Id);
                if (ExistingInvoice == null)
                {
                    throw new Exception("The Invoice Couldn't be Found");
                }
                ExistingInvoice.PosCustomerId = invoice.PosCustomerId;
                await dbContext.SaveChangesAsync();
                return ExistingInvoice;
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("AddCustomerToInvoice", "PosInvoicesController", ex.Message, ex.InnerException);
                throw;
            }
        }

        /// <summary>
        /// Finds a credit note, which is a Return invoice, by its barcode and builds a payment
        /// worth its full value over non-voided lines. When ReqDetail.Id is non-zero, the payment
        /// is stored against that invoice through AddPayment. When it is zero, nothing is stored
        /// and the result is only a preview with Id 0. Requires an active AllowReplacements policy.
        /// </summary>
        public async Task<InvoicereturnedpaymentView> AddCreditNotePayment(ReplacementReqView ReqDetail, userAuth userAuth = null, string perms = null)
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                dbContext.Database.EnsureCreated();
                if (!(dbContext.PosProfilePolicies.Where(policy => policy.PolicyId == Policies.AllowReplacements && policy.IsActive == true).Any()))
                {
                    throw new Exception("Can't Perform Replacement Action");
                }
                InvoiceHeaderViewModel Invoice = await dbContext.Invoices
                 .Include(v => v.InvoicePayments)
                 .Include(v => v.InvoiceDetails)
                 .Include(v => v.InvoiceDeliveryDetail)
                 .Include(i => i.PtsDistribution)
                 .Include(i => i.PosCustomer)
                  .Where(v => v.Barcode.Equals(ReqDetail.Barcode) && v.StatusId == InvoiceStatuses.Return).FirstOrDefaultAsync();
                if (Invoice == null)
                {
                    throw new Exception("Credit Note Doesn't Exists");
                }
                // A note counts as used when any non-cancelled invoice has a payment that refers
                // to it by barcode or by guid. Payments on cancelled invoices are not counted, so
                // cancelling the paying invoice makes the note usable again.
                if (await dbContext.Invoices.AnyAsync(v => v.StatusId != InvoiceStatuses.Cancelled && v.InvoicePayments != null && v.InvoicePayments.Any(p => p.ReturnInvoiceBarcode == ReqDetail.Barcode || p.ReturnInvoiceBarcode == Invoice.InvoiceGuid)))
                {
                    throw new Exception("Credit note is already used");
                }
                // The payment carries the note's guid, not its barcode, in ReturnInvoiceBarcode.
                // Its amount is the note's full value, summed over its lines that are not voided.
                InvoicePaymentView newPayment = new InvoicePaymentView()
                {
                    InvoiceHeaderId = ReqDetail.Id,
                    ReturnInvoiceBarcode = Invoice.InvoiceGuid,
                    PaymentTypeId = PaymentTypes.CreditNote,
                    PaymentTypeName = "Credit Note",
                    Amount = Invoice.InvoiceDetails.Where(x => !x.IsVoided).Sum(x => x.Amount + x.Tax),
                };

                // AddPayment sees a non-null ReturnInvoiceBarcode, so the full note value is
                // stored without a cap and the target invoice's status is not changed here.
                // RefundAmountValidation and RefundPaymentLine split off any excess later.
                if (ReqDetail.Id != 0)
                {
                    //Credit note Entry
                    InvoicePaymentView posTransaction = await AddPayment(newPayment);
                    // AddPayment returns null both for a paid invoice and for any error it caught,
                    // and both cases end at this message.
                    if (posTransaction == null)
                    {
                        throw new Exception("Invoice is Already Paid");
                    }
                    newPayment = posTransaction;
                }
                newPayment.PaymentTypeName = "Credit Note";
                // The returned view adds the note's barcode as OldBarcode and the note's customer,
                // so the caller has both references. The stored payment itself holds only the
                // note's guid.
                InvoicereturnedpaymentView posTransactionChecks = new InvoicereturnedpaymentView
                {
                    Id = newPayment.Id,
                    InvoiceHeaderId = newPayment.InvoiceHeaderId,
                    PaymentTypeId = newPayment.PaymentTypeId,
                    PaymentTypeName = newPayment.PaymentTypeName,
                    Amount = newPayment.Amount,
                    Rate = newPayment.Rate,
                    CurrencyId = newPayment.CurrencyId,
                    CurrencyName = newPayment.CurrencyName,
                    ReturnInvoiceBarcode = newPayment.ReturnInvoiceBarcode,
                    OldBarcode = ReqDetail.Barcode,
                    PosCustomer = Invoice.PosCustomer

                };
                return posTransactionChecks;
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("Replcaement", "PosInvoicesController", ex.Message, ex.InnerException);
                throw;
            }
        }


        /// <summary>
        /// Creates a Return invoice, the credit note, from lines of an invoice being replaced. When
        /// CalledInvoiceGuid is set, it must name a paid invoice that no other invoice has recalled
        /// yet. CreateInvoice is called with CheckForPending false, so this works even while the
        /// user has a Pending invoice open.
        /// </summary>
        public async Task<InvoiceHeaderViewModel> CreateReplacement(InvoiceHeaderViewModel invoice)
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                dbContext.Database.EnsureCreated();
                (int shiftId, int userId) = await _helperMethods.GetShiftIdAndUserIdFromClaimsAsync();

                // Zeroing the ids makes the lines insert as new rows under the new header, instead
                // of updating the original invoice's lines.
                foreach(InvoiceDetailViewModel detail in invoice.InvoiceDetails)
                {
                    detail.Id=0;
                    detail.InvoiceHeaderId = 0;
                }  

				// The paid check runs before the already-called check, so an unpaid original is
				// reported as unpaid even when it was also recalled.
				if (!string.IsNullOrEmpty(invoice.CalledInvoiceGuid))
                {
                    if(!await _helperMethods.IsInvoicePaid(null,invoice.CalledInvoiceGuid))
                        throw new Exception("The invoice called for replacement is not paid");

                }

                if (!string.IsNullOrEmpty(invoice.CalledInvoiceGuid))
				{
					if (await InvoiceHasBeenCalled(invoice.CalledInvoiceGuid))
						throw new Exception("This invoice has already been used for another replacement");
				}
				invoice.StatusId = InvoiceStatuses.Return;
				invoice.InvoiceCode = string.Empty;

				invoice.InvoicePayments?.Clear();
				return await CreateInvoice(dbContext, invoice, userId,false);
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("CreateReplacement", "PosInvoicesController", ex.Message, ex.InnerException);
                throw;
            }
        }
              

        /// <summary>
        /// Settles a refund on a credit-note payment. PaymentDetail.ReturnInvoiceBarcode must hold
        /// the credit note's guid, which is the form AddCreditNotePayment stores.
        /// RefundAmountValidation measures the overpayment, which may be paid back only within the
        /// profile's RefundExpiryPeriod, counted in days from the note's InvoiceDate.
        /// RefundPaymentLine then stores the split and closes the invoice.
        /// </summary>
        public async Task<InvoicePaymentView> ConfirmRefund(InvoicePaymentView PaymentDetail)
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                dbContext.Database.EnsureCreated();
                if (PaymentDetail.ReturnInvoiceBarcode == null)
                {
                    throw new Exception("Credit Note Not Set Properly");
                }
                InvoiceHeaderViewModel RefundVoucher = await GetInvoiceByGuid(PaymentDetail.ReturnInvoiceBarcode);
                if (RefundVoucher == null)
                {
                    throw new Exception("Credit Note Not Set Properly");
                }
                InvoicePaymentView Balance = await RefundAmountValidation(PaymentDetail);
                // FirstAsync throws when there is no profile row, and only the first row is read.
                PosProfileView Configuration = await dbContext.PosProfile.FirstAsync();
                // TotalDays is fractional, so 7.5 days counts as past a period of 7. Example: a
                // note issued 10 days ago, with RefundExpiryPeriod 7 and ExtraAmount 20, is
                // refused. With ExtraAmount 0 nothing is paid back, so the note's age does not
                // matter.
                if ((DateTime.Now - RefundVoucher.InvoiceDate).TotalDays > Configuration.RefundExpiryPeriod && Balance.ExtraAmount >0)
                {
                    throw new Exception("Refund Period Exceeded! Whole Amount can't be refunded ");
                }
                if (Balance.ExtraAmount < 0.0M)
                {
                    throw new Exception("No amount to refund");
                }
                return await RefundPaymentLine(PaymentDetail);
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("ConfirmRefund", "PosInvoicesController", ex.Message, ex.InnerException);
                throw;
            }
            
        }
                
        /// <summary>
        /// Recalls a held invoice, matched by barcode and created the same local day, into a new
        /// Pending invoice for the signed-in user, linked to the original through
        /// CalledInvoiceGuid. CreateInvoice's pending check applies, so a user with an open Pending
        /// invoice cannot recall one.
        /// </summary>
        public async Task<InvoiceHeaderViewModel> CallHolded(string Code, userAuth? userAuth = null, string? perms = null)
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                dbContext.Database.EnsureCreated();
                int userId = (await _helperMethods.GetShiftIdAndUserIdFromClaimsAsync()).UserId;
                // CallInvoice returns null when nothing matches and throws when the invoice was
                // already recalled; only the null case reaches the message below.
                InvoiceHeaderViewModel? invoice = await CallInvoice(Code);
                if (invoice == null)
                {
                    throw new Exception("No Holded Invoice is Found");
                }
                // This is set before CreateInvoice replaces InvoiceGuid, so it records the
                // original's guid. CallInvoice and InvoiceHasBeenCalled look for that guid to
                // refuse a second recall.
                invoice.CalledInvoiceGuid = invoice.InvoiceGuid;
                // Zeroing the header and child ids makes CreateInvoice insert new rows; the stored
                // customer is attached, not inserted again, and the original's points distribution
                // is not carried over. The held original stays unchanged in the database.
                invoice.Id = 0;
                invoice.StatusId = InvoiceStatuses.Pending;
               

                foreach (var detail in invoice.InvoiceDetails)
                {
                    detail.InvoiceHeaderId = 0;
                    detail.Id = 0;
                }
				if (invoice.InvoicePayments != null)
                {
				    foreach (var Payment in invoice.InvoicePayments)
				    {
                        Payment.InvoiceHeaderId = 0;
					    Payment.Id = 0;
				    }
			    }
				if (invoice.InvoiceDeliveryDetail != null)
				{
					foreach (var Deliverydetail in invoice.InvoiceDeliveryDetail)
					{
						Deliverydetail.InvoiceHeaderId = 0;
						Deliverydetail.Id = 0;
					}
				}
				invoice.PtsDistribution = null;
				if (invoice.PosCustomer != null) dbContext.Attach(invoice.PosCustomer);
				return await CreateInvoice(dbContext, invoice, userId);
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("CallHolded", "PosInvoicesController", ex.Message, ex.InnerException);
                throw;
            }          
        }


        /// <summary>
        /// Creates a proforma invoice in PerformaPending status and returns null on any error.
        /// CreateInvoice's pending check still tests for a Pending invoice, not a PerformaPending
        /// one, and its message says "Proforma" because of the status set here.
        /// </summary>
        public async Task<InvoiceHeaderViewModel?> CreatePerformaInvoice(InvoiceHeaderViewModel invoice,userAuth? userAuth= null, string? perms= null )
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                dbContext.Database.EnsureCreated();
                (int shiftId, int userId) = await _helperMethods.GetShiftIdAndUserIdFromClaimsAsync();
                if (!string.IsNullOrEmpty(perms))
                {
                    if (!await _helperMethods.CheckUserPerms(perms ?? string.Empty, userId))
                    {
                        throw new Exception("User Doesn't Have Permission!");
                    }
                }
                if (!string.IsNullOrEmpty(invoice.CalledInvoiceGuid))
                {
                    if (await InvoiceHasBeenCalled(invoice.CalledInvoiceGuid))
                        throw new Exception("Invoice Has Been Called Already");
                }
                invoice.StatusId = InvoiceStatuses.PerformaPending;
                invoice.InvoicePayments?.Clear();
                return await CreateInvoice(dbContext, invoice, userId, true);
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("CreatePerformaInvoice", "PosInvoicesController", ex.Message, ex.InnerException);
                return null;
            }
        }

        /// <summary>
        /// Returns the signed-in user's first PerformaPending invoice with its children, or throws
        /// when there is none. Unlike GetRecentInvoice, the filter runs in the database and the
        /// not-found case is an error.
        /// </summary>
        public async Task<InvoiceHeaderViewModel> RecentPerformaInvoice()
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                (int shiftId, int userId) = await _helperMethods.GetShiftIdAndUserIdFromClaimsAsync();
                InvoiceHeaderViewModel invoice = await dbContext.Invoices.Include(v => v.InvoicePayments).Include(v => v.InvoiceDetails).Include(v => v.InvoiceDeliveryDetail).Include(i => i.PtsDistribution).Include(i => i.PosCustomer).FirstOrDefaultAsync(u => u.UserId == userId && u.StatusId == InvoiceStatuses.PerformaPending);   
                if(invoice == null)
                {
                    throw new Exception("User has no incomplete performa invoices");
                }
                return invoice;
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("GetRecentPerformaInvoice", "PosInvoicesController", ex.Message, ex.InnerException);
                throw;
            }
        }


        /// <summary>
        /// Recalls a status 8 invoice by barcode, customer contact or delivery phone, and copies it
        /// into a new open invoice. The copy's CalledInvoiceGuid points at the original, so the
        /// original cannot be recalled twice.
        /// </summary>
        public async Task<InvoiceHeaderViewModel?> CallPerformaInvoice(string Reference)
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                int userId = (await _helperMethods.GetShiftIdAndUserIdFromClaimsAsync()).UserId;
                // GetCallPerformaInvoice throws on a second recall and returns null when nothing
                // matches; only the null case reaches the message below.
                InvoiceHeaderViewModel? invoice = await GetCallPerformaInvoice(Reference);
                if (invoice == null)
                {
                    throw new Exception("No Invoice With that Reference");
                }
                invoice.CalledInvoiceGuid = invoice.InvoiceGuid;
                // From here the copy follows CallHolded step for step; only the source lookup
                // differs.
                invoice.Id = 0;
                invoice.StatusId = InvoiceStatuses.Pending;

                foreach (var detail in invoice.InvoiceDetails)
                {
                    detail.InvoiceHeaderId = 0;
                    detail.Id = 0;
                }
                if (invoice.InvoicePayments != null)
                {
                    foreach (var Payment in invoice.InvoicePayments)
                    {
                        Payment.InvoiceHeaderId = 0;
                        Payment.Id = 0;
                    }
                }
                if (invoice.InvoiceDeliveryDetail != null)
                {
                    foreach (var Deliverydetail in invoice.InvoiceDeliveryDetail)
                    {
                        Deliverydetail.InvoiceHeaderId = 0;
                        Deliverydetail.Id = 0;
                    }
                }
                invoice.PtsDistribution = null;
                if (invoice.PosCustomer != null) dbContext.Attach(invoice.PosCustomer);
                return await CreateInvoice(dbContext, invoice, userId);
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("CallPerformaInvoice", "PosInvoicesController", ex.Message, ex.InnerException);
                throw;
            }
        }

        /// <summary>
        /// Finds an issued proforma invoice by reference: an exact barcode, text contained in the
        /// customer's Contact, or text contained in any delivery Phone. There is no ordering, so
        /// when several invoices match, the one returned is whichever the query yields first. A
        /// reference of only a few digits can match the contact or phone of more than one invoice.
        /// </summary>
        private async Task<InvoiceHeaderViewModel?> GetCallPerformaInvoice(string Reference)
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                var Invoice = await dbContext.Invoices
                               .Include(v => v.InvoicePayments)
                               .Include(v => v.InvoiceDetails)
                               .Include(v => v.InvoiceDeliveryDetail)
                               .Include(i => i.PtsDistribution)
                               .Include(i => i.PosCustomer)
                               .Where( u => u.StatusId == InvoiceStatuses.PerformaIssued && 
                               (   u.Barcode == Reference || 
                                   (u.PosCustomer != null && 
                                   u.PosCustomer.Contact != null && 
                                   u.PosCustomer.Contact.Contains(Reference)) || 
                                   (u.InvoiceDeliveryDetail != null && 
                                   u.InvoiceDeliveryDetail.Any(d=>d.Phone.Contains(Reference))))).FirstOrDefaultAsync();
                // No match gives null. A match that was already recalled, meaning some invoice
                // holds its guid as CalledInvoiceGuid, is an error.
                if (Invoice == null)
                {
                    return null;
                }
                if(await dbContext.Invoices.AnyAsync(i => i.CalledInvoiceGuid == Invoice.InvoiceGuid))
                {
                    throw new ApplicationException("Performa Invoice has already been called");   
                }
                // Replaces the last barcode character with the current status on the returned
                // object only; no save follows on this context.
                if (!string.IsNullOrEmpty(Invoice.Barcode))
                {
                    Invoice.Barcode = Invoice.Barcode.Remove(Invoice.Barcode.Length - 1) + Invoice.StatusId;
                }
                return Invoice;
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("GetCallPerformaInvoice", "PosInvoicesController", ex.Message, ex.InnerException);
                throw;
            }
        }

        /// <summary>
        /// Loads an invoice and its children by exact guid. Returns null both when nothing matches
        /// and, after logging, when the query fails, so callers cannot tell the two cases apart.
        /// </summary>
        private async Task<InvoiceHeaderViewModel?> GetInvoiceByGuid(string Guid)
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                dbContext.Database.EnsureCreated();
                return await dbContext.Invoices
                                .Include(v => v.InvoicePayments)
                                .Include(v => v.InvoiceDetails)
                                .Include(v => v.InvoiceDeliveryDetail)
                                .Include(i => i.PtsDistribution)
                                .Include(i => i.PosCustomer)
                                .Where(v => v.InvoiceGuid.Equals(Guid)).FirstOrDefaultAsync();

            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("GetInvoiceByGuid", "PosInvoicesController", ex.Message, ex.InnerException);
                return null;
            }
        }

        /// <summary>
        /// True when any invoice names this guid in CalledInvoiceGuid, by exact equality. There is
        /// no try block, so database errors reach the caller's catch.
        /// </summary>
        private async Task<bool> InvoiceHasBeenCalled(string InvoiceGuid)
        {
            using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
            dbContext.Database.EnsureCreated();
            return await dbContext.Invoices.AnyAsync(h => h.CalledInvoiceGuid == InvoiceGuid);
        }

        /// <summary>
        /// Shared insert path for every new invoice header. It reads the user's active shift-user
        /// record, optionally refuses when the user already has a Pending invoice there, and stamps
        /// identity, user, shift, number and date. It then computes header totals from the lines,
        /// inserts the invoice, builds the barcode from the new row id and saves again.
        /// </summary>
        private async Task<InvoiceHeaderViewModel> CreateInvoice(POSDbContext dbContext, InvoiceHeaderViewModel invoice, int UserId, bool CheckForPending = true)
        {
            try
            {
                ShiftUserView CurrentShift = await _helperMethods.GetActiveShiftUser(UserId);                
                // The pending check always asks for status Pending, whatever status the new
                // invoice will get.
                if (CheckForPending && await _helperMethods.UserHasPendingInvoice(UserId, CurrentShift.Id, InvoiceStatuses.Pending))
                {
                    throw new Exception("User Has A Pending "+(invoice.StatusId == InvoiceStatuses.PerformaPending? "Proforma" : "")+" Invoice");
                }
                invoice.ShiftId = CurrentShift.ShiftId;
                // Each call creates a fresh guid, so a copied invoice never keeps the original's
                // guid; CalledInvoiceGuid is the only link to the original.
                invoice.InvoiceGuid = Guid.NewGuid().ToString();
                invoice.UserId = UserId;
                invoice.InvoiceNo = await _helperMethods.GetUserInvoiceNo(UserId);
                invoice.InvoiceDate = DateTime.Now;
                invoice.ShiftId = CurrentShift.ShiftId;
                invoice.ShiftUserId = CurrentShift.Id;
                invoice.Barcode = string.Empty;
                invoice.isMadeOffline = true;
                // Totals are computed only when there are lines; otherwise the header keeps
                // whatever totals the caller sent.
                if (!invoice.InvoiceDetails.IsNullOrEmpty())
                {
                    (decimal GrandTotal, decimal TaxAmount, decimal TaxInclusiveDiscountAmt) = _helperMethods.GetinvoiceHeaderSummary(invoice);
                    invoice.GrandTotal = GrandTotal;
                    invoice.TaxAmount = TaxAmount;
                    invoice.TaxInclusiveDiscountAmt = TaxInclusiveDiscountAmt;
                }
                var result = await dbContext.AddAsync(invoice);
                // The first save assigns the database Id, which the barcode needs.
                await dbContext.SaveChangesAsync();
                // From left to right, the barcode is random digits, shift id, user id, trailing
                // digits of the row id, and the status digits at the end. Example: shift 12, user
                // 5 and a one-digit status give a 4-character base, leaving 12. If
                // TakeDigitsFromEnd yields 345 for row Id 345, the code has 7 characters, and 9
                // random digits are put in front to reach 16.
                string Barcode = $"{CurrentShift.ShiftId}{UserId}{(int)invoice.StatusId}";
                int RemainingDigits = BarcodeLength - Barcode.Length;
                if (RemainingDigits > 0)
                {
                    Barcode = $"{CurrentShift.ShiftId}{UserId}{_helperMethods.TakeDigitsFromEnd(result.Entity.Id.ToString(), RemainingDigits)}{(int)invoice.StatusId}";
                    RemainingDigits = BarcodeLength - Barcode.Length;
                }
                if (RemainingDigits > 0)
                {
                    _helperMethods.GenerateRandomNumericString(RemainingDigits);
                    Barcode = _helperMethods.GenerateRandomNumericString(RemainingDigits) + Barcode;
                }
                result.Entity.Barcode = Barcode;
                // The second save stores the barcode. The returned entity stays tracked by the
                // caller's context until that context is disposed.
                await dbContext.SaveChangesAsync();
                return result.Entity;
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("private : CreateInvoice", "PosInvoicesController", ex.Message, ex.InnerException);
                throw;
            }
        }

        /// <summary>
        /// Marks an invoice Paid once its rounded payments reach its rounded total; otherwise it
        /// returns the invoice unchanged. Both sums pass through double and are rounded by
        /// Math.Round to the company's DecimalPlaces, and Math.Round by default rounds a midpoint
        /// to the even digit.
        /// </summary>
        private async Task<InvoiceHeaderViewModel> PayInvoice(int Id)
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                dbContext.Database.EnsureCreated();
                InvoiceHeaderViewModel Invoice = await dbContext.Invoices.Include(v => v.InvoicePayments).
                        Include(v => v.InvoiceDetails).
                          Include(v => v.InvoiceDeliveryDetail).FirstOrDefaultAsync(v => v.Id == Id);
                if (Invoice == null)
                {
                    throw new Exception("Error Updating Invoice Status");
                }
                byte decPl = (await _companyService.GetCompanyInfo()).DecimalPlaces;
                // Example with DecimalPlaces 2: lines of 10.004 and payments of 10.00 both round
                // to 10.00, the difference is 0 and the invoice becomes Paid. Lines of 10.01
                // against payments of 10.00 leave 0.01 owing, and nothing changes. An overpayment
                // also counts as paid.
                decimal InvoiceTotal = Invoice.InvoiceDetails != null ? (decimal)Math.Round(Invoice.InvoiceDetails.Where(v => !v.IsVoided).Sum(v => (double)(v.Amount + v.Tax)), (int)decPl) : 0.0M;
                decimal totalAmount = Invoice.InvoicePayments == null ? 0.0M :
                    (decimal)Math.Round(Invoice.InvoicePayments.Sum(v => (double)(v.Amount * (v.Rate ?? 1.0M))), (int)decPl);
                if (InvoiceTotal - totalAmount > 0)
                {
                    return Invoice;
                }
                Invoice.StatusId = InvoiceStatuses.Paid;
                // The barcode's status character is swapped the same way as in HoldInvoice.
                Invoice.Barcode = (Invoice.Barcode?.Remove(Invoice.Barcode.Length - 1) ?? string.Empty) + Invoice.StatusId;
                await dbContext.SaveChangesAsync();
                return Invoice;
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("private : PayInvoice", "PosInvoicesController", ex.Message, ex.InnerException);
                throw;
            }
        }

        /// <summary>
        /// Finds a held invoice (status 3) by exact barcode, and only if it was created today by
        /// local date. It returns null when there is none and throws when the invoice was already
        /// called.
        /// </summary>
        private async Task<InvoiceHeaderViewModel?> CallInvoice(string Barcode)
        {
            try
            {
                using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
                // The same-day test compares the date part of InvoiceDate with that of
                // DateTime.Now, both in local time, so a hold placed before midnight cannot be
                // recalled after it.
                var Invoice = await dbContext.Invoices
                                .Include(v => v.InvoicePayments)
                                .Include(v => v.InvoiceDetails)
                                .Include(v => v.InvoiceDeliveryDetail)
                                .Include(i => i.PtsDistribution)
                                .Include(i => i.PosCustomer)
                                .Where( u=> u.Barcode != null && u.Barcode.Equals(Barcode) && u.StatusId == InvoiceStatuses.Hold && u.InvoiceDate.Date == DateTime.Now.Date).FirstOrDefaultAsync();
                if (Invoice == null)
                {
                    return null;
                }
                // A held invoice counts as recalled once any invoice carries its guid in
                // CalledInvoiceGuid, and that case is an error, not a null.
                if (await dbContext.Invoices.AnyAsync(i => i.CalledInvoiceGuid == Invoice.InvoiceGuid))
                {
                    throw new ApplicationException("Holded Invoice has already been called");
                }
                if (!string.IsNullOrEmpty(Invoice.Barcode))
                {
                    Invoice.Barcode = Invoice.Barcode.Remove(Invoice.Barcode.Length - 1) + Invoice.StatusId;
                }
                return Invoice;
            }
            catch (Exception ex)
            {
                WriteErrorInConsole.WriteToConsole("GetCallPerformaInvoice", "PosInvoicesController", ex.Message, ex.InnerException);
                throw;
            }
        }

        /// <summary>
        /// Works out the overpayment on a payment's invoice. When the payment is already stored,
        /// the stored row replaces the caller's object, so the caller's Amount is ignored. If
        /// payments exceed the amount owed, the surplus moves from Amount to ExtraAmount on the
        /// returned object; nothing is saved here.
        /// </summary>
        public async Task<InvoicePaymentView> RefundAmountValidation(InvoicePaymentView line)
        {
            using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
            dbContext.Database.EnsureCreated();
            // An unsaved line is not among the invoice's payments below, so its own Amount plays
            // no part in the difference.
            InvoicePaymentView posTransac = await dbContext.InvoicePayments.FindAsync(line.Id);
            if (posTransac != null)
            {
                line = posTransac;
            }
            InvoiceHeaderViewModel invoice = await dbContext.Invoices.Where(v => v.Id == line.InvoiceHeaderId).Include(v => v.InvoiceDetails).Include(v => v.InvoicePayments).FirstOrDefaultAsync();
            if (invoice == null) { throw new Exception("Invoice not Found"); }
            decimal InvoiceTotal = invoice.InvoiceDetails.Where(v => !v.IsVoided).Sum(v => v.Amount + v.Tax);
            decimal totalAmount = invoice.InvoicePayments == null ? 0.0M : invoice.InvoicePayments.Sum(v => v.Amount * (v.Rate ?? 1.0M));

            decimal Difference = InvoiceTotal - totalAmount;
            // Example: lines total 80 and payments, including a stored credit-note payment of 100,
            // total 100. Difference is -20, so ExtraAmount becomes 20 and the credit note's Amount
            // drops from 100 to 80. When payments do not exceed the total, Amount and ExtraAmount
            // are returned as they were.
            if (Difference < 0.0M)
            {
                line.ExtraAmount = Math.Abs(Difference);
                line.Amount = line.Amount - line.ExtraAmount;
            }
            return line;
        }

  
        /// <summary>
        /// Stores the split from RefundAmountValidation and then lets PayInvoice close the invoice.
        /// Returns null without saving when the invoice is already paid or when the payment has no
        /// ReturnInvoiceBarcode.
        /// </summary>
        public async Task<InvoicePaymentView> RefundPaymentLine(InvoicePaymentView line)
        {
            using POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
            dbContext.Database.EnsureCreated();
            InvoiceHeaderViewModel invoice = await dbContext.Invoices.FindAsync(line.InvoiceHeaderId);
            if (invoice == null) { throw new Exception("The Invoice Couldn't be Found"); }
            InvoiceHeaderViewModel CallInvoice = await GetInvoiceByGuid(line.ReturnInvoiceBarcode);
            if ((await _helperMethods.IsInvoicePaid(invoice.Id)))
            {
                return null;
            }
            if (line.ReturnInvoiceBarcode == null)
            {
                return null;
            }
            // The stored credit-note payment keeps what the invoice still owed, and the excess paid
            // back becomes its ExtraAmount.
            InvoicePaymentView refund = await RefundAmountValidation(line);
            // Only a stored payment is updated; an unsaved line with Id 0 is not inserted, though
            // PayInvoice still runs below. Update marks every property as modified, so the whole
            // row is rewritten from the object that RefundAmountValidation returned.
            if (refund.Id != 0)
            {
                dbContext.InvoicePayments.Update(refund);
                await dbContext.SaveChangesAsync();
            }
            // PayInvoice sets status 2 and rewrites the barcode status digit when payments cover
            // the total.
            await PayInvoice(line.InvoiceHeaderId);
            return refund;
        }
    }
}
