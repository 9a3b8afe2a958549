// Stand-in for the back-office server, written for this project.
// The downloads the client stores in its local copy (src/Helpers/SQlitePopulatorHelper.cs and the
// services), plus product look-up and the user's printer. Lists are never null.
using PointOfSale.Shared.ViewModels;

namespace PosServer;

public static class DownloadEndpoints
{
    public static void Map(WebApplication app)
    {
        app.MapGet("api/PosDownloads/CompanyPOSInfo", (HttpContext c, Store s) => { c.Caller(); return s.Company; });

        app.MapGet("api/PosProfile/ShiftProfile/{shiftId}", (int shiftId, HttpContext c, Store s) =>
        {
            c.Caller();
            lock (s.Gate)
            {
                var shift = s.Shifts.FirstOrDefault(x => x.Id == shiftId) ?? throw new Refusal("Shift not found");
                if (shift.PosProfileId != s.Profile.Id) throw new Refusal("Pos profile not found");
                return s.Profile;
            }
        });

        app.MapGet("api/PosAuth/ProfileOBDenominations/{profileId}", (short profileId, HttpContext c, Store s) =>
        {
            c.Caller();
            return s.Seed.OpeningBalanceDenominations.Where(d => d.PosProfileId == profileId).ToList();
        });

        // Every POS user's permissions (the local copy needs them all for supervisor overrides offline).
        app.MapGet("api/PosPermission/ShiftUser", (HttpContext c, Store s) =>
        {
            c.Caller();
            return s.Users.SelectMany(u => s.PermissionsOf(u).Select(p => new { UserId = u.Id, PermName = p })).ToList();
        });

        app.MapGet("api/PosPermission/GetAllUsersWithPosRoles/{locationId}", (int locationId, HttpContext c, Store s) =>
        {
            c.Caller();
            if (locationId != s.Profile.LocationId) return new List<PosUser>();
            return s.Users.Where(u => u.Roles.Count > 0)
                .Select(u => new PosUser { UserId = u.Id, UserName = u.UserName, Email = u.Email }).ToList();
        });

        app.MapGet("api/Machines/GetAllMachines", (HttpContext c, Store s) => { c.Caller(); return s.Machines; });
        app.MapGet("api/PosProfile/PaymentTypes", (HttpContext c, Store s) => { c.Caller(); return s.Seed.PaymentTypes; });
        app.MapGet("api/PosCurrency", (HttpContext c, Store s) => { c.Caller(); return s.Seed.Currencies; });
        app.MapGet("api/PosShortcuts/GetPosShortcuts", (HttpContext c, Store s) => { c.Caller(); return s.Seed.Shortcuts; });
        app.MapGet("api/PosProducts", (HttpContext c, Store s) => { c.Caller(); return s.Seed.Products; });
        app.MapGet("api/PosProducts/Categories", (HttpContext c, Store s) => { c.Caller(); return s.Seed.Categories; });
        app.MapGet("api/PosInvoiceDesigner", (HttpContext c, Store s) => { c.Caller(); return Results.Json(s.Seed.InvoiceDesign); });
        app.MapGet("api/PosLoyaltyPgrm/Settings", (HttpContext c, Store s) => { c.Caller(); return Results.Json(s.Seed.LoyaltySettings); });
        app.MapGet("api/PosCustomer/Customers", (HttpContext c, Store s) => { c.Caller(); lock (s.Gate) return s.Seed.Customers.ToList(); });

        app.MapGet("api/PosInvoices/GetAllInvoices/{shiftUserId}", (int shiftUserId, HttpContext c, Store s) =>
        {
            c.Caller();
            lock (s.Gate) return s.Invoices.Where(i => i.ShiftUserId == shiftUserId).ToList();
        });

        app.MapGet("api/Printers/GetUserPrinter", (HttpContext c, Store s) => { c.Caller(); return s.Seed.Printer; });

        // A product by barcode or SKU; a scale barcode ('2' + five item characters + value) falls
        // back to the product whose barcode or SKU is characters 1-5. 204 when none.
        app.MapGet("api/PosProducts/{code}", (string code, HttpContext c, Store s) =>
        {
            c.Caller();
            var product = FindProduct(s, code);
            return product == null ? Results.NoContent() : Results.Json(product);
        });
    }

    /// <summary>The offline twin's look-up (PosProductService.FindProduct): barcode or SKU, then the scale code.</summary>
    public static ProductView FindProduct(Store s, string code)
    {
        if (string.IsNullOrWhiteSpace(code)) return null;
        code = code.Trim();
        ProductView Match(string c) => s.Seed.Products.FirstOrDefault(p => p.Barcode?.Trim() == c || p.Sku?.Trim() == c);
        var product = Match(code);
        if (product == null && code.Length >= 6 && code[0] == '2')
            product = Match(code.Substring(1, 5));
        return product;
    }
}
