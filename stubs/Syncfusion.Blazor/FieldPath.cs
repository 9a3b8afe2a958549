// Stand-in written for this project in place of the commercial Syncfusion.Blazor package:
// reads the value a field name ("Name" or "Customer.Name") points at, for the grid and drop-downs.
using System.Reflection;

namespace Syncfusion.Blazor;

internal static class FieldPath
{
    /// <summary>An empty field name reads the item itself.</summary>
    internal static object? Read(object? item, string? field)
    {
        if (item == null) return null;
        if (string.IsNullOrEmpty(field)) return item;
        object? current = item;
        foreach (var name in field.Split('.'))
        {
            if (current == null) return null;
            var type = current.GetType();
            var prop = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            current = prop != null ? prop.GetValue(current) : type.GetField(name)?.GetValue(current);
        }
        return current;
    }
}
