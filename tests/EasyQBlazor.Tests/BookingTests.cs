/*
 * Drives the Booking and BookingSummary pages as a user would, through the PlainUi helpers,
 * against the in-process server of AppTestContext. Each test checks the outcome in the server's
 * BookingStore and in the app's local storage. Every test builds its own context, so each starts
 * with its own server, store and local storage. The helpers poll on the renderer's thread until
 * the element they need appears and no spinner covers the page, and they fail after Wait. Most
 * scenarios book service 2 at branch 1 for tomorrow, where index 0 of the Time wheel is 08:00 on
 * an empty day.
 */
using System.Text.Json;
using AngleSharp.Dom;
using BookingServer;
using Bunit;
using CDS.CommonClasses.Data;
using CDSBooking.Api.Dto.Booking;
using EasyQBlazor.Interfaces;
using EasyQBlazor.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace EasyQBlazor.Tests;

public class BookingTests
{
    private static readonly DateTime Tomorrow = DateTime.Today.AddDays(1);

    [Fact]
    public void Booking_is_saved_through_the_summary()
    {
        using var ctx = new AppTestContext();
        var cut = ctx.Render<Booking>(p => p.Add(x => x.Id, 1));
        ctx.FillBooking(cut);
        cut.Tap("Next");
        // Next only changes the URI. bUnit renders no route, so the summary page is rendered
        // separately.
        Assert.EndsWith("/booking-summary", ctx.Uri());

        var summary = ctx.Render<BookingSummary>();
        // A captcha of "1" must leave Save disabled, even with the terms accepted.
        summary.PassSummary("1");
        Assert.True(summary.FindAll("button").Single(b => b.TextContent == "Save").HasAttribute("disabled"));
        // Terms closed from the dialog's own close icon open again from the link.
        summary.ClickWhen(() => summary.Find(".custom-checkbox a"));
        summary.ClickWhen(() => summary.Find(".e-dlg-closeicon-btn"));
        Assert.Empty(summary.FindAll("iframe"));
        summary.ClickWhen(() => summary.Find(".custom-checkbox a"));
        Assert.Single(summary.FindAll("iframe"));
        summary.ClickWhen(() => summary.Find(".e-dlg-closeicon-btn"));
        // Now the digits the captcha shows are typed, and Save becomes usable.
        summary.Type("CAPTCHA", summary.Find(".captcha-digits").TextContent);
        summary.Tap("Save");

        // The dialog appears once the server answers. The saved booking must carry the picked
        // branch, service, time and name, and its code must show in the dialog.
        summary.WaitForAssertion(() => Assert.NotNull(summary.Find(".e-dialog")), PlainUi.Wait);
        var saved = Assert.Single(ctx.Store.Bookings).Data;
        Assert.Equal((1, 2, Tomorrow.AddHours(8), "Doe"), (saved.BranchId, saved.ServiceId, saved.BookingTime.Value, saved.LastName));
        Assert.Contains(saved.BookingCode, summary.Find(".e-dialog").TextContent);
        // The app keeps its own copy under the bookings key in local storage, with the server's
        // Id.
        Assert.Equal(saved.Id, Assert.Single(ctx.Stored<List<MainframeBooking>>("bookings")).Id);
    }

    [Fact]
    public void Modification_link_moves_the_stored_booking()
    {
        using var ctx = new AppTestContext();
        // Booked straight in the store at 10:00. Opening the page with client, booking id and
        // language loads that booking for modification.
        var booking = ctx.Book(Tomorrow.AddHours(10));
        var cut = ctx.Render<Booking>(p => p.Add(x => x.ClientId, booking.ClientId).Add(x => x.BookingId, booking.Id).Add(x => x.Lang, "en"));
        cut.WaitForAssertion(() => Assert.Equal("Doe", cut.Find("input[placeholder='Last Name']").GetAttribute("value")), PlainUi.Wait);
        Assert.Contains("Registration", cut.Markup);

        // Index 0 is 08:00, the earliest free time tomorrow, so the booking moves from 10:00.
        ctx.Pick(cut, "Time", 0);
        cut.Tap("Next");
        var summary = ctx.Render<BookingSummary>();
        summary.PassSummary();
        summary.Tap("Save");

        summary.WaitForAssertion(() => Assert.NotNull(summary.Find(".e-dialog")), PlainUi.Wait);
        // Modify replaces the booking instead of adding one, so the store still holds exactly one,
        // now at 08:00.
        Assert.Equal(Tomorrow.AddHours(8), Assert.Single(ctx.Store.Bookings).Data.BookingTime);
    }

