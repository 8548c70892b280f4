using CDS.CommonClasses.Data;
using CDS.CommonClasses.Enums;
using EasyQBlazor.Models;

namespace EasyQBlazor.ExtensionMethods;

public static class BookingExtensions
{
    /// <summary>
    /// Fills the booking form from a stored booking; BookingTime is split into Date and an "HH:mm"
    /// Time.
    /// </summary>
    public static BookingModel CastToBookingModel(this MainframeBooking booking)
    {
        return new BookingModel
        {
            Id = booking.Id,
            BranchId = booking.BranchId,
            LanguageId = booking.LanguageId,
            ServiceId = booking.ServiceId,
            ServiceName = booking.ServiceName,
            Date = booking.BookingTime?.Date ?? DateTime.MinValue,
            Time = booking.BookingTime?.ToString("HH:mm"),
            FirstName = booking.FirstName,
            LastName = booking.LastName,
            EmailAddress = booking.Email,
            PhoneNumber = booking.PhoneNumber,
            CustomerId = booking.CustomerId,
            Note = booking.Note,
            BookingCode = booking.BookingCode,
            SpecialDemands = booking.SpecialDemands,
            SpecialDemandIds = booking.SpecialDemandIds?.ToList() ?? new()
        };
    }

    /// <summary>
    /// The Value of the setting whose Id is the key, converted to T; default(T) when there is none.
    /// </summary>
    public static T GetSettingAsTValue<T>(this List<CDSMainframeSetting> settings, MainframeSettingKey key)
    {
        var setting = settings?.FirstOrDefault(x => x.Id == (int)key);
        if (setting?.Value == null)
            return default;
        return (T)Convert.ChangeType(setting.Value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
    }
}
