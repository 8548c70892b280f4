/*
 * Renders a clickable back control: an outer div holding a left-chevron icon and a text label,
 * with Text filling the label. A click anywhere in the div invokes the parent's OnClick callback.
 * An optional PridatroColor parameter overrides the colour of both the icon and the label.
 */
using EasyQBlazor.Components.Base;
using EasyQBlazor.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;

namespace EasyQBlazor.Components;

public class BackButton : BaseComponent
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex justify-content-center align-items-center backButtonWrapper");
        // The parent's OnClick EventCallback is wrapped as a MouseEventArgs handler on the outer
        // div, so clicks on the icon or the label also reach it.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "backButtonIcon oi oi-chevron-left");
        // Without a PridatroColor an empty style attribute is written and the stylesheet colour
        // applies; with one, the colour is forced with !important.
        builder.AddAttribute(6, "style", !string.IsNullOrEmpty(PridatroColor) ? "color: " + PridatroColor + " !important;" : "");
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n    ");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "backButtonText");
        // Same colour rule as the icon, so the icon and the label always share one colour; for
        // example, PridatroColor "#fff" gives "color: #fff !important;".
        builder.AddAttribute(11, "style", !string.IsNullOrEmpty(PridatroColor) ? "color: " + PridatroColor + " !important;" : "");
        builder.AddContent(13, Text);
        builder.CloseElement();
        builder.CloseElement();
    }

    [Parameter] public string Text { get; set; }

    [Parameter] public EventCallback OnClick { get; set; }

    private async Task OnButtonClick()
    {
        await OnClick.InvokeAsync();
    }

    /// <summary>
    /// A null or empty value leaves styling to the stylesheet. Any other value is inserted as-is
    /// into the inline CSS color declaration.
    /// </summary>
    [Parameter] public string PridatroColor { get; set; }

    [Inject] private IWareHouseApi _wareHouseApi { get; set; }

    [Inject] private IETicketApi _eticketApi { get; set; }

    [Inject] private IBookingApi _bookingApi { get; set; }

    [Inject] private IStateService _stateService { get; set; }

    [Inject] private NavigationManager _navigationManager { get; set; }

    [Inject] private IConfiguration _config { get; set; }

    [Inject] private IJSRuntime _jsRuntime { get; set; }

    [Inject] private Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; }

    [Inject] private BlazorLocalizerService.Interfaces.IBlazorLocalizer _translate { get; set; }
}
