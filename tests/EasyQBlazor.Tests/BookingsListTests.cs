/*
 * Renders the Bookings page with bUnit against the in-memory store of AppTestContext. One test
 * books two slots and drives activate, delete and modify from the rendered cards, then checks the
 * store and the navigation URI. The other test writes a raw JSON list into local storage and
 * checks which entries stay stored and which are shown.
 */
using System.Text.Json;
using Bunit;
using CDS.CommonClasses.Data;
using EasyQBlazor.Components;
using EasyQBlazor.Pages;
using Xunit;

namespace EasyQBlazor.Tests;

public class BookingsListTests
{
    /// <summary>
    /// Tomorrow keeps every booking in the future whatever hour the test runs, and the hour offsets
    /// put the first at 08:00 and the second at 09:00.
    /// </summary>
    private static readonly DateTime Tomorrow = DateTime.Today.AddDays(1);

    [Fact]
    public void Client_bookings_are_listed_activated_modified_and_deleted()
    {
        using var ctx = new AppTestContext();
        var first = ctx.Book(Tomorrow.AddHours(8));
        var second = ctx.Book(Tomorrow.AddHours(9));
        var cut = ctx.Render<Bookings>(p => p.Add(x => x.ClientId, first.ClientId));
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindComponents<MyBookingDetails>().Count), PlainUi.Wait);
        Assert.Contains(second.BookingCode, cut.Markup);

        cut.Tap("Activate");
        cut.WaitForAssertion(() => Assert.Equal(1, ctx.Store.Bookings[0].Data.Activated), PlainUi.Wait);

        cut.Tap("Delete");
        cut.Tap("Yes");
        // Delete and Yes act on the first card, so only the 09:00 booking is left on screen and in
        // the store.
        cut.WaitForAssertion(() => Assert.Equal(second.BookingCode, cut.FindComponent<MyBookingDetails>().Instance.Model.BookingCode), PlainUi.Wait);
        Assert.Equal([second.Id], ctx.Store.Bookings.Select(b => b.Data.Id));

        cut.Tap("Modify");
        // Modify leads to the booking page for branch 1, and the page rendered there must show
        // 09:00, the time of the kept booking.
        Assert.EndsWith("/booking/1", ctx.Uri());
        var booking = ctx.Render<Booking>(p => p.Add(x => x.Id, 1));
        booking.WaitForAssertion(() => Assert.Contains(booking.FindAll(".custom-select-button"), b => b.TextContent == "09:00"), PlainUi.Wait);
    }

    [Fact]
    public void Stored_list_drops_expired_and_shows_only_activated_bookings()
    {
        using var ctx = new AppTestContext();
        var active = ctx.Book(Tomorrow.AddHours(8));
        ctx.Store.Activate(active.ClientId, active.Id);
        var inactive = ctx.Book(Tomorrow.AddHours(9), "other@example.org");
        // An activated booking one minute in the past makes the expired entry.
        var expired = new MainframeBooking { Id = 99, ClientId = active.ClientId, BookingTime = DateTime.Now.AddMinutes(-1), Activated = 1 };
        ctx.LocalStorage["bookings"] = JsonSerializer.Serialize(new[] { expired, active, inactive });

        var cut = ctx.Render<Bookings>();
        cut.WaitForAssertion(() => Assert.Equal(active.Id, cut.FindComponent<MyBookingDetails>().Instance.Model.Id), PlainUi.Wait);
        Assert.Single(cut.FindComponents<MyBookingDetails>());
        // Local storage is rewritten without the expired entry but keeps the inactive one, even
        // though only the activated booking is rendered.
        Assert.Equal([active.Id, inactive.Id], ctx.Stored<List<MainframeBooking>>("bookings").Select(x => x.Id));
    }
}
