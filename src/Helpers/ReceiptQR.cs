using System.Text;

namespace PointOfSale.Client.Helpers;

/// <summary>
/// The receipt's QR payload: seller, tax registration number, time stamp, invoice total and tax
/// total, each as a tag-length-value record (tags 1 to 5), the whole in base64.
/// </summary>
public static class ReceiptQR
{
    public static string QrEncoding(string sellerName, string trn, DateTime? invoiceDate, string total, string tax)
    {
        var fields = new[] { sellerName, trn, (invoiceDate ?? DateTime.Now).ToString("yyyy-MM-ddTHH:mm:ss"), total, tax };
        using var payload = new MemoryStream();
        for (var tag = 1; tag <= fields.Length; tag++)
        {
            var value = Encoding.UTF8.GetBytes(fields[tag - 1] ?? string.Empty);
            payload.WriteByte((byte)tag);
            payload.WriteByte((byte)value.Length);
            payload.Write(value);
        }
        return Convert.ToBase64String(payload.ToArray());
    }
}
