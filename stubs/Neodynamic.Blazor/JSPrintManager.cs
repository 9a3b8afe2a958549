// Stand-in for the third-party package Neodynamic.Blazor (JSPrintManager), written for this project.
using System.Text;
using Microsoft.Extensions.Configuration;

namespace Neodynamic.Blazor
{
    /// <summary>
    /// The print manager as a device: the printers are named by the setting PrintManager:Printers
    /// (comma-separated or an array), and each job is written as files into the folder named by
    /// PrintManager:OutputFolder (default "print-jobs").
    /// </summary>
    public class JSPrintManager
    {
        private readonly IConfiguration _configuration;
        private int _jobCount;

        public JSPrintManager(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public JSPMWSStatus Status { get; private set; } = JSPMWSStatus.Closed;
        public string[] Printers { get; private set; } = Array.Empty<string>();

        public event Action? OnStatusChanged;
        public event Action? OnGetPrinters;

        public string OutputFolder
        {
            get
            {
                string? folder = _configuration["PrintManager:OutputFolder"];
                return string.IsNullOrWhiteSpace(folder) ? "print-jobs" : folder;
            }
        }

        /// <summary>
        /// Opens the connection (no licence is fetched and no socket is opened: the device is local).
        /// It stays Closed when the output folder cannot be made.
        /// </summary>
        public void Start(string licenseUrl, int port, string host)
        {
            try
            {
                Directory.CreateDirectory(OutputFolder);
                Status = JSPMWSStatus.Open;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
            {
                Status = JSPMWSStatus.Closed;
            }
            OnStatusChanged?.Invoke();
        }

        /// <summary>
        /// Reads the printer names and raises OnGetPrinters. Does nothing while not Open.
        /// </summary>
        public void TryGetPrinters()
        {
            if (Status != JSPMWSStatus.Open)
                return;
            Printers = ReadPrinters();
            OnGetPrinters?.Invoke();
        }

        /// <summary>
        /// Writes the job's raw commands as a .bin file and each of its files (once per copy) into
        /// the output folder, named by time, printer and job. Throws when not Open.
        /// </summary>
        public void SendClientPrintJob(ClientPrintJob job)
        {
            ArgumentNullException.ThrowIfNull(job);
            if (Status != JSPMWSStatus.Open)
                throw new InvalidOperationException("The print manager is not connected.");

            string printerName = (job.ClientPrinter as InstalledPrinter)?.PrinterName ?? "default";
            string jobId = string.IsNullOrEmpty(job.Id) ? Interlocked.Increment(ref _jobCount).ToString() : job.Id;
            string prefix = $"{DateTime.Now:yyyyMMdd-HHmmss-fff}_{SafeName(printerName)}_{jobId}";
            Directory.CreateDirectory(OutputFolder);

            if (!string.IsNullOrEmpty(job.PrinterCommands))
            {
                // Printer commands are single-byte characters, as sent to the device.
                File.WriteAllBytes(Path.Combine(OutputFolder, prefix + "_commands.bin"), Encoding.Latin1.GetBytes(job.PrinterCommands));
            }

            for (int i = 0; i < job.Files.Count; i++)
            {
                PrintFile file = job.Files[i];
                byte[] content = file.GetContentBytes();
                string name = string.IsNullOrEmpty(file.FileName) ? $"file{i + 1}" : file.FileName;
                string stem = SafeName(Path.GetFileNameWithoutExtension(name));
                string extension = Path.GetExtension(name);
                if (string.IsNullOrEmpty(extension))
                    extension = file is PrintFilePDF ? ".pdf" : ".txt";

                int copies = Math.Max(1, file.Copies);
                for (int copy = 1; copy <= copies; copy++)
                {
                    string suffix = copies > 1 ? $"_copy{copy}" : string.Empty;
                    File.WriteAllBytes(Path.Combine(OutputFolder, $"{prefix}_{i + 1}_{stem}{suffix}{extension}"), content);
                }
            }
        }

        private string[] ReadPrinters()
        {
            IConfigurationSection section = _configuration.GetSection("PrintManager:Printers");
            IEnumerable<string?> values = section.Value != null
                ? section.Value.Split(',')
                : section.GetChildren().Select(c => c.Value);
            return values.Select(v => v?.Trim())
                .Where(v => !string.IsNullOrEmpty(v))
                .Select(v => v!)
                .ToArray();
        }

        private static string SafeName(string name)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            string safe = new string(name.Select(c => invalid.Contains(c) || char.IsWhiteSpace(c) ? '-' : c).ToArray());
            return string.IsNullOrEmpty(safe) ? "printer" : safe;
        }
    }
}