    [Fact]
    public void Without_summary_page_the_booking_is_saved_at_once()
    {
        using var ctx = new AppTestContext();
        // Navigated before rendering, so the page can read noSummaryPage from the current URI.
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("booking/1?noSummaryPage=true");
        var cut = ctx.Render<Booking>(p => p.Add(x => x.Id, 1));
        ctx.FillBooking(cut);
        cut.Tap("Next");

        var summary = ctx.Render<BookingSummary>();
        // With no PassSummary and no Save, the booking must already be in the store and its code
        // in the dialog.
        summary.WaitForAssertion(() => Assert.Contains(Assert.Single(ctx.Store.Bookings).Data.BookingCode, summary.Find(".e-dialog").TextContent), PlainUi.Wait);
        summary.Tap("OK");
        // OK leads back to the booking page with backMode=1 and keeps the noSummaryPage flag.
        Assert.EndsWith("/booking/1?backMode=1&noSummaryPage=true", ctx.Uri());
    }

    [Fact]
    public void Switching_to_a_service_with_clerk_selection_clears_date_and_time()
    {
        using var ctx = new AppTestContext();
        var cut = ctx.Render<Booking>(p => p.Add(x => x.Id, 1));
        ctx.FillBooking(cut);
        // The service changes after a full form is filled. The new service's name must show, the
        // chosen 08:00 time must be gone, and Next stays disabled until a date and time are chosen
        // again.
        ctx.Pick(cut, "Service", 0);

        cut.WaitForAssertion(() => Assert.Contains(cut.FindAll(".custom-select-button"), b => b.TextContent == "Passport"), PlainUi.Wait);
        Assert.DoesNotContain(cut.FindAll(".custom-select-button"), b => b.TextContent == "08:00");
        Assert.True(cut.FindAll("button").Single(b => b.TextContent == "Next").HasAttribute("disabled"));
    }

    [Fact]
    public void Taken_slot_is_refused_with_the_servers_message()
    {
        using var ctx = new AppTestContext();
        var cut = ctx.Render<Booking>(p => p.Add(x => x.Id, 1));
        ctx.FillBooking(cut);
        cut.Tap("Next");
        var summary = ctx.Render<BookingSummary>();
        summary.PassSummary();
        // Another client takes the same 08:00 slot after the summary is passed but before Save.
        ctx.Book(Tomorrow.AddHours(8), "other@example.org");
        summary.Tap("Save");

        // The store refuses the booking and the server turns its BookingException into a 400
        // carrying the message. The page shows that exact text in a toast, opens no dialog and
        // stores nothing locally.
        summary.WaitForAssertion(() => Assert.Equal(BookingStore.SlotTaken, summary.Find(".e-toast-content").TextContent), PlainUi.Wait);
        Assert.Empty(summary.FindAll(".e-dialog"));
        Assert.False(ctx.LocalStorage.ContainsKey("bookings"));
    }

    [Fact]
    public void Full_day_is_disabled_and_only_free_times_offered()
    {
        using var ctx = new AppTestContext();
        // Twenty half-hour bookings, 08:00 to 17:30, each with its own e-mail, fill tomorrow.
        for (var t = Tomorrow.AddHours(8); t < Tomorrow.AddHours(18); t = t.AddMinutes(30))
            ctx.Book(t, $"{t:HHmm}@example.org");
        // The next day loses 08:00 and 09:00, leaving 20 − 2 = 18 free times.
        var day = Tomorrow.AddDays(1);
        ctx.Book(day.AddHours(8), "a@example.org");
        ctx.Book(day.AddHours(9), "b@example.org");
        var cut = ctx.Render<Booking>(p => p.Add(x => x.Id, 1));
        ctx.Pick(cut, "Service", 1);

        var full = PlainUi.CalendarDay(cut, Tomorrow);
        cut.WaitForAssertion(() => Assert.True(full().HasAttribute("disabled")), PlainUi.Wait);
        // A full day can't be picked, so the popup is closed through its backdrop.
        cut.ClickWhen(() => cut.Find(".bottom-popup-backdrop"));
        ctx.PickDay(cut, day);
        PlainUi.OpenSelect(cut, "Time");
        var times = cut.FindAll(".wheel-item").Select(x => x.TextContent).ToList();
        Assert.Equal(18, times.Count);
        Assert.DoesNotContain("08:00", times);
        Assert.DoesNotContain("09:00", times);
        // Index 0 is now 08:30, the first time left.
        ctx.SelectedItem = 0;
        cut.Tap("Select");
        cut.WaitForAssertion(() => Assert.Contains(cut.FindAll(".custom-select-button"), b => b.TextContent == "08:30"), PlainUi.Wait);
    }

