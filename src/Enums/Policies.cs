/*
 * Holds numeric identifiers for configurable policies as short values in one static class, so
 * callers compare against named codes instead of bare literals.
 */
namespace PointOfSale.Client.Enums;

public static class Policies
{
    /// <summary>
    /// Each const is a compile-time value, so it is copied into calling assemblies and can appear
    /// in switch case labels. Changing a number means recompiling those callers.
    /// </summary>
    public const short UpdateInventoryStock = 1;
    public const short AllowItemVoid = 2;
    public const short AllowInvoiceCancelation = 3;
    public const short AllowPrintingOfInvoicesBeforePayment = 4;
    public const short AllowDuplicateBarcodes = 5;
    public const short DisplayItemStocksDuringPriceCheck = 6;
    public const short AllowInvoiceHold = 7;
    public const short AllowReplacements = 8;
    public const short EnableOfflineMode = 9;
    public const short AllowCashbackRefunding = 10;
    public const short PrintQRCodeOnInvoice = 11;
    public const short AllowDifferentMachineLogin = 12;
    public const short PrintVoidedLinesOnInvoice = 13;
    public const short PrintNativeandForeignDescriptiononInvoice = 14;
    public const short AllowDiscounts = 15;
    public const short AllowAccesstoReturnsForUnlistedDevices = 16;
    public const short ShowProductsInfoInBillingPage = 17;
    public const short ShowcaseAdvancedPaymentDialogue = 19;
    public const short DisplayNativeCurrencyDenominations = 20;
    public const short UserCashHandoverBeforeClosingUserShift = 22;
    public const short CashHandoverBasedOnCurrencyDenominations = 30;
    public const short EnableLoyaltyProgram = 31;
    public const short CloseUserShiftFromThePointOfSale = 33;
    public const short PosCashHandoverIsOptional = 35;
    public const short AllowingOpeningShiftFromThePOS = 36;
    public const short AllowChangingPriceofService = 37;
    public const short AllowNavToReplacementFromBillPage = 38;
    public const short PrintCompanyLogoonInvoice = 39;
    public const short PrintBarcodeonInvoice = 40;
    public const short PrintCustomerSignatureFieldonInvoice = 41;
    public const short AllowReplacementbyProduct = 42;
    /// <summary>
    /// Unlike the constants above, this is a mutable static property. It is read at run time, any
    /// code can reassign it, and it cannot serve as a case label.
    /// </summary>
    public static short CustomServicesPricingMayExcludeTaxes { get; set; } = 143;
}
