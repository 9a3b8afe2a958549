using PointOfSale.Client.Helpers;
using PointOfSale.Shared.ViewModels;

namespace PointOfSale.Client.Services;

/// <summary>
/// Queries past delivery reservations from the server. Dates use the format yyyy-MM-dd
/// HH:mm:ss.fff, which gives 24-hour time with three fraction digits and no offset. The DateTime
/// Kind is not sent, so both ends are taken as written.
/// </summary>
public class TimeSlotService
{
    private readonly HttpClientHelper httpClientHelper;

    public TimeSlotService(HttpClientHelper httpClientHelper)
    {
        this.httpClientHelper = httpClientHelper;
    }

    /// <summary>
    /// Retrieves a list of old reservations within the specified time range.
    /// </summary>
    /// <param name="start">The start datetime of the time range.</param>
    /// <param name="end">The end datetime of the time range.</param>
    /// <returns>A list of old reservations within the specified time range.</returns>
    public async Task<List<InvoiceDeliveryDetailView>> GetReservations(DateTime start, DateTime end)
    {
        // Define the desired datetime format
        string format = "yyyy-MM-dd HH:mm:ss.fff";

        // Format the start datetime using the desired format
        string formattedStart = start.ToString(format, System.Globalization.CultureInfo.InvariantCulture);

        // Format the end datetime using the desired format
        string formattedEnd = end.ToString(format, System.Globalization.CultureInfo.InvariantCulture);

        // Send a GET request to the API endpoint that returns old reservations within the specified time range
        return await httpClientHelper.Get<List<InvoiceDeliveryDetailView>>($"api/PosInvoices/OldReservations?start={formattedStart}&end={formattedEnd}");
    }

}

/// <summary>
/// Represents a time slot for reservations.
/// </summary>
public class ReservationSlot
{
    /// <summary>
    /// Gets or sets the start time of the reservation slot.
    /// </summary>
    public DateTime Start { get; set; }

    /// <summary>
    /// Gets or sets the end time of the reservation slot.
    /// </summary>
    public DateTime End { get; set; }

    /// <summary>
    /// Gets or sets the number of available reservations in the time slot.
    /// </summary>
    public int AvailableReservations { get; set; }
}
