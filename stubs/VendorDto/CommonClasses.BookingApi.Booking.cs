// Stand-in for the vendor's DTO library: special-demand types of the booking API.
namespace CDS.CommonClasses.BookingApi.Booking;

public class SpecialDemand
{
    public int Id { get; set; }
    public string Name { get; set; }
    public bool Active { get; set; }
}

public class SpecialDemandsBooking
{
    public string BookingId { get; set; }
    public List<string> SpecialDemandIds { get; set; }
}
