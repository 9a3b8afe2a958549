/*
 * Builds the printable receipts of the point of sale. Each public method turns an invoice, the
 * printer's line settings, the profile's policies and company data into a dictionary of named
 * report parameters. It passes that dictionary to ReportService.GetReportData with a report name
 * and an "ar" or "en" culture, and returns the string the service gives back. The sale, proforma
 * and credit-note methods share one path: split the printer lines by LineTypeId, apply the
 * voided-lines policy to the invoice in place, then fill the parameters from CreatePrintInfo,
 * CalculatePaymentSummary and CalculateTaxDetails. The hold receipt skips the invoice and sends
 * only header data, company data and the summary line style.
 */
using Neodynamic.Blazor;
using PointOfSale.Client.Enums;
using PointOfSale.Client.Services;
using PointOfSale.Shared.ViewModels;

namespace PointOfSale.Client.Helpers
{
    public class InvoiceBitmapHelper
    {
        private readonly JSPrintManager jSPrintManager;
        /// <summary>
        /// Receives the finished parameter dictionary with a report name and culture, and produces
        /// the string every receipt method returns.
        /// </summary>
        private readonly ReportService reportService;
        /// <summary>
        /// Supplies the invoice layout design that each invoice-based receipt sends as root13; it
        /// is fetched again on every call.
        /// </summary>
        private readonly PosInvoiceDesignerService posInvoiceDesignerService;

        private PointOfSale.ViewModels.ShiftUserView ShiftDeatils { get; set; } = new PointOfSale.ViewModels.ShiftUserView();

        public InvoiceBitmapHelper(JSPrintManager jSPrintManager, ReportService reportService, PosInvoiceDesignerService posInvoiceDesignerService)
        {
            this.jSPrintManager = jSPrintManager;
            this.reportService = reportService;
            this.posInvoiceDesignerService= posInvoiceDesignerService;
        }

