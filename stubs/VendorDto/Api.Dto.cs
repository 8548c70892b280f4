// Stand-in for the vendor's DTO library: branches, services and e-ticket info.
using CDS.CommonClasses.Enums;

namespace CDSBooking.Api.Dto;

public class Branch
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Address { get; set; }
}

public class ETicketInfo
{
    public int Id { get; set; }
    public string ClientHashedId { get; set; }
    public DateTime CreatedTime { get; set; }
    public DateTime ValidUntil { get; set; }
    public string BranchName { get; set; }
    public string BranchAddress { get; set; }
    public string ServiceName { get; set; }
    public string EmailAddress { get; set; }
    public string TicketNumber { get; set; }
    public int Activated { get; set; }
    public int ClientArrived { get; set; }
}

public class ResultBase
{
}

public class Service
{
    public int Id { get; set; }
    public string Name { get; set; }
    public bool IsOnlineBookingEnabled { get; set; }
    public string OnlineBookingLink { get; set; }
    public bool ShowClerkSelectionOnBooking { get; set; }
}

public class TicketStatusResponse
{
    public TicketStatus Status { get; set; }
    public int QueuePosition { get; set; }
    public DateTime CurrentTime { get; set; }
}
