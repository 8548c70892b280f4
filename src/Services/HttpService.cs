/*
 * Wraps the HttpClient it is given and turns each response into T. Get and Post both pass their
 * response to Read, which reads the body as text before checking the status so the error path can
 * use it. GetMessage pulls the error text out of that body.
 */
using System.Net.Http.Json;
using System.Text.Json;
using EasyQBlazor.Interfaces;

namespace EasyQBlazor.Services;

/// <summary>
/// JSON exchange with the booking server. A non-success answer throws an Exception carrying the
/// server's message, which the pages use as a translation key.
/// </summary>
public class HttpService : IHttpService
{
    private readonly HttpClient _httpClient;

    public HttpService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<T> Get<T>(string uri)
    {
        return await Read<T>(await _httpClient.GetAsync(uri));
    }

    public async Task<T> Post<T>(string uri, object value)
    {
        return await Read<T>(await _httpClient.PostAsJsonAsync(uri, value));
    }

    private static async Task<T> Read<T>(HttpResponseMessage response)
    {
        var body = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
        {
            // The error text is the JSON "message" property, else the raw body, else the reason
            // phrase. For example, a 400 with body {"message":"Booking not found"} throws
            // Exception("Booking not found").
            throw new Exception(GetMessage(body) ?? response.ReasonPhrase);
        }

        // An empty body gives default(T), which is null for classes. JsonSerializerOptions.Web
        // reads camelCase names without regard to case.
        return string.IsNullOrEmpty(body) ? default : JsonSerializer.Deserialize<T>(body, JsonSerializerOptions.Web);
    }

    private static string GetMessage(string body)
    {
        try
        {
            using var json = JsonDocument.Parse(body);
            return json.RootElement.TryGetProperty("message", out var message) ? message.GetString() : null;
        }
        catch (JsonException)
        {
            // A body that is not JSON is itself the message. An empty or blank body gives null, so
            // Read falls back to ReasonPhrase.
            return string.IsNullOrWhiteSpace(body) ? null : body;
        }
    }
}
