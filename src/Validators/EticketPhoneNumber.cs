/*
 * Phone-number check for e-tickets, gated on PhoneNumber in EnabledEticketFields instead of the
 * booking setting. When enabled, it defers to IValidationService.PhoneNumberValidation with the
 * same state.
 */
using System.ComponentModel.DataAnnotations;
using CDS.CommonClasses.Enums;
using EasyQBlazor.Interfaces;

namespace EasyQBlazor.Validators;

public class EticketPhoneNumber: ValidationAttribute
{
    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        var stateService = (IStateService)validationContext.GetService(typeof(IStateService));
        // The lookup uses the enum member's name from ToString, so the setting must contain
        // "PhoneNumber" spelled exactly that way.
        if (!stateService.EnabledEticketFields.Value.Contains(BookingFields.PhoneNumber.ToString()))
            return ValidationResult.Success;

        var validationService = (IValidationService)validationContext.GetService(typeof(IValidationService));
        return validationService.PhoneNumberValidation((string)value, stateService, validationContext);
    }
}
