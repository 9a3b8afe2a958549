// Stand-in for the third-party package ISO3166, written for this project.
using System.Globalization;

namespace ISO3166
{
    /// <summary>
    /// A country, with its ISO 3166 two-letter code, built from .NET's own region data.
    /// </summary>
    public class Country
    {
        public Country(string name, string twoLetterCode)
        {
            Name = name;
            TwoLetterCode = twoLetterCode;
        }

        public string Name { get; }
        public string TwoLetterCode { get; }

        /// <summary>
        /// The countries of the specific cultures known to .NET, one per two-letter code, by name.
        /// </summary>
        public static Country[] List { get; } = BuildList();

        private static Country[] BuildList()
        {
            var countries = new Dictionary<string, Country>(StringComparer.OrdinalIgnoreCase);
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                RegionInfo region;
                try
                {
                    region = new RegionInfo(culture.Name);
                }
                catch (ArgumentException)
                {
                    continue;
                }
                // Regions such as "001" (World) or "419" (Latin America) are not countries.
                if (region.TwoLetterISORegionName.Length != 2 || !char.IsLetter(region.TwoLetterISORegionName[0]))
                    continue;
                countries.TryAdd(region.TwoLetterISORegionName, new Country(region.EnglishName, region.TwoLetterISORegionName));
            }
            return countries.Values.OrderBy(c => c.Name, StringComparer.Ordinal).ToArray();
        }
    }
}
