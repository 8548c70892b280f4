/*
 * Note validation with no field gate: every call fetches both services from the ValidationContext
 * and returns whatever NoteValidation decides.
 */
using System.ComponentModel.DataAnnotations;
using EasyQBlazor.Interfaces;

namespace EasyQBlazor.Validators;

public class NoteValidator: ValidationAttribute
{
    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        var stateService = (IStateService)validationContext.GetService(typeof(IStateService));
        var validationService = (IValidationService)validationContext.GetService(typeof(IValidationService));
        // The string cast means this attribute fits only string properties.
        return validationService.NoteValidation((string)value, stateService, validationContext);
    }
}