        /// <summary>
        /// Builds the sale receipt and is the only builder that sends every root key, root through
        /// root13.
        /// </summary>
        public async Task<string> CreateReceipt(bool IsArabic, InvoiceHeaderViewModel InvoiceHeader, PrinterView printerSettings, PosProfileView profile, CompanyView CompanyInfo, string SellerName, string Trn, string Clerk, string MachineName)
        {

            // Printer lines are keyed by LineTypeId. Type 1 goes to root, 2 to root5, 3 to root10
            // and 4 to root9.
            var GroupedPrinterSettings = printerSettings.Lines.GroupBy(v => v.LineTypeId);

            // First throws InvalidOperationException when the printer has no line of type 1, 3 or
            // 4, so all three must be configured. These are passed as whole groups of lines, not
            // single lines.
            var headerSetting = GroupedPrinterSettings.First(v => v.Key == 1);
            var bodySetting = GroupedPrinterSettings.First(v => v.Key == 3);
            var footerSetting = GroupedPrinterSettings.First(v => v.Key == 4);
            // Only type 2 is optional. Its first line is used, and when there is none a non-bold
            // 19-point arial line with empty text is used.
            var summarySetting = GroupedPrinterSettings.FirstOrDefault(v => v.Key == 2)?.FirstOrDefault() ?? new LineView() { Id = 0, FontSize = 19, Font = "arial", LineText = "", LineTypeName = "", LineTypeId = 2, IsBold = false };

            CustomerDetail customerDetail;
            
            // Without an active PrintVoidedLinesOnInvoice policy, voided lines are removed from
            // the invoice's own detail list, so the caller's InvoiceHeader no longer has them
            // after this call. With the policy, voided lines stay and their Quantity text gets a
            // leading "- ", so "2" prints as "- 2". That change is also made on the caller's
            // items.
            if (!profile.PosProfilePolicies.Any(policy => policy.PolicyId == Policies.PrintVoidedLinesOnInvoice && policy.IsActive))
            {
                InvoiceHeader.InvoiceDetails = InvoiceHeader.InvoiceDetails.Where(v => v.IsVoided != true).ToList();
            }
            else
            {
                foreach (var item in InvoiceHeader.InvoiceDetails.Where(v => v.IsVoided == true))
                {
                    item.Quantity = "- " + item.Quantity;
                }
            }

            // PointsReceived sums RoyaltyPts over the lines left after the voided-lines step, so
            // voided lines count only when the policy keeps them. Name, phone and barcode are
            // empty strings when the invoice has no PosCustomer.
            customerDetail = new CustomerDetail()
            {
                CustomerName = InvoiceHeader.PosCustomer != null ? InvoiceHeader.PosCustomer.Name : string.Empty,
                PhoneNumber = InvoiceHeader.PosCustomer?.Contact ?? string.Empty,
                Barcode = InvoiceHeader.PosCustomer != null ? InvoiceHeader.PosCustomer.Barcode : string.Empty,
                PointsReceived = InvoiceHeader.InvoiceDetails is not null ? (double)InvoiceHeader.InvoiceDetails.Sum(v => v.RoyaltyPts) : 0


            };


            // The report reads its data by these root keys. Null payment and delivery collections
            // are sent as empty lists, so the report always receives a list.
            Dictionary<string, dynamic?> reportparameters = new()
            {
                { "root", headerSetting },
                { "root2", CreatePrintInfo(profile, SellerName, Trn, Clerk, MachineName, CompanyInfo, InvoiceHeader) },
                { "root3", InvoiceHeader.InvoiceDetails?.ToList() ?? new List<InvoiceDetailViewModel>() },
                { "root4", CompanyInfo },
                { "root5", summarySetting },
                { "root6", InvoiceHeader.InvoicePayments?.ToList() ?? new List<InvoicePaymentView>() },
                { "root7", this.CalculatePaymentSummary(InvoiceHeader) },
                { "root8", CalculateTaxDetails(InvoiceHeader) },
                { "root9", footerSetting },
                { "root10", bodySetting },
                { "root11", InvoiceHeader.InvoiceDeliveryDetail == null ? new List<InvoiceDeliveryDetailView>() : InvoiceHeader.InvoiceDeliveryDetail.ToList() },
                { "root12", customerDetail },
                { "root13", await posInvoiceDesignerService.GetPosInvoiceDesign() },
            };

            // IsArabic picks the report culture: true gives "ar", false gives "en".
            return await reportService.GetReportData(reportparameters, "POSInvoice", IsArabic ? "ar" : "en");
        }

