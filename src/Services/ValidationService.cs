/*
 * Implements the four field rules, with messages translated through IBlazorLocalizer. Each rule
 * returns ValidationResult.Success or a result naming only the validated member, so the form shows
 * the message at that field. The phone rule reads the prefix from the shared state's settings, and
 * the note rule caps the length. Fail does the translation for every rule.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using BlazorLocalizerService.Interfaces;
using EasyQBlazor.Interfaces;

namespace EasyQBlazor.Services;

/// <summary>
/// Rules behind the form validators. An empty value passes every rule but the required one, so a
/// field shows one message at a time.
/// </summary>
public class ValidationService : IValidationService
{
    /// <summary>
    /// Notes of up to 200 characters pass and 201 fail. A null note counts as length 0.
    /// </summary>
    private const int MaxNoteLength = 200;
    private readonly IBlazorLocalizer _translate;

    public ValidationService(IBlazorLocalizer translate)
    {
        _translate = translate;
    }

    /// <summary>
    /// Digits after an optional '+', longer than the phone prefix of setting 11.
    /// </summary>
    public ValidationResult PhoneNumberValidation(string value, IStateService stateService, ValidationContext validationContext)
    {
        if (string.IsNullOrEmpty(value))
            return ValidationResult.Success;
        // The setting with Id 11 gives the prefix; without settings or that setting its length is
        // 0. Only the length is compared: with a prefix of "+45", "+4512" passes and "+45" fails.
        var prefix = stateService.Settings?.FirstOrDefault(x => x.Id == 11)?.Value ?? "";
        // Allows one leading '+' and then digits only, so spaces, dashes or brackets fail.
        if (Regex.IsMatch(value, @"^\+?\d+$") && value.Length > prefix.Length)
            return ValidationResult.Success;
        return Fail("Invalid phone number", validationContext);
    }

    public ValidationResult RequiredValidation(string value, IStateService stateService, ValidationContext validationContext)
    {
        // Whitespace-only input such as "  " fails here, whereas the other rules only test
        // IsNullOrEmpty.
        return string.IsNullOrWhiteSpace(value) ? Fail("This field is required", validationContext) : ValidationResult.Success;
    }

    public ValidationResult EmailValidation(string value, IStateService stateService, ValidationContext validationContext)
    {
        if (string.IsNullOrEmpty(value) || Regex.IsMatch(value, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            return ValidationResult.Success;
        return Fail("Invalid e-mail address", validationContext);
    }

    public ValidationResult NoteValidation(string value, IStateService stateService, ValidationContext validationContext)
    {
        return (value?.Length ?? 0) > MaxNoteLength ? Fail("The note is too long", validationContext) : ValidationResult.Success;
    }

    private ValidationResult Fail(string message, ValidationContext validationContext)
    {
        // The English text is the translation key, and naming only MemberName ties the message to
        // that one field.
        return new ValidationResult(_translate[message], new[] { validationContext.MemberName });
    }
}
