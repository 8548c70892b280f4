/*
 * Displays a full-overlay Fabric spinner whose visibility mirrors the shared IsLoading flag in
 * IStateService, so code that sets that flag shows or hides it. Visibility changes raised by the
 * spinner are written back to the same flag. The component subscribes to IsLoadingChanged when it
 * initialises and unsubscribes when it is disposed, so it redraws whenever the flag changes
 * elsewhere.
 */
using Blazored.LocalStorage;
using BlazorLocalizerService.Interfaces;
using EasyQBlazor.Components.Base;
using EasyQBlazor.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Spinner;

namespace EasyQBlazor.Components;

public class CustomSpinner : BaseComponent
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfSpinner>(0);
        builder.AddAttribute(1, "Size", "50");
        builder.AddAttribute(2, "Label", Text);
        builder.AddAttribute(3, "Type", SpinnerType.Fabric);
        builder.AddAttribute(4, "CssClass", "e-spin-overlay");
        builder.AddAttribute(5, "Visible", _stateService.IsLoading);
        // This is the write-back half of the binding: when the spinner reports a new visibility,
        // that value replaces IsLoading in the shared state service.
        builder.AddAttribute(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _stateService.IsLoading = value));
        builder.CloseComponent();
    }

    [Parameter] public string Text { get; set; }

    protected override void OnInitialized()
    {
        // Re-renders whenever the shared loading flag changes; the handler is removed in Dispose.
        _stateService.IsLoadingChanged += StateHasChanged;
    }

    public override void Dispose()
    {
        // Removing the handler stops the state service from holding a reference to this disposed
        // component and calling StateHasChanged on it.
        _stateService.IsLoadingChanged -= StateHasChanged;
        base.Dispose();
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
