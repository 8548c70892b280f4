// Stand-in for the vendor's DTO library: booking requests and free days/times.
namespace CDSBooking.Api.Dto.Booking;

public class Clerk
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class CreateBooking
{
    public int Id { get; set; }
    public int BranchId { get; set; }
    public int ServiceId { get; set; }
    public int ClerkId { get; set; }
    public int LanguageId { get; set; }
    public string BookingTime { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string EmailAddress { get; set; }
    public string PhoneNumber { get; set; }
    public string CustomerId { get; set; }
    public string ClientName { get; set; }
    public int RepresentativeId { get; set; }
    public string BookingCode { get; set; }
    public string Note { get; set; }
    public int Source { get; set; }
    public string SpecialDemands { get; set; }
}

public class DeleteResult
{
}

public class FreeDay
{
    public DateTime DateTime { get; set; }
    public int FreePlacesCount { get; set; }
    public List<FreeTime> FreeTimes { get; set; } = new();
}

public class FreeTime
{
    public DateTime Time { get; set; }
    public int FreePlacesCount { get; set; }
}
