/*
 * Chooses the app language at start-up. It loads the available languages, reads the stored culture
 * through JS interop, and records the matching language id in IStateService for later pages.
 */
using CDS.CommonClasses.Data;
using EasyQBlazor.Interfaces;
using Microsoft.JSInterop;

namespace EasyQBlazor.Services;

public class LanguageService: ILanguageService
{
    private IJSRuntime _jsRuntime;
    private IBookingApi _bookingApi;
    private IStateService _stateService;
    
    public LanguageService(IJSRuntime jsRuntime, IBookingApi bookingApi, IStateService stateService)
    {
        _jsRuntime = jsRuntime;
        _bookingApi = bookingApi;
        _stateService = stateService;
    }
    
    public async Task Init()
    {
        var languages = await _bookingApi.GetLanguages();
        var blazorCulture = await _jsRuntime.InvokeAsync<string>("blazorCulture.get");
        // Matches on ShortId; a stored culture "de" with a "de" language keeps it and skips the
        // set call below.
        var savedLanguage = languages.FirstOrDefault(x => x.ShortId == blazorCulture);
        if (savedLanguage == null)
        {
            // When nothing matches, the IsDefault language is used; failing that, a bare Language
            // with ShortId "en". Its ShortId is then written back through blazorCulture.set so the
            // next load matches.
            savedLanguage = languages.FirstOrDefault(x => x.IsDefault) ?? new Language {ShortId = "en"};
            await _jsRuntime.InvokeAsync<string>("blazorCulture.set", savedLanguage.ShortId);
        }
        _stateService.CurrentLanguageId = savedLanguage?.Id ?? 0;
    }
}
