/*
 * Starts the WebAssembly app. It registers the App root component and a plain HttpClient. Through
 * Startup.AddServices it also registers the API, state, language, validation, local-storage and
 * localizer services, with the booking server client built from the BookingApiUrl setting. Once
 * the host is built, Startup.LoadState fills the shared state and loads the translations. RunAsync
 * starts rendering only after that, so pages find settings, branches and languages already in
 * place.
 */
using System.Globalization;
using Blazored.LocalStorage;
using BlazorLocalizerService;
using BlazorLocalizerService.Interfaces;
using CDS.CommonClasses.Data;
using CDS.CommonClasses.Enums;
using EasyQBlazor;
using EasyQBlazor.Interfaces;
using EasyQBlazor.Services;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");

// The plain HttpClient keeps the app's own address (static files such as the privacy notice);
// the booking server is reached through IHttpService.
builder.Services.AddScoped(_ => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });
// A missing BookingApiUrl setting leaves null here, and new Uri then throws at startup.
Startup.AddServices(builder.Services, new HttpClient { BaseAddress = new Uri(builder.Configuration["BookingApiUrl"]!) });

var host = builder.Build();
await Startup.LoadState(host.Services);
await host.RunAsync();

namespace EasyQBlazor
{
    public static class Startup
    {
        public static void AddServices(IServiceCollection services, HttpClient bookingServerClient)
        {
            // Every HttpService built by this factory wraps the same bookingServerClient instance.
            services.AddScoped<IHttpService>(_ => new HttpService(bookingServerClient));
            services.AddScoped<IBookingApi, BookingApi>();
            services.AddScoped<IETicketApi, ETicketApi>();
            services.AddScoped<IWareHouseApi, WareHouseApi>();
            services.AddScoped<ILanguageService, LanguageService>();
            services.AddScoped<IValidationService, ValidationService>();
            // One StateService for the app's lifetime, which is how the values LoadState writes
            // reach every page.
            services.AddSingleton<IStateService, StateService>();
            services.AddBlazoredLocalStorage();
            services.AddBlazorLocalizer();
        }

        /// <summary>
        /// Loads what the pages read before the first one renders: settings, branches, languages,
        /// and the saved language with its texts and culture.
        /// </summary>
        public static async Task LoadState(IServiceProvider services)
        {
            var bookingApi = services.GetRequiredService<IBookingApi>();
            var state = services.GetRequiredService<IStateService>();
            // Settings come first because the two enabled-field lookups below search this list.
            state.Settings = await bookingApi.GetSettings();
            state.EnabledBookingFields = FindSetting(state.Settings, MainframeSettingKey.EnabledBookingFields);
            state.EnabledEticketFields = FindSetting(state.Settings, MainframeSettingKey.EnabledEticketFields);
            state.Branches = await bookingApi.GetBranches();
            state.Languages = await bookingApi.GetLanguages();

            await services.GetRequiredService<ILanguageService>().Init();
            // Falls back to "en" when no loaded language has CurrentLanguageId, for example while
            // it is still 0 and no language has Id 0.
            var shortId = state.Languages.FirstOrDefault(x => x.Id == state.CurrentLanguageId)?.ShortId ?? "en";
            await services.GetRequiredService<IBlazorLocalizer>().LoadLanguage(shortId);
            // Both defaults are set so that every thread formats values and looks up resources in
            // this culture.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(shortId);
        }

        private static CDSMainframeSetting FindSetting(List<CDSMainframeSetting> settings, MainframeSettingKey key)
        {
            // Matches a setting's Id against the enum's number. A missing key yields a new setting
            // whose Value is empty, not null, so readers need no null check.
            return settings.FirstOrDefault(x => x.Id == (int)key) ?? new CDSMainframeSetting { Value = "" };
        }
    }
}