        /// <summary>
        /// Follows the same steps as CreateReceipt but targets the proforma report and leaves out
        /// root6, so no payment lines are sent. root7 still carries the payment summary.
        /// </summary>
        public async Task<string> CreatePerformaReceipt(bool IsArabic, InvoiceHeaderViewModel InvoiceHeader, PrinterView printerSettings, PosProfileView profile, CompanyView CompanyInfo, string SellerName, string Trn, string Clerk, string MachineName)
        {

            var GroupedPrinterSettings = printerSettings.Lines.GroupBy(v => v.LineTypeId);

            var headerSetting = GroupedPrinterSettings.First(v => v.Key == 1);
            var bodySetting = GroupedPrinterSettings.First(v => v.Key == 3);
            var footerSetting = GroupedPrinterSettings.First(v => v.Key == 4);
            var summarySetting = GroupedPrinterSettings.FirstOrDefault(v => v.Key == 2)?.FirstOrDefault() ?? new LineView() { Id = 0, FontSize = 19, Font = "arial", LineText = "", LineTypeName = "", LineTypeId = 2, IsBold = false };

            CustomerDetail customerDetail;

            // Applies the same voided-lines rule as the sale receipt, and also changes the
            // caller's invoice.
            if (!profile.PosProfilePolicies.Any(policy => policy.PolicyId == Policies.PrintVoidedLinesOnInvoice && policy.IsActive))
            {
                InvoiceHeader.InvoiceDetails = InvoiceHeader.InvoiceDetails.Where(v => v.IsVoided != true).ToList();
            }
            else
            {
                foreach (var item in InvoiceHeader.InvoiceDetails.Where(v => v.IsVoided == true))
                {
                    item.Quantity = "- " + item.Quantity;
                }
            }

            customerDetail = new CustomerDetail()
            {
                CustomerName = InvoiceHeader.PosCustomer != null ? InvoiceHeader.PosCustomer.Name : string.Empty,
                PhoneNumber = InvoiceHeader.PosCustomer?.Contact ?? string.Empty,
                Barcode = InvoiceHeader.PosCustomer != null ? InvoiceHeader.PosCustomer.Barcode : string.Empty,
                PointsReceived = InvoiceHeader.InvoiceDetails is not null ? (double)InvoiceHeader.InvoiceDetails.Sum(v => v.RoyaltyPts) : 0


            };


            Dictionary<string, dynamic?> reportparameters = new()
            {
                { "root", headerSetting },
                { "root2", CreatePrintInfo(profile, SellerName, Trn, Clerk, MachineName, CompanyInfo, InvoiceHeader) },
                { "root3", InvoiceHeader.InvoiceDetails.ToList() },
                { "root4", CompanyInfo },
                { "root5", summarySetting },
                { "root7", this.CalculatePaymentSummary(InvoiceHeader) },
                { "root8", CalculateTaxDetails(InvoiceHeader) },
                { "root9", footerSetting },
                { "root10", bodySetting },
                { "root11", InvoiceHeader.InvoiceDeliveryDetail == null ? new List<InvoiceDeliveryDetailView>() : InvoiceHeader.InvoiceDeliveryDetail.ToList() },
                { "root12", customerDetail },
                { "root13", await posInvoiceDesignerService.GetPosInvoiceDesign() },
            };

            return await reportService.GetReportData(reportparameters, "POSProformaInvoice", IsArabic ? "ar" : "en");

        }

        /// <summary>
        /// Follows CreateReceipt for the credit-note report but leaves out root10. The type 3 lines
        /// are still looked up, so a printer without them still throws here.
        /// </summary>
        public async Task<string> CreateCreditNoteReceipt(bool IsArabic, InvoiceHeaderViewModel InvoiceHeader, PrinterView printerSettings, PosProfileView profile, CompanyView CompanyInfo, string SellerName, string Trn, string Clerk, string MachineName)
        {

            var GroupedPrinterSettings = printerSettings.Lines.GroupBy(v => v.LineTypeId);

            var headerSetting = GroupedPrinterSettings.First(v => v.Key == 1);
            var bodySetting = GroupedPrinterSettings.First(v => v.Key == 3);
            var footerSetting = GroupedPrinterSettings.First(v => v.Key == 4);
            var summarySetting = GroupedPrinterSettings.FirstOrDefault(v => v.Key == 2)?.FirstOrDefault() ?? new LineView() { Id = 0, FontSize = 19, Font = "arial", LineText = "", LineTypeName = "", LineTypeId = 2, IsBold = false };

            CustomerDetail customerDetail;
            
            if (!profile.PosProfilePolicies.Any(policy => policy.PolicyId == Policies.PrintVoidedLinesOnInvoice && policy.IsActive))
            {
                InvoiceHeader.InvoiceDetails = InvoiceHeader.InvoiceDetails.Where(v => v.IsVoided != true).ToList();
            }
            else
            {
                foreach (var item in InvoiceHeader.InvoiceDetails.Where(v => v.IsVoided == true))
                {
                    item.Quantity = "- " + item.Quantity;
                }
            }

            customerDetail = new CustomerDetail()
            {
                CustomerName = InvoiceHeader.PosCustomer != null ? InvoiceHeader.PosCustomer.Name : string.Empty,
                PhoneNumber = InvoiceHeader.PosCustomer?.Contact ?? string.Empty,
                Barcode = InvoiceHeader.PosCustomer != null ? InvoiceHeader.PosCustomer.Barcode : string.Empty,
                PointsReceived = InvoiceHeader.InvoiceDetails is not null ? (double)InvoiceHeader.InvoiceDetails.Sum(v => v.RoyaltyPts) : 0


            };


            Dictionary<string, dynamic?> reportparameters = new()
            {
                { "root", headerSetting },
                { "root2", CreatePrintInfo(profile, SellerName, Trn, Clerk, MachineName, CompanyInfo, InvoiceHeader) },
                { "root3", InvoiceHeader.InvoiceDetails.ToList() },
                { "root4", CompanyInfo },
                { "root5", summarySetting },
                { "root6", InvoiceHeader.InvoicePayments?.ToList() ?? new List<InvoicePaymentView>() },
                { "root7", this.CalculatePaymentSummary(InvoiceHeader) },
                { "root8", CalculateTaxDetails(InvoiceHeader) },
                { "root9", footerSetting },
                { "root11", InvoiceHeader.InvoiceDeliveryDetail == null ? new List<InvoiceDeliveryDetailView>() : InvoiceHeader.InvoiceDeliveryDetail.ToList() },
                { "root12", customerDetail },
                { "root13", await posInvoiceDesignerService.GetPosInvoiceDesign() }

            };

            return await reportService.GetReportData(reportparameters, "POSCreditNoteInvoice", IsArabic ? "ar" : "en");

        }

