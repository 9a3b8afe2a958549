// Stand-in for the report designer's renderer behind ReportService.GetReportData, written for this
// project: it writes the data sources a template names, as plain text lines, into a PDF (PdfPig).
// The server stand-in writes its reports with the same Pdf(lines).
using System.Collections;
using System.Globalization;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace ReportRenderer;

public static class ReceiptRenderer
{
    private const double Width = 226, Margin = 8, LineHeight = 11, FontSize = 8;

    /// <summary>
    /// A template is plain text: its first line is the title, each further line
    /// "source|heading|Field,Field" prints that data source under the heading, with the fields
    /// named (every simple property when none is named; a name that is no property, such as "-",
    /// prints nothing, so the heading stands alone). A list prints a line per item, and nothing,
    /// heading included, when it is empty. An optional
    /// fourth part "|Flag" names a boolean of data source root2, the receipt's print settings: the
    /// line prints only when it is true.
    /// </summary>
    public static byte[] Render(string template, IDictionary<string, object?> data, byte[]? trueTypeFont)
    {
        var templateLines = template.Replace("\r", "").Split('\n', StringSplitOptions.RemoveEmptyEntries);
        var lines = new List<string> { templateLines[0], "" };
        foreach (var section in templateLines.Skip(1).Select(l => l.Split('|')))
        {
            if (!data.TryGetValue(section[0], out var source) || source == null) continue;
            if (section.Length > 3 && !(data.TryGetValue("root2", out var settings)
                && settings?.GetType().GetProperty(section[3])?.GetValue(settings) is true)) continue;
            var items = (source is IEnumerable list and not string ? list.Cast<object?>() : new[] { source }).OfType<object>().ToList();
            if (items.Count == 0) continue;
            var fields = section.Length > 2 && section[2].Length > 0 ? section[2].Split(',') : null;
            if (section.Length > 1 && section[1].Length > 0) lines.Add("-- " + section[1] + " --");
            lines.AddRange(items.Select(i => Describe(i, fields)).Where(l => l.Length > 0));
        }
        return Pdf(lines, trueTypeFont);
    }

    /// <summary>
    /// The lines as text on a receipt-wide page, wrapped at spaces; without a TrueType font,
    /// Helvetica, and characters beyond ASCII become '?'.
    /// </summary>
    public static byte[] Pdf(IEnumerable<string> lines, byte[]? trueTypeFont = null)
    {
        var builder = new PdfDocumentBuilder();
        var font = trueTypeFont is { Length: > 0 } ? builder.AddTrueTypeFont(trueTypeFont) : builder.AddStandard14Font(Standard14Font.Helvetica);
        var wrapped = lines.SelectMany(Wrap).ToList();
        var page = builder.AddPage(Width, Margin * 2 + LineHeight * (wrapped.Count + 1));
        var y = page.PageSize.Height - Margin - LineHeight;
        foreach (var line in wrapped)
        {
            page.AddText(trueTypeFont is { Length: > 0 } ? line : Ascii(line), FontSize, new PdfPoint(Margin, y), font);
            y -= LineHeight;
        }
        return builder.Build();
    }

    private static string Describe(object item, string[]? fields)
    {
        var type = item.GetType();
        if (type.IsPrimitive || item is string or decimal or DateTime) return Format(item);
        var properties = fields == null
            ? type.GetProperties().Where(p => IsSimple(p.PropertyType))
            : fields.Select(f => type.GetProperty(f)).OfType<System.Reflection.PropertyInfo>();
        var values = properties.Select(p => (p.Name, Value: p.GetValue(item)))
            .Where(v => v.Value != null && Format(v.Value!).Length > 0)
            .Select(v => fields is { Length: 1 } ? Format(v.Value!) : $"{v.Name}: {Format(v.Value!)}");
        return string.Join("  ", values);
    }

    private static bool IsSimple(Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);
    }

    private static string Format(object value) => value switch
    {
        DateTime date => date.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
        double or decimal or float => ((IFormattable)value).ToString("0.######", CultureInfo.InvariantCulture),
        IFormattable number => number.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? string.Empty,
    };

    // Lines break at the last space that fits the page width, else at the width.
    private static IEnumerable<string> Wrap(string line)
    {
        const int columns = 40;
        while (line.Length > columns)
        {
            var cut = line.LastIndexOf(' ', columns);
            if (cut <= 0) cut = columns;
            yield return line[..cut];
            line = line[cut..].TrimStart();
        }
        yield return line;
    }

    private static string Ascii(string text) => new(text.Select(c => c < 127 ? c : '?').ToArray());
}
