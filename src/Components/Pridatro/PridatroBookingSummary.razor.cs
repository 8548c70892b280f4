/*
 * Shows a read-only summary of the booking held in the shared state service, then on confirmation
 * creates or modifies that booking, attaches extra warehouse data and delivery-note files, and
 * stores the result in browser local storage under "bookings". The render tree reads the state
 * service's current branch, booking model and delivery notes. SaveClick builds the request with
 * GetCurrentBooking and chooses create or modify by Id. Only a result with a positive Id goes on
 * to the warehouse calls, the local-storage update and the ticket popup. Confirming the popup goes
 * to "premises", and both back buttons go to the current branch's booking page.
 */
using System.Linq.Expressions;
using BlazorLocalizerService.Interfaces;
using Blazored.LocalStorage;
using CDS.CommonClasses.Data;
using CDSBooking.Api.Dto.Booking;
using CDSBooking.Api.Dto.Warehouse;
using EasyQBlazor.Components.Base;
using EasyQBlazor.Components.Booking;
using EasyQBlazor.Enums;
using EasyQBlazor.Interfaces;
using EasyQBlazor.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;

namespace EasyQBlazor.Components.Pridatro
{
    public class PridatroBookingSummary : BaseComponent
    {
        /// <summary>
        /// Starts as an empty instance so the popup always receives a non-null booking; SaveClick
        /// replaces it with the API result after a save that returns a positive Id.
        /// </summary>
        private MainframeBooking _bookingResult = new();
        /// <summary>
        /// Set to true by SaveClick after a successful save, and set back to false through the
        /// popup's IsVisibleChanged callback.
        /// </summary>
        private bool _popupVisible;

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
        /// Hand-built render tree: each sequence number must stay fixed for its position so the
        /// renderer can match frames between renders, and numbers inside loops are reused on each
        /// iteration by design.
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
                header.AddAttribute(6, "OnClick", EventCallback.Factory.Create(this, GoToAction));
                header.AddAttribute(7, "Text", _translate["Booking"]);
                header.CloseComponent();
                header.AddMarkupContent(8, "\r\n        ");
                header.OpenComponent<LanguageSelector>(9);
                header.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(10, "\r\n    ");

