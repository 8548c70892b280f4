using System.ComponentModel.DataAnnotations;
using CDS.CommonClasses.Enums;
using EasyQBlazor.Interfaces;

namespace EasyQBlazor.Validators;

/// <summary>
/// Data-annotation check for the booking phone number; it only applies when PhoneNumber is listed
/// in the enabled booking fields setting.
/// </summary>
public class BookingPhoneNumber : ValidationAttribute 
{
    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        var stateService = (IStateService)validationContext.GetService(typeof(IStateService));
        // A disabled field always passes, so a value that would fail the phone check is still
        // accepted.
        if (!stateService.EnabledBookingFields.Value.Contains(BookingFields.PhoneNumber.ToString()))
            return ValidationResult.Success;

        var validationService = (IValidationService)validationContext.GetService(typeof(IValidationService));
        return validationService.PhoneNumberValidation((string)value, stateService, validationContext);
    }
}
