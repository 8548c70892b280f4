/*
 * Drives a hand-built Blazor booking form for a truck delivery, collecting plates, e-mail, an
 * optional Bireg flag, pallet count, delivery note files, order numbers, goods group, date, time
 * and vehicle type. All entered values are written into models held by the injected state service,
 * so they survive navigation to the summary page and back. When ClientId is set, initialisation
 * loads that client's booking and its warehouse data into a fresh model and fetches free days and
 * times for it. The bottom popup runs a chain of choices: picking a service fetches free days and
 * clears date and time, picking a date fills the free time list, and picking a time stores it.
 * Next checks the order numbers and opens the summary, and Delete removes the booking through the
 * API and reports the outcome in a dialog.
 */
using System.Linq.Expressions;
using System.Text.Json;
using CDS.CommonClasses.Data;
using CDSBooking.Api.Dto;
using CDSBooking.Api.Dto.Booking;
using EasyQBlazor.Components.Base;
using EasyQBlazor.Components.Booking;
using EasyQBlazor.Enums;
using EasyQBlazor.Interfaces;
using EasyQBlazor.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Syncfusion.Blazor.Inputs;

namespace EasyQBlazor.Components.Pridatro;

/// <summary>
/// The UI is built in BuildRenderTree rather than markup, and the shown fields and handlers that
/// the tree binds to are declared further down.
/// </summary>
public class PridatroBooking : BaseComponent
{
    /// <summary>
    /// Branch id used for the free-day queries. OnInitializedAsync overwrites it with the loaded
    /// booking's branch when a booking is found.
    /// </summary>
    [Parameter] public int Id { get; set; }
    /// <summary>
    /// A non-null value switches the component into modify mode. It loads the booking in
    /// OnInitializedAsync and renders the Delete button.
    /// </summary>
    [Parameter] public string? ClientId { get; set; }
    [Parameter] public int BookingId { get; set; }
    [Parameter] public List<Service> Services { get; set; } = new();

    /// <summary>
    /// Read through the state service on every access and never cached, so the assignment of a new
    /// model in OnInitializedAsync is seen by every later read.
    /// </summary>
    private PridatroBookingDataModel _bookingModel => _stateService.CurrentPridatroBookingModel;
    private PridatroBookingDeliveryNotes _deliveryNotes => _stateService.CurrentPridatroBookingDeliveryNotes;
    /// <summary>
    /// DateTime.MinValue marks "no date chosen". ServiceSelected resets the date to it when the
    /// service changes.
    /// </summary>
    private bool _isDateSelected => _bookingModel.Date != DateTime.MinValue;
    private bool _isGoodsSelected => !string.IsNullOrEmpty(_bookingModel.GoodsText);
    private bool _isTimeSelected => !string.IsNullOrEmpty(_bookingModel.Time);
    private bool _isVehicleTypeSelected => !string.IsNullOrEmpty(_bookingModel.VehicleTypeText);
    /// <summary>
    /// First throws if no setting with Id 71 is loaded, and this runs each time the uploader is
    /// rendered. Its Value becomes the uploader's AllowedExtensions.
    /// </summary>
    private CDSMainframeSetting _allowedFileTypes => _stateService.Settings.First(x => x.Id == 71);
    /// <summary>
    /// Each of these texts shows the translated field name until a value exists, then the value
    /// itself, for the select buttons.
    /// </summary>
    private string _goodsText => !_isGoodsSelected ? _translate["Goods Group"] : _bookingModel.GoodsText!;

    /// <summary>
    /// Formats the chosen date as four-digit year, month and day, each followed by a dot and
    /// separated by spaces.
    /// </summary>
    private string _dateText => !_isDateSelected
        ? _translate["Date"]
        : _bookingModel.Date.ToString("yyyy. MM. dd.");

    private string _timeText => !_isTimeSelected ? _translate["Time"] : _bookingModel.Time!;
    private string _vehicleText => !_isVehicleTypeSelected ? _translate["Vehicle Type"] : _bookingModel.VehicleTypeText!;
    /// <summary>
    /// Visibility of the truck type selector. The vehicle button sets it to true, and the
    /// selector's IsVisibleChanged callback writes it back.
    /// </summary>
    private bool _showTruckTypeSelector;
    /// <summary>
    /// Two-way bound to the date popup. It reaches the model only when DateSelected finds a
    /// matching free day, and it starts at today.
    /// </summary>
    private DateTime _selectedDate = DateTime.Today;

    /// <summary>
    /// Computed on every render to drive the Next button's Disabled flag, so the Validate call
    /// below runs as a side effect of rendering.
    /// </summary>
    private bool _isFormFilledOut
    {
        get
        {
            // The form reference is captured only after the first render, so the button starts
            // disabled.
            if (_formRef == null) return false;
            // For a new, untouched booking that has not yet reached the summary, validation is
            // skipped, so Validate does not run on a pristine form and mark its fields before the
            // user types.
            if (!_formRef.EditContext.IsModified() && !_stateService.BookingSummaryHit && _bookingModel.Id==0) return false;
            // All five conditions must hold: the data annotations on the model pass and goods,
            // date, time and vehicle type each have a value.
            return _formRef.EditContext.Validate() && _isVehicleTypeSelected && _isTimeSelected && _isDateSelected &&
                   _isGoodsSelected;
        }
    }

