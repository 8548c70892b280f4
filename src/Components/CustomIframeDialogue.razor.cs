/*
 * Shows a modal Syncfusion dialog sized 80vw by 80vh, whose body is an iframe loading the address
 * in the termsAndConditionsUrl setting. Visibility is a two-way parameter pair, IsVisible and
 * IsVisibleChanged, so a parent can bind it with @bind-IsVisible. The header holds a BackButton
 * labelled with the translated "Close", which hides the dialog through CloseModal. A style block
 * after the dialog widens the popup's maximum width and sets the content padding.
 */
using Blazored.LocalStorage;
using BlazorLocalizerService.Interfaces;
using EasyQBlazor.Components.Base;
using EasyQBlazor.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Popups;

namespace EasyQBlazor.Components;

public class CustomIframeDialogue : BaseComponent
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddAttribute(1, "Width", "80vw");
        builder.AddAttribute(2, "Height", "80vh");
        builder.AddAttribute(3, "IsModal", true);
        builder.AddAttribute(4, "Visible", IsVisible);
        // Two-way binding keeps IsVisible in step when the dialog closes itself, and the parent
        // is notified through IsVisibleChanged.
        builder.AddAttribute(5, "VisibleChanged", EventCallback.Factory.Create<bool>(this, async value => { IsVisible = value; await IsVisibleChanged.InvokeAsync(value); }));
        // DialogTemplates splits the dialog body into a Header fragment and a Content fragment.
        // Each is a lambda over this component, so it reads _translate and _config whenever the
        // dialog renders that fragment.
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.OpenComponent<DialogTemplates>(7);
            childBuilder.AddAttribute(8, "Header", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenElement(9, "div");
                headerBuilder.AddAttribute(10, "class", "d-flex justify-content-start");
                headerBuilder.AddAttribute(11, "style", "color:var(--title-text-color)!important");
                headerBuilder.OpenComponent<BackButton>(12);
                headerBuilder.AddAttribute(13, "OnClick", EventCallback.Factory.Create(this, CloseModal));
                headerBuilder.AddAttribute(14, "Text", _translate["Close"]);
                headerBuilder.CloseComponent();
                headerBuilder.CloseElement();
            }));
            childBuilder.AddAttribute(15, "Content", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenElement(16, "iframe");
                contentBuilder.AddAttribute(17, "style", "width:100%;height:100%;");
                // The URL is read from configuration on every render of the content fragment, not
                // stored in the component.
                contentBuilder.AddAttribute(18, "src", _config.GetValue<string>("termsAndConditionsUrl"));
                contentBuilder.CloseElement();
            }));
            childBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(19, "\r\n\r\n");
        // These rules target Syncfusion's .e-dialog classes in the page's stylesheet scope, not
        // only this instance. The popup's max-width is raised to 80vw to match the Width set
        // above, and the content gets 10px padding over a transparent background.
        builder.AddMarkupContent(20, "<style>\r\n    .e-dialog.e-popup {\r\n        max-width:80vw!important;\r\n    }\r\n\r\n    .e-dialog .e-dlg-content {\r\n        background-color: transparent;\r\n        padding: 10px !important;\r\n    }\r\n</style>");
    }

    [Parameter] public bool IsVisible { get; set; }

    [Parameter] public EventCallback<bool> IsVisibleChanged { get; set; }

    /// <summary>
    /// Called by the header's back button. Setting IsVisible locally hides the dialog on this
    /// component's next render. The parent then receives false through IsVisibleChanged, so a bound
    /// parent field stays in step.
    /// </summary>
    private async Task CloseModal()
    {
        IsVisible = false;
        await IsVisibleChanged.InvokeAsync(IsVisible);
    }

    [Inject] private IWareHouseApi _wareHouseApi { get; set; }

    [Inject] private IETicketApi _eticketApi { get; set; }

    [Inject] private IBookingApi _bookingApi { get; set; }

    [Inject] private IStateService _stateService { get; set; }

    [Inject] private NavigationManager _navigationManager { get; set; }

    [Inject] private IConfiguration _config { get; set; }

    [Inject] private IJSRuntime _jsRuntime { get; set; }

    [Inject] private ILocalStorageService _localStorage { get; set; }

    [Inject] private IBlazorLocalizer _translate { get; set; }
}
