// Stand-in for the third-party package Neodynamic.Blazor (JSPrintManager), written for this project.
namespace Neodynamic.Blazor
{
    /// <summary>
    /// A printer the job is sent to.
    /// </summary>
    public abstract class ClientPrinter
    {
    }

    /// <summary>
    /// A printer installed on the client machine, chosen by name.
    /// </summary>
    public class InstalledPrinter : ClientPrinter
    {
        public string PrinterName { get; set; } = string.Empty;
    }

    public enum FileSourceType
    {
        Base64
    }

    /// <summary>
    /// A file to print; FileContent is base64.
    /// </summary>
    public class PrintFile
    {
        public string FileName { get; set; } = string.Empty;
        public FileSourceType FileContentType { get; set; } = FileSourceType.Base64;
        public string FileContent { get; set; } = string.Empty;
        public int Copies { get; set; } = 1;

        internal byte[] GetContentBytes() => Convert.FromBase64String(FileContent ?? string.Empty);
    }

    public class PrintFilePDF : PrintFile
    {
    }

    /// <summary>
    /// A job for one printer: raw printer commands and/or files.
    /// </summary>
    public class ClientPrintJob
    {
        public string Id { get; private set; } = string.Empty;
        public ClientPrinter? ClientPrinter { get; set; }
        public string PrinterCommands { get; set; } = string.Empty;
        public List<PrintFile> Files { get; } = new();

        public void GenerateUniqueId()
        {
            Id = Guid.NewGuid().ToString("N");
        }
    }
}
