/*
 * Renders one booking as a collapsible card: a clickable header with the service name and booking
 * time, then summary rows, then Activate, Modify and Delete actions. The card's content comes from
 * the Model parameter, the shared state service and the enabled-field settings that service holds.
 * Activation and deletion call the booking API, clear the shared loading flag, and pass a result
 * message to the parent through RefreshAndShowPopup. Modification hands a converted model to the
 * state service and navigates to the booking page. Deletion first opens a confirmation dialogue,
 * and only its confirm action calls the API.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using BlazorLocalizerService.Interfaces;
using CDS.CommonClasses.Data;
using CDS.CommonClasses.Enums;
using EasyQBlazor.Components.Base;
using EasyQBlazor.ExtensionMethods;
using EasyQBlazor.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using System.Linq;

namespace EasyQBlazor.Components
{
    public class MyBookingDetails : BaseComponent
    {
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
        /// Added as an attribute to each element built here so that the component's isolated
        /// stylesheet selectors match the hand-built markup.
        /// </summary>
        private const string CssScope = "b-6mlbt6ho8u";

        /// <summary>
        /// Read by every row and button, and also written to by OnParametersSet, which fills
        /// SpecialDemands before each render.
        /// </summary>
        [Parameter]
        public MainframeBooking Model { get; set; }
        [Parameter]
        public string ClientId { get; set; }

        /// <summary>
        /// The parent sets the starting value, and clicking the header flips it locally; a closed
        /// card gets the bookingDetailsHidden class and an unrotated chevron.
        /// </summary>
        [Parameter]
        public bool IsOpened { get; set; }

        /// <summary>
        /// Receives the translated success text or the error text after an activate or delete
        /// attempt, so the parent can reload and show it.
        /// </summary>
        [Parameter]
        public EventCallback<string> RefreshAndShowPopup { get; set; }

        /// <summary>
        /// Runs for every Model the parent passes. No matching ids gives an empty string, which
        /// hides the special-demands row.
        /// </summary>
        protected override void OnParametersSet()
        {
            // Names keep the order of BookingSpecials, not of SpecialDemandIds; for example, ids
            // {5, 2} against specials [(2,"A"), (5,"B")] give "A,B".
            Model.SpecialDemands = string.Join(",", _stateService.BookingSpecials.Where(x => Model.SpecialDemandIds.Contains(x.Id)).Select(x => x.Name));
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // In this layout the card takes half the width from the md breakpoint up, the header
            // has no space-between, and the Modify button is not orange.
            bool isSpecialLayout = _stateService.IsEvvanix;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex " + (isSpecialLayout ? "col-12 col-md-6" : "w-100") + " flex-column bookingDetailsWrapper p-3 ps-4 pe-4 " + (IsOpened ? "" : "bookingDetailsHidden"));
            builder.AddAttribute(2, CssScope);

            // Header: toggles the details when clicked
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "d-flex " + (isSpecialLayout ? "" : "justify-content-between") + "  align-items-center bookingDetailsHeader");
            // Only IsOpened changes here; the callback's component re-render then rebuilds the
            // class strings that depend on it.
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { IsOpened = !IsOpened; }));
            builder.AddAttribute(6, CssScope);

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "d-flex flex-column " + (isSpecialLayout ? "flex-fill" : ""));
            builder.AddAttribute(9, CssScope);

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "bookingDetailsTitle");
            builder.AddAttribute(12, CssScope);
            builder.AddContent(13, Model.ServiceName);
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "bookingDetailsDate");
            builder.AddAttribute(17, CssScope);
            // A null BookingTime yields null content, so the date line stays empty; month names
            // follow the current UI culture.
            builder.AddContent(18, Model.BookingTime?.ToString("yyyy. MMMM. dd. HH:mm", CultureInfo.CurrentCulture));
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "oi oi-chevron-top bookingChevron " + (IsOpened ? "chevronOpened" : ""));
            builder.AddAttribute(22, CssScope);
            builder.CloseElement();

            builder.CloseElement();

            // Body: summary rows and actions
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "d-flex flex-column mt-5");
            builder.AddAttribute(26, CssScope);

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "d-flex flex-column mb-5 bookingDetails");
            builder.AddAttribute(29, CssScope);

            // Each summary row uses five sequence numbers (sequence to sequence+4), so starts must
            // be at least five apart; the fixed starts keep the diffing stable when the optional
            // rows below are left out.
            AddSummaryRow(builder, 30, _translate["Branch"], Model.BranchName);
            AddSummaryRow(builder, 36, _translate["Booking Code"], Model.BookingCode);
            AddSummaryRow(builder, 42, _translate["Name"], Model.LastName + " " + Model.FirstName);
            AddSummaryRow(builder, 48, _translate["E-mail"], Model.Email);

            // Each optional row appears only when its field name is in the enabled booking fields
            // setting, which is read again from the state service on every access.
            if (_enabledBookingFields.Value.Contains(BookingFields.CustomerId.ToString()))
            {
                AddSummaryRow(builder, 53, _translate["CustomerId"], Model.CustomerId);
            }
            if (_enabledBookingFields.Value.Contains(BookingFields.PhoneNumber.ToString()))
            {
                AddSummaryRow(builder, 58, _translate["Phone"], Model.PhoneNumber);
            }
            if (_enabledBookingFields.Value.Contains(BookingFields.Note.ToString()))
            {
                AddSummaryRow(builder, 63, _translate["NoteSummary"], Model.Note);
            }
            // Both the setting and a non-empty joined list are required, so a booking with no
            // matching specials shows no row even when the field is enabled.
            if (_enabledBookingFields.Value.Contains("SpecialDemands") && !string.IsNullOrEmpty(Model.SpecialDemands))
            {
                AddSummaryRow(builder, 68, _translate["Special"], Model.SpecialDemands);
            }

            builder.CloseElement();

            // Activation is offered only when a client id was passed in and the booking is not yet
            // activated; the API call itself uses Model.ClientId, not this parameter.
            if (ClientId != null && Model.Activated == 0)
            {
                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "mb-3");
                builder.AddAttribute(75, CssScope);
                builder.OpenComponent<CustomButton>(76);
                builder.AddAttribute(77, "Text", _translate["Activate"]);
                builder.AddAttribute(78, "OnClick", EventCallback.Factory.Create(this, ActivateBooking));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "d-flex flex-column");
            builder.AddAttribute(81, CssScope);

            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "mb-3");
            builder.AddAttribute(84, CssScope);
            builder.OpenComponent<CustomButton>(85);
            if (isSpecialLayout)
            {
                builder.AddAttribute(86, "IsOrangeButton", false);
            }
            builder.AddAttribute(87, "Text", _translate["Modify"]);
            builder.AddAttribute(88, "OnClick", EventCallback.Factory.Create(this, ModifyBooking));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "mb-3");
            builder.AddAttribute(92, CssScope);
            builder.OpenComponent<CustomButton>(93);
            builder.AddAttribute(94, "Text", _translate["Delete"]);
            // Only opens the dialogue; nothing is deleted until its confirm callback runs.
            builder.AddAttribute(95, "OnClick", EventCallback.Factory.Create(this, () => { _showDeleteConfirmationPopup = true; }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Delete confirmation
            builder.OpenComponent<CustomDialogue>(113);
            // The dialogue is always in the render tree; its IsVisible parameter, bound to
            // _showDeleteConfirmationPopup, decides whether it shows.
            builder.AddAttribute(114, "OnConfirm", EventCallback.Factory.Create(this, DeleteBooking));
            builder.AddAttribute(115, "ConfirmButtonText", _translate["Yes"]);
            builder.AddAttribute(116, "BackButtonText", _translate["No"]);
            builder.AddAttribute(117, "DialogueText", _translate["Are you sure you want to delete your booking?"]);
            builder.AddAttribute(118, "IsVisible", _showDeleteConfirmationPopup);
            // Completes the two-way binding, so closing the dialogue with its back button resets
            // the flag here.
            builder.AddAttribute(119, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => { _showDeleteConfirmationPopup = value; }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Each row gets fixed margin and padding of 2 and shows the already translated key next to
        /// the raw value.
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

        private async Task ActivateBooking()
        {
            // Any exception is caught, so the loading flag is cleared and the parent callback runs
            // on both success and failure.
            _stateService.IsLoading = true;
            string resultText = "";
            try
            {
                await _bookingApi.Activate(Model.ClientId, Model.Id);
                resultText = _translate["Booking activated successfully!"];
            }
            catch (Exception ex)
            {
                // The exception message is used as a localization key, unlike DeleteBooking, which
                // shows the message untranslated.
                resultText = _translate[ex.Message];
            }
            _stateService.IsLoading = false;

            await RefreshAndShowPopup.InvokeAsync(resultText);
        }

        private void ModifyBooking()
        {
            // The converted model is stored in shared state before navigation so the booking page
            // for that branch can start from it.
            var model = Model.CastToBookingModel();
            _stateService.CurrentBookingModel = model;
            _navigationManager.NavigateTo($"booking/{model.BranchId}");
        }

        /// <summary>
        /// Drives the dialogue's IsVisible; set by the Delete button, cleared by the dialogue or by
        /// DeleteBooking.
        /// </summary>
        private bool _showDeleteConfirmationPopup;

        private async Task DeleteBooking()
        {
            // Hides the dialogue before the API call, so it stays closed while the loading flag is
            // set.
            _showDeleteConfirmationPopup = false;
            _stateService.IsLoading = true;
            string resultText = "";
            try
            {
                await _bookingApi.Delete(Model.ClientId, Model.Id);
                resultText = _translate["Booking successfully deleted"];
            }
            catch (Exception ex)
            {
                // The raw message goes to the parent as is, without passing through the
                // translator.
                resultText = ex.Message;
            }
            _stateService.IsLoading = false;

            await RefreshAndShowPopup.InvokeAsync(resultText);
        }

        /// <summary>
        /// Computed on each access, so a change to the state service's setting shows on the next
        /// render without any copy kept here.
        /// </summary>
        private CDSMainframeSetting _enabledBookingFields => _stateService.EnabledBookingFields;
    }
}
