/*
 * Required check for booking fields that only applies when the decorated property's name appears
 * in the EnabledBookingFields setting; otherwise it passes. The state and validation services come
 * from the ValidationContext, so the form must supply them.
 */
using System.ComponentModel.DataAnnotations;
using EasyQBlazor.Interfaces;

namespace EasyQBlazor.Validators;

public class BookingRequired: ValidationAttribute
{
    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        var stateService = (IStateService)validationContext.GetService(typeof(IStateService));
        // MemberName is the decorated property's name; a property named Email is checked only if
        // that name appears in the setting.
        if (!stateService.EnabledBookingFields.Value.Contains(validationContext.MemberName))
            return ValidationResult.Success;

        var validationService = (IValidationService)validationContext.GetService(typeof(IValidationService));
        // The value is cast to string, so this attribute fits only string properties.
        return validationService.RequiredValidation((string)value, stateService, validationContext);
    }
}
