using System;
using System.Collections.Generic;
using System.Linq;
namespace PointOfSale.Shared.ViewModels
{
    /// <summary>The receipt printer and the lines printed on each receipt.</summary>
    public class PrinterView
    {
        public int Id { get; set; }
        public string? PrinterName { get; set; }
        public List<LineView> Lines { get; set; } = new();
    }

    /// <summary>A fixed receipt line. LineTypeId: 1 header, 2 summary, 3 body, 4 footer.</summary>
    public class LineView
    {
        public int Id { get; set; }
        public int PrinterId { get; set; }
        public string? LineText { get; set; }
        public int FontSize { get; set; }
        public string? Font { get; set; }
        public bool IsBold { get; set; }
        public int LineTypeId { get; set; }
        public string? LineTypeName { get; set; }
    }
}
