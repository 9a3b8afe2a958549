namespace PointOfSale.Client.Enums;

/// <summary>Barcode types of a product; a scale barcode carries the weight or the price.</summary>
public enum BarcodeTypesEnum : byte
{
    Scale = 2,
}
