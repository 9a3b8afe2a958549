namespace PointOfSale.Client.Enums;

/// <summary>
/// Payment type codes the selling pages treat specially; the profile's other types (cash, card)
/// are taken as they come.
/// </summary>
public static class PaymentTypes
{
    public const byte ForeignCurrency = 20;
    public const byte CreditNote = 21;
    public const byte Loyalty = 22;
}
