/*
 * Sends each invoice operation of the point-of-sale client either to the server's PosInvoices HTTP
 * API or, when ConnectivityHelper reports no connection, to the local PosInvoicesController.
 * Connectivity is checked afresh on every call. After a successful online write, most methods push
 * a clone of the server's reply into the shared lists kept by HelperMethods, so screens reading
 * those lists see the stored version. Offline branches mostly return the controller's result as
 * is. Permission checks travel as query parameters built from an optional userAuth and perms
 * string, and delivery calls go to the server only.
 */
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PointOfSale.Client.Helpers;
using PointOfSale.Client.Enums;
using PointOfSale.Client.Services;
using PointOfSale.Shared.ViewModels;
using SqliteWasmHelper;
using System.Diagnostics.Tracing;
using System.Drawing.Printing;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Web;

namespace PointOfSale.Client.Services
{
    /// <summary>
    /// Keeps no invoice state of its own; the invoice, detail, payment and delivery lists it
    /// refreshes all live in HelperMethods.
    /// </summary>
    public class PosShiftInvoiceService
    {
        private readonly HttpClientHelper httpClientHelper;
        /// <summary>
        /// Used both to build the credential and permission query string and to reach the shared
        /// lists that online writes refresh.
        /// </summary>
        private readonly HelperMethods _HelperMethods;
        /// <summary>
        /// Offline counterpart, called with the same arguments as the matching API endpoint except
        /// where noted below.
        /// </summary>
        private readonly PosInvoicesController _invoicesController;
        private readonly ConnectivityHelper _connectivityHelper;

        public PosShiftInvoiceService(HttpClientHelper httpClientHelper, HelperMethods _HelperMethods, PosInvoicesController InvoicesController, ConnectivityHelper connectivityHelper)
        {
            this.httpClientHelper = httpClientHelper;
            this._HelperMethods = _HelperMethods;
            _invoicesController = InvoicesController;
            this._connectivityHelper = connectivityHelper;
        }
        /// <summary>
        /// Read-only: the server's latest invoice from the base endpoint online, the controller's
        /// offline, with no list update.
        /// </summary>
        public async Task<InvoiceHeaderViewModel> GetRecentInvoice()
        {
            if (await _connectivityHelper.IsOnline())
            {
                return await httpClientHelper.Get<InvoiceHeaderViewModel>("api/PosInvoices");
            }
            else
            {
                return await _invoicesController.GetRecentInvoice();
            }
        }



