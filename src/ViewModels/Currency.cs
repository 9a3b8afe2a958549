using System;
using System.Collections.Generic;
using System.Linq;
namespace PointOfSale.Shared.ViewModels
{
    /// <summary>A currency the terminal accepts, with its exchange rate and denominations.</summary>
    public class Currency
    {
        public byte Id { get; set; }
        public string? CurrencyName { get; set; }
        public decimal? Rate { get; set; }
        public byte DecimalPlaces { get; set; }
        public List<PosCurrencyDenomination> PosCurrencyDenominations { get; set; } = new();
    }

    /// <summary>A note or coin of a currency.</summary>
    public class PosCurrencyDenomination
    {
        public int Id { get; set; }
        public byte PosCurrenciesId { get; set; }
        public decimal DenominationValue { get; set; }
        public string? DenominationUnit { get; set; }
    }
}
