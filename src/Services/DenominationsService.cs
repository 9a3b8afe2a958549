/*
 * Holds a fixed table of banknote and coin values per ISO currency code and hands out the list for
 * one currency, falling back to an empty list for unknown codes. The table is built once in the
 * constructor and afterwards only read through GetDenominations, so every caller sees the same
 * data.
 */
namespace PointOfSale.Client.Services
{
    public class DenominationsService
    {
       

        /// <summary>
        /// Maps a currency code to its face values, each list in ascending order as written in the
        /// constructor; decimal keeps fractional values such as 0.25 and 0.5 exact.
        /// </summary>
        private readonly Dictionary<string, List<decimal>> denominationsByCurrency;
        public DenominationsService()
        {
            // Keys use the default ordinal comparer, so lookups are case-sensitive: "usd" finds
            // nothing. Some currencies, such as BHD and KWD, include values below one unit.
            denominationsByCurrency = new Dictionary<string, List<decimal>>
            {

                { "USD", new List<decimal> { 1, 5, 10, 20, 50, 100 } },
                { "EUR", new List<decimal> { 5, 10, 20, 50, 100, 200 } },
                { "GBP", new List<decimal> { 5, 10, 20, 50 } },
                { "JPY", new List<decimal> { 1000, 5000, 10000 } },
                { "AUD", new List<decimal> { 5, 10, 20, 50, 100 } },
                { "CAD", new List<decimal> { 5, 10, 20, 50, 100, 1000 } },
                { "NZD", new List<decimal> { 5, 10, 20, 50, 100 } },
                { "SGD", new List<decimal> { 2, 5, 10, 50, 100, 1000 } },
                { "HKD", new List<decimal> { 10, 20, 50, 100, 500, 1000 } },

                // Chinese Yuan (Renminbi)
                { "CNY", new List<decimal> { 1, 5, 10, 20, 50, 100 } },
                // South Korean Won
                { "KRW", new List<decimal> { 1000, 5000, 10000, 50000 } },
                // Thai Baht
                { "THB", new List<decimal> { 20, 50, 100, 500, 1000 } },
                // Algerian Dinar
                { "DZD", new List<decimal> { 100, 200, 500, 1000, 2000 } },
                // Egyptian Pound
                { "EGP", new List<decimal> { 5, 10, 20, 50, 100, 200 } },
                // South African Rand
                { "ZAR", new List<decimal> { 10, 20, 50, 100, 200, 500 } },
                // Indian Rupee
                { "INR", new List<decimal> { 10, 20, 50, 100, 200, 500, 2000 } },
                // Indonesian Rupiah
                { "IDR", new List<decimal> { 1000, 2000 , 5000, 10000, 20000, 50000, 100000 } },
                // Pakistani Rupee
                { "PKR", new List<decimal> { 10, 20, 50, 100, 500, 1000 } },
                 // Swedish Krona
                { "SEK", new List<decimal> { 20, 50, 100, 200, 500, 1000 } },
                // Swiss Franc
                { "CHF", new List<decimal> { 10, 20, 50, 100, 200, 1000 } },
                // Norwegian Krone
                { "NOK", new List<decimal> { 50, 100, 200, 500, 1000, 5000 } },
                 // Mexican Peso
                { "MXN", new List<decimal> { 20, 50, 100, 200, 500, 1000 } },
                 // Brazilian Real
                { "BRL", new List<decimal> { 2, 5, 10, 20, 50, 100 } },
                // Argentine Peso
                { "ARS", new List<decimal> { 2, 5, 10, 20, 50, 100 ,200, 500, 1000} },
                   // Bahraini Dinar
                { "BHD", new List<decimal> {   0.5m , 1m , 5m, 10m, 20m }  },
                   // Omani Riyal
                { "OMR", new List<decimal> {   0.5m , 1m , 5m, 10m, 20m, 50m }  },
                 // Qatari Riyal
                { "QAR", new List<decimal> {   1m , 5m, 10m, 50m, 100m, 500m }  },
                // Kuwaiti Dinar  Fils
                { "KWD", new List<decimal> {   0.25m, 0.5m, 1m , 5m, 10m, 20m } },
                  // Saudi Arabian Riyal  Halalah 
                { "SAR", new List<decimal> {    1m , 5m, 10m, 50m, 100m , 500m } },
                  // UAE Dirham Fils
                { "AED", new List<decimal> {   5m, 10m, 20m, 50m, 100m, 200m, 500m , 1000m } }
            };
        }

        /// <summary>
        /// For example, GetDenominations("BHD") returns 0.5, 1, 5, 10, 20, while
        /// GetDenominations("XYZ") returns a new empty list on each call.
        /// </summary>
        public List<decimal> GetDenominations(string currencyCode)
        {
            // A null currencyCode makes TryGetValue throw ArgumentNullException instead of
            // reaching the empty-list branch.
            if (denominationsByCurrency.TryGetValue(currencyCode, out var denominations))
            {
                // The stored list itself is returned, not a copy, so a caller that adds or removes
                // values changes what later callers receive for that currency.
                return denominations;
            }
            else
            {
                // Currency code not found in the dictionary
                return new List<decimal>();
            }
        }
    }
}
