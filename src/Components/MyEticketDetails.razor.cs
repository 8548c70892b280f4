/*
 * Renders one e-ticket as a collapsible card: a clickable header showing the creation time toggles
 * the details, which combine fields of Model with a status fetched from the e-ticket API.
 * OnInitializedAsync loads that status once, and the refresh button reloads it through the same
 * GetTicketStatus. IsValidTicket, the fetched status and the Model flags decide which action
 * buttons appear. Deleting reports its outcome to the parent through RefreshAndShowPopup, while
 * arriving and activating do not notify it.
 */
using System;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using BlazorLocalizerService.Interfaces;
using CDS.CommonClasses.Data;
using CDS.CommonClasses.Enums;
using CDSBooking.Api.Dto;
using EasyQBlazor.Components.Base;
using EasyQBlazor.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;

namespace EasyQBlazor.Components;

public class MyEticketDetails : BaseComponent
{
    private const string ScopeId = "b-a7hnpbjsu7";

    [Parameter] public ETicketInfo Model { get; set; }
    [Parameter] public bool IsOpened { get; set; }
    [Parameter] public EventCallback<string> RefreshAndShowPopup { get; set; }

    [Inject] private IWareHouseApi _wareHouseApi { get; set; }
    [Inject] private IETicketApi _eticketApi { get; set; }
    [Inject] private IBookingApi _bookingApi { get; set; }
    [Inject] private IStateService _stateService { get; set; }
    [Inject] private NavigationManager _navigationManager { get; set; }
    [Inject] private IConfiguration _config { get; set; }
    [Inject] private IJSRuntime _jsRuntime { get; set; }
    [Inject] private ILocalStorageService _localStorage { get; set; }
    [Inject] private IBlazorLocalizer _translate { get; set; }

