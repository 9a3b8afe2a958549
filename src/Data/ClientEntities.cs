namespace PointOfSale.Client.Data
{
    /// <summary>A moment the terminal lost the server, and whether the offline work since then is synced.</summary>
    public class SyncLog
    {
        public int Id { get; set; }
        public DateTime DisconnectionTime { get; set; }
        public bool IsSynced { get; set; }
    }

    /// <summary>The password a user last logged in with online, kept for offline login.</summary>
    public class OfflinePassword
    {
        public string PosUserId { get; set; } = string.Empty;
        public string? PasswordHash { get; set; }
    }

    /// <summary>A receipt template file cached locally.</summary>
    public class PosInvoiceTemplate
    {
        public int ReportId { get; set; }
        public string ReportName { get; set; } = string.Empty;
        public byte[] PdfData { get; set; } = Array.Empty<byte>();
    }

    /// <summary>A receipt font file cached locally.</summary>
    public class PosInvoiceFont
    {
        public int FontId { get; set; }
        public string FontName { get; set; } = string.Empty;
        public byte[] FontData { get; set; } = Array.Empty<byte>();
    }

    /// <summary>A permission (claim name) a user holds on this terminal.</summary>
    public class UserPermissions
    {
        public int UserId { get; set; }
        public string PermName { get; set; } = string.Empty;
    }
}
