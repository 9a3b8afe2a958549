namespace PointOfSale.Client.Enums;

/// <summary>The company's own language (CompanyView.LanguageId); 2 is Arabic.</summary>
public enum LanguagesEnum : byte
{
    English = 1,
}