    /// <summary>
    /// For Note, the value is a length: 201 characters gives the too-long message and 200 gives
    /// none. With the phone field disabled, even an invalid number in the model raises no message.
    /// </summary>
    [Theory]
    [InlineData("Phone", "12ab", true, "Invalid phone number")]
    [InlineData("Phone", "+49", true, "Invalid phone number")]
    [InlineData("Phone", "", true, "This field is required")]
    [InlineData("Phone", "12ab", false, null)]
    [InlineData("Note", "201", true, "The note is too long")]
    [InlineData("Note", "200", true, null)]
    public void Personal_data_is_validated(string field, string value, bool enabled, string message)
    {
        using var ctx = new AppTestContext();
        var state = ctx.Services.GetRequiredService<IStateService>();
        if (field == "Note") // a note's value is its length
            value = new string('a', int.Parse(value));
        if (!enabled)
        {
            // Removing PhoneNumber from the enabled fields hides the phone input. The invalid
            // value goes straight into the model before the page renders.
            state.EnabledBookingFields.Value = state.EnabledBookingFields.Value.Replace("PhoneNumber", "");
            state.CurrentBookingModel.PhoneNumber = value;
        }
        var cut = ctx.Render<Booking>(p => p.Add(x => x.Id, 1));
        // With the field disabled, FillBooking types no phone.
        ctx.FillBooking(cut, enabled ? "+4915112345678" : null);
        if (enabled)
            cut.Type(field, value);

        cut.ShowsOnly(message, "Next");
    }
}

/// <summary>Steps of the plain look's pages, as a user takes them.</summary>
internal static class PlainUi
{
    /// <summary>
    /// The limit for every wait and retry below.
    /// </summary>
    public static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

    public static string Uri(this AppTestContext ctx) => ctx.Services.GetRequiredService<NavigationManager>().Uri;

    /// <summary>
    /// Local storage holds JSON text, and the web options read its camelCase names.
    /// </summary>
    public static T Stored<T>(this AppTestContext ctx, string key) => JsonSerializer.Deserialize<T>(ctx.LocalStorage[key], JsonSerializerOptions.Web);

    /// <summary>A Registration booking at branch 1 stored on the server.</summary>
    public static MainframeBooking Book(this AppTestContext ctx, DateTime time, string email = "jane@example.org") =>
        ctx.Store.Save(new CreateBooking
        {
            BranchId = 1, ServiceId = 2, LanguageId = 1, BookingTime = time.ToString("s"),
            FirstName = "Jane", LastName = "Doe", EmailAddress = email, PhoneNumber = "+4915112345678"
        }, false);

    /// <summary>Waits until find gives an element and no spinner covers the page, then clicks it; find and click run
    /// together on the renderer's thread, so a render in between can't take the element away.</summary>
    public static void ClickWhen<T>(this IRenderedComponent<T> cut, Func<IElement> find) where T : IComponent =>
        cut.ActWhen(() =>
        {
            // Returning false makes ActWhen try again after a short pause.
            var element = find();
            if (element == null || cut.FindAll(".e-spinner-pane").Count > 0)
                return false;
            element.Click();
            return true;
        });

    private static void ActWhen<T>(this IRenderedComponent<T> cut, Func<bool> act) where T : IComponent
    {
        // At least one attempt is made, each on the renderer's dispatcher, with 20 ms between
        // attempts. Once Wait has passed, the next failed attempt fails the test.
        var deadline = DateTime.Now + Wait;
        while (!cut.InvokeAsync(act).GetAwaiter().GetResult())
        {
            Assert.True(DateTime.Now < deadline, "nothing to act on");
            Thread.Sleep(20);
        }
    }

    /// <summary>Clicks the enabled button with this text.</summary>
    public static void Tap<T>(this IRenderedComponent<T> cut, string text) where T : IComponent =>
        cut.ClickWhen(() => cut.FindAll("button").FirstOrDefault(b => b.TextContent.Trim() == text && !b.HasAttribute("disabled")));

