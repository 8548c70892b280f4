// Stand-in for the vendor's DTO library: settings, languages and stored bookings.
namespace CDS.CommonClasses.Data;

public class CDSMainframeSetting
{
    public int Id { get; set; }
    public string Value { get; set; }
}

public class Language
{
    public int Id { get; set; }
    public string ShortId { get; set; }
    public bool IsDefault { get; set; }
}

public class MainframeBooking
{
    public int Id { get; set; }
    public int BranchId { get; set; }
    public string BranchName { get; set; }
    public int ServiceId { get; set; }
    public string ServiceName { get; set; }
    public int LanguageId { get; set; }
    public DateTime? BookingTime { get; set; }
    public string BookingCode { get; set; }
    public string ClientId { get; set; }
    public int Activated { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public string PhoneNumber { get; set; }
    public string CustomerId { get; set; }
    public string Note { get; set; }
    public string SpecialDemands { get; set; }
    public List<int> SpecialDemandIds { get; set; } = new();
}