        /// <summary>
        /// Needs no invoice. It sends only the summary line style, the company data and a header
        /// built from the given barcode and names, so printer lines of type 1, 3 and 4 are not
        /// required.
        /// </summary>
        public async Task<string> CreateHoldReceipt(bool IsArabic, string InvoiceBarcode, PrinterView printerSettings, CompanyView CompanyInfo, string SellerName, string Trn, string Clerk, string MachineName)
        {

            // Reads only type 2, and falls back to the same default 19-point arial line as the
            // other receipts.
            var summarySetting = printerSettings.Lines.GroupBy(v => v.LineTypeId).FirstOrDefault(v => v.Key == 2)?.FirstOrDefault() ?? new LineView() { Id = 0, FontSize = 19, Font = "arial", LineText = "", LineTypeName = "", LineTypeId = 2, IsBold = false };
            // QR printing is turned off and the QR text is left empty. The date is the moment of
            // printing, and InvoiceStatus keeps its default.
            PrintinvoiceInformation printinvoiceInformation = new()
            {
                SellerName = SellerName,
                Trn = Trn,
                Clerk = Clerk,
                MachineName = MachineName,
                PrintQrCode = false,
                InvoiceDate = DateTime.Now,
                Barcode = InvoiceBarcode,
                InvoiceQrcode = string.Empty

            };


            // The hold report gets only root2, root4 and root5, with no item, payment, tax,
            // delivery or layout-design data.
            Dictionary<string, dynamic?> reportparameters = new()
            {
                { "root2", printinvoiceInformation },
                { "root4", CompanyInfo },
                { "root5", summarySetting },

            };

            return await reportService.GetReportData(reportparameters, "POSHoldedInvoice", IsArabic ? "ar" : "en");

        }

        /// <summary>
        /// Header block sent as root2. CreatePrintInfo fills every member; the hold receipt sets
        /// only the identity fields, the barcode, the date and PrintQrCode.
        /// </summary>
        public class PrintinvoiceInformation
        {

            public string SellerName { get; set; } = string.Empty;
            public string Reference { get; set; } = string.Empty;
            public string Comment { get; set; } = string.Empty;
            public DateTime InvoiceDate { get; set; }
            public bool PrintQrCode { get; set; }
            public double TotalDiscount { get; set; }
            public string Trn { get; set; } = string.Empty;
            public string Clerk { get; set; } = string.Empty;
            public string MachineName { get; set; } = string.Empty;
            public string InvoiceQrcode { get; set; } = string.Empty;
            public string Barcode { get; set; } = string.Empty;
            public bool PrintForeignDesc { get; set; }
            public bool PrintLogo { get; set; }
            public bool PrintBarcode { get; set; }
            public bool PrintSignature { get; set; }
            public bool PrintDelivery { get; set; }
            public bool PrintLoyaltyProgram { get; set; }
            public bool IsRePrint { get; set; }
            /// <summary>
            /// Stays Paid unless CreatePrintInfo copies the invoice's StatusId, which the hold
            /// receipt does not do.
            /// </summary>
            public int InvoiceStatus { get; set; } = InvoiceStatuses.Paid;
        }

