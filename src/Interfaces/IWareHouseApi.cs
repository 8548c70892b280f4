/*
 * Gets and sends a booking's BookingData by client and booking id, and uploads its delivery-note
 * files.
 */
using CDSBooking.Api.Dto.Warehouse;
using EasyQBlazor.Models;

namespace EasyQBlazor.Interfaces;

public interface IWareHouseApi
{
    Task<BookingData> GetBookingData(string clientId, int bookingId);
    Task AddBookingData(BookingData bookingData);
    Task AddFiles(string clientId, int bookingId, List<PridatroBookingDeliveryNote> deliveryNotes);
}
