/*
 * Shows an empty-state card with an image area, a title, a description and a fixed "Book a ticket"
 * button. Title and Description come from parameters. Clicking the button runs OnButtonClick,
 * which only forwards to the parent's OnClick.
 */
using System.Threading.Tasks;
using Blazored.LocalStorage;
using BlazorLocalizerService.Interfaces;
using EasyQBlazor.Components.Base;
using EasyQBlazor.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;

namespace EasyQBlazor.Components;

public class NoTicket : BaseComponent
{
    /// <summary>
    /// Added as a valueless attribute to each emitted element and inside the image markup string,
    /// so all of them carry the same marker.
    /// </summary>
    private const string ScopeId = "b-uf4gokxbdo";

    [Parameter] public string ImageSrc { get; set; }
    [Parameter] public string Title { get; set; }
    [Parameter] public string Description { get; set; }
    [Parameter] public EventCallback OnClick { get; set; }

    [Inject] private IWareHouseApi _wareHouseApi { get; set; }
    [Inject] private IETicketApi _eticketApi { get; set; }
    [Inject] private IBookingApi _bookingApi { get; set; }
    [Inject] private IStateService _stateService { get; set; }
    [Inject] private NavigationManager _navigationManager { get; set; }
    [Inject] private IConfiguration _config { get; set; }
    [Inject] private IJSRuntime _jsRuntime { get; set; }
    [Inject] private ILocalStorageService _localStorage { get; set; }
    [Inject] private IBlazorLocalizer _translate { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex cardWrapper");
        builder.AddAttribute(2, ScopeId);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "d-flex flex-column align-items-center flex-fill p-5");
        builder.AddAttribute(5, ScopeId);
        // Raw markup with no content of its own; it carries only its classes and the scope
        // attribute.
        builder.AddMarkupContent(6, $"<div class=\"d-flex cardImg\" {ScopeId}></div>");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "d-flex p-2");
        builder.AddAttribute(9, ScopeId);
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "cardTitle");
        builder.AddAttribute(12, ScopeId);
        // Title and Description are added as text content, so any markup in them is shown
        // literally rather than parsed.
        builder.AddContent(13, Title);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "d-flex p-2");
        builder.AddAttribute(17, ScopeId);
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "cardDescription");
        builder.AddAttribute(20, ScopeId);
        builder.AddContent(21, Description);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "d-flex w-100 m-4");
        builder.AddAttribute(25, ScopeId);
        builder.OpenComponent<CustomButton>(26);
        builder.AddAttribute(27, "OnClick", EventCallback.Factory.Create(this, OnButtonClick));
        // The label is always the translated "Book a ticket", whatever the Title is.
        builder.AddAttribute(28, "Text", _translate["Book a ticket"]);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Awaits the parent's callback; when the parent set no OnClick, InvokeAsync completes without
    /// doing anything.
    /// </summary>
    private async Task OnButtonClick()
    {
        await OnClick.InvokeAsync();
    }
}
