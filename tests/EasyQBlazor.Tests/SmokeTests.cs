using Bunit;
using EasyQBlazor.Pages;
using Xunit;

namespace EasyQBlazor.Tests;

public class SmokeTests
{
    [Fact]
    public void Map_lists_branches()
    {
        using var ctx = new AppTestContext();
        var cut = ctx.Render<Map>();
        Assert.Contains("City Centre Office", cut.Markup);
    }
}
