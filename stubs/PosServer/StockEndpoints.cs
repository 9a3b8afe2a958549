// Stand-in for the back-office server, written for this project.
// The default service product (src/Services/PosProductService.cs) and the live stock the client tells
// of a sale or a return (src/Services/PosShiftInvoiceService.cs AddInvoiceToList).
using System.Text.Json;
using PointOfSale.Client.Enums;
using PointOfSale.Shared.ViewModels;

namespace PosServer;

public static class StockEndpoints
{
    const byte Service = 2;

    public static void Map(WebApplication app)
    {
        // The first product of type Service, as offline.
        app.MapGet("api/PosServices/DefaultService", (HttpContext c, Store s) =>
        {
            c.Caller();
            return s.Seed.Products.FirstOrDefault(p => p.ProductTypeId == Service)
                   ?? throw new Refusal("Services are not setup in the back office");
        });

        // The body is the invoice's barcode as a JSON string: a paid sale or issued pro-forma takes
        // its stock products' unvoided quantities off the stock; a credit note puts them back.
        app.MapPost("api/PosLiveStockUpdae/AddStockSoldDetails", (JsonElement barcode, HttpContext c, Store s) =>
            Tell(c, s, barcode, -1, InvoiceStatuses.Paid, InvoiceStatuses.PerformaIssued));
        app.MapPost("api/PosLiveStockUpdae/AddStockReturnDetails", (JsonElement barcode, HttpContext c, Store s) =>
            Tell(c, s, barcode, +1, InvoiceStatuses.Return));
    }

    static IResult Tell(HttpContext c, Store s, JsonElement body, int sign, params byte[] statuses)
    {
        c.Caller();
        var barcode = body.ValueKind == JsonValueKind.String ? body.GetString() : null;
        lock (s.Gate)
        {
            // The last digit is the status, which the client may hold from before the change.
            var invoice = s.Invoices.FirstOrDefault(i => !string.IsNullOrEmpty(barcode) && i.Barcode?[..^1] == barcode[..^1] && statuses.Contains(i.StatusId))
                          ?? throw new Refusal("No Invoice with Matching Barcode Found");
            foreach (var line in invoice.InvoiceDetails.Where(d => !d.IsVoided))
            {
                var product = s.Seed.Products.FirstOrDefault(p => p.Id == line.ProductBarcodeId && p.ProductTypeId != Service);
                if (product != null) product.Quantity += sign * Invoicing.Quantity(line);
            }
            return Results.NoContent();
        }
    }
}
