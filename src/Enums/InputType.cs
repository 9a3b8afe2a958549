namespace PointOfSale.Client.Enums;

/// <summary>
/// Which field of the replacement page the numeric pad and keyboard are feeding.
/// </summary>
public enum InputType : byte
{
    Barcode,
    Find,
    CustomerMessage,
    Reason,
    Quantity,
    SelectedLineQty
}
