/*
 * Maps byte invoice status codes 1 through 8 to display labels, one English and one Arabic. Both
 * lookups switch over the same constants, so a new status needs a case in each.
 */
namespace PointOfSale.Client.Enums;

public static class InvoiceStatuses
{
    public const byte Pending = 1;
    public const byte Paid = 2;
    public const byte Hold = 3;
    public const byte Cancelled = 4;
    public const byte Called = 5;
    public const byte Return = 6;
    public const byte PerformaPending = 7;
    public const byte PerformaIssued = 8;

    /// <summary>
    /// Returns the English label. Pending shows as "Unpaid", and any code outside 1–8, such as 0 or
    /// 9, yields "Unknown Status".
    /// </summary>
    public static string GetStatusName(byte statusNumber)
    {
        switch (statusNumber)
        {
            case Pending:
                return "Unpaid";
            case Paid:
                return "Paid";
            case Hold:
                return "Hold";
            case Cancelled:
                return "Cancelled";
            case Called:
                return "Called";
            case Return:
                return "Return";
            case PerformaPending:
                return "Proforma Pending";
            case PerformaIssued:
                return "Proforma Issued";
            default:
                return "Unknown Status";
        }
    }
    /// <summary>
    /// The Arabic counterpart of GetStatusName, with the same case order. An unmatched code falls
    /// back to the same English "Unknown Status" text rather than an Arabic one.
    /// </summary>
    public static string GetStatusNameAr(byte statusNumber)
    {
        switch (statusNumber)
        {
            case Pending:
                return "غير مدفوعة";
            case Paid:
                return "المدفوع";
            case Hold:
                return "معلق";
            case Cancelled:
                return "ألغيت";
            case Called:
                return "تم الاستدعاء";
            case Return:
                return "استرداد";
            case PerformaPending:
                return "الفاتورة الغير مدفوعة قيد الانتظار";
            case PerformaIssued:
                return "تم اصدار فاتورة غير مدفوعة";
            default:
                return "Unknown Status";
        }
    }
}