        /// <summary>
        /// when Status==1 it's create an invoice
        /// with any other status it's create a preforma invoice
        /// </summary>
        public async Task<InvoiceHeaderViewModel> CreateInvoice(InvoiceHeaderViewModel invoice, userAuth? userAuth = null, string? perms = null)
        {
            try
            {
                if (await _connectivityHelper.IsOnline())
                {
                    // The URLs below end in '?' so that this string can be appended to them
                    // directly.
                    var queryParamters = _HelperMethods.BuildQueryParams(userAuth, perms);
                    // Only a Pending status goes to the regular create endpoint; any other status,
                    // Paid or Return included, goes to the proforma endpoint.
                    var Url = invoice.StatusId == InvoiceStatuses.Pending ? "api/PosInvoices?" : "api/PosInvoices/CreatePerformaInvoice?";
                    var response = await httpClientHelper.Add<InvoiceHeaderViewModel, InvoiceHeaderViewModel>(Url + queryParamters, invoice);
                    // A null reply skips the list update and is passed back to the caller
                    // unchanged.
                    if (response != null)
                        await _HelperMethods.UpdateInvoicesLists(response.Clone());

                    return response!;
                }
                else
                {
                    // Offline, the same Pending test chooses between the controller's new-invoice
                    // and proforma paths, but a null result becomes an exception instead of being
                    // returned.
                    var response = invoice.StatusId == InvoiceStatuses.Pending ? await _invoicesController.NewInvoice(invoice, userAuth, perms) : await _invoicesController.CreatePerformaInvoice(invoice, userAuth, perms);
                    if (response == null)
                        throw new Exception("Error Creating New Invoice Please Contact IT Department");

                    return response;
                }
            }
            catch (System.Data.SQLite.SQLiteException sqlEx)
            {
                // Only SQLite errors are caught here, and those can arise on the offline path.
                // Each one is logged according to its error code and then rethrown, while HTTP
                // failures and other exceptions pass through untouched.
                if (sqlEx.ErrorCode == 19) // Constraint violation
                {
                    Console.WriteLine("Constraint violation: " + sqlEx.Message);

                }
                else if (sqlEx.ErrorCode == 6)
                {
                    Console.WriteLine("Database is locked: " + sqlEx.Message);
                }
                else
                {
                    Console.WriteLine("SQLite Exception: " + sqlEx.Message);
                }
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
           
                return new InvoiceHeaderViewModel();
        }

        /// <summary>
        /// Posts the whole header; the server's reply, not the caller's object, is cloned into the
        /// shared lists.
        /// </summary>
        public async Task<InvoiceHeaderViewModel> AddCustomerToInvoice(InvoiceHeaderViewModel invoice)
        {
            if (await _connectivityHelper.IsOnline())
            {
                var response = await httpClientHelper.Add<InvoiceHeaderViewModel, InvoiceHeaderViewModel>("api/PosInvoices/AddCustomertoInvoice", invoice);
                if (response != null)
                    await _HelperMethods.UpdateInvoicesLists(response.Clone());

                return response!;
            }
            else
            {
                return await _invoicesController.AddCustomerToInvoice(invoice);
            }
        }
        /// <summary>
        /// Same post, clone and refresh pattern as AddCustomerToInvoice, against the reference
        /// endpoint.
        /// </summary>
        public async Task<InvoiceHeaderViewModel> AddorUpdateInvoiceReference(InvoiceHeaderViewModel invoice)
        {

            if (await _connectivityHelper.IsOnline())
            {
                var response = await httpClientHelper.Add<InvoiceHeaderViewModel, InvoiceHeaderViewModel>
                    ("api/PosInvoices/AddorUpdateInvoiceReference", invoice);
                if (response != null)
                    await _HelperMethods.UpdateInvoicesLists(response.Clone());

                return response!;
            }
            else
            {
                return await _invoicesController.AddorUpdateInvoiceReference(invoice);
            }
        }
        /// <summary>
        /// Calling a held invoice makes the server answer with two invoices, the called one and a
        /// new one, and each is refreshed in the lists only if present.
        /// </summary>
        public async Task<InvoiceHeaderViewModel> CallHoldedInvoice(string Code, userAuth? userAuth = null, string? perms = null)
        {
            if (await _connectivityHelper.IsOnline())
            {
                var queryParamters = _HelperMethods.BuildQueryParams(userAuth, perms);
                // An Update with no body, where the held invoice is addressed by its code in the
                // path.
                var NewInvoices = (await httpClientHelper.Update<TwoInvoicesResponeDto>($"api/PosInvoices/CallHolded/{Code}?{queryParamters}"));
                if (NewInvoices?.CalledInvoice != null)
                {
                    await _HelperMethods.UpdateInvoicesLists(NewInvoices.CalledInvoice.Clone());
                }
                if (NewInvoices?.NewInvoice != null)
                {
                    await _HelperMethods.UpdateInvoicesLists(NewInvoices.NewInvoice.Clone());
                }

                // Only the new invoice is returned, and the called invoice reaches the rest of the
                // client through the lists alone; a null reply yields null.
                return NewInvoices?.NewInvoice!;
            }
            else
            {
                return await _invoicesController.CallHolded(Code, userAuth, perms);
            }
        }
        /// <summary>
        /// Read-only lookup by barcode; the nullable result lets callers handle a code that matches
        /// nothing.
        /// </summary>
        public async Task<InvoiceHeaderViewModel?> GetInvoiceByCode(string InvoiceBarcode)
        {
                if (await _connectivityHelper.IsOnline())
                {
                    return await httpClientHelper.Get<InvoiceHeaderViewModel>("api/PosInvoices/InvoiceBarcode/" + InvoiceBarcode);
                }
                else
                {
                   return await _invoicesController.InvoiceBarcode(InvoiceBarcode);
                }        
        }
        /// <summary>
        /// Same post, clone and refresh pattern as the other header writes, against the Replacement
        /// endpoint.
        /// </summary>
        public async Task<InvoiceHeaderViewModel> CreateReplacement(InvoiceHeaderViewModel invoice)
        {
             if (await _connectivityHelper.IsOnline())
             {
                var response = await httpClientHelper.Add<InvoiceHeaderViewModel, InvoiceHeaderViewModel>("api/PosInvoices/Replacement", invoice);
                if (response != null)
                    await _HelperMethods.UpdateInvoicesLists(response.Clone());

                return response!;
             }
             else
             {
                return await _invoicesController.CreateReplacement(invoice);
             }
        }
        /// <summary>
        /// Credentials are required here and are URL-encoded into the query directly, as UserName
        /// and Password, instead of through BuildQueryParams.
        /// </summary>
        public async Task<InvoiceHeaderViewModel> CancelInvoice(InvoiceHeaderViewModel invoice, userAuth userAuth)
        {
            if (await _connectivityHelper.IsOnline())
            {
                var response = await httpClientHelper.Update<InvoiceHeaderViewModel, InvoiceHeaderViewModel>($"api/PosInvoices/Cancel?UserName={HttpUtility.UrlEncode(userAuth.Username)}&Password={HttpUtility.UrlEncode(userAuth.Password)}", invoice);
                if (response != null)
                    await _HelperMethods.UpdateInvoicesLists(response.Clone());

                // Unlike the other writes, a null reply becomes an empty header rather than null.
                return response ?? new InvoiceHeaderViewModel();
            }
            else
            {
                return await _invoicesController.CancelInvoice(invoice, userAuth);
            }
        }
        /// <summary>
        /// Sends the header carrying the discount; the server's reply replaces the list copy when
        /// present.
        /// </summary>
        public async Task<InvoiceHeaderViewModel> DiscountInvoice(InvoiceHeaderViewModel invoiceHeader, userAuth? userAuth = null, string? perms = null)
        {
            if (await _connectivityHelper.IsOnline())
            {
                var queryParamters = _HelperMethods.BuildQueryParams(userAuth, perms);
                var response = await httpClientHelper.Update<InvoiceHeaderViewModel, InvoiceHeaderViewModel>("api/PosInvoices/ApplyDiscountToInvoice?" + queryParamters, invoiceHeader);

                if (response != null)
                    await _HelperMethods.UpdateInvoicesLists(response.Clone());

                return response!;
            }
            else
            {
                return await _invoicesController.ApplyDiscountToInvoice(invoiceHeader, userAuth, perms);
            }
        }
        /// <summary>
        /// perms defaults to the permission name 'Get hold receipt'. The online reply is returned
        /// without a list update, unlike most writes here.
        /// </summary>
        public async Task<InvoiceHeaderViewModel> HoldInvoice(InvoiceHeaderViewModel invoice, userAuth userAuth, string perms = "Get hold receipt")
        {
            if (await _connectivityHelper.IsOnline())
            {
                var queryParamters = _HelperMethods.BuildQueryParams(userAuth, perms);
                return await httpClientHelper.Update<InvoiceHeaderViewModel, InvoiceHeaderViewModel>($"api/PosInvoices/Hold?{queryParamters}", invoice);
            }
            else
            {
                return await _invoicesController.HoldInvoice(invoice, userAuth, perms);
            }
        }
        /// <summary>
        /// Detail lines are refreshed through UpdateInvoiceDetails instead of the invoice lists.
        /// </summary>
        public async Task<InvoiceDetailViewModel> CreateDetail(InvoiceDetailViewModel invoiceDetail, userAuth? userAuth = null, string? perms = null)
        {
            if (await _connectivityHelper.IsOnline())
            {
                var queryParamters = _HelperMethods.BuildQueryParams(userAuth, perms);
                var response = await httpClientHelper.Add<InvoiceDetailViewModel, InvoiceDetailViewModel>($"api/PosInvoices/AddDetail?{queryParamters}", invoiceDetail);
                if (response != null)
                    await _HelperMethods.UpdateInvoiceDetails(response.Clone());

                return response!;
            }
            else
            {
                return await _invoicesController.AddDetail(invoiceDetail, userAuth, perms);
            }
        }
        public async Task<InvoiceDetailViewModel> UpdateDetail(InvoiceDetailViewModel invoiceDetail, userAuth? userAuth = null, string? perms = null)
        {
            InvoiceDetailViewModel? response;
            if (await _connectivityHelper.IsOnline())
            {
                var queryParamters = _HelperMethods.BuildQueryParams(userAuth, perms);
                response = await httpClientHelper.Update<InvoiceDetailViewModel, InvoiceDetailViewModel>($"api/PosInvoices/UpdateDetail?{queryParamters}", invoiceDetail);
                // The detail list is refreshed even when the server returns null, using a clone of
                // the caller's own detail in that case.
                await _HelperMethods.UpdateInvoiceDetails(response?.Clone() ?? invoiceDetail.Clone());
            }
            else
            {
                response = await _invoicesController.UpdateDetail(invoiceDetail, userAuth, perms);
            }

            // Null from either branch falls back to the input, so this method never returns null.
            return response ?? invoiceDetail;

        }
        /// <summary>
        /// perms defaults to the permission name 'Void'; otherwise the pattern matches
        /// CreateDetail.
        /// </summary>
        public async Task<InvoiceDetailViewModel> VoidDetail(InvoiceDetailViewModel invoiceDetail, userAuth userAuth, string perms = "Void")
        {
            if (await _connectivityHelper.IsOnline())
            {
                var queryParamters = _HelperMethods.BuildQueryParams(userAuth, perms);
                var response = await httpClientHelper.Update<InvoiceDetailViewModel, InvoiceDetailViewModel>($"api/PosInvoices/VoidDetail?{queryParamters}", invoiceDetail);
                if (response != null)
                    await _HelperMethods.UpdateInvoiceDetails(response.Clone());

                return response!;
            }
            else
            {
                return await _invoicesController.VoidDetail(invoiceDetail, userAuth, perms);
            }
        }



        /// <summary>
        /// Unlike the other methods, the list update covers both branches: whichever source
        /// answers, a non-null payment is cloned into the payment list, and null becomes an
        /// 'Invalid Payment' exception.
        /// </summary>
        public async Task<InvoicePaymentView> AddPayment(InvoicePaymentView invoiceDetail)
        {
            try
            {
                InvoicePaymentView? response;
                if (await _connectivityHelper.IsOnline())
                {
                    response = await httpClientHelper.Add<InvoicePaymentView, InvoicePaymentView>("api/PosInvoices/AddPayment", invoiceDetail);
                }
                else
                {
                    response = await _invoicesController.AddPayment(invoiceDetail);
                }

                if (response != null)
                {
                    await _HelperMethods.UpdateInvoicePayments(response.Clone());
                    return response;
                }
                else
                    throw new Exception("Invalid Payment");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Adds one clone to HelperMethods.Invoices and passes a second clone to
        /// UpdateInvoicesLists, so neither receives the caller's instance.
        /// </summary>
        public async Task AddInvoiceToList(InvoiceHeaderViewModel InvoiceHeaderView, bool IsStockAutoUpdate = false)
        {
            try
            {
                _HelperMethods.Invoices.Add(InvoiceHeaderView.Clone());
                await _HelperMethods.UpdateInvoicesLists(InvoiceHeaderView.Clone());

                // Stock sync runs only when requested and online; when IsStockAutoUpdate is false
                // the connectivity check is skipped entirely by short-circuit evaluation.
                if (IsStockAutoUpdate && await _connectivityHelper.IsOnline())
                {
                    byte Transactiontype = InvoiceHeaderView.StatusId;
                    var invoiceBarcode = InvoiceHeaderView.Barcode ?? string.Empty;

                    // Paid and PerformaIssued invoices report sold stock and Return invoices
                    // report returned stock, each by barcode, with a missing barcode sent as an
                    // empty string. Any other status sends nothing.
                    switch (Transactiontype)
                    {
                        case InvoiceStatuses.Paid:
                        case InvoiceStatuses.PerformaIssued:
                            await httpClientHelper.Add<object, string>("api/PosLiveStockUpdae/AddStockSoldDetails", invoiceBarcode);
                            break;

                        case InvoiceStatuses.Return:
                            //Return Invoice
                            await httpClientHelper.Add<object, string>("api/PosLiveStockUpdae/AddStockReturnDetails", invoiceBarcode);
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure, whether from the lists or from HTTP, is logged and rethrown, and
                // list entries added before it stay in place.
                Console.WriteLine("Stock addition failuew: {0}", ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Uses the same Replacement path as CreateReplacement but through Update instead of Add,
        /// and the reply is a returned-payment record.
        /// </summary>
        public async Task<InvoicereturnedpaymentView> AddReplacedPayment(ReplacementReqView ReqDetail, userAuth? userAuth = null, string? perms = null)
        {
            if(await _connectivityHelper.IsOnline())
            {
                var queryParamters = _HelperMethods.BuildQueryParams(userAuth, perms);
                var response = await httpClientHelper.Update<InvoicereturnedpaymentView, ReplacementReqView>($"api/PosInvoices/Replacement?{queryParamters}", ReqDetail);
                // A reply with InvoiceHeaderId 0 is returned but not recorded locally. Otherwise
                // its fields are copied one by one into an InvoicePaymentView so that it can join
                // the shared payment list.
                if (response != null && response.InvoiceHeaderId != 0)
                {
                    var ReturnAmount = new InvoicePaymentView()
                    {
                        Id = response.Id,
                        InvoiceHeaderId = response.InvoiceHeaderId,
                        PaymentTypeId = response.PaymentTypeId,
                        PaymentTypeName = response.PaymentTypeName,
                        Amount = response.Amount,
                        Rate = response.Rate,
                        CurrencyId = response.CurrencyId,
                        CurrencyName = response.CurrencyName,
                        ReturnInvoiceBarcode = response.ReturnInvoiceBarcode,
                    };
                    await _HelperMethods.UpdateInvoicePayments(ReturnAmount.Clone());
                }
                return response!;
            }
            else {
                // Offline, the controller handles the request as a credit-note payment, and its
                // result is returned without a list update.
                return await _invoicesController.AddCreditNotePayment(ReqDetail, userAuth, perms);
            }
        }
        /// <summary>
        /// Returns the server's or the controller's confirmation directly, without touching local
        /// lists.
        /// </summary>
        public async Task<InvoicePaymentView?> Refund(InvoicePaymentView invoiceDetail)
        {
            if (await _connectivityHelper.IsOnline())
            {
                return await httpClientHelper.Update<InvoicePaymentView, InvoicePaymentView>("api/PosInvoices/ConfirmRefund", invoiceDetail);
            }
            else
            {
                return await _invoicesController.ConfirmRefund(invoiceDetail);
            }
        }

        /// <summary>
        /// Read-only lookup by the invoice's GUID string, placed in the path as given.
        /// </summary>
        public async Task<InvoiceHeaderViewModel?> GetInvoiceByGuid(string Guid)
        {

            if (await _connectivityHelper.IsOnline())
            {
                return await httpClientHelper.Get<InvoiceHeaderViewModel>("api/PosInvoices/InvoiceGuid/" + Guid);
            }
            else
            {
                return await _invoicesController.InvoiceGuid(Guid);
               
            }
            
        }
        /// <summary>
        /// Read-only counterpart of GetRecentInvoice for proforma invoices.
        /// </summary>
        public async Task<InvoiceHeaderViewModel> GetRecentPerformaInvoice()
        {
            if (await _connectivityHelper.IsOnline())
            {
                return await httpClientHelper.Get<InvoiceHeaderViewModel>("api/PosInvoices/RecentPerformaInvoice");
            }
            else
            {
                return await _invoicesController.RecentPerformaInvoice();
            }
            
        }
        /// <summary>
        /// No connectivity check: this always calls the server, and the reply goes to
        /// UpdateInvoiceDeliveryDetails without the Clone() used elsewhere.
        /// </summary>
        public async Task<InvoiceDeliveryDetailView?> AddDelivery(InvoiceDeliveryDetailView invoiceDelivery)
        {
            var response = await httpClientHelper.Add<InvoiceDeliveryDetailView, InvoiceDeliveryDetailView>("api/PosInvoices/AddDelivery", invoiceDelivery);
            if (response != null)
                await _HelperMethods.UpdateInvoiceDeliveryDetails(response);

            return response;
        }

        /// <summary>
        /// Server-only lookup of an earlier delivery, with the phone number appended to the query
        /// string as given.
        /// </summary>
        public async Task<InvoiceDeliveryDetailView?> GetoldDelivery(string PhoneNumber)
        {
            return await httpClientHelper.Get<InvoiceDeliveryDetailView>("api/PosInvoices/OldDelivery?PhoneNumber=" + PhoneNumber);
        }
        public async Task<InvoiceHeaderViewModel?> CallPerformaInvoice(string Reference, userAuth? userAuth = null, string? perms = null)
        {
            if (await _connectivityHelper.IsOnline())
            {
                // The query is built inline instead of through BuildQueryParams, with the user
                // under the key Id. For example, user 'a b' with password 'p' and perms 'X' gives
                // 'Id=a+b&Password=p&perms=X'. With no user the result is just 'perms=X', and with
                // neither it is empty, leaving a trailing '?'.
                string queryParameters = userAuth != null ? $"Id={HttpUtility.UrlEncode(userAuth.Username)}&Password={HttpUtility.UrlEncode(userAuth.Password)}" : string.Empty;
                queryParameters += !string.IsNullOrEmpty(perms) ? ((string.IsNullOrEmpty(queryParameters) ? string.Empty : "&") + "perms=" + perms) : string.Empty;

                var invoice = await httpClientHelper.Update<InvoiceHeaderViewModel>($"api/PosInvoices/CallPerformaInvoice/{Reference}?{queryParameters}");
                if (invoice != null)
                {
                    await _HelperMethods.UpdateInvoicesLists(invoice.Clone());
                }
                return invoice;
            }
            else
            {
                // Offline, only the reference reaches the controller; userAuth and perms are not
                // passed on.
                return await _invoicesController.CallPerformaInvoice(Reference);
            }
        }
    }
}
