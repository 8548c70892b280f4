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
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

    [Fact]
    public async Task Premises_lists_branches_and_downloads_privacy_notice()
    {
        using var ctx = new AppTestContext(pridatro: true);
        var cut = ctx.Render<Premises>();
        cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll(".branchCard").Count), Wait);
        Assert.Contains("North Depot", cut.FindAll(".branchCard")[2].TextContent);
        cut.FindAll(".branchCard")[2].Click();
        Assert.EndsWith("/booking/3", Uri(ctx));

        await cut.FindAll(".language-button").Single(b => b.TextContent == "DE").ClickAsync(new MouseEventArgs());
        await cut.Find(".pridatroButtonWhite").ClickAsync(new MouseEventArgs());
        var call = Assert.Single(ctx.JSInterop.Invocations["saveAsFile"]);
        var pdf = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "wwwroot", "privacypolicy", "de.pdf"));
        Assert.Equal(["Datenschutzhinweis.pdf", Convert.ToBase64String(pdf)], call.Arguments.Take(2));
    }

    [Fact]
    public async Task Booking_is_saved_with_its_data_and_delivery_notes()
    {
        using var ctx = new AppTestContext(pridatro: true);
        var cut = Open(ctx);
        Type(cut, "Truck Plate Number*", "ABC-123");
        Type(cut, "Trailer Plate Number", "TRL-9");
        Type(cut, "E-mail", "driver@example.org");
        cut.Find("input.pridatroCheckbox").Change(true);
        Type(cut, "Palette Number*", "12");
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("note one", "n1.pdf"),
            InputFileContent.CreateFromText("note two!", "n2.pdf"));
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".e-upload-file-list").Count), Wait);
        Type(cut, "Order Number*", "PO-1");
        Button(cut, "Add Order Number").Click();
        cut.FindAll("input[placeholder='Order Number*']")[1].Input("PO-2");
        await ChooseBookingData(ctx, cut);
        var when = Selects(cut)[1].TextContent + " " + Selects(cut)[2].TextContent;

        await Button(cut, "Next").ClickAsync(new MouseEventArgs());
        Assert.EndsWith("/booking-summary", Uri(ctx));
        var summary = ctx.Render<BookingSummary>();
        await Button(summary, "Book the date").ClickAsync(new MouseEventArgs());

        var booking = Assert.Single(ctx.Store.Bookings).Data;
        Assert.Equal((3, 6, "driver@example.org", when), (booking.BranchId, booking.ServiceId, booking.Email,
            booking.BookingTime?.ToString("yyyy. MM. dd. HH:mm")));
        var data = ctx.Store.BookingData[booking.Id];
        Assert.Equal(("ABC-123", "TRL-9", 1, 12, 4), (data.PlateNumber1, data.PlateNumber2, data.HasBireg, data.Palette, data.VehicleType));
        Assert.Equal(["PO-1", "PO-2"], data.OrderNumbers);
        Assert.Equal(["n1.pdf:note one", "n2.pdf:note two!"],
            ctx.Store.Files[booking.Id].Select(f => f.Name + ":" + Encoding.UTF8.GetString(f.Data)));
    }

    [Fact]
    public async Task Modification_link_reloads_the_booking_saves_it_and_deletes_it()
    {
        using var ctx = new AppTestContext(pridatro: true);
        var seeded = Seed(ctx, 0);
        var cut = ctx.Render<BookingPage>(p => p.Add(x => x.ClientId, seeded.ClientId).Add(x => x.BookingId, seeded.Id).Add(x => x.Lang, "en"));
        cut.WaitForAssertion(() => Assert.Equal("ABC-123", Field(cut, "Truck Plate Number*").GetAttribute("value")), Wait);
        Assert.Equal("TRL-9", Field(cut, "Trailer Plate Number").GetAttribute("value"));
        Assert.Equal(["PO-1", "PO-2"], cut.FindAll("input[placeholder='Order Number*']").Select(i => i.GetAttribute("value")));
        Assert.Equal(["Goods delivery", seeded.BookingTime?.ToString("yyyy. MM. dd."), seeded.BookingTime?.ToString("HH:mm"), "Trailer Truck"],
            Selects(cut).Select(b => b.TextContent));

        Field(cut, "Truck Plate Number*").Input("XYZ-7");
        await Button(cut, "Next").ClickAsync(new MouseEventArgs());
        await Button(ctx.Render<BookingSummary>(), "Book the date").ClickAsync(new MouseEventArgs());
        Assert.Equal(seeded.Id, Assert.Single(ctx.Store.Bookings).Data.Id);
        Assert.Equal("XYZ-7", ctx.Store.BookingData[seeded.Id].PlateNumber1);

        cut.Find(".backButtonWrapper").Click();
        Assert.EndsWith("/booking-summary", Uri(ctx));
        await Button(Dialog(cut, "Leave without saving"), "Yes").ClickAsync(new MouseEventArgs());
        Assert.EndsWith("/premises", Uri(ctx));

        Button(cut, "Delete").Click();
        Assert.Single(ctx.Store.Bookings);
        await Button(Dialog(cut, "Are you sure you want to delete your booking?"), "Yes").ClickAsync(new MouseEventArgs());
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

        var card = cut.FindComponents<PridatroMyBookingDetails>().Single(c => c.Instance.Model.Id == first.Id);
        Button(card, "Delete").Click();
        Assert.Equal(2, ctx.Store.Bookings.Count);
        await Button(Dialog(card, "Are you sure you want to delete your booking?"), "Yes").ClickAsync(new MouseEventArgs());
        Assert.Equal(second.Id, Assert.Single(ctx.Store.Bookings).Data.Id);
        cut.WaitForAssertion(() => Assert.Equal(second.BookingCode,
            Assert.Single(cut.FindComponents<PridatroMyBookingDetails>()).Instance.Model.BookingCode), Wait);
    }

    [Fact]
    public async Task Empty_order_number_blocks_the_summary()
    {
        using var ctx = new AppTestContext(pridatro: true);
        var cut = Open(ctx);
        Type(cut, "Truck Plate Number*", "ABC-123");
        Type(cut, "Palette Number*", "3");
        Type(cut, "Order Number*", "PO-1");
        Button(cut, "Add Order Number").Click();
        await ChooseBookingData(ctx, cut);
        Assert.DoesNotContain("Order number is invalid", cut.Markup);

        await Button(cut, "Next").ClickAsync(new MouseEventArgs());
        Assert.DoesNotContain("booking-summary", Uri(ctx));
        Assert.Single(cut.FindAll(".validation-message"), m => m.TextContent == "Order number is invalid");

        cut.FindAll("input[placeholder='Order Number*']")[1].Input("PO-2");
        await Button(cut, "Next").ClickAsync(new MouseEventArgs());
        Assert.EndsWith("/booking-summary", Uri(ctx));
    }

    [Fact]
    public void Removed_delivery_note_leaves_the_others()
    {
        using var ctx = new AppTestContext(pridatro: true);
        var cut = Open(ctx);
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("a", "n1.pdf"),
            InputFileContent.CreateFromText("bb", "n2.pdf"), InputFileContent.CreateFromText("ccc", "n3.pdf"));
        cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll(".e-upload-file-list").Count), Wait);
        cut.FindAll(".e-file-remove-btn")[1].Click();

        var summary = ctx.Render<BookingSummary>();
        summary.FindAll(".fw-bold.p-2").Single(d => d.TextContent.Contains("Delivery Notes")).Click();
        Assert.Equal(["n1.pdf", "n3.pdf"], summary.FindAll(".p-3").Select(d => d.TextContent).Where(t => t.EndsWith(".pdf")));
    }

    private static IRenderedComponent<BookingPage> Open(AppTestContext ctx)
    {
        var cut = ctx.Render<BookingPage>(p => p.Add(x => x.Id, 3));
        cut.WaitForState(() => !ctx.Services.GetRequiredService<IStateService>().IsLoading, Wait);
        return cut;
    }

    private static string Uri(AppTestContext ctx) => ctx.Services.GetRequiredService<NavigationManager>().Uri;

    private static IElement Field(IRenderedComponent<BookingPage> cut, string placeholder) =>
        cut.Find($"input[placeholder='{placeholder}']");

    private static void Type(IRenderedComponent<BookingPage> cut, string placeholder, string value) =>
        Field(cut, placeholder).Input(value);

    private static IElement Button<T>(IRenderedComponent<T> cut, string text) where T : IComponent =>
        cut.FindAll("button").Single(b => b.TextContent == text);

    private static IElement Button(IElement root, string text) =>
        root.QuerySelectorAll("button").Single(b => b.TextContent == text);

    private static IElement Dialog<T>(IRenderedComponent<T> cut, string text) where T : IComponent =>
        cut.FindAll(".e-dialog").Single(d => d.TextContent.Contains(text));

    private static IReadOnlyList<IElement> Selects(IRenderedComponent<BookingPage> cut) =>
        cut.FindAll("button.custom-select-button");

    /// <summary>Goods group, first free day, first free time (through the bottom popups) and the trailer truck.</summary>
    private static async Task ChooseBookingData(AppTestContext ctx, IRenderedComponent<BookingPage> cut)
    {
        ctx.SelectedItem = 0;
        Selects(cut)[0].Click();
        cut.WaitForAssertion(() => Assert.Contains("Goods delivery", cut.Find(".bottom-popup .wheel-item").TextContent), Wait);
        await cut.Find(".bottom-popup .pridatroButton").ClickAsync(new MouseEventArgs());
        Selects(cut)[1].Click();
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll(".e-day")), Wait);
        if (cut.FindAll(".e-day:not(.e-disabled)").Count == 0)
            cut.Find(".e-next").Click();
        cut.FindAll(".e-day:not(.e-disabled)")[0].Click();
        await cut.Find(".bottom-popup .pridatroButton").ClickAsync(new MouseEventArgs());
        Selects(cut)[2].Click();
        await cut.Find(".bottom-popup .pridatroButton").ClickAsync(new MouseEventArgs());
        Selects(cut)[3].Click();
        cut.FindAll(".e-dialog .shadow").Single(d => d.TextContent.Trim() == "Trailer Truck").Click();
        cut.Find(".e-dialog .pridatroButton").Click();
    }

    /// <summary>A stored booking at branch 3 (nth free slot) with its booking data, as a finished booking leaves it.</summary>
    private static MainframeBooking Seed(AppTestContext ctx, int nth)
    {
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
