/*
 * Renders the popup footer's single "Select" button. On click it closes the popup, asks the page's
 * JavaScript for the chosen item's index, and passes that index to the parent. The isPridatro
 * setting decides which button component appears, but both get the same handler and the same
 * translated label. The closing callback comes as a cascading value named OnClose from an
 * enclosing component.
 */
using Blazored.LocalStorage;
using BlazorLocalizerService.Interfaces;
using EasyQBlazor.Components.Pridatro;
using EasyQBlazor.Components.Base;
using EasyQBlazor.Enums;
using EasyQBlazor.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;

namespace EasyQBlazor.Components;

public class BottomPopupFooter : BaseComponent
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The isPridatro configuration flag picks the styled button; a missing key reads as false,
        // giving the default CustomButton.
        if (_config.GetValue<bool>("isPridatro"))
        {
            builder.OpenComponent<PridatroButton>(0);
            builder.AddAttribute(1, "Style", PridatroButtonStyle.LightBlue);
            builder.AddAttribute(2, "OnClick", EventCallback.Factory.Create(this, OnItemSelected));
            builder.AddAttribute(3, "Text", _translate["Select"]);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<CustomButton>(4);
        builder.AddAttribute(5, "IsOrangeButton", false);
        builder.AddAttribute(6, "Text", _translate["Select"]);
        builder.AddAttribute(7, "OnClick", EventCallback.Factory.Create(this, OnItemSelected));
        builder.CloseComponent();
    }

    [CascadingParameter(Name = "OnClose")] public Func<Task> OnClose { get; set; }

    /// <summary>
    /// Receives the non-negative index returned by the getSelectedItem JavaScript function.
    /// </summary>
    [Parameter] public EventCallback<int> ItemSelected { get; set; }

    /// <summary>
    /// The order is fixed: the popup is closed through the cascaded OnClose before getSelectedItem
    /// is called, and ItemSelected fires only after that call returns. A negative index means
    /// nothing was selected, and the parent is not notified. An index of 0 or more is passed on, so
    /// 3 becomes ItemSelected(3).
    /// </summary>
    private async Task OnItemSelected()
    {
        await OnClose.Invoke();
        var ret = await _jsRuntime.InvokeAsync<int>("getSelectedItem");

        if (ret < 0) return;

        await ItemSelected.InvokeAsync(ret);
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
