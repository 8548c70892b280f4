/*
 * Carries one booking between the booking page and the API. BookingExtensions.CastToBookingModel
 * fills it from a stored MainframeBooking, splitting the stored time into Date and Time. The list
 * and Service members start as new empty objects, so they are not null unless a caller sets them
 * so.
 */
using CDSBooking.Api.Dto;
using CDSBooking.Api.Dto.Booking;
using EasyQBlazor.Validators;

namespace EasyQBlazor.Models;

/// <summary>
/// Form model of the booking page; the validators check a field only while the enabled booking
/// fields setting lists it.
/// </summary>
public class BookingModel
{
    public int Id { get; set; }
    public int BranchId { get; set; }
    public int LanguageId { get; set; }
    public int ServiceId { get; set; }
    public string ServiceName { get; set; }
    public Service SelectedService { get; set; } = new();
    /// <summary>
    /// CastToBookingModel does not set the clerk, so a model built from a stored booking has
    /// ClerkId 0 and ClerkName null.
    /// </summary>
    public int ClerkId { get; set; }
    public string ClerkName { get; set; }
    /// <summary>
    /// DateTime.MinValue when CastToBookingModel finds no BookingTime on the stored booking.
    /// </summary>
    public DateTime Date { get; set; }
    /// <summary>
    /// Time of day as "HH:mm" text, for example "14:30". It is null when the stored booking has no
    /// BookingTime.
    /// </summary>
    public string Time { get; set; }
    public List<FreeDay> FreeDays { get; set; } = new();
    public List<FreeTime> FreeTimes { get; set; } = new();
    [BookingRequired] public string FirstName { get; set; }
    [BookingRequired] public string LastName { get; set; }
    [BookingRequired] public string EmailAddress { get; set; }
    [BookingRequired, BookingPhoneNumber] public string PhoneNumber { get; set; }
    public string CustomerId { get; set; }
    [NoteValidator] public string Note { get; set; }
    public string ClientName { get; set; }
    public int RepresentativeId { get; set; }
    public string BookingCode { get; set; }
    public string SpecialDemands { get; set; }
    /// <summary>
    /// CastToBookingModel copies the stored ids into a new list, or gives an empty one when there
    /// are none.
    /// </summary>
    public List<int> SpecialDemandIds { get; set; } = new();
}
