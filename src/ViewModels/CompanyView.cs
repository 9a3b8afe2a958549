using System;
using System.Collections.Generic;
using System.Linq;
namespace PointOfSale.Shared.ViewModels
{
    /// <summary>The company the terminal sells for: names, logo, currency and number format.</summary>
    public class CompanyView
    {
        public int Id { get; set; }
        public string? CompanyName { get; set; }
        public string? ForeignCompanyName { get; set; }
        public string? CompanyAddress { get; set; }
        public string? ForeignCompanyAddress { get; set; }
        public bool LogoExists { get; set; }
        public string? Base64Logo { get; set; }
        public byte? MainCurrencyId { get; set; }
        public string? CurrencyName { get; set; }
        public byte DecimalPlaces { get; set; }
        /// <summary>A numeric format string such as "N3".</summary>
        public string? CurrencyDecimalPlaces { get; set; }
        public decimal SalesTaxPercentage { get; set; }
        /// <summary>1 = English, 2 = Arabic.</summary>
        public byte LanguageId { get; set; }
    }
}
