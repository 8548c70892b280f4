using BookingServer;
using Bunit;
using EasyQBlazor;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Microsoft.JSInterop.Infrastructure;

namespace EasyQBlazor.Tests;

/// <summary>
/// The app's services wired as Program.cs wires them, against the booking server stand-in running
/// in-process; the browser's JS functions and local storage are answered here.
/// </summary>
public class AppTestContext : BunitContext
{
    public WebApplicationFactory<Program> Server { get; } = new();
    /// <summary>
    /// This is the same instance the endpoints use, because the server registers it as a singleton.
    /// </summary>
    public BookingStore Store => Server.Services.GetRequiredService<BookingStore>();
    public Dictionary<string, string> LocalStorage { get; } = new();
    /// <summary>
    /// This is the answer to getSelectedItem. Pick and PickDay set it just before tapping Select.
    /// </summary>
    public int SelectedItem { get; set; } = -1;
    public string Culture { get; set; } = "en";

    public AppTestContext(bool pridatro = false)
    {
        var wwwroot = Path.Combine(AppContext.BaseDirectory, "wwwroot");
        var config = new ConfigurationBuilder().AddJsonFile(Path.Combine(wwwroot, "appsettings.json"));
        // It is loaded after the base file, so any key it repeats overrides appsettings.json.
        if (pridatro)
            config.AddJsonFile(Path.Combine(wwwroot, "appsettings.Pridatro.json"));
        Services.AddSingleton<IConfiguration>(config.Build());
        // The app's own HttpClient reads files from wwwroot, while the client passed below goes to
        // the in-process booking API.
        Services.AddScoped(_ => new HttpClient(new StaticFileHandler(wwwroot)) { BaseAddress = new Uri("http://app/") });
        Startup.AddServices(Services, Server.CreateClient());

        // In loose mode, a call with no handler gets the result type's default value instead of
        // failing the test.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // getItem for a key that was never set gives null, as a browser does.
        JSInterop.AddInvocationHandler(new Handler<string>(i => i.Identifier switch
        {
            "blazorCulture.get" => Culture,
            "localStorage.getItem" => LocalStorage.GetValueOrDefault((string)i.Arguments[0]),
            _ => null
        }, "blazorCulture.get", "localStorage.getItem"));
        JSInterop.AddInvocationHandler(new Handler<bool>(i => LocalStorage.ContainsKey((string)i.Arguments[0]), "localStorage.hasOwnProperty"));
        JSInterop.AddInvocationHandler(new Handler<int>(_ => SelectedItem, "getSelectedItem"));
        // setItem and removeItem share one handler. setItem overwrites an existing key, and
        // removing a missing key does nothing.
        JSInterop.AddInvocationHandler(new Handler<IJSVoidResult>(i =>
        {
            if (i.Identifier == "localStorage.setItem")
                LocalStorage[(string)i.Arguments[0]] = (string)i.Arguments[1];
            else
                LocalStorage.Remove((string)i.Arguments[0]);
            return null;
        }, "localStorage.setItem", "localStorage.removeItem"));

        // Blocks until state is loaded, so every test starts from it. It runs last, so any JS call
        // it makes is answered by the handlers above.
        Startup.LoadState(Services).GetAwaiter().GetResult();
    }

    protected override void Dispose(bool disposing)
    {
        // The bUnit context and the app's services are disposed first, then the server they call.
        base.Dispose(disposing);
        Server.Dispose();
    }

    private class Handler<T> : JSRuntimeInvocationHandlerBase<T>
    {
        private readonly Func<JSRuntimeInvocation, T> _answer;

        /// <summary>
        /// The false argument marks the handler as not catch-all, so it answers only the listed
        /// identifiers.
        /// </summary>
        public Handler(Func<JSRuntimeInvocation, T> answer, params string[] identifiers)
            : base(new InvocationMatcher(i => identifiers.Contains(i.Identifier)), false)
        {
            _answer = answer;
        }

        protected override Task<T> HandleAsync(JSRuntimeInvocation invocation) => Task.FromResult(_answer(invocation));
    }

    /// <summary>Serves the app's wwwroot files (texts, privacy notice) to the app's own HttpClient.</summary>
    private class StaticFileHandler(string root) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var path = Path.Combine(root, request.RequestUri!.AbsolutePath.TrimStart('/'));
            return Task.FromResult(File.Exists(path)
                ? new HttpResponseMessage(System.Net.HttpStatusCode.OK) { Content = new ByteArrayContent(File.ReadAllBytes(path)) }
                : new HttpResponseMessage(System.Net.HttpStatusCode.NotFound));
        }
    }
}
