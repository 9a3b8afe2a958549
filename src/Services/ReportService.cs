using PointOfSale.Client.Helpers;
using ReportRenderer;

namespace PointOfSale.Client.Services;

/// <summary>
/// Renders a receipt template with its data sources. Templates (reports/{name}.{lang}.txt) and the
/// font are served from the program's own address and cached in SQLite on first use.
/// </summary>
public class ReportService(SQlitePopulatorHelper sqlitePopulatorHelper)
{
    /// <summary>The rendered PDF, base64 encoded.</summary>
    public async Task<string> GetReportData(Dictionary<string, dynamic?> data, string reportName, string lang)
    {
        var template = (await sqlitePopulatorHelper.StorePosInvoiceTemplates("reports/", new[] { $"{reportName}.{lang}.txt" }))[0];
        var font = await sqlitePopulatorHelper.StorePosInvoiceFonts("fonts/DejaVuSans.ttf", "DejaVuSans");
        var pdf = ReceiptRenderer.Render(System.Text.Encoding.UTF8.GetString(template ?? Array.Empty<byte>()), data.ToDictionary(d => d.Key, d => (object?)d.Value), font);
        return Convert.ToBase64String(pdf);
    }
}
