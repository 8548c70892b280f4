/*
 * Rules the form validators call with the value, the shared state and the DataAnnotations context.
 * ValidationService answers Success or a translated error bound to the context's member name.
 */
using System.ComponentModel.DataAnnotations;

namespace EasyQBlazor.Interfaces;

public interface IValidationService
{
    ValidationResult PhoneNumberValidation(string value, IStateService stateService, ValidationContext validationContext);
    ValidationResult RequiredValidation(string value, IStateService stateService, ValidationContext validationContext);
    ValidationResult EmailValidation(string value, IStateService stateService, ValidationContext validationContext);
    ValidationResult NoteValidation(string value, IStateService stateService, ValidationContext validationContext);
}