    [Inject] private IWareHouseApi _wareHouseApi { get; set; }
    [Inject] private IETicketApi _eticketApi { get; set; }
    [Inject] private IBookingApi _bookingApi { get; set; }
    [Inject] private IStateService _stateService { get; set; }
    [Inject] private NavigationManager _navigationManager { get; set; }
    /// <summary>
    /// Read only for the PridatroBiregEnabled flag that decides whether the Bireg checkbox is
    /// shown.
    /// </summary>
    [Inject] private Microsoft.Extensions.Configuration.IConfiguration _config { get; set; }
    [Inject] private Microsoft.JSInterop.IJSRuntime _jsRuntime { get; set; }
    [Inject] private Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; }

    [Inject] private BlazorLocalizerService.Interfaces.IBlazorLocalizer _translate { get; set; }

    /// <summary>
    /// Set by the reference capture on the EditForm in BuildRenderTree. It stays null until after
    /// the first render.
    /// </summary>
    private EditForm _formRef;

    /// <summary>
    /// Sequence numbers are fixed constants that Blazor uses to diff renders, so keep them unique
    /// and in order within each fragment. Loop bodies reuse the same numbers on every pass.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-fill flex-column fadeInAnimation");

        builder.OpenComponent<Header>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<BackButton>(4);
            header.AddAttribute(5, "PridatroColor", "white");
            // The back button goes through GoToAction, which asks for confirmation only when an
            // existing booking is open.
            header.AddAttribute(6, "OnClick", EventCallback.Factory.Create(this, GoToAction));
            header.AddAttribute(7, "Text", _translate["Booking"]);
            header.CloseComponent();
            header.OpenComponent<LanguageSelector>(9);
            header.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "d-flex justify-content-center");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "d-flex flex-column col-10 col-md-8");

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "d-flex flex-column");
        builder.AddAttribute(17, "style", "color:#fff;margin:10px;");
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "style", "font-size:25px;");
        // Branch name and address come from the state service. A null branch renders empty text.
        builder.AddContent(20, _stateService.CurrentBranch?.Name);
        builder.CloseElement();
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "style", "font-size:20px;");
        builder.AddContent(24, _stateService.CurrentBranch?.Address);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "d-flex flex-column flex-fill");
        builder.OpenComponent<EditForm>(28);
        builder.AddAttribute(29, "Model", _bookingModel);
        // The EditContext argument is unused. Fields bind to _bookingModel directly, which is the
        // same object passed as Model.
        builder.AddAttribute(30, "ChildContent", (RenderFragment<EditContext>)(context => form =>
        {
            // Feeds the model's data annotation rules into the EditContext, which is what Validate
            // in _isFormFilledOut and the ValidationMessage components read.
            form.OpenComponent<DataAnnotationsValidator>(31);
            form.CloseComponent();

            form.OpenComponent<PridatroBookingCard>(33);
            form.AddAttribute(34, "CardTitle", _translate["Initial Data"]);
            form.AddAttribute(35, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenElement(36, "div");
                card.AddAttribute(37, "class", "mb-2");
                card.OpenComponent<CustomInput>(38);
                // The trailing asterisk marks required fields in the placeholder.
                card.AddAttribute(39, "placeholder", _translate["Truck Plate Number"] + "*");
                card.AddAttribute(40, "Value", _bookingModel.PlateNumber1);
                // ValueChanged writes straight into the shared model. ValueExpression and the
                // ValidationMessage's For must name the same property so messages land on this
                // field.
                card.AddAttribute(41, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _bookingModel.PlateNumber1 = value; }));
                card.AddAttribute(42, "ValueExpression", (Expression<Func<string>>)(() => _bookingModel.PlateNumber1));
                card.CloseComponent();
                card.OpenComponent<ValidationMessage<string>>(44);
                card.AddAttribute(45, "For", (Expression<Func<string>>)(() => _bookingModel.PlateNumber1));
                card.CloseComponent();
                card.CloseElement();

                card.OpenElement(47, "div");
                card.AddAttribute(48, "class", "mb-2");
                card.OpenComponent<CustomInput>(49);
                card.AddAttribute(50, "placeholder", _translate["Trailer Plate Number"]);
                card.AddAttribute(51, "Value", _bookingModel.PlateNumber2);
                card.AddAttribute(52, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _bookingModel.PlateNumber2 = value; }));
                card.AddAttribute(53, "ValueExpression", (Expression<Func<string>>)(() => _bookingModel.PlateNumber2));
                card.CloseComponent();
                card.OpenComponent<ValidationMessage<string>>(55);
                card.AddAttribute(56, "For", (Expression<Func<string>>)(() => _bookingModel.PlateNumber2));
                card.CloseComponent();
                card.CloseElement();

                card.OpenElement(58, "div");
                card.AddAttribute(59, "class", "mb-2");
                card.OpenComponent<CustomInput>(60);
                card.AddAttribute(61, "type", "email");
                card.AddAttribute(62, "placeholder", _translate["E-mail"]);
                card.AddAttribute(63, "Value", _bookingModel.EmailAddress);
                card.AddAttribute(64, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _bookingModel.EmailAddress = value; }));
                card.AddAttribute(65, "ValueExpression", (Expression<Func<string>>)(() => _bookingModel.EmailAddress));
                card.CloseComponent();
                card.OpenComponent<ValidationMessage<string>>(67);
                card.AddAttribute(68, "For", (Expression<Func<string>>)(() => _bookingModel.EmailAddress));
                card.CloseComponent();
                card.CloseElement();

                // The Bireg checkbox is rendered only when the PridatroBiregEnabled setting is
                // true; a missing setting reads as false.
                if (_config.GetValue<bool>("PridatroBiregEnabled"))
                {
                    card.OpenElement(69, "div");
                    card.AddAttribute(70, "class", "d-flex justify-content-between align-items-center");
                    card.OpenElement(71, "div");
                    card.AddAttribute(72, "class", "me-1 fw-bold");
                    card.AddContent(73, _translate["PridatroBireg"]);
                    card.CloseElement();
                    card.OpenComponent<PridatroCheckbox>(75);
                    // Two-way bound to HasBireg on the model. The value is sent as-is even when
                    // the flag setting is later turned off.
                    card.AddAttribute(76, "Value", _bookingModel.HasBireg);
                    card.AddAttribute(77, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { _bookingModel.HasBireg = value; }));
                    card.AddAttribute(78, "ValueExpression", (Expression<Func<bool>>)(() => _bookingModel.HasBireg));
                    card.CloseComponent();
                    card.CloseElement();
                }
            }));
            form.CloseComponent();

            form.OpenComponent<PridatroBookingCard>(80);
            form.AddAttribute(81, "CardTitle", _translate["Additional Data"]);
            form.AddAttribute(82, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenElement(83, "div");
                card.AddAttribute(84, "class", "mb-2");
                card.OpenComponent<CustomInput>(85);
                // The input type is number, but Palette is stored as a string. When loading an
                // existing booking it is filled from ToString of the stored value.
                card.AddAttribute(86, "type", "number");
                card.AddAttribute(87, "placeholder", _translate["Palette Number"] + "*");
                card.AddAttribute(88, "Value", _bookingModel.Palette);
                card.AddAttribute(89, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _bookingModel.Palette = value; }));
                card.AddAttribute(90, "ValueExpression", (Expression<Func<string>>)(() => _bookingModel.Palette));
                card.CloseComponent();
                card.OpenComponent<ValidationMessage<string>>(92);
                card.AddAttribute(93, "For", (Expression<Func<string>>)(() => _bookingModel.Palette));
                card.CloseComponent();
                card.CloseElement();

                card.OpenElement(95, "div");
                card.AddAttribute(96, "class", "mb-2");
                card.OpenElement(97, "label");
                card.AddContent(98, _translate["Delivery Notes"]);
                card.CloseElement();
                // AutoUpload is off, so the uploader sends nothing itself. The file bytes are read
                // into memory in OnChange.
                card.OpenComponent<SfUploader>(100);
                card.AddAttribute(101, "ShowFileList", true);
                card.AddAttribute(102, "ShowProgressBar", true);
                card.AddAttribute(103, "AutoUpload", false);
                // 20000000 bytes is the same limit that OnChange passes to OpenReadStream.
                card.AddAttribute(104, "MaxFileSize", 20000000d);
                card.AddAttribute(105, "AllowedExtensions", _allowedFileTypes.Value);
                card.AddAttribute(106, "ChildContent", (RenderFragment)(uploader =>
                {
                    // Wires clearing, removal and selection changes to the handlers that keep
                    // _deliveryNotes.DeliveryNotes in step with the uploader's list.
                    uploader.OpenComponent<UploaderEvents>(107);
                    uploader.AddAttribute(108, "OnClear", EventCallback.Factory.Create<ClearingEventArgs>(this, OnClearHandler));
                    uploader.AddAttribute(109, "OnRemove", EventCallback.Factory.Create<RemovingEventArgs>(this, OnRemoveHandler));
                    uploader.AddAttribute(110, "ValueChange", EventCallback.Factory.Create<UploadChangeEventArgs>(this, OnChange));
                    uploader.CloseComponent();
                }));
                card.CloseComponent();
                card.CloseElement();

                card.OpenElement(112, "div");
                card.AddAttribute(113, "class", "mb-2");
                // Each pass's lambdas capture that pass's orderNumber, so every input and trash
                // icon acts on its own entry. An empty list renders no rows until Add Order Number
                // is pressed.
                foreach (var orderNumber in _bookingModel.OrderNumbers)
                {
                    card.OpenElement(114, "div");
                    card.AddAttribute(115, "class", "d-flex flex-fill align-items-center mb-2");
                    card.OpenComponent<CustomInput>(116);
                    // IsValid picks both the CSS class and whether the error line below the row is
                    // rendered.
                    card.AddAttribute(117, "class", orderNumber.IsValid ? "valid" : "invalid");
                    card.AddAttribute(118, "FlexFill", true);
                    card.AddAttribute(119, "placeholder", _translate["Order Number"] + "*");
                    card.AddAttribute(120, "Value", orderNumber.Value);
                    card.AddAttribute(121, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { orderNumber.Value = value; }));
                    card.AddAttribute(122, "ValueExpression", (Expression<Func<string>>)(() => orderNumber.Value));
                    card.CloseComponent();
                    // The first entry gets no trash icon, so the rows shown can only drop to one
                    // through this UI.
                    if (!ReferenceEquals(orderNumber, _bookingModel.OrderNumbers.First()))
                    {
                        card.OpenElement(123, "div");
                        card.AddAttribute(124, "style", "width:32px;font-size:24px;cursor:pointer");
                        card.AddAttribute(125, "class", "oi oi-trash ms-2");
                        // The removal runs later in the click handler, not during this foreach, so
                        // the list is not changed while it is being enumerated.
                        card.AddAttribute(126, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _bookingModel.OrderNumbers.Remove(orderNumber); }));
                        card.CloseElement();
                    }
                    card.CloseElement();

                    if (!orderNumber.IsValid)
                    {
                        card.OpenElement(127, "div");
                        card.AddAttribute(128, "class", "validation-message");
                        card.AddContent(129, _translate["Order number is invalid"]);
                        card.CloseElement();
                    }
                }
                card.CloseElement();

                card.OpenComponent<PridatroButton>(131);
                card.AddAttribute(132, "Style", PridatroButtonStyle.LightBlue);
                // Appends a default entry, which renders as a new row on the next render.
                card.AddAttribute(133, "OnClick", EventCallback.Factory.Create(this, () => { _bookingModel.OrderNumbers.Add(new PridatroOrderNumber()); }));
                card.AddAttribute(134, "Text", _translate["Add Order Number"]);
                card.CloseComponent();
            }));
            form.CloseComponent();

            form.OpenComponent<PridatroBookingCard>(136);
            form.AddAttribute(137, "CardTitle", _translate["Booking Data"]);
            form.AddAttribute(138, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenElement(139, "div");
                card.AddAttribute(140, "class", "mb-2");
                card.OpenComponent<CustomSelectButton>(141);
                card.AddAttribute(142, "Text", _goodsText);
                // ShowPopup records which kind of popup to show. The header, body and footer
                // fragments below each switch on that value.
                card.AddAttribute(143, "OnClick", EventCallback.Factory.Create(this, () => ShowPopup(BottomPopupType.Service)));
                card.CloseComponent();
                card.CloseElement();

                card.OpenElement(145, "div");
                card.AddAttribute(146, "class", "mb-2");
                card.OpenComponent<CustomSelectButton>(147);
                card.AddAttribute(148, "Text", _dateText);
                card.AddAttribute(149, "OnClick", EventCallback.Factory.Create(this, () => ShowPopup(BottomPopupType.Date)));
                card.CloseComponent();
                card.CloseElement();

                card.OpenElement(151, "div");
                card.AddAttribute(152, "class", "mb-2");
                card.OpenComponent<CustomSelectButton>(153);
                card.AddAttribute(154, "Text", _timeText);
                card.AddAttribute(155, "OnClick", EventCallback.Factory.Create(this, () => ShowPopup(BottomPopupType.Time)));
                card.CloseComponent();
                card.CloseElement();

                card.OpenElement(157, "div");
                card.AddAttribute(158, "class", "mb-2");
                card.OpenComponent<CustomSelectButton>(159);
                card.AddAttribute(160, "Text", _vehicleText);
                // Vehicle type uses its own selector component instead of the bottom popup.
                card.AddAttribute(161, "OnClick", EventCallback.Factory.Create(this, () => { _showTruckTypeSelector = true; }));
                card.CloseComponent();
                card.CloseElement();
            }));
            form.CloseComponent();

            form.OpenElement(163, "div");
            form.AddAttribute(164, "class", "mt-3 mb-3");
            form.OpenComponent<PridatroButton>(165);
            form.AddAttribute(166, "Style", PridatroButtonStyle.LightBlue);
            form.AddAttribute(167, "Text", _translate["Next"]);
            form.AddAttribute(168, "OnClick", EventCallback.Factory.Create(this, GoToSummary));
            // Re-evaluated on each render, so the button enables once every required value is
            // present and valid.
            form.AddAttribute(169, "Disabled", !_isFormFilledOut);
            form.CloseComponent();
            form.CloseElement();

            // Delete is offered only in modify mode, which is why DeleteBooking can assume
            // ClientId is not null.
            if (ClientId != null)
            {
                form.OpenElement(170, "div");
                form.AddAttribute(171, "class", "mb-3");
                form.OpenComponent<PridatroButton>(172);
                form.AddAttribute(173, "Style", PridatroButtonStyle.LightBlue);
                form.AddAttribute(174, "Text", _translate["Delete"]);
                form.AddAttribute(175, "OnClick", EventCallback.Factory.Create(this, () => { _showDeleteConfirmationPopup = true; }));
                form.CloseComponent();
                form.CloseElement();
            }
        }));
        // Captures the EditForm instance for _isFormFilledOut. It is available only after this
        // render completes.
        builder.AddComponentReferenceCapture(176, value => _formRef = (EditForm)value);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(178, "div");
        builder.AddAttribute(179, "class", "d-flex justify-content-center");
        builder.OpenComponent<BottomPopup>(180);
        builder.AddAttribute(181, "ShowPopUp", _showBottomPopup);
        builder.AddAttribute(182, "ShowPopUpChanged", EventCallback.Factory.Create<bool>(this, value => { _showBottomPopup = value; }));
        builder.AddAttribute(183, "PopupHeader", (RenderFragment)(popup =>
        {
            // No default branch exists, so any other popup type renders an empty header. The body
            // and footer switches behave the same way.
            switch (_bottomPopupType)
            {
                case BottomPopupType.Service:
                    popup.OpenComponent<BottomPopupHeader>(184);
                    popup.AddAttribute(185, "Title", _translate["Service"]);
                    popup.AddAttribute(186, "Description", _translate["Please pick a service from the list!"]);
                    popup.CloseComponent();
                    break;
                case BottomPopupType.Date:
                    popup.OpenComponent<BottomPopupHeader>(187);
                    popup.AddAttribute(188, "Title", _translate["Date"]);
                    popup.AddAttribute(189, "Description", _translate["Select a day!"]);
                    popup.CloseComponent();
                    break;
                case BottomPopupType.Time:
                    popup.OpenComponent<BottomPopupHeader>(190);
                    popup.AddAttribute(191, "Title", _translate["Time"]);
                    popup.AddAttribute(192, "Description", _translate["Please pick a timeslot from the list!"]);
                    popup.CloseComponent();
                    break;
            }
        }));
        builder.AddAttribute(193, "PopupBody", (RenderFragment)(popup =>
        {
            switch (_bottomPopupType)
            {
                case BottomPopupType.Service:
                    popup.OpenComponent<BottomPopupSelector>(194);
                    popup.AddAttribute(195, "ChildContent", (RenderFragment)(selector =>
                    {
                        selector.OpenComponent<BottomPopupServiceSelectorContent>(196);
                        // ServiceSelected treats the int it receives as an index into this same
                        // Services list, so both must keep the same order.
                        selector.AddAttribute(197, "Services", Services);
                        selector.CloseComponent();
                    }));
                    popup.CloseComponent();
                    break;
                case BottomPopupType.Date:
                    popup.OpenComponent<BottomPopupDateSelectorContent>(198);
                    // The date selector receives the free days fetched for the chosen service and
                    // writes the picked day back into _selectedDate.
                    popup.AddAttribute(199, "FreeDays", _freeDays);
                    popup.AddAttribute(200, "SelectedDate", _selectedDate);
                    popup.AddAttribute(201, "SelectedDateChanged", EventCallback.Factory.Create<DateTime>(this, value => { _selectedDate = value; }));
                    popup.CloseComponent();
                    break;
                case BottomPopupType.Time:
                    popup.OpenComponent<BottomPopupSelector>(202);
                    popup.AddAttribute(203, "ChildContent", (RenderFragment)(selector =>
                    {
                        selector.OpenComponent<BottomPopupTimeSelectorContent>(204);
                        // TimeSelected indexes into this same _freeTimes list, which holds only
                        // slots with free places.
                        selector.AddAttribute(205, "FreeTimes", _freeTimes);
                        selector.CloseComponent();
                    }));
                    popup.CloseComponent();
                    break;
            }
        }));
        builder.AddAttribute(206, "PopupFooter", (RenderFragment)(popup =>
        {
            switch (_bottomPopupType)
            {
                case BottomPopupType.Service:
                    popup.OpenComponent<BottomPopupFooter>(207);
                    popup.AddAttribute(208, "ItemSelected", EventCallback.Factory.Create<int>(this, ServiceSelected));
                    popup.CloseComponent();
                    break;
                case BottomPopupType.Date:
                    popup.OpenComponent<BottomPopupFooter>(209);
                    // DateSelected ignores the index and uses _selectedDate, which the date body
                    // has already updated.
                    popup.AddAttribute(210, "ItemSelected", EventCallback.Factory.Create<int>(this, DateSelected));
                    popup.CloseComponent();
                    break;
                case BottomPopupType.Time:
                    popup.OpenComponent<BottomPopupFooter>(211);
                    popup.AddAttribute(212, "ItemSelected", EventCallback.Factory.Create<int>(this, TimeSelected));
                    popup.CloseComponent();
                    break;
            }
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<PridatroBackPopup>(214);
        builder.AddAttribute(215, "DialogueText", _translate["Modify_Back_button_confirm_msg"]);
        // Confirming leaves for the premises page and leaves the edited model in the state service
        // as it is.
        builder.AddAttribute(216, "OnConfirm", EventCallback.Factory.Create(this, () => _navigationManager.NavigateTo("premises")));
        builder.AddAttribute(217, "IsVisible", _showBackPopupWarning);
        builder.AddAttribute(218, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => { _showBackPopupWarning = value; }));
        builder.CloseComponent();

        builder.OpenComponent<PridatroTruckTypeSelector>(220);
        // Passes the current vehicle id so the selector can show the current choice.
        // VehicleTypeSelected stores the confirmed vehicle.
        builder.AddAttribute(221, "CurrentVehicleId", _bookingModel.VehicleType);
        builder.AddAttribute(222, "OnConfirm", EventCallback.Factory.Create<PridatroVehicle>(this, VehicleTypeSelected));
        builder.AddAttribute(223, "BackButtonText", _translate["Vehicle Type"]);
        builder.AddAttribute(224, "ConfirmButtonText", _translate["Select"]);
        builder.AddAttribute(225, "BackButtonTextColor", "black");
        builder.AddAttribute(226, "Vehicles", _stateService.PridatroVehicles);
        builder.AddAttribute(227, "IsVisible", _showTruckTypeSelector);
        builder.AddAttribute(228, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => { _showTruckTypeSelector = value; }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<CustomDialogue>(230);
        // First dialog: asks for confirmation before DeleteBooking runs.
        builder.AddAttribute(231, "OnConfirm", EventCallback.Factory.Create(this, DeleteBooking));
        builder.AddAttribute(232, "ConfirmButtonText", _translate["Yes"]);
        builder.AddAttribute(233, "BackButtonText", _translate["No"]);
        builder.AddAttribute(234, "DialogueText", _translate["Are you sure you want to delete your booking?"]);
        builder.AddAttribute(235, "IsVisible", _showDeleteConfirmationPopup);
        builder.AddAttribute(236, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => { _showDeleteConfirmationPopup = value; }));
        builder.CloseComponent();

        builder.OpenComponent<CustomDialogue>(238);
        // Second dialog: shows the delete outcome. Close navigates to premises whether the delete
        // succeeded or failed.
        builder.AddAttribute(239, "OnConfirm", EventCallback.Factory.Create(this, ConfirmedPopup));
        builder.AddAttribute(240, "ConfirmButtonText", _translate["Close"]);
        builder.AddAttribute(241, "DialogueText", _popupMessage);
        builder.AddAttribute(242, "IsVisible", _showDeleteSuccessPopup);
        builder.AddAttribute(243, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => { _showDeleteSuccessPopup = value; }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Copies the route Id and the current language into the state service's general booking model
    /// before any loading, so they hold the Id as passed in.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _stateService.CurrentBranchId = Id;
        _stateService.CurrentBookingModel.BranchId = Id;
        _stateService.CurrentBookingModel.LanguageId = _stateService.CurrentLanguageId;

        if (ClientId != null)
        {
            // In modify mode, fetches all of the client's bookings and picks the one matching
            // BookingId. If none matches, the state model is left as it was.
            var bookings = await _bookingApi.GetBookings(ClientId);
            var currentBooking = bookings.FirstOrDefault(x => x.Id == BookingId);
            if (currentBooking != null)
            {
                // From here on, Id is the booking's own branch, and the later GetFreeDays calls
                // use it.
                Id = currentBooking.BranchId;

                var dataForBooking = await _wareHouseApi.GetBookingData(ClientId, BookingId);
                // Replaces the shared model outright, so _bookingModel now returns this object.
                // Without a booking time, Date falls back to today and Time to an empty string,
                // which counts as not selected. The VehicleTypeText lookup throws if no loaded
                // vehicle has the stored VehicleType id.
                _stateService.CurrentPridatroBookingModel = new PridatroBookingDataModel()
                {
                    Id = currentBooking.Id,
                    BookingCode = currentBooking.BookingCode,
                    Date = currentBooking.BookingTime?.Date ?? DateTime.Now.Date,
                    Time = currentBooking.BookingTime?.ToString("HH:mm") ?? "",
                    BranchId = currentBooking.BranchId,
                    BranchName = currentBooking.BranchName,
                    EmailAddress = currentBooking.Email,
                    GoodsText = currentBooking.ServiceName,
                    LanguageId = currentBooking.LanguageId,
                    ServiceId = currentBooking.ServiceId,
                    HasBireg = Convert.ToBoolean(dataForBooking.HasBireg),
                    Palette = dataForBooking.Palette.ToString(),
                    PlateNumber1 = dataForBooking.PlateNumber1,
                    PlateNumber2 = dataForBooking.PlateNumber2,
                    VehicleType = dataForBooking.VehicleType,
                    VehicleTypeText = _translate[
                        _stateService.PridatroVehicles.First(x => x.Id == dataForBooking.VehicleType).Text],
                };

                // The order numbers are rebuilt from the stored strings. Their validity flags
                // start from the defaults in PridatroOrderNumber.
                _stateService.CurrentPridatroBookingModel.OrderNumbers = new List<PridatroOrderNumber>();

                // One entry per stored string. An empty stored list leaves no order number rows.
                foreach (var orderNumber in dataForBooking.OrderNumbers)
                {
                    _stateService.CurrentPridatroBookingModel.OrderNumbers.Add(new PridatroOrderNumber()
                    {
                        Value = orderNumber,
                    });
                }
            }
        }

        // Also true when the state service still holds a saved model from an earlier visit, even
        // without ClientId. Free days and times are then reloaded for that model.
        if (_bookingModel.Id > 0)
        {
            await LoadModifyData();
        }
    }

    /// <summary>
    /// An existing booking (Id above zero) asks for confirmation through PridatroBackPopup. A new
    /// booking leaves for premises at once.
    /// </summary>
    private void GoToAction()
    {
        
        if (_bookingModel.Id > 0)
        {
            _showBackPopupWarning = true;
            return;
        }

        _navigationManager.NavigateTo("premises" );
    }

    /// <summary>
    /// Fetches free days from today for this branch and the model's service, then keeps the free
    /// times of the booking's own day.
    /// </summary>
    private async Task LoadModifyData()
    {
        _freeDays = await _bookingApi.GetFreeDays(Id, _bookingModel.ServiceId, 0,
            DateTime.Now.ToString("yyyyMMdd"));

        var currentFreeDay = _freeDays.FirstOrDefault(x => x.DateTime.Date == _bookingModel.Date.Date);

        // If the booking's day is not among the free days or has no times, _freeTimes keeps its
        // current contents.
        if (currentFreeDay is null || currentFreeDay.FreeTimes is null) return;

        // Only slots with places left are kept. For example, slots with counts 0, 2 and 1 leave
        // two entries.
        _freeTimes = currentFreeDay.FreeTimes.Where(x => x.FreePlacesCount > 0).ToList();
    }

    /// <summary>
    /// Every order number is marked dirty before the check, so the check and the following render
    /// see all entries in that state.
    /// </summary>
    private void GoToSummary()
    {
        foreach (var orderNumber in _bookingModel.OrderNumbers)
        {
            orderNumber.IsDirty = true;
        }

        // Any invalid entry keeps the user on the form, where the re-render shows its error line.
        // An empty list passes All and navigates.
        if (!_bookingModel.OrderNumbers.All(x => x.IsValid)) return;

        _navigationManager.NavigateTo("booking-summary");

    }

    #region BottomPopup

    /// <summary>
    /// Visibility of the shared bottom popup, written back through ShowPopUpChanged.
    /// </summary>
    private bool _showBottomPopup;
    /// <summary>
    /// Visibility of the back confirmation shown for existing bookings.
    /// </summary>
    private bool _showBackPopupWarning;
    /// <summary>
    /// Chooses which header, body and footer branch the bottom popup renders.
    /// </summary>
    private BottomPopupType _bottomPopupType;

    /// <summary>
    /// Sets both the flag and the type, so the next render opens the popup with the matching
    /// content.
    /// </summary>
    private void ShowPopup(BottomPopupType type)
    {
        _showBottomPopup = true;
        _bottomPopupType = type;
    }

    /// <summary>
    /// Services[index] throws if the index is outside the list.
    /// </summary>
    private async Task ServiceSelected(int index)
    {
        var service = Services[index];

        _bookingModel.GoodsText = service.Name;
        _bookingModel.ServiceId = service.Id;
        // Date and time are cleared because free days depend on the service, so an earlier choice
        // may no longer be offered.
        _bookingModel.Date = DateTime.MinValue;
        _bookingModel.Time = null;

        var now = DateTime.Now.ToString("yyyyMMdd");

        // Free days are fetched again from today for the new service, and the date popup reads the
        // result.
        _freeDays = await _bookingApi.GetFreeDays(Id, _bookingModel.ServiceId, 0, now);
    }

    private async Task DateSelected(int index)
    {
        // The index is unused. The day comes from _selectedDate, matched by calendar date against
        // the free days.
        var freeDay = _freeDays.FirstOrDefault(x => x.DateTime.Date == _selectedDate.Date);

        // A date with no free-day entry changes nothing, so the previous date and time stay.
        if (freeDay is null) return;

        // Writes through the state service to the same object as _bookingModel.
        _stateService.CurrentPridatroBookingModel.Date = _selectedDate;

        _freeTimes = freeDay.FreeTimes.Where(x => x.FreePlacesCount > 0).ToList();

        // The time is cleared because the previous slot belongs to another day.
        _bookingModel.Time = null;
    }

    private async Task TimeSelected(int index)
    {
        // The index comes from the time popup footer and must fall within _freeTimes.
        var freeTime = _freeTimes[index];

        if (freeTime is null) return;

        // Stored as 24-hour "HH:mm", for example a slot at 8:05 becomes "08:05".
        _bookingModel.Time = freeTime.Time.ToString("HH:mm");
    }

    /// <summary>
    /// _freeDays is filled by ServiceSelected and LoadModifyData. _freeTimes holds the chosen day's
    /// slots with FreePlacesCount above zero.
    /// </summary>
    List<FreeDay> _freeDays = new List<FreeDay>();
    List<FreeTime> _freeTimes = new List<FreeTime>();

    #endregion

    #region VehicleType

    /// <summary>
    /// Stores the vehicle id and its translated text, then requests a re-render so the vehicle
    /// button shows the new text.
    /// </summary>
    private void VehicleTypeSelected(PridatroVehicle vehicle)
    {
        _bookingModel.VehicleType = vehicle.Id;
        _bookingModel.VehicleTypeText = _translate[vehicle.Text];
        StateHasChanged();
    }

    #endregion

    #region DeliveryNote

    /// <summary>
    /// The note list is rebuilt from this event's file list each time, so earlier entries are
    /// dropped rather than added to.
    /// </summary>
    private async Task OnChange(UploadChangeEventArgs args )
    {
        _deliveryNotes.DeliveryNotes = new List<PridatroBookingDeliveryNote>();
        
        foreach (var file in args.Files)
        {
            try
            {
                var ms = new System.IO.MemoryStream();
                // Each file is read fully into memory, allowing at most 20000000 bytes per stream.
                await using var stream = file.File.OpenReadStream(20000000);
                await stream.CopyToAsync(ms);
            
                _deliveryNotes.DeliveryNotes.Add(new PridatroBookingDeliveryNote()
                {
                    Name = file.FileInfo.Name ?? "",
                    Data = ms.ToArray()
                });
            }
            catch (Exception)
            {
            }
        }
        
    }

    /// <summary>
    /// Removes at most one stored note for each removed file.
    /// </summary>
    private void OnRemoveHandler(RemovingEventArgs args)
    {
        foreach (var removedFile in args.FilesData)
        {
            // A removed file is matched to a stored note by its name and byte length.
            var fileData = _deliveryNotes.DeliveryNotes.FirstOrDefault(x => x.Name == removedFile.Name && x.Data.Length == removedFile.Size);

            if (fileData != null)
                _deliveryNotes.DeliveryNotes.Remove(fileData);
        }
    }

    /// <summary>
    /// Clearing the uploader empties the stored notes by replacing the list.
    /// </summary>
    private void OnClearHandler(ClearingEventArgs args)
    {
        _deliveryNotes.DeliveryNotes = new List<PridatroBookingDeliveryNote>();
    }


    #endregion
    
    /// <summary>
    /// Hides the confirmation and sets the shared loading flag during the API call, then shows a
    /// result dialog.
    /// </summary>
    private async Task DeleteBooking()
    {
        _showDeleteConfirmationPopup = false;
        _stateService.IsLoading = true;

        string resultMessage;
        
        try
        {
            // ClientId is non-null here because the Delete button renders only in modify mode.
            await _bookingApi.Delete(ClientId!, BookingId);
            resultMessage = _translate["Booking successfully deleted"];

        }
        catch (Exception exception)
        {
            // On failure, the exception's message is shown as-is instead of the translated success
            // text.
            resultMessage = exception.Message;
        }

        _popupMessage = resultMessage;
        // The loading flag is reset on both paths before the result dialog opens.
        _stateService.IsLoading = false;
        _showDeleteSuccessPopup = true;


    }

    /// <summary>
    /// _showDeleteConfirmationPopup guards the confirm dialog, _showDeleteSuccessPopup the result
    /// dialog, and _popupMessage holds its text.
    /// </summary>
    private bool _showDeleteConfirmationPopup;
    private bool _showDeleteSuccessPopup;
    private string _popupMessage = "";


    /// <summary>
    /// Hides the result dialog and returns to premises.
    /// </summary>
    private void ConfirmedPopup()
    {
        _showDeleteSuccessPopup = false;
        _navigationManager.NavigateTo("premises");
    }
}
