/*
 * Wraps the warehouse HTTP calls for a booking. Each method builds a path under the "warehouse"
 * prefix, with clientId and bookingId in the query string where needed, and hands it to the
 * injected IHttpService to send. The two Post calls ignore their bool result.
 */
using CDSBooking.Api.Dto.Warehouse;
using EasyQBlazor.Interfaces;
using EasyQBlazor.Models;

namespace EasyQBlazor.Services;

/// <summary>
/// Thin client over the warehouse endpoints of the Pridatro look: booking data and delivery notes
/// kept per booking.
/// </summary>
public class WareHouseApi : IWareHouseApi
{
    private readonly IHttpService _httpService;
    private const string BaseUrl = "warehouse";

    public WareHouseApi(IHttpService httpService)
    {
        _httpService = httpService;
    }

    public async Task<BookingData> GetBookingData(string clientId, int bookingId)
    {
        return await _httpService.Get<BookingData>($"{BaseUrl}/bookingdata?clientId={clientId}&bookingId={bookingId}");
    }

    public async Task AddBookingData(BookingData bookingData)
    {
        await _httpService.Post<bool>($"{BaseUrl}/bookingdata", bookingData);
    }

    public async Task AddFiles(string clientId, int bookingId, List<PridatroBookingDeliveryNote> deliveryNotes)
    {
        // The delivery notes go in the request body, while the booking they belong to is named
        // only in the query string.
        await _httpService.Post<bool>($"{BaseUrl}/files?clientId={clientId}&bookingId={bookingId}", deliveryNotes);
    }
}
