// Stand-in for the vendor's DTO library: enums.
namespace CDS.CommonClasses.Enums;

public enum BookingFields
{
    FirstName,
    LastName,
    EmailAddress,
    PhoneNumber,
    Note,
    CustomerId
}

public enum ETicketFields
{
    PhoneNumber,
    EmailAddress
}

/// <summary>Values are the settings' Ids.</summary>
public enum MainframeSettingKey
{
    ServiceClerkSelectOrder = 90,
    EnabledBookingFields = 91,
    EnabledEticketFields = 92
}

public enum TicketStatus
{
    Waiting,
    Called
}
