/*
 * Checks the map page's branch cards and the links from them to branch actions, booking and
 * e-ticket pages. It also checks that a token in the map URL limits the listed branches, stays in
 * the state service, and prefills the personal data on the booking page.
 */
using Bunit;
using EasyQBlazor.Interfaces;
using EasyQBlazor.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace EasyQBlazor.Tests;

public class MapAndBranchTests
{
    [Fact]
    public void Map_leads_to_the_branch_actions()
    {
        using var ctx = new AppTestContext();
        var map = ctx.Render<Map>();
        Assert.Equal(["City Centre Office", "Harbour Office", "North Depot"], map.FindAll(".cardTitle").Select(x => x.TextContent));
        // The second branch button belongs to Harbour Office, branch 2, as the URI check shows.
        map.ClickWhen(() => map.FindAll(".branch-button")[1]);
        Assert.EndsWith("/branchaction/2", ctx.Uri());

        var action = ctx.Render<BranchAction>(p => p.Add(x => x.Id, 2));
        Assert.Equal("Harbour Office", action.Find(".cardTitle").TextContent);
        action.Tap("Booking");
        Assert.EndsWith("/booking/2", ctx.Uri());
        action.Tap("E-ticket");
        Assert.EndsWith("/e-ticket/2", ctx.Uri());
    }

    [Fact]
    public void Token_lists_its_branches_and_fills_the_personal_data()
    {
        using var ctx = new AppTestContext();
        // The token is read from the query string, so the navigation has to happen before the map
        // renders.
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("map?token=syriro-token-1");
        var map = ctx.Render<Map>();
        // Only two of the three branches belong to this token.
        map.WaitForAssertion(() => Assert.Equal(["City Centre Office", "Harbour Office"], map.FindAll(".cardTitle").Select(x => x.TextContent)), PlainUi.Wait);
        Assert.Equal("syriro-token-1", ctx.Services.GetRequiredService<IStateService>().CurrentSyriroToken);

        var cut = ctx.Render<Booking>(p => p.Add(x => x.Id, 1));
        // Reads the value attribute of the input with the given placeholder.
        string Field(string placeholder) => cut.Find($"input[placeholder='{placeholder}']").GetAttribute("value");
        cut.WaitForAssertion(() => Assert.Equal("Mustermann", Field("Last Name")), PlainUi.Wait);
        Assert.Equal(("Max", "max@example.org", "+491701234567", "C-1001"), (Field("First Name"), Field("E-mail"), Field("Phone"), Field("Customer ID")));
    }
}
