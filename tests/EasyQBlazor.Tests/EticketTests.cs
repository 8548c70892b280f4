/*
 * Exercises the e-ticket pages with bUnit. The tests draw a ticket, list a stored ticket on
 * BranchAction and take it through activation, arrival and deletion, validate the contact fields,
 * and check a branch with no e-ticket services. Drawn tickets live in the store and in local
 * storage under "e-tickets", and the tests seed or read both. Fill does the steps the draw tests
 * share: it picks a service, enters contact data and ticks the terms checkbox.
 */
using System.Text.Json;
using Bunit;
using CDSBooking.Api.Dto.Eticket;
using EasyQBlazor.Interfaces;
using EasyQBlazor.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace EasyQBlazor.Tests;

public class EticketTests
{
    [Fact]
    public void Eticket_is_drawn()
    {
        using var ctx = new AppTestContext();
        var cut = ctx.Render<Eticket>(p => p.Add(x => x.Id, 1));
        Fill(ctx, cut);
        cut.Tap("Get your e-Ticket");

        cut.WaitForAssertion(() => Assert.Equal("A001", cut.Find(".ticketNumber").TextContent), PlainUi.Wait);
        var stored = Assert.Single(ctx.Stored<List<ETicketResult>>("e-tickets")).TicketInfo;
        var ticket = Assert.Single(ctx.Store.Tickets);
        // The ticket kept in local storage must match the store's ticket, drawn at branch 1 for
        // the service named Passport.
        Assert.Equal((ticket.Info.Id, 1, "Passport"), (stored.Id, ticket.BranchId, stored.ServiceName));
    }

    [Fact]
    public void Eticket_is_listed_activated_marked_arrived_and_deleted()
    {
        using var ctx = new AppTestContext();
        // A ticket for another address is drawn first, so the second becomes A002 with one person
        // waiting. Only the second ticket is put into local storage.
        ctx.Store.CreateTicket(new CreateTicket { BranchId = 1, ServiceId = 1, EmailAddress = "other@example.org" });
        var drawn = ctx.Store.CreateTicket(new CreateTicket { BranchId = 1, ServiceId = 2, EmailAddress = "jane@example.org" });
        ctx.LocalStorage["e-tickets"] = JsonSerializer.Serialize(new[] { drawn });
        // Index 1 is the second created ticket, the one kept in local storage.
        var ticket = ctx.Store.Tickets[1];

        var list = ctx.Render<BranchAction>(p => p.Add(x => x.Id, 0));
        list.WaitForAssertion(() => Assert.Equal(("A002", "Waiting", "1"), (list.Row("Number"), list.Row("Status"), list.Row("People Waiting"))), PlainUi.Wait);
        Assert.DoesNotContain(list.FindAll("button"), b => b.TextContent == "I arrived");
        list.Tap("Activate");
        Assert.EndsWith($"/e-ticket-activation/{ticket.Info.ClientHashedId}/{ticket.Info.Id}", ctx.Uri());

        var activation = ctx.Render<EticketActivation>(p => p.Add(x => x.ClientId, ticket.Info.ClientHashedId).Add(x => x.Id, ticket.Info.Id));
        activation.Type("Activation code", ticket.ActivationCode);
        activation.Tap("Activate");
        activation.WaitForAssertion(() => Assert.Equal(1, ticket.Info.Activated), PlainUi.Wait);

        list = ctx.Render<BranchAction>(p => p.Add(x => x.Id, 0));
        list.Tap("I arrived");
        list.WaitForAssertion(() => Assert.Equal(1, ticket.Info.ClientArrived), PlainUi.Wait);
        list.Tap("Delete");
        list.WaitForAssertion(() => Assert.Contains("You don't have any e-ticket", list.Markup), PlainUi.Wait);
        Assert.DoesNotContain(ticket, ctx.Store.Tickets);
    }

    /// <summary>
    /// Each row gives the field to type into, its value, whether the e-mail field is enabled, and
    /// the single message expected. A null message means no message at all.
    /// </summary>
    [Theory]
    [InlineData("E-mail", "jane@", true, "Invalid e-mail address")]
    [InlineData("Phone", "12ab", true, "Invalid phone number")]
    [InlineData("Phone", "", true, "This field is required")]
    [InlineData("E-mail", "jane@", false, null)]
    [InlineData("E-mail", "jane@example.org", true, null)]
    public void Contact_data_is_validated(string field, string value, bool enabled, string message)
    {
        using var ctx = new AppTestContext();
        // With only PhoneNumber enabled, the bad address goes straight into the state model
        // instead of the form, and it must produce no message.
        if (!enabled)
        {
            ctx.Services.GetRequiredService<IStateService>().EnabledEticketFields.Value = "PhoneNumber";
            ctx.Services.GetRequiredService<IStateService>().CurrentEticketModel.EmailAddress = value;
        }
        var cut = ctx.Render<Eticket>(p => p.Add(x => x.Id, 1));
        Fill(ctx, cut, enabled);
        if (enabled)
            cut.Type(field, value);

        cut.ShowsOnly(message, "Get your e-Ticket");
    }

    [Fact]
    public void Branch_without_eticket_services_says_none_can_be_drawn()
    {
        using var ctx = new AppTestContext();
        // Branch 3 offers no e-ticket services, so the form has no inputs.
        var cut = ctx.Render<Eticket>(p => p.Add(x => x.Id, 3));
        cut.WaitForAssertion(() => Assert.Contains("Eticket cannot be drawn", cut.Markup), PlainUi.Wait);
        Assert.Empty(cut.FindAll("input"));
    }

    /// <summary>Passport, a phone number, the e-mail when shown, and the terms.</summary>
    private static void Fill(AppTestContext ctx, IRenderedComponent<Eticket> cut, bool email = true)
    {
        cut.ClickWhen(() => cut.FindAll(".custom-select-button").FirstOrDefault());
        // Item 0 is taken from the service picker, which the draw test expects to be Passport.
        ctx.SelectedItem = 0;
        cut.Tap("Select");
        cut.Type("Phone", "+4915112345678");
        if (email)
            cut.Type("E-mail", "jane@example.org");
        // The helper is synchronous, so the checkbox change is dispatched through InvokeAsync and
        // waited for.
        cut.InvokeAsync(() => cut.Find(".custom-checkbox input").Change(true)).GetAwaiter().GetResult();
    }
}
