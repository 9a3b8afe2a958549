/*
 * Names product types by byte code, and gives three of the codes settable static properties.
 */
namespace PointOfSale.Client.Enums;

public static class ProductTypes
{
    public static byte Stock { get; set; } = 1;
    public static byte Service { get; set; } = 2;
    public static byte CustomService { get; set; } = 5;
    /// <summary>
    /// Matches on literals, not the properties, so reassigning them changes nothing here. Codes 2
    /// and 5 both give "Service", and unknown codes such as 9 give "Retail Product".
    /// </summary>
    public static string GetProductTypeName(byte Type)
    {
        switch (Type)
        {
            case 1:
                return "Retail Product";
            case 2:
            case 5:
                return "Service";
            case 3:
                return "Consigment Product";
            case 4:
                return "Separable Product";
            default:
                return "Retail Product";
        }
    }
}