            builder.OpenComponent<CustomSpinner>(11);
            builder.AddAttribute(12, "Text", _translate["Finishing booking"]);
            builder.CloseComponent();
            builder.AddMarkupContent(13, "\r\n    ");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "d-flex justify-content-center");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "d-flex flex-column col-10 col-md-8");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "d-flex flex-column");
            builder.AddAttribute(20, "style", "color:#fff;margin:10px;");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "style", "font-size:25px;");
            // With no current branch the null-conditional gives null, and the name and address
            // divs render empty instead of throwing.
            builder.AddContent(23, _stateService.CurrentBranch?.Name);
            builder.CloseElement();
            builder.AddMarkupContent(24, "\r\n                ");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "style", "font-size:20px;");
            builder.AddContent(27, _stateService.CurrentBranch?.Address);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(28, "\r\n            ");

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "d-flex flex-column flex-fill");

            builder.OpenComponent<PridatroBookingCard>(31);
            builder.AddAttribute(32, "CardTitle", _translate["Initial Data"]);
            builder.AddAttribute(33, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<BookingSummaryRow>(34);
                card.AddAttribute(35, "MarginSize", 2);
                card.AddAttribute(36, "PaddingSize", 2);
                card.AddAttribute(37, "Key", _translate["Truck Plate Number"]);
                // The booking model is dereferenced directly here and throughout, so the state
                // service must hold a current booking model before this component renders.
                card.AddAttribute(38, "Value", _stateService.CurrentPridatroBookingModel.PlateNumber1);
                card.CloseComponent();
                card.AddMarkupContent(39, "\r\n                    ");

                card.OpenComponent<BookingSummaryRow>(40);
                card.AddAttribute(41, "MarginSize", 2);
                card.AddAttribute(42, "PaddingSize", 2);
                card.AddAttribute(43, "Key", _translate["Trailer Plate Number"]);
                card.AddAttribute(44, "Value", _stateService.CurrentPridatroBookingModel.PlateNumber2);
                card.CloseComponent();
                card.AddMarkupContent(45, "\r\n                    ");

                card.OpenComponent<BookingSummaryRow>(46);
                card.AddAttribute(47, "MarginSize", 2);
                card.AddAttribute(48, "PaddingSize", 2);
                card.AddAttribute(49, "Key", _translate["E-mail"]);
                card.AddAttribute(50, "Value", _stateService.CurrentPridatroBookingModel.EmailAddress);
                card.CloseComponent();

                // Read from configuration on every render; a missing key reads as false, which
                // hides the Bireg row.
                if (_config.GetValue<bool>("PridatroBiregEnabled"))
                {
                    card.OpenElement(51, "div");
                    card.AddAttribute(52, "class", "d-flex justify-content-between border-bottom align-items-center mb-2");
                    card.AddMarkupContent(53, "<div>Bireg</div>\r\n                            ");
                    card.OpenComponent<PridatroCheckbox>(54);
                    card.AddAttribute(55, "Value", _stateService.CurrentPridatroBookingModel.HasBireg);
                    // Writes straight into the shared model, so the toggled value is what
                    // GetBookingData later sends as HasBireg.
                    card.AddAttribute(56, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _stateService.CurrentPridatroBookingModel.HasBireg = value));
                    card.AddAttribute(57, "ValueExpression", (Expression<Func<bool>>)(() => _stateService.CurrentPridatroBookingModel.HasBireg));
                    card.CloseComponent();
                    card.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(58, "\r\n                ");

            builder.OpenComponent<PridatroBookingCard>(59);
            builder.AddAttribute(60, "CardTitle", _translate["Additional Data"]);
            builder.AddAttribute(61, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<BookingSummaryDropdown>(62);
                card.AddAttribute(63, "Title", _translate["Delivery Notes"]);
                card.AddAttribute(64, "ChildContent", (RenderFragment)(dropdown =>
                {
                    // Delivery notes come from a separate state object from the booking model;
                    // this same list is uploaded by SaveClick through AddFiles.
                    foreach (PridatroBookingDeliveryNote note in _stateService.CurrentPridatroBookingDeliveryNotes.DeliveryNotes)
                    {
                        dropdown.OpenElement(65, "div");
                        dropdown.AddAttribute(66, "class", "p-3");
                        dropdown.AddContent(67, note.Name);
                        dropdown.CloseElement();
                    }
                }));
                card.CloseComponent();
                card.AddMarkupContent(68, "\r\n                    ");

                card.OpenComponent<BookingSummaryDropdown>(69);
                card.AddAttribute(70, "Title", _translate["Order Numbers"]);
                card.AddAttribute(71, "ChildContent", (RenderFragment)(dropdown =>
                {
                    // Each order number is shown by its Value, which is also what GetBookingData
                    // sends to the warehouse API.
                    foreach (PridatroOrderNumber orderNumber in _stateService.CurrentPridatroBookingModel.OrderNumbers)
                    {
                        dropdown.OpenElement(72, "div");
                        dropdown.AddAttribute(73, "class", "p-3");
                        dropdown.AddContent(74, orderNumber.Value);
                        dropdown.CloseElement();
                    }
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(75, "\r\n                ");

            builder.OpenComponent<PridatroBookingCard>(76);
            builder.AddAttribute(77, "CardTitle", _translate["Booking Data"]);
            builder.AddAttribute(78, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<BookingSummaryRow>(79);
                card.AddAttribute(80, "MarginSize", 2);
                card.AddAttribute(81, "PaddingSize", 2);
                card.AddAttribute(82, "Key", _translate["Goods Group"]);
                card.AddAttribute(83, "Value", _stateService.CurrentPridatroBookingModel.GoodsText);
                card.CloseComponent();
                card.AddMarkupContent(84, "\r\n                    ");

                card.OpenComponent<BookingSummaryRow>(85);
                card.AddAttribute(86, "MarginSize", 2);
                card.AddAttribute(87, "PaddingSize", 2);
                card.AddAttribute(88, "Key", _translate["Vehicle Type"]);
                card.AddAttribute(89, "Value", _stateService.CurrentPridatroBookingModel.VehicleTypeText);
                card.CloseComponent();
                card.AddMarkupContent(90, "\r\n                    ");

                card.OpenComponent<BookingSummaryRow>(91);
                card.AddAttribute(92, "MarginSize", 2);
                card.AddAttribute(93, "PaddingSize", 2);
                card.AddAttribute(94, "Key", _translate["Date"]);
                // Display format only; GetCurrentBooking formats the same date as yyyy-MM-dd for
                // the request.
                card.AddAttribute(95, "Value", _stateService.CurrentPridatroBookingModel.Date.ToString("yyyy. MM. dd."));
                card.CloseComponent();
                card.AddMarkupContent(96, "\r\n                    ");

                card.OpenComponent<BookingSummaryRow>(97);
                card.AddAttribute(98, "MarginSize", 2);
                card.AddAttribute(99, "PaddingSize", 2);
                card.AddAttribute(100, "Key", _translate["Time"]);
                // Shown as stored. GetCurrentBooking appends ":00" to this value, so it is
                // expected to hold hours and minutes only.
                card.AddAttribute(101, "Value", _stateService.CurrentPridatroBookingModel.Time);
                card.CloseComponent();
                card.AddMarkupContent(102, "\r\n                    ");

                card.OpenComponent<BookingSummaryRow>(103);
                card.AddAttribute(104, "MarginSize", 2);
                card.AddAttribute(105, "PaddingSize", 2);
                card.AddAttribute(106, "Key", _translate["Palette Number"]);
                // Shown as a string here, but GetBookingData parses it with int.Parse, so it must
                // hold a whole number.
                card.AddAttribute(107, "Value", _stateService.CurrentPridatroBookingModel.Palette);
                card.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(108, "\r\n                ");

            builder.OpenElement(109, "div");
            builder.AddAttribute(110, "class", "mt-3 mb-3");
            builder.OpenComponent<PridatroButton>(111);
            builder.AddAttribute(112, "Style", PridatroButtonStyle.White);
            builder.AddAttribute(113, "Text", _translate["Back"]);
            // Uses the same handler as the header's back button, so both return to the current
            // branch's booking page.
            builder.AddAttribute(114, "OnClick", EventCallback.Factory.Create(this, GoToAction));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(115, "\r\n                ");

            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "class", "mb-3");
            builder.OpenComponent<PridatroButton>(118);
            builder.AddAttribute(119, "Style", PridatroButtonStyle.LightBlue);
            builder.AddAttribute(120, "Text", _translate["Book the date"]);
            builder.AddAttribute(121, "OnClick", EventCallback.Factory.Create(this, SaveClick));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(122, "\r\n            ");

            builder.OpenComponent<BookingTicketPopup>(123);
            builder.AddAttribute(124, "BookingResult", _bookingResult);
            // Confirming the ticket popup leaves the summary for the premises page.
            builder.AddAttribute(125, "OnConfirm", EventCallback.Factory.Create(this, () => _navigationManager.NavigateTo("premises", false, false)));
            builder.AddAttribute(126, "IsVisible", _popupVisible);
            // Two-way binding for visibility: when the popup closes, the field is cleared, so the
            // next render of this component does not pass true again.
            builder.AddAttribute(127, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => _popupVisible = value));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Runs the whole save. It builds the request, creates or modifies the booking, and then
        /// sends the extra booking data. If the result has a positive Id, it also uploads any
        /// delivery notes, updates the stored list and opens the popup with the result. An
        /// exception from any awaited call skips the remaining steps.
        /// </summary>
        private async Task SaveClick()
        {
            // Built before IsLoading is set, so an exception while building the request leaves the
            // loading flag untouched.
            var booking = GetCurrentBooking();
            // This shows the spinner until the end of the method, and the finally hides it again
            // when an awaited call throws.
            _stateService.IsLoading = true;
            try
            {
                MainframeBooking bookingResult;

                // An Id of 0 marks a booking not yet saved and goes to Create. Any other Id,
                // including a negative one, goes to Modify.
                if (booking.Id == 0) bookingResult = await CreateBooking(booking);
                else bookingResult = await ModifyBooking(booking);

                // The booking data is sent only for a positive Id.
                var bookingData = GetBookingData(bookingResult);
                if (bookingResult.Id > 0) await AddBookingData(bookingData);

                // A result with an Id of 0 or less ends the save silently: no files, no stored
                // entry and no popup.
                if (bookingResult.Id > 0)
                {
                    // Files are uploaded only when at least one delivery note exists, keyed by the
                    // ClientId and Id that the API returned.
                    if (_stateService.CurrentPridatroBookingDeliveryNotes.DeliveryNotes.Any())
                        await _wareHouseApi.AddFiles(bookingResult.ClientId, bookingResult.Id, _stateService.CurrentPridatroBookingDeliveryNotes.DeliveryNotes);

                    // A booking that is modified replaces its earlier entry in the stored list.
                    if (await _localStorage.ContainKeyAsync("bookings"))
                    {
                        var bookings = await _localStorage.GetItemAsync<List<MainframeBooking>>("bookings");
                        // Removing by Id and then adding moves a modified booking to the end: a
                        // stored list with Ids 5 and 7 that saves 5 again becomes 7, 5.
                        bookings.RemoveAll(x => x.Id == bookingResult.Id);
                        bookings.Add(bookingResult);
                        await _localStorage.SetItemAsync("bookings", bookings);
                    }
                    else
                    {
                        // The first successful save on this browser starts the list with a single
                        // entry.
                        await _localStorage.SetItemAsync("bookings",
                        new List<MainframeBooking>() { bookingResult }
                        );
                    }

                    // The result is assigned before the popup is made visible, so the popup
                    // renders with the new booking when the event callback re-renders the
                    // component.
                    _bookingResult = bookingResult;
                    _popupVisible = true;
                }
            }
            finally
            {
                _stateService.IsLoading = false;
            }
        }

        /// <summary>
        /// Maps the shared model to the API request. BranchId and LanguageId come from the state
        /// service rather than the model. A Time of 08:30 gives a BookingTime of
        /// yyyy-MM-ddT08:30:00.
        /// </summary>
        private CreateBooking GetCurrentBooking()
        {
            var pridatroBooking = _stateService.CurrentPridatroBookingModel;
            var dateString = pridatroBooking.Date.ToString("yyyy-MM-dd");

            return new CreateBooking()
            {
                Id = pridatroBooking.Id,
                BookingTime = dateString + "T" + pridatroBooking.Time + ":00",
                ServiceId = pridatroBooking.ServiceId,
                BranchId = _stateService.CurrentBranchId,
                EmailAddress = pridatroBooking.EmailAddress,
                LanguageId = _stateService.CurrentLanguageId,
            };
        }

        /// <summary>
        /// Uses the Id and ClientId from the API result rather than the request, so a newly created
        /// booking is linked by its server-assigned Id. HasBireg becomes 1 or 0, and Palette must
        /// parse as an int or this throws.
        /// </summary>
        private BookingData GetBookingData(MainframeBooking booking)
        {
            var data = _stateService.CurrentPridatroBookingModel;

            return new BookingData()
            {
                BookingId = booking.Id,
                ClientId = booking.ClientId,
                HasBireg = Convert.ToInt32(data.HasBireg),
                OrderNumbers = data.OrderNumbers.Select(x => x.Value).ToList(),
                Palette = int.Parse(data.Palette),
                PlateNumber1 = data.PlateNumber1,
                PlateNumber2 = data.PlateNumber2,
                VehicleType = data.VehicleType
            };
        }

        /// <summary>
        /// Thin wrapper over the booking API's create call, returning the saved booking that
        /// SaveClick checks for a positive Id.
        /// </summary>
        private async Task<MainframeBooking> CreateBooking(CreateBooking booking)
        {
            return await _bookingApi.Create(booking);
        }

        /// <summary>
        /// Sends the extra booking data to the warehouse API; SaveClick calls it only for a
        /// positive result Id.
        /// </summary>
        private async Task AddBookingData(BookingData bookingData)
        {
            await _wareHouseApi.AddBookingData(bookingData);
        }

        /// <summary>
        /// Thin wrapper over the booking API's modify call, used when the request already carries
        /// an Id.
        /// </summary>
        private async Task<MainframeBooking> ModifyBooking(CreateBooking booking)
        {
            return await _bookingApi.Modify(booking);
        }

        /// <summary>
        /// Goes back to the booking page of the current branch, without a full page reload and
        /// keeping a history entry.
        /// </summary>
        private void GoToAction()
        {
            _navigationManager.NavigateTo($"booking/{_stateService.CurrentBranchId}", false, false);
        }
    }
}
