/*
 * Shows a modal Syncfusion dialog with a newly issued e-ticket: service name, branch, address, a
 * note on how activation data was sent, the ticket number and a Close button. BuildRenderTree
 * opens the dialog and hands BuildDialogContent to it as template content, and AddSummaryRow emits
 * the branch rows. Visibility is a two-way pair, IsVisible in and IsVisibleChanged out, while the
 * Close button only raises OnConfirm to the parent.
 */
using System.Threading.Tasks;
using Blazored.LocalStorage;
using BlazorLocalizerService.Interfaces;
using CDSBooking.Api.Dto.Eticket;
using EasyQBlazor.Components.Base;
using EasyQBlazor.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Popups;

namespace EasyQBlazor.Components.Eticket;

public class EticketPopup : BaseComponent
{
    /// <summary>
    /// Added as a valueless attribute to each element this component emits and to the style tag
    /// below, so all of them share one marker; changing it in one place but not the others splits
    /// them apart.
    /// </summary>
    private const string ScopeId = "b-7x2esvtv46";

    /// <summary>
    /// The selectors name only Syncfusion dialog classes, not the scope attribute, so while this
    /// markup is on the page the rules apply to every .e-dialog element there.
    /// </summary>
    private const string DialogStyles =
        "<style " + ScopeId + ">\n" +
        "    .e-dialog .e-dlg-content {\n" +
        "        padding:0px!important;\n" +
        "    }\n\n" +
        "    .e-dialog {\n" +
        "        border: none !important;\n" +
        "        box-shadow:none!important;\n" +
        "        min-width:300px;\n" +
        "    }\n" +
        "</style>";

    [Parameter] public bool IsVisible { get; set; }
    [Parameter] public EventCallback<bool> IsVisibleChanged { get; set; }
    [Parameter] public EventCallback OnConfirm { get; set; }
    [Parameter] public ETicketResult EticketResult { get; set; }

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
        builder.OpenComponent<SfDialog>(0);
        builder.AddAttribute(1, "CssClass", "eticket-popup");
        builder.AddAttribute(2, "Width", "20%");
        builder.AddAttribute(3, "MinHeight", "500px");
        builder.AddAttribute(4, "IsModal", true);
        builder.AddAttribute(5, "Visible", IsVisible);
        // Closing from inside the dialog updates the local value and raises IsVisibleChanged, so
        // the parent's value follows.
        builder.AddAttribute(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, async value => { IsVisible = value; await IsVisibleChanged.InvokeAsync(value); }));
        // BuildDialogContent is passed to DialogTemplates as a method group and runs with its own
        // builder when the dialog renders its body, so its sequence numbers are matched separately
        // from these.
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(dialogBuilder =>
        {
            dialogBuilder.OpenComponent<DialogTemplates>(8);
            dialogBuilder.AddAttribute(9, "Content", (RenderFragment)BuildDialogContent);
            dialogBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        // Emitted as a sibling after the dialog, not inside it, so the style block is on the page
        // whether or not the dialog is visible.
        builder.AddMarkupContent(59, DialogStyles);
    }

    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        // EticketResult and its TicketInfo must both be set before the content renders; a null at
        // either level throws here or on the first field read.
        var ticketInfo = EticketResult.TicketInfo;

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "d-flex flex-fill flex-column");
        builder.AddAttribute(12, "style", "min-height:500px;");
        builder.AddAttribute(13, ScopeId);
        builder.AddMarkupContent(14, $"<div class=\"d-flex upper\" {ScopeId}></div>");

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "d-flex flex-fill flex-column ps-3 pt-3 pe-3");
        builder.AddAttribute(17, ScopeId);

        builder.OpenElement(18, "p");
        builder.AddAttribute(19, "class", "text-center ticketServiceName mb-5");
        builder.AddAttribute(20, ScopeId);
        builder.AddContent(21, ticketInfo.ServiceName);
        builder.CloseElement();

        // Labels are fixed strings, not run through _translate. Each row takes five sequence
        // numbers, so 23 covers 23–27, 29 covers 29–33, and the next element starts at 35.
        AddSummaryRow(builder, 23, "Fiók", ticketInfo.BranchName);
        AddSummaryRow(builder, 29, "Cím", ticketInfo.BranchAddress);

        builder.OpenElement(35, "p");
        builder.AddAttribute(36, "class", "text-center mb-5 pb-2 border-bottom");
        builder.AddAttribute(37, ScopeId);
        // A non-empty EmailAddress selects the e-mail wording; a null or empty one falls back to
        // the SMS wording.
        builder.AddContent(38, _translate[!string.IsNullOrEmpty(ticketInfo.EmailAddress) ? "EmailSentWithActivationData" : "SmsSentWithActivationData"]);
        builder.CloseElement();

        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "d-flex flex-column flex-fill justify-content-center align-items-center pt-2 mb-3");
        builder.AddAttribute(42, "style", "border-top:dashed 2px rgba(0,0,0,0.4)");
        builder.AddAttribute(43, ScopeId);
        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "yourTicketNumber");
        builder.AddAttribute(46, ScopeId);
        builder.AddContent(47, _translate["Your number"]);
        builder.CloseElement();
        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "ticketNumber");
        builder.AddAttribute(51, ScopeId);
        builder.AddContent(52, ticketInfo.TicketNumber);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<CustomButton>(54);
        // Clicking Close only raises OnConfirm and does not touch IsVisible, so hiding the dialog
        // is left to the parent's handler.
        builder.AddAttribute(55, "OnClick", EventCallback.Factory.Create(this, OnConfirm));
        builder.AddAttribute(56, "Text", _translate["Close"]);
        builder.CloseComponent();

        builder.CloseElement();
        builder.AddMarkupContent(57, $"<div class=\"d-flex  lower\" {ScopeId}></div>");
        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence through sequence+4 for the row and its four attributes, so callers must leave
    /// at least five between starting values.
    /// </summary>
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
    /// Hides the dialog locally and tells the parent, the same steps the dialog's own
    /// VisibleChanged handler takes.
    /// </summary>
    private async Task CloseModal()
    {
        IsVisible = false;
        await IsVisibleChanged.InvokeAsync(IsVisible);
    }
}
