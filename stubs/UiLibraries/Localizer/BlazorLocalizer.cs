// Stand-in for BlazorLocalizerService: texts from i18n/{language}.json, read through the app's HttpClient.
using System.Net.Http.Json;
using BlazorLocalizerService.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace BlazorLocalizerService.Interfaces
{
    public interface IBlazorLocalizer
    {
        /// <summary>The text for key in the loaded language, or the key itself when there is none.</summary>
        string this[string key] { get; }

        Task LoadLanguage(string language);

        event Action LanguageChanged;
    }
}

namespace BlazorLocalizerService
{
    public class BlazorLocalizer : IBlazorLocalizer
    {
        private readonly HttpClient _http;
        private Dictionary<string, string> _texts = new();

        public BlazorLocalizer(HttpClient http) => _http = http;

        public string this[string key] => key != null && _texts.TryGetValue(key, out var text) ? text : key;

        public event Action LanguageChanged;

        public async Task LoadLanguage(string language)
        {
            _texts = await _http.GetFromJsonAsync<Dictionary<string, string>>($"i18n/{language}.json") ?? new();
            LanguageChanged?.Invoke();
        }
    }

    public static class BlazorLocalizerServiceCollectionExtensions
    {
        public static IServiceCollection AddBlazorLocalizer(this IServiceCollection services) =>
            services.AddScoped<IBlazorLocalizer, BlazorLocalizer>();
    }
}
