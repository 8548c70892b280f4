/*
 * Checks language switching. Choosing DE must translate button texts, headings and service names
 * and send "de" through the blazorCulture.set JS call. Rendered booking dates must change month
 * names in both directions without a reload. A modification link's Lang parameter must set the
 * language of the summary's weekday.
 */
using System.Globalization;
using Bunit;
using EasyQBlazor.Pages;
using Xunit;

namespace EasyQBlazor.Tests;

/// <summary>A language switch sets the process-wide culture, so these tests run apart from the others.</summary>
[CollectionDefinition(nameof(LanguageTests), DisableParallelization = true)]
[Collection(nameof(LanguageTests))]
public class LanguageTests
{
    [Fact]
    public void German_is_chosen_for_texts_and_service_names()
    {
        using var ctx = new AppTestContext();
        var cut = ctx.Render<Booking>(p => p.Add(x => x.Id, 1));
        cut.Tap("DE");

        cut.WaitForAssertion(() => Assert.Contains(cut.FindAll("button"), b => b.TextContent == "Weiter"), PlainUi.Wait);
        Assert.Contains("Persönliche Daten", cut.Markup);
        PlainUi.OpenSelect(cut, "Leistung");
        cut.WaitForAssertion(() => Assert.Equal(["Reisepass", "Anmeldung", "Fahrzeugzulassung"], cut.FindAll(".wheel-item").Select(x => x.TextContent)), PlainUi.Wait);
        Assert.Contains(ctx.JSInterop.Invocations, i => i.Identifier == "blazorCulture.set" && (string)i.Arguments[0] == "de");
    }

    [Fact]
    public void Dates_follow_the_chosen_language_without_a_reload()
    {
        using var ctx = new AppTestContext();
        // January 15 of next year stays in the future and fixes the month name that is checked.
        var booking = ctx.Book(new DateTime(DateTime.Today.Year + 1, 1, 15, 10, 0, 0));
        var cut = ctx.Render<Bookings>(p => p.Add(x => x.ClientId, booking.ClientId));
        // The fragment follows the year in the rendered date, so only the month name changes
        // between the languages.
        cut.WaitForAssertion(() => Assert.Contains(". January. 15. 10:00", cut.Markup), PlainUi.Wait);

        cut.Tap("DE");
        cut.WaitForAssertion(() => Assert.Contains(". Januar. 15. 10:00", cut.Markup), PlainUi.Wait);
        cut.Tap("EN");
        cut.WaitForAssertion(() => Assert.Contains(". January. 15. 10:00", cut.Markup), PlainUi.Wait);
    }

    [Fact]
    public void Modification_link_language_names_the_summary_day()
    {
        using var ctx = new AppTestContext();
        var booking = ctx.Book(DateTime.Today.AddDays(1).AddHours(10));
        // German comes only from the Lang parameter, with no DE tap, so the button is already
        // labelled Weiter.
        var cut = ctx.Render<Booking>(p => p.Add(x => x.ClientId, booking.ClientId).Add(x => x.BookingId, booking.Id).Add(x => x.Lang, "de"));
        cut.Tap("Weiter");

        var summary = ctx.Render<BookingSummary>();
        // The Datum row must end with a comma, a space and tomorrow's weekday in German.
        summary.WaitForAssertion(() => Assert.EndsWith(DateTime.Today.AddDays(1).ToString(", dddd", new CultureInfo("de")), summary.Row("Datum")), PlainUi.Wait);
    }
}