    /// <summary>
    /// Starts as an empty response so the first render, which can run before the status call
    /// returns, has values to show.
    /// </summary>
    private TicketStatusResponse _ticketStatus = new TicketStatusResponse();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // The details stay in the render tree; when IsOpened is false they only gain the
        // bookingDetailsHidden class.
        builder.AddAttribute(1, "class", "d-flex w-100 flex-column bookingDetailsWrapper p-3 ps-4 pe-4 " + (IsOpened ? "" : "bookingDetailsHidden"));
        builder.AddAttribute(2, ScopeId);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "d-flex justify-content-between align-items-center bookingDetailsHeader");
        // Toggles IsOpened locally; since it is a parameter, a later parent render that passes
        // IsOpened replaces the toggled value.
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { IsOpened = !IsOpened; }));
        builder.AddAttribute(6, ScopeId);
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "bookingDetailsDate");
        builder.AddAttribute(9, ScopeId);
        builder.AddContent(10, Model.CreatedTime.ToString("yyyy. MMMM. dd. HH:mm:ss"));
        builder.CloseElement();
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "oi oi-chevron-top bookingChevron " + (IsOpened ? "chevronOpened" : ""));
        builder.AddAttribute(14, ScopeId);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "d-flex flex-column mt-5");
        builder.AddAttribute(18, ScopeId);

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "d-flex flex-column mb-5 bookingDetails");
        builder.AddAttribute(21, ScopeId);
        AddSummaryRow(builder, 22, _translate["Branch"], Model.BranchName);
        AddSummaryRow(builder, 28, _translate["Address"], Model.BranchAddress);
        AddSummaryRow(builder, 34, _translate["Number"], Model.TicketNumber);
        // The status enum's name is itself the translation key, so TicketStatus.Waiting is looked
        // up as "Waiting".
        AddSummaryRow(builder, 40, _translate["Status"], _translate[_ticketStatus.Status.ToString()]);
        AddSummaryRow(builder, 46, _translate["People Waiting"], _ticketStatus.QueuePosition.ToString());
        AddSummaryRow(builder, 52, _translate["Last refresh"], _ticketStatus.CurrentTime.ToString("HH:mm:ss"));
        builder.CloseElement();

        if (IsValidTicket())
        {
            var isInQueue = _ticketStatus.Status is TicketStatus.Waiting or TicketStatus.Called;

            if (isInQueue)
                AddActionButton(builder, 57, _translate["Number of waiting clients"], EventCallback.Factory.Create(this, GetTicketStatus));

            // Example: Waiting with Activated 1 and ClientArrived 0 shows the button;
            // ClientArrived 1 or a Called status hides it.
            if (_ticketStatus.Status == TicketStatus.Waiting && Model.Activated == 1 && Model.ClientArrived == 0)
                AddActionButton(builder, 63, _translate["I arrived"], EventCallback.Factory.Create(this, OnArrive));

            // Activation is offered whenever Activated is 0, whatever the queue status. Starts 57,
            // 63, 69 and 75 are six apart because each AddActionButton takes six numbers.
            if (Model.Activated == 0)
                AddActionButton(builder, 69, _translate["Activate"], EventCallback.Factory.Create(this, GoToActivation));

            if (isInQueue)
                AddActionButton(builder, 75, _translate["Delete"], EventCallback.Factory.Create(this, DeleteBooking));
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private static void AddSummaryRow(RenderTreeBuilder builder, int sequence, string key, string value)
    {
        builder.OpenComponent<BookingSummaryRow>(sequence);
        builder.AddAttribute(sequence + 1, "MarginSize", 2);
        builder.AddAttribute(sequence + 2, "PaddingSize", 2);
        builder.AddAttribute(sequence + 3, "Key", key);
        builder.AddAttribute(sequence + 4, "Value", value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps a CustomButton in a spaced div, consuming sequence through sequence+5.
    /// </summary>
    private static void AddActionButton(RenderTreeBuilder builder, int sequence, string text, EventCallback onClick)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "mb-3");
        builder.AddAttribute(sequence + 2, ScopeId);
        builder.OpenComponent<CustomButton>(sequence + 3);
        builder.AddAttribute(sequence + 4, "Text", text);
        builder.AddAttribute(sequence + 5, "OnClick", onClick);
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        await GetTicketStatus();
    }

    /// <summary>
    /// Sets the shared loading flag around the call. An exception from Status is discarded, so
    /// _ticketStatus keeps its earlier value. The flag is still cleared, and a render is requested
    /// so the status rows refresh.
    /// </summary>
    private async Task GetTicketStatus()
    {
        _stateService.IsLoading = true;
        try
        {
            _ticketStatus = await _eticketApi.Status(Model.ClientHashedId, Model.Id);
        }
        catch (Exception)
        {
        }

        _stateService.IsLoading = false;
        StateHasChanged();
    }

    private void GoToActivation()
    {
        // The two false arguments mean no full page reload and no replacement of the current
        // history entry.
        _navigationManager.NavigateTo($"e-ticket-activation/{Model.ClientHashedId}/{Model.Id}", false, false);
    }

    private async Task OnArrive()
    {
        // Updates neither Model nor _ticketStatus and catches nothing, so the button stays until
        // the parent supplies a changed Model.
        await _eticketApi.Arrive(Model.ClientHashedId, Model.Id);
    }

    /// <summary>
    /// The parent always receives a message: the translated success text, or the exception's
    /// message when Delete throws. The loading flag is cleared before that call.
    /// </summary>
    private async Task DeleteBooking()
    {
        _stateService.IsLoading = true;
        var message = "";
        try
        {
            await _eticketApi.Delete(Model.ClientHashedId, Model.Id);
            message = _translate["Eticket successfully deleted"];
        }
        catch (Exception e)
        {
            message = e.Message;
        }

        _stateService.IsLoading = false;

        await RefreshAndShowPopup.InvokeAsync(message);
    }

    /// <summary>
    /// A ticket is valid when a Model exists and ValidUntil is not earlier than the local current
    /// time; a ValidUntil equal to now still counts.
    /// </summary>
    private bool IsValidTicket()
    {
        if (Model == null)
            return false;
        if (Model.ValidUntil < DateTime.Now)
            return false;
        return true;
    }
}
