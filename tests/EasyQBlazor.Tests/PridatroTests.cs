/*
 * Drives the Pridatro variant of the app, switched on by the pridatro flag of AppTestContext. The
 * tests cover the premises list and privacy notice download, saving a booking with plates, palette
 * count, order numbers and delivery notes, and reloading and deleting through a modification link.
 * They also cover deleting from the list, order number validation and file removal. Every
 * interaction goes through the private helpers, which find and act inside one InvokeAsync call.
 * ChooseBookingData fills the four select buttons in order. Seed stores a booking with its booking
 * data.
 */
using System.Text;
using AngleSharp.Dom;
using Bunit;
using CDS.CommonClasses.Data;
using CDSBooking.Api.Dto.Booking;
using CDSBooking.Api.Dto.Warehouse;
using EasyQBlazor.Components.Pridatro;
using EasyQBlazor.Interfaces;
using EasyQBlazor.Pages;
using EasyQBlazor.Pages.Pridatro;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using BookingPage = EasyQBlazor.Pages.Booking;

namespace EasyQBlazor.Tests;

public class PridatroTests
{
    /// <summary>
    /// Upper limit for each WaitForAssertion retry loop.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

    [Fact]
    public async Task Premises_lists_branches_and_downloads_privacy_notice()
    {
        using var ctx = new AppTestContext(pridatro: true);
        var cut = ctx.Render<Premises>();
        cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll(".branchCard").Count), Wait);
        Assert.Contains("North Depot", cut.FindAll(".branchCard")[2].TextContent);
        // The third card is North Depot, so its booking page is branch 3.
        await Click(cut, () => cut.FindAll(".branchCard")[2]);
        Assert.EndsWith("/booking/3", Uri(ctx));

        // After DE, the download must be the German file de.pdf from wwwroot/privacypolicy, handed
        // to saveAsFile as base64 under the name Datenschutzhinweis.pdf.
        await Press(cut, "DE");
        await Click(cut, () => cut.Find(".pridatroButtonWhite"));
        var call = Assert.Single(ctx.JSInterop.Invocations["saveAsFile"]);
        var pdf = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "wwwroot", "privacypolicy", "de.pdf"));
        Assert.Equal(["Datenschutzhinweis.pdf", Convert.ToBase64String(pdf)], call.Arguments.Take(2));
    }

    [Fact]
    public async Task Booking_is_saved_with_its_data_and_delivery_notes()
    {
        using var ctx = new AppTestContext(pridatro: true);
        var cut = ctx.Render<BookingPage>(p => p.Add(x => x.Id, 3));
        await Fill(cut, "Truck Plate Number*", "ABC-123");
        await Fill(cut, "Trailer Plate Number", "TRL-9");
        await Fill(cut, "E-mail", "driver@example.org");
        // The checkbox is ticked here, and the saved data later expects HasBireg 1.
        await cut.InvokeAsync(() => cut.Find("input.pridatroCheckbox").ChangeAsync(new ChangeEventArgs { Value = true }));
        await Fill(cut, "Palette Number*", "12");
        // Two text files stand for delivery notes, and their names and contents are compared after
        // the save.
        await cut.InvokeAsync(() => cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("note one", "n1.pdf"),
            InputFileContent.CreateFromText("note two!", "n2.pdf")));
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".e-upload-file-list").Count), Wait);
        await Fill(cut, "Order Number*", "PO-1");
        await Press(cut, "Add Order Number");
        // Index 1 is the order number input that Add Order Number just created.
        await Fill(cut, "Order Number*", "PO-2", 1);
        await ChooseBookingData(ctx, cut);
        // The date and time button texts together give the yyyy. MM. dd. HH:mm form used to
        // compare the saved time.
        var when = Selects(cut)[1].TextContent + " " + Selects(cut)[2].TextContent;

        await Press(cut, "Next");
        Assert.EndsWith("/booking-summary", Uri(ctx));
        var summary = ctx.Render<BookingSummary>();
        // A slot taken meanwhile (one booking a clerk) fails the save and leaves no spinner; the next try saves.
        var slot = DateTime.ParseExact(when, "yyyy. MM. dd. HH:mm", null).ToString("s");
        // One booking for each clerk of branch 3 fills the chosen slot before the summary saves.
        foreach (var clerk in ctx.Store.Seed.Clerks.Where(c => c.BranchId == 3))
            ctx.Store.Save(new CreateBooking { BranchId = 3, ServiceId = 6, LanguageId = 1, EmailAddress = $"{clerk.Id}@example.org", BookingTime = slot }, false);
        await Press(summary, "Book the date");
        // The failed save must leave the loading flag cleared.
        Assert.False(ctx.Services.GetRequiredService<IStateService>().IsLoading);
        // Clearing the store frees the slot again, so the second press saves.
        ctx.Store.Bookings.Clear();
        await Press(summary, "Book the date");

        var booking = Assert.Single(ctx.Store.Bookings).Data;
        Assert.Equal((3, 6, "driver@example.org", when), (booking.BranchId, booking.ServiceId, booking.Email,
            booking.BookingTime?.ToString("yyyy. MM. dd. HH:mm")));
        var data = ctx.Store.BookingData[booking.Id];
        // HasBireg 1 follows the ticked checkbox, Palette 12 follows the typed number, and
        // VehicleType 4 is the value stored for the Trailer Truck choice.
        Assert.Equal(("ABC-123", "TRL-9", 1, 12, 4), (data.PlateNumber1, data.PlateNumber2, data.HasBireg, data.Palette, data.VehicleType));
        Assert.Equal(["PO-1", "PO-2"], data.OrderNumbers);
        // Files are stored per booking id, in upload order, with their content intact.
        Assert.Equal(["n1.pdf:note one", "n2.pdf:note two!"],
            ctx.Store.Files[booking.Id].Select(f => f.Name + ":" + Encoding.UTF8.GetString(f.Data)));
    }

    [Fact]
    public async Task Modification_link_reloads_the_booking_saves_it_and_deletes_it()
    {
        using var ctx = new AppTestContext(pridatro: true);
        // Seed takes the first free slot of branch 3.
        var seeded = Seed(ctx, 0);
        var cut = ctx.Render<BookingPage>(p => p.Add(x => x.ClientId, seeded.ClientId).Add(x => x.BookingId, seeded.Id).Add(x => x.Lang, "en"));
        // The form fills asynchronously from the stored booking data, so the test waits for the
        // first plate.
        cut.WaitForAssertion(() => Assert.Equal("ABC-123", Field(cut, "Truck Plate Number*").GetAttribute("value")), Wait);
        Assert.Equal("TRL-9", Field(cut, "Trailer Plate Number").GetAttribute("value"));
        Assert.Equal(["PO-1", "PO-2"], cut.FindAll("input[placeholder='Order Number*']").Select(i => i.GetAttribute("value")));
        // The select buttons read goods group, date, time and vehicle type in that order.
        Assert.Equal(["Goods delivery", seeded.BookingTime?.ToString("yyyy. MM. dd."), seeded.BookingTime?.ToString("HH:mm"), "Trailer Truck"],
            Selects(cut).Select(b => b.TextContent));

        await Fill(cut, "Truck Plate Number*", "XYZ-7");
        await Press(cut, "Next");
        await Press(ctx.Render<BookingSummary>(), "Book the date");
        // Saving a reloaded booking keeps its id instead of adding a second booking.
        Assert.Equal(seeded.Id, Assert.Single(ctx.Store.Bookings).Data.Id);
        Assert.Equal("XYZ-7", ctx.Store.BookingData[seeded.Id].PlateNumber1);

        // The back button only opens the Leave without saving dialog, so the URI stays at the
        // summary until Yes leads to premises.
        await Click(cut, () => cut.Find(".backButtonWrapper"));
        Assert.EndsWith("/booking-summary", Uri(ctx));
        await Click(cut, () => Button(Dialog(cut, "Leave without saving"), "Yes"));
        Assert.EndsWith("/premises", Uri(ctx));

        await Press(cut, "Delete");
        // Delete only asks for confirmation, and the booking is still stored.
        Assert.Single(ctx.Store.Bookings);
        await Click(cut, () => Button(Dialog(cut, "Are you sure you want to delete your booking?"), "Yes"));
        Assert.Empty(ctx.Store.Bookings);
        Assert.NotNull(Dialog(cut, "Booking successfully deleted"));
    }

    [Fact]
    public async Task Bookings_list_deletes_a_booking_and_reloads()
    {
        using var ctx = new AppTestContext(pridatro: true);
        var first = Seed(ctx, 0);
        var second = Seed(ctx, 1);
        var cut = ctx.Render<Bookings>(p => p.Add(x => x.ClientId, first.ClientId));
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindComponents<PridatroMyBookingDetails>().Count), Wait);

        // The card is chosen by model id, not by its position.
        var card = cut.FindComponents<PridatroMyBookingDetails>().Single(c => c.Instance.Model.Id == first.Id);
        await Press(card, "Delete");
        // Pressing Delete only opens the dialog, so both bookings remain until Yes.
        Assert.Equal(2, ctx.Store.Bookings.Count);
        await Click(card, () => Button(Dialog(card, "Are you sure you want to delete your booking?"), "Yes"));
        Assert.Equal(second.Id, Assert.Single(ctx.Store.Bookings).Data.Id);
        cut.WaitForAssertion(() => Assert.Equal(second.BookingCode,
            Assert.Single(cut.FindComponents<PridatroMyBookingDetails>()).Instance.Model.BookingCode), Wait);
    }

    [Fact]
    public async Task Empty_order_number_blocks_the_summary()
    {
        using var ctx = new AppTestContext(pridatro: true);
        var cut = ctx.Render<BookingPage>(p => p.Add(x => x.Id, 3));
        await Fill(cut, "Truck Plate Number*", "ABC-123");
        await Fill(cut, "Palette Number*", "3");
        await Fill(cut, "Order Number*", "PO-1");
        await Press(cut, "Add Order Number");
        await ChooseBookingData(ctx, cut);
        // The empty second order number is not flagged before Next is pressed.
        Assert.DoesNotContain("Order number is invalid", cut.Markup);

        await Press(cut, "Next");
        Assert.DoesNotContain("booking-summary", Uri(ctx));
        // Exactly one message is shown, for the one empty order number.
        Assert.Single(cut.FindAll(".validation-message"), m => m.TextContent == "Order number is invalid");

        await Fill(cut, "Order Number*", "PO-2", 1);
        await Press(cut, "Next");
        Assert.EndsWith("/booking-summary", Uri(ctx));
    }

    [Fact]
    public async Task Removed_delivery_note_leaves_the_others()
    {
        using var ctx = new AppTestContext(pridatro: true);
        var cut = ctx.Render<BookingPage>(p => p.Add(x => x.Id, 3));
        await cut.InvokeAsync(() => cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("a", "n1.pdf"),
            InputFileContent.CreateFromText("bb", "n2.pdf"), InputFileContent.CreateFromText("ccc", "n3.pdf")));
        cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll(".e-upload-file-list").Count), Wait);
        // Removes the middle file, n2.pdf.
        await Click(cut, () => cut.FindAll(".e-file-remove-btn")[1]);

        var summary = ctx.Render<BookingSummary>();
        // The delivery notes section opens from its header before the names are read.
        await Click(summary, () => summary.FindAll(".fw-bold.p-2").Single(d => d.TextContent.Contains("Delivery Notes")));
        Assert.Equal(["n1.pdf", "n3.pdf"], summary.FindAll(".p-3").Select(d => d.TextContent).Where(t => t.EndsWith(".pdf")));
    }

    private static string Uri(AppTestContext ctx) => ctx.Services.GetRequiredService<NavigationManager>().Uri;

    /// <summary>
    /// Returns the input at the given position among those with that placeholder, for repeated
    /// fields such as order numbers.
    /// </summary>
    private static IElement Field<T>(IRenderedComponent<T> cut, string placeholder, int index = 0) where T : IComponent =>
        cut.FindAll($"input[placeholder='{placeholder}']")[index];

    /// <summary>
    /// Matches the trimmed button text exactly. Single fails the test when there is no match or
    /// more than one.
    /// </summary>
    private static IElement Button(IElement root, string text) =>
        root.QuerySelectorAll("button").Single(b => b.TextContent.Trim() == text);

    /// <summary>
    /// Finds the one dialog whose text contains the given phrase.
    /// </summary>
    private static IElement Dialog<T>(IRenderedComponent<T> cut, string text) where T : IComponent =>
        cut.FindAll(".e-dialog").Single(d => d.TextContent.Contains(text));

    /// <summary>
    /// The four select buttons in order: goods group, date, time and vehicle type.
    /// </summary>
    private static IReadOnlyList<IElement> Selects(IRenderedComponent<BookingPage> cut) => cut.FindAll("button.custom-select-button");

    // Find and act run together on the renderer's dispatcher, so a render of the still-loading page can't stale the element.
    private static Task Click<T>(IRenderedComponent<T> cut, Func<IElement> find) where T : IComponent =>
        cut.InvokeAsync(() => find().ClickAsync(new MouseEventArgs()));

    /// <summary>
    /// Press fails unless exactly one button has the trimmed text.
    /// </summary>
    private static Task Press<T>(IRenderedComponent<T> cut, string text) where T : IComponent =>
        Click(cut, () => cut.FindAll("button").Single(b => b.TextContent.Trim() == text));

    /// <summary>
    /// InputAsync raises the input event the way typing does, so bound values update at once.
    /// </summary>
    private static Task Fill<T>(IRenderedComponent<T> cut, string placeholder, string value, int index = 0) where T : IComponent =>
        cut.InvokeAsync(() => Field(cut, placeholder, index).InputAsync(new ChangeEventArgs { Value = value }));

    /// <summary>Goods group, first free day, first free time (through the bottom popups) and the trailer truck.</summary>
    private static async Task ChooseBookingData(AppTestContext ctx, IRenderedComponent<BookingPage> cut)
    {
        // Wheel pickers take item 0, the first goods group.
        ctx.SelectedItem = 0;
        await Click(cut, () => Selects(cut)[0]);
        cut.WaitForAssertion(() => Assert.Contains("Goods delivery", cut.Find(".bottom-popup .wheel-item").TextContent), Wait);
        await Click(cut, () => cut.Find(".bottom-popup .pridatroButton"));
        await Click(cut, () => Selects(cut)[1]);
        // Waits until the calendar has drawn its days.
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll(".e-day")), Wait);
        // If the shown month has no enabled day, the calendar moves one month ahead and takes the
        // first enabled day there.
        if (cut.FindAll(".e-day:not(.e-disabled)").Count == 0)
            await Click(cut, () => cut.Find(".e-next"));
        await Click(cut, () => cut.FindAll(".e-day:not(.e-disabled)")[0]);
        await Click(cut, () => cut.Find(".bottom-popup .pridatroButton"));
        await Click(cut, () => Selects(cut)[2]);
        // The time popup is confirmed with its preselected time.
        await Click(cut, () => cut.Find(".bottom-popup .pridatroButton"));
        await Click(cut, () => Selects(cut)[3]);
        await Click(cut, () => cut.FindAll(".e-dialog .shadow").Single(d => d.TextContent.Trim() == "Trailer Truck"));
        await Click(cut, () => cut.Find(".e-dialog .pridatroButton"));
    }

    /// <summary>A stored booking at branch 3 (nth free slot) with its booking data, as a finished booking leaves it.</summary>
    private static MainframeBooking Seed(AppTestContext ctx, int nth)
    {
        // Free times of all free days of branch 3, service 6 from today are flattened into one
        // list. Nth counts only times that still have a free place when the query runs.
        var slot = ctx.Store.FreeDays(3, 6, 0, DateTime.Now.ToString("yyyyMMdd"))
            .SelectMany(d => d.FreeTimes).Where(t => t.FreePlacesCount > 0).ElementAt(nth).Time;
        var booking = ctx.Store.Save(new CreateBooking
        {
            BranchId = 3, ServiceId = 6, LanguageId = 1, EmailAddress = "driver@example.org", BookingTime = slot.ToString("yyyy-MM-ddTHH:mm:ss")
        }, false);
        ctx.Store.SetBookingData(new BookingData
        {
            BookingId = booking.Id, ClientId = booking.ClientId, PlateNumber1 = "ABC-123", PlateNumber2 = "TRL-9",
            HasBireg = 1, Palette = 12, VehicleType = 4, OrderNumbers = ["PO-1", "PO-2"]
        });
        return booking;
    }
}
