/*
 * Keeps the printer configuration, POS profile and cashier shift details in public properties for
 * printing, and builds PDF print jobs for JSPrintManager. PopulatePrinterSettings fetches the
 * user's printer from the server and replaces the local Printer and PrinterLines tables with it.
 * If that fails, it falls back to GetPrinterSettings, which reads the local copy and also loads
 * the profile and shift details. The three properties start null and are set only by these two
 * methods, so one of them has to run before the properties are read.
 */
using System.Linq;
using System.Net.Http;
using PointOfSale.Client.Helpers;
using PointOfSale.Shared.ViewModels;
using Neodynamic.Blazor;
using PointOfSale.ViewModels;
using PointOfSale.Client.Data;
using Microsoft.EntityFrameworkCore;
using SqliteWasmHelper;

namespace PointOfSale.Client.Services;

public class PrintingService
{
    private readonly HttpClientHelper httpClientHelper;
    private readonly PosProfileService posProfileService;
    private readonly CompanyService companyService;
    private readonly HelperMethods helperMethods;
    private readonly ISqliteWasmDbContextFactory<POSDbContext> _dbContextFactory;
    private readonly InvoiceBitmapHelper invoiceBitmapHelper;
    private readonly JSPrintManager jSPrintManager;
    public PrintingService(HttpClientHelper httpClientHelper , PosProfileService posProfileService , CompanyService companyService , HelperMethods helperMethods,ISqliteWasmDbContextFactory<POSDbContext> dbContextFactory, JSPrintManager JSPrintManager , InvoiceBitmapHelper invoiceBitmapHelper)
    {
        this.httpClientHelper = httpClientHelper;
        this.posProfileService = posProfileService;
        this.companyService = companyService;
        this.helperMethods = helperMethods;
        this._dbContextFactory = dbContextFactory;
        jSPrintManager = JSPrintManager;
        // These stay null until PopulatePrinterSettings or GetPrinterSettings runs.
        PrinterSettings = null;
        ShiftDeatils = null;
        PosProfile = null;
        this.invoiceBitmapHelper = invoiceBitmapHelper;
    }

    public PrinterView PrinterSettings { get; set; }
    public ShiftUserView ShiftDeatils { get; set; }
    public PosProfileView PosProfile { get; set; }

    /// <summary>
    /// On success, only PrinterSettings is set; PosProfile and ShiftDeatils are filled only on the
    /// fallback path.
    /// </summary>
    public async Task PopulatePrinterSettings()
    {
        try
        {
            POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
            try
            {
                // Creates the local schema if it is missing, so the table reads below have tables
                // to query.
                dbContext.Database.EnsureCreated();
                var Response = await httpClientHelper.Get<PrinterView>("api/Printers/GetUserPrinter");
                // A null reply leaves both the local tables and PrinterSettings unchanged.
                if (Response is not null)
                {
                    var Printers = dbContext.Printer.ToList();
                    var Lines = dbContext.PrinterLines.ToList();
                    // Clearing both tables first leaves a single printer locally, which is the row
                    // GetPrinterSettings reads with FirstOrDefault. Lines attached to Response are
                    // inserted along with it.
                    dbContext.Printer.RemoveRange(Printers);
                    dbContext.PrinterLines.RemoveRange(Lines);
                    dbContext.Printer.Add(Response);
                    dbContext.SaveChanges();
                    PrinterSettings = Response;
                }
            }
            finally
            {
                await dbContext.DisposeAsync();
            }
        }
        catch (Exception ex)
        {
            // Errors are only logged, so callers get no exception; offline, the local copy that an
            // earlier load wrote stands in for the server's settings.
            WriteErrorInConsole.WriteToConsole("PopulatePrinterSettings", "PopulatePrinterSettings", ex.Message, ex.InnerException);
            await GetPrinterSettings();
        }
    }
    
    /// <summary>
    /// Wraps a base64 PDF as Invoice.pdf with the given copy count. The content defaults to an
    /// empty string.
    /// </summary>
    public PrintFilePDF createClientPrintJob(int NumberofPrints , string base64StringInvoice = "")
    {
        PrintFilePDF cpj = new PrintFilePDF();
        cpj.FileContentType = FileSourceType.Base64;
        cpj.FileContent = base64StringInvoice;
        cpj.FileName = "Invoice.pdf";
        cpj.Copies = NumberofPrints;
        return cpj;
    }

    /// <summary>
    /// Returns true only while the JSPrintManager connection status is Open.
    /// </summary>
    public bool IsPrintedConnected() => jSPrintManager.Status is JSPMWSStatus.Open;
    
    /// <summary>
    /// Returns the first local printer with its lines, or null when the table is empty. The profile
    /// and cashier shift details are reloaded on every call.
    /// </summary>
    public async Task<PrinterView?> GetPrinterSettings()
    {
        POSDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();
        try
        {
            var Response = await dbContext.Printer.Include(v => v.Lines).FirstOrDefaultAsync();
            PrinterSettings = Response;
            PosProfile = await posProfileService.GetProfile();
            ShiftDeatils = await helperMethods.GetCashierInfo();
            return Response;
        }
        finally
        {
            await dbContext.DisposeAsync();
        }
    }
}
