/*
 * Required check for e-ticket fields, switched on per property by its name in
 * EnabledEticketFields. Unlike the booking version, it decides the result itself instead of
 * calling IValidationService.
 */
using System.ComponentModel.DataAnnotations;
using EasyQBlazor.Interfaces;

namespace EasyQBlazor.Validators;

public class EticketRequired: ValidationAttribute
{
    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        var stateService = (IStateService)validationContext.GetService(typeof(IStateService));
        if (!stateService.EnabledEticketFields.Value.Contains(validationContext.MemberName))
            return ValidationResult.Success;

        // Null and empty both fail, while a whitespace-only string counts as filled.
        if (!string.IsNullOrEmpty((string)value))
            return ValidationResult.Success;
            
        // The error is tied to the member name so the form shows it beside that field.
        return new ValidationResult("This field is required", new []{validationContext.MemberName});
    }
}