    /// <summary>
    /// Retries until an input with this placeholder exists, then raises its input event with the
    /// value.
    /// </summary>
    public static void Type<T>(this IRenderedComponent<T> cut, string placeholder, string value) where T : IComponent =>
        cut.ActWhen(() =>
        {
            var input = cut.FindAll($"input[placeholder='{placeholder}']").FirstOrDefault();
            input?.Input(value);
            return input != null;
        });

    /// <summary>The form shows this validation message alone (none when null), and the button is disabled while it does.</summary>
    public static void ShowsOnly<T>(this IRenderedComponent<T> cut, string message, string button) where T : IComponent =>
        cut.WaitForAssertion(() =>
        {
            // The messages are compared as whole sequences, so an extra or missing message fails.
            // A null message expects none.
            Assert.Equal(message == null ? [] : [message], cut.FindAll(".validation-message").Select(x => x.TextContent));
            // The button must be disabled exactly while a message shows.
            Assert.Equal(message != null, cut.FindAll("button").Single(b => b.TextContent == button).HasAttribute("disabled"));
        }, Wait);

    /// <summary>The value of the summary row with this key.</summary>
    public static string Row<T>(this IRenderedComponent<T> cut, string key) where T : IComponent =>
        cut.FindAll(".booking-summary-row").First(r => r.Children[0].TextContent == key).Children[1].TextContent;

    /// <summary>
    /// Gives null while the header is missing or its button is disabled, so ClickWhen waits until
    /// earlier choices enable the select.
    /// </summary>
    public static void OpenSelect<T>(IRenderedComponent<T> cut, string header) where T : IComponent =>
        cut.ClickWhen(() => cut.FindAll("small.select-button-header").FirstOrDefault(h => h.TextContent == header)?
            .ParentElement.QuerySelector("button:not([disabled])"));

    /// <summary>Picks item index from the bottom popup opened by the select button with this header.</summary>
    public static void Pick<T>(this AppTestContext ctx, IRenderedComponent<T> cut, string header, int index) where T : IComponent
    {
        OpenSelect(cut, header);
        // Set before Select is tapped, so getSelectedItem answers with this index.
        ctx.SelectedItem = index;
        cut.Tap("Select");
    }

    /// <summary>Opens the date popup on the day's month; gives a finder of that day's calendar button.</summary>
    public static Func<IElement> CalendarDay<T>(IRenderedComponent<T> cut, DateTime day) where T : IComponent
    {
        OpenSelect(cut, "Date");
        // Only one next-month click is made, so the day must be in this month or the next. The
        // click waits until day buttons have rendered.
        if (day.Month != DateTime.Today.Month)
            cut.ClickWhen(() => cut.FindAll(".e-day").Any() ? cut.Find(".e-next") : null);
        // The day is matched by its number's text alone.
        return () => cut.FindAll(".e-day").FirstOrDefault(b => b.TextContent == day.Day.ToString());
    }

    public static void PickDay<T>(this AppTestContext ctx, IRenderedComponent<T> cut, DateTime day) where T : IComponent
    {
        cut.ClickWhen(CalendarDay(cut, day));
        ctx.SelectedItem = 0;
        cut.Tap("Select");
    }

    /// <summary>Registration (service 2) tomorrow at its first free time, and valid personal data (no phone when phone is null).</summary>
    public static void FillBooking<T>(this AppTestContext ctx, IRenderedComponent<T> cut, string phone = "+4915112345678") where T : IComponent
    {
        // Order matters, because each select waits for its button to be enabled. Index 1 of
        // Service is Registration.
        ctx.Pick(cut, "Service", 1);
        ctx.PickDay(cut, DateTime.Today.AddDays(1));
        ctx.Pick(cut, "Time", 0);
        cut.Type("Last Name", "Doe");
        cut.Type("First Name", "Jane");
        cut.Type("E-mail", "jane@example.org");
        if (phone != null)
            cut.Type("Phone", phone);
    }

    /// <summary>Types the captcha (by default the number its image shows) and accepts the terms.</summary>
    public static void PassSummary<T>(this IRenderedComponent<T> cut, string captcha = null) where T : IComponent
    {
        // Waits for the captcha to show its digits before reading them.
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.Find(".captcha-digits").TextContent), Wait);
        cut.Type("CAPTCHA", captcha ?? cut.Find(".captcha-digits").TextContent);
        // The terms checkbox is ticked through its change event, run on the renderer's thread like
        // the other steps.
        cut.InvokeAsync(() => cut.Find(".custom-checkbox input").Change(true)).GetAwaiter().GetResult();
    }
}
