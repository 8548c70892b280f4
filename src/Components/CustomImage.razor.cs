/*
 * Renders a fixed 280×89 pixel box whose background comes from a CSS custom property, so the
 * stylesheet or theme chooses the image instead of a URL passed in.
 */
using EasyQBlazor.Components.Base;
using EasyQBlazor.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EasyQBlazor.Components;

public class CustomImage : BaseComponent
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "background:var(" + SrcCssVariable + ");width:280px;height:89px;");
        builder.CloseElement();
    }

    /// <summary>
    /// Expects the property name with its leading dashes: "--brand-logo" produces
    /// background:var(--brand-logo);. The value is concatenated without checks, so null produces
    /// var().
    /// </summary>
    [Parameter] public string SrcCssVariable { get; set; }

    [Inject] private IWareHouseApi _wareHouseApi { get; set; }

    [Inject] private IETicketApi _eticketApi { get; set; }

    [Inject] private IBookingApi _bookingApi { get; set; }

    [Inject] private IStateService _stateService { get; set; }

    [Inject] private NavigationManager _navigationManager { get; set; }

    [Inject] private Microsoft.Extensions.Configuration.IConfiguration _config { get; set; }

    [Inject] private Microsoft.JSInterop.IJSRuntime _jsRuntime { get; set; }

    [Inject] private Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; }

    [Inject] private BlazorLocalizerService.Interfaces.IBlazorLocalizer _translate { get; set; }
}
