/*
 * Translates text through string dictionaries while keeping the values inside brackets out of the
 * lookup key. The translate methods first rewrite each {…} or […] span as a numbered token, look
 * up that tokenized text, then put the saved values back into the translated text's bracketed
 * spans. For example, "Pay {5} now" is looked up as "Pay {s1} now"; if that yields "Now pay {s1}",
 * the result is "Now pay 5". String lookups fall back to the key itself, and byte lookups fall
 * back to an empty string.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PointOfSale.Client.Helpers
{
    public static class DictionaryExtension
    {
        public static string GetValueOrDefault(this Dictionary<string, string> dictionary, string key)
        {
            if (dictionary != null && dictionary.ContainsKey(key))
            {
                return dictionary[key];
            }

            // Returning the key means untranslated text still shows in its source wording, and the
            // same happens when the dictionary is null.
            return key;
        }
        public static string GetValueOrDefault(this Dictionary<byte, string> dictionary, byte key)
        {
            if (dictionary != null && dictionary.ContainsKey(key))
            {
                return dictionary[key];
            }

            return string.Empty;
        }
        public static string ReplaceAndTranslateTxt(this Dictionary<string, string> dictionary, string message)
        {

            var replacedString = ReplacePlaceholderStrings(message, '{', '}');

            // The saved placeholder list is null when the message has no spans, so an empty list
            // is passed instead.
            return ReplacePlaceholders(dictionary.GetValueOrDefault(replacedString.Value), replacedString.PlaceHolders ?? new List<string>(),'{','}');

        }
        public static string ReplaceAndTranslateSquareBracketTxt(this Dictionary<string, string> dictionary, string message)
        {
            var replacedString = ReplacePlaceholderStrings(message, '[', ']');

            return ReplacePlaceholders(dictionary.GetValueOrDefault(replacedString.Value), replacedString.PlaceHolders ?? new List<string>(), '[', ']');

        }
        private static StringToReplace ReplacePlaceholderStrings(string inputString, char startChar, char endChar)
        {
            int placeholderCounter = 1;

            // The bracket characters are escaped and the match is lazy, so "{a}{b}" yields two
            // spans rather than one.
            string pattern = @$"\{startChar}(.*?)\{endChar}";

            StringToReplace replacedString = new StringToReplace();
            replacedString.Value = System.Text.RegularExpressions.Regex.Replace(inputString, pattern, m =>
            {
                string replacement = $"{startChar}" + "s" + placeholderCounter + $"{endChar}";
                (replacedString.PlaceHolders ??= new()).Add(m.Groups[1].Value);
                placeholderCounter++;
                return replacement;

            });
            return replacedString;
        }

        private static string ReplacePlaceholders(string replacedTxt, List<string> placeholders, char startChar, char endChar)
        {

            string pattern = @$"\{startChar}(.*?)\{endChar}";
            replacedTxt = Regex.Replace(replacedTxt, pattern, m =>
            {
                // Values are consumed in order, so each span in the translation gets the next
                // saved value by position, whatever number its token carries.
                string replacement = placeholders[0];
                placeholders.RemoveAt(0);
                return replacement;
            });

            return replacedTxt;
        }

        private class StringToReplace
        {
            public List<string>? PlaceHolders { get; set; }
            public string Value { get; set; } = string.Empty;
        }
    }
}
