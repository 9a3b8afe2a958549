using System.Text.RegularExpressions;
using PointOfSale.Shared.ViewModels;
using ISO3166;
namespace PointOfSale.Client.Services
{
    public class CountryService
    {
        public List<Countries> CountriesList { get; set; }
        public string DefaultCountry { get; set; }
       
        public class PhoneNumberInfo
        {
            public string CountryName { get; set; } = string.Empty;
            public string CallingCode { get; set; } = string.Empty;
            public string CallingCodeWithZeros { get; set; } = string.Empty;
            public int PhoneNumberLength { get; set; }
        }
        public Dictionary<string, PhoneNumberInfo> PhoneNumbers { get; } 

        /// <summary>
        /// Countries come from the region data; calling codes and local number lengths are known
        /// for the countries the stores serve, keyed by two-letter code.
        /// </summary>
        public CountryService()
        {
            PhoneNumbers = new()
            {
                ["BH"] = new() { CountryName = "Bahrain", CallingCode = "+973", CallingCodeWithZeros = "00973", PhoneNumberLength = 8 },
                ["EG"] = new() { CountryName = "Egypt", CallingCode = "+20", CallingCodeWithZeros = "0020", PhoneNumberLength = 10 },
                ["AE"] = new() { CountryName = "United Arab Emirates", CallingCode = "+971", CallingCodeWithZeros = "00971", PhoneNumberLength = 9 },
                ["SA"] = new() { CountryName = "Saudi Arabia", CallingCode = "+966", CallingCodeWithZeros = "00966", PhoneNumberLength = 9 },
                ["KW"] = new() { CountryName = "Kuwait", CallingCode = "+965", CallingCodeWithZeros = "00965", PhoneNumberLength = 8 },
                ["JO"] = new() { CountryName = "Jordan", CallingCode = "+962", CallingCodeWithZeros = "00962", PhoneNumberLength = 9 },
            };
            CountriesList = Country.List.Where(c => PhoneNumbers.ContainsKey(c.TwoLetterCode))
                .Select(c => new Countries { TwoLetterCode = c.TwoLetterCode, Name = c.Name }).ToList();
            DefaultCountry = "BH";
        }

        /// <summary>
        /// Returns false for an unknown country code, for input with no digits or '+', and when the
        /// digits left after stripping the calling code are not exactly PhoneNumberLength long.
        /// Example: with CallingCode "+20" and length 10, "+20 100-123-4567" becomes
        /// "+201001234567", then "1001234567", which passes.
        /// </summary>
        public bool IsValidPhoneNumber(string phoneNumber, string countryCode)
        {
            if (!PhoneNumbers.ContainsKey(countryCode))
                return false;

            // Extract numeric values and plus sign
            phoneNumber = ExtractNumericValuesAndPlus(phoneNumber);
            if (string.IsNullOrEmpty(phoneNumber))
                return false;

            var phoneNumberInfo = PhoneNumbers[countryCode];

            // Remove the calling code and check the phone number length
            string numberWithoutCallingCode = phoneNumber;
            // CallingCode is tried before CallingCodeWithZeros. If neither prefix matches, the
            // whole string is measured as the local number.
            if (numberWithoutCallingCode.StartsWith(phoneNumberInfo.CallingCode))
            {
                numberWithoutCallingCode = numberWithoutCallingCode.Remove(0, phoneNumberInfo.CallingCode.Length);
            }
            else if (numberWithoutCallingCode.StartsWith(phoneNumberInfo.CallingCodeWithZeros))
            {
                numberWithoutCallingCode = numberWithoutCallingCode.Remove(0, phoneNumberInfo.CallingCodeWithZeros.Length);
            }

            if (string.IsNullOrEmpty(numberWithoutCallingCode) || numberWithoutCallingCode.Length != phoneNumberInfo.PhoneNumberLength)
                return false;

            return true;
        }


        public string FormatPhoneNumber(string phoneNumber, string countryCode)
        {
            // Unlike IsValidPhoneNumber, an unknown country code throws KeyNotFoundException here,
            // and the length is never checked.
            var phoneNumberInfo = PhoneNumbers[countryCode];

            // Extract numeric values and plus sign
            phoneNumber = ExtractNumericValuesAndPlus(phoneNumber);

            // Remove the calling code (if exists)
            if (phoneNumber.StartsWith(phoneNumberInfo.CallingCode))
            {
                phoneNumber = phoneNumber.Remove(0, phoneNumberInfo.CallingCode.Length);
            }
            else if (phoneNumber.StartsWith(phoneNumberInfo.CallingCodeWithZeros))
            {
                phoneNumber = phoneNumber.Remove(0, phoneNumberInfo.CallingCodeWithZeros.Length);
            }

            // Add the calling code at the beginning of the number
            return phoneNumberInfo.CallingCode + phoneNumber;
        }


        /// <summary>
        /// Keeps every run of digits and '+' wherever it appears, so "a1+2" yields "1+2". A null
        /// input throws from Regex.Matches.
        /// </summary>
        private string ExtractNumericValuesAndPlus(string input)
        {
            // Use a regular expression to match numeric values and plus sign, including plus sign as first character
            var pattern = new Regex("[0-9+]+");
            var matches = pattern.Matches(input);

            // Concatenate the matching values into a single string
            string numericValues = string.Join("", matches);

            // Remove spaces and return the result
            return Regex.Replace(numericValues, @"\s+", "");
        }
    }
}
