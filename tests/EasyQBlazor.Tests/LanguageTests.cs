using Bunit;
using EasyQBlazor.Pages;
using Xunit;

namespace EasyQBlazor.Tests;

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
}
