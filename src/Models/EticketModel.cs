/*
 * E-ticket form data: the chosen service plus the contact e-mail and phone, each carrying the
 * e-ticket validator attributes.
 */
using EasyQBlazor.Validators;

namespace EasyQBlazor.Models;

public class EticketModel
{
    public int ServiceId { get; set; }
    public string ServiceName { get; set; }
    [EticketRequired, EticketEmail] public string EmailAddress { get; set; }
    [EticketRequired, EticketPhoneNumber] public string PhoneNumber { get; set; }
}
