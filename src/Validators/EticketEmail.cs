using System.ComponentModel.DataAnnotations;
using CDS.CommonClasses.Enums;
using EasyQBlazor.Interfaces;

namespace EasyQBlazor.Validators;

/// <summary>
/// Email check for e-tickets, gated on EmailAddress in the enabled e-ticket fields setting rather than the
/// booking one.
/// </summary>
public class EticketEmail: ValidationAttribute
{
    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        var stateService = (IStateService)validationContext.GetService(typeof(IStateService));
        // When e-ticket email is switched off, any value passes.
        if (!stateService.EnabledEticketFields.Value.Contains(BookingFields.EmailAddress.ToString()))
            return ValidationResult.Success;

        var validationService = (IValidationService)validationContext.GetService(typeof(IValidationService));
        return validationService.EmailValidation((string)value, stateService, validationContext);
    }
}