        /// <summary>
        /// Totals block sent as root7. Balance is TotalAmount minus Paid, so a negative value means
        /// more was tendered than owed.
        /// </summary>
        public class PaymentSummary
        {
            public double Paid { get; set; }
            public double Balance { get; set; }
            public double TotalAmount { get; set; }
        }

        /// <summary>
        /// Voided lines are always left out here, whatever the voided-lines policy, so the tax
        /// breakdown never includes them.
        /// </summary>
        private List<TaxDetails> CalculateTaxDetails(InvoiceHeaderViewModel invoiceHeader)
        {
            // Gives one entry per distinct TaxPercentage. Lines at 5% with amounts 100 and 50 and
            // tax 5 and 2.5 give a single entry of 5, 150 and 7.5. An invoice with no remaining
            // lines gives an empty list.
            var groupedItems = invoiceHeader.InvoiceDetails
            .Where(v => v.IsVoided != true)
            .GroupBy(v => v.TaxPercentage)
            .ToList();

            var taxDetailsList = new List<TaxDetails>();

            foreach (var group in groupedItems)
            {
                // A group always holds at least one line, so FirstOrDefault returns a line here. A
                // rate above zero is tagged "S8" and a zero rate "S1".
                var taxDetails = new TaxDetails
                {
                    taxPercentage = (double)group.FirstOrDefault().TaxPercentage,
                    Amount = (double)group.Sum(x => x.Amount),
                    TaxAmount = (double)group.Sum(x => x.Tax),
                    Code = group.FirstOrDefault().TaxPercentage > 0 ? "S8" : "S1"
                };

                taxDetailsList.Add(taxDetails);
            }

            return taxDetailsList;
        }

        /// <summary>
        /// One row of the tax breakdown sent as root8, filled by CalculateTaxDetails.
        /// </summary>
        public class TaxDetails
        {
            public double taxPercentage { get; set; }
            public double Amount { get; set; }
            public double TaxAmount { get; set; }
            public string Code { get; set; } = string.Empty;
        }

