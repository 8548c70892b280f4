// Stand-in for the vendor's DTO library: e-ticket requests and results.
namespace CDSBooking.Api.Dto.Eticket;

public class CreateTicket
{
    public int BranchId { get; set; }
    public int ServiceId { get; set; }
    public string LanguageId { get; set; }
    public string EmailAddress { get; set; }
    public string PhoneNumber { get; set; }
}

public class ETicketResult
{
    public ETicketInfo TicketInfo { get; set; }
}