        /// <summary>
        /// Builds the root2 header from the profile, the caller's strings and the invoice. A blank
        /// Comment or Reference becomes an empty string, and a null Barcode becomes empty. Each
        /// Print flag is true only when a policy with that id is present and active. PrintDelivery
        /// instead comes directly from EnableDelivery, and InvoiceStatus copies StatusId.
        /// </summary>
        private PrintinvoiceInformation CreatePrintInfo(PosProfileView profile, string sellerName, string trn, string clerk, string machineName, CompanyView companyInfo, InvoiceHeaderViewModel invoiceHeader)
        {
            // The QR text comes from ReceiptQR.QrEncoding with seller, TRN, invoice date, the
            // non-voided total including tax, and the non-voided tax, both formatted by ToString
            // with CurrencyDecimalPlaces. It is built even when PrintQrCode is false.
            // TotalDiscount is nonzero only if some line, voided or not, has a positive
            // DiscountAmount; it then sums non-voided lines, treating null as 0. So 3 on a kept
            // line and 2 on a voided line give 3.
            return new()
            {
                SellerName = sellerName,
                Trn = trn,
                Clerk = clerk,
                Comment = string.IsNullOrWhiteSpace(invoiceHeader.Comment) ? "" : invoiceHeader.Comment,
                Reference = string.IsNullOrWhiteSpace(invoiceHeader.Reference) ? "" : invoiceHeader.Reference,
                MachineName = machineName,
                PrintQrCode = profile.PosProfilePolicies.Any(policy => policy.PolicyId == Policies.PrintQRCodeOnInvoice && policy.IsActive),
                InvoiceDate = invoiceHeader.InvoiceDate,
                Barcode = invoiceHeader.Barcode ?? string.Empty,
                InvoiceStatus = invoiceHeader.StatusId,
                InvoiceQrcode = ReceiptQR.QrEncoding(
                    sellerName,
                    trn,
                    invoiceHeader.InvoiceDate,
                    invoiceHeader.InvoiceDetails.Where(v => v.IsVoided != true).Sum(v => v.Tax + v.Amount).ToString(companyInfo.CurrencyDecimalPlaces),
                    invoiceHeader.InvoiceDetails.Where(v => v.IsVoided != true).Sum(v => v.Tax).ToString(companyInfo.CurrencyDecimalPlaces)
                ),

                PrintForeignDesc = profile.PosProfilePolicies.Any(p => p.PolicyId == Policies.PrintNativeandForeignDescriptiononInvoice && p.IsActive),
                PrintLogo = profile.PosProfilePolicies.Any(p => p.PolicyId == Policies.PrintCompanyLogoonInvoice && p.IsActive),
                PrintBarcode = profile.PosProfilePolicies.Any(p => p.PolicyId == Policies.PrintBarcodeonInvoice && p.IsActive),
                PrintSignature = profile.PosProfilePolicies.Any(p => p.PolicyId == Policies.PrintCustomerSignatureFieldonInvoice && p.IsActive),
                PrintDelivery = profile.EnableDelivery,
                PrintLoyaltyProgram = profile.PosProfilePolicies.Any(p => p.PolicyId == Policies.EnableLoyaltyProgram && p.IsActive),
                IsRePrint = invoiceHeader.IsRePrint,
                TotalDiscount = invoiceHeader.InvoiceDetails.Any(item => item.DiscountAmount.HasValue && item.DiscountAmount.Value > 0) ? (double)invoiceHeader.InvoiceDetails.Where(v => v.IsVoided != true).Sum(item => item.DiscountAmount.GetValueOrDefault()) : 0
            };
        }


        /// <summary>
        /// Customer block sent as root12. The receipt methods build it from the invoice's
        /// PosCustomer and the summed loyalty points.
        /// </summary>
        public class CustomerDetail
        {
            public double PointsReceived { get; set; }
            public string CustomerName { get; set; } = string.Empty;
            public string PhoneNumber { get; set; } = string.Empty;
            public string Barcode { get; set; } = string.Empty;
        }

        /// <summary>
        /// TotalAmount counts only non-voided lines, as Amount plus Tax, whatever the voided-lines
        /// policy. Paid adds up every payment, ExtraAmount included, so a sum tendered beyond the
        /// total shows up as a negative Balance.
        /// </summary>
        private PaymentSummary CalculatePaymentSummary(InvoiceHeaderViewModel invoiceHeader)
        {
            // initialize payment summary
            var paymentSummary = new PaymentSummary()
            {
                Paid = 0,
                Balance = 0,
                TotalAmount = (double)invoiceHeader.InvoiceDetails.Where(v => v.IsVoided != true).Sum(v => v.Amount + v.Tax),
            };


            // get invoice payments
            if (invoiceHeader.InvoicePayments != null)
            {

                // A payment with no CurrencyId is taken as already in the base currency. Otherwise
                // its tendered amount (Amount plus the change, ExtraAmount) is converted by Rate, so
                // 10 at a rate of 3.75 adds 37.50. Rate must be set whenever CurrencyId is.
                foreach (var invoicePayment in invoiceHeader.InvoicePayments)
                {
                    // if invoice payments has no currency return amount without rate
                    paymentSummary.Paid += invoicePayment.CurrencyId == null ? (double)(invoicePayment.Amount + invoicePayment.ExtraAmount) : (double)(invoicePayment.Amount + invoicePayment.ExtraAmount) * (double)invoicePayment.Rate!;
                }
            }

            // A total of 115 with 120 tendered gives a Balance of -5. With no payments, Paid stays
            // 0 and Balance equals TotalAmount.
            paymentSummary.Balance = paymentSummary.TotalAmount - paymentSummary.Paid;

            return paymentSummary;
        }
    }
}
