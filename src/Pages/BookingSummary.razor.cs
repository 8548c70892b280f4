/*
 * Renders a summary of the booking held in the shared state service: the customer's personal data,
 * then the branch, service, clerk, date and time. Depending on configuration it adds a captcha and
 * a terms checkbox, and both must be satisfied before Save is enabled. Save converts the current
 * BookingModel into a CreateBooking request. It creates or modifies the booking through the
 * booking API, depending on the Id, optionally posts the selected special demands, records the
 * result in browser local storage and opens a ticket popup. Confirming the popup navigates away
 * and resets the shared booking model. The page reads CurrentBookingModel, EnabledBookingFields,
 * CurrentBranch and several flags from the state service, and writes IsLoading, BookingSummaryHit
 * and CurrentBookingModel back to it.
 */
using Blazored.LocalStorage;
using BlazorLocalizerService.Interfaces;
using CDS.CommonClasses.Data;
using CDS.CommonClasses.Enums;
using CDSBooking.Api.Dto.Booking;
using EasyQBlazor.Components;
using EasyQBlazor.Components.Pridatro;
using EasyQBlazor.Components.Booking;
using EasyQBlazor.Components.Base;
using EasyQBlazor.Interfaces;
using EasyQBlazor.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Notifications;
using System.Globalization;

namespace EasyQBlazor.Pages
{
    /// <summary>
    /// Registered as a routable page at /booking-summary; all of its markup comes from
    /// BuildRenderTree below rather than from a separate template.
    /// </summary>
    [Route("/booking-summary")]
    public class BookingSummary : BaseComponent
    {
        [Inject]
        private IWareHouseApi _wareHouseApi { get; set; }

        [Inject]
        private IETicketApi _eticketApi { get; set; }

        [Inject]
        private IBookingApi _bookingApi { get; set; }

        [Inject]
        private IStateService _stateService { get; set; }

        [Inject]
        private NavigationManager _navigationManager { get; set; }

        [Inject]
        private IConfiguration _config { get; set; }

        [Inject]
        private IJSRuntime _jsRuntime { get; set; }

        [Inject]
        private ILocalStorageService _localStorage { get; set; }

        [Inject]
        private IBlazorLocalizer _translate { get; set; }

        /// <summary>
        /// Bound two-way to the terms checkbox through IsCheckedChanged. IsNextButtonDisabled reads
        /// it only when isTermsAndConditionsEnabled is true.
        /// </summary>
        private bool _isTermsConditionsAccepted = false;

        /// <summary>
        /// Receives the value generated by the captcha component through its ValueChanged callback,
        /// so it always holds what the image currently shows.
        /// </summary>
        private string _captcha = "";
        /// <summary>
        /// Holds what the user typed. Save stays disabled until this string equals _captcha
        /// exactly, compared ordinally; for example, a captcha of 4821 accepts "4821" but not "
        /// 4821".
        /// </summary>
        private string _captchaResult = "";

        /// <summary>
        /// The last successful booking result, passed to the ticket popup. It starts as an empty
        /// instance so the popup receives a non-null parameter before any save.
        /// </summary>
        private MainframeBooking _bookingResult = new MainframeBooking();
        /// <summary>
        /// Set to true only after a save returns a positive Id. The popup can set it back to false
        /// through IsVisibleChanged.
        /// </summary>
        private bool _popupVisible = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The whole page is replaced by PridatroBookingSummary when isPridatro is set. None of
            // the captcha, terms, save or popup markup below is rendered in that case.
            if (!_config.GetValue<bool>("isPridatro"))
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "d-flex flex-fill flex-column fadeInAnimation");
                builder.OpenComponent<CustomSpinner>(2);
                builder.CloseComponent();
                builder.AddMarkupContent(3, "\r\n        ");
                builder.OpenComponent<Header>(4);
                // The header's back button uses the same GoToAction as the Modify button further
                // down, so both lead back to the branch booking page or to the map.
                builder.AddAttribute(5, "ChildContent", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.OpenComponent<BackButton>(6);
                    headerBuilder.AddAttribute(7, "OnClick", EventCallback.Factory.Create(this, GoToAction));
                    headerBuilder.AddAttribute(8, "Text", _translate["Booking"]);
                    headerBuilder.CloseComponent();
                    headerBuilder.AddMarkupContent(9, "\r\n            ");
                    headerBuilder.OpenComponent<LanguageSelector>(10);
                    headerBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(11, "\r\n        ");
                builder.OpenElement(12, "div");
                // The IsEvvanix layout centres the content and limits each block to half width on
                // medium screens. It also changes the order of the buttons further down.
                builder.AddAttribute(13, "class", "d-flex flex-column flex-fill " + (_stateService.IsEvvanix ? "align-items-center" : "") + " m-4");
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "d-flex flex-column " + (_stateService.IsEvvanix ? "col-12 col-md-6" : ""));
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "fw-bold mb-3");
                builder.AddAttribute(18, "style", "font-size:24px;color:var(--booking-summary-subtitle-text-color)");
                builder.AddContent(19, _translate["Personal Data"]);
                builder.CloseElement();
                // Each optional row is shown only when the enabled booking fields contain the
                // BookingFields member's name as a string. The E-mail row below has no such check
                // and is always rendered.
                if (_enabledBookingFields.Value.Contains(BookingFields.LastName.ToString()))
                {
                    builder.OpenComponent<BookingSummaryRow>(20);
                    builder.AddAttribute(21, "Key", _translate["Last Name"]);
                    builder.AddAttribute(22, "Value", _stateService.CurrentBookingModel.LastName);
                    builder.CloseComponent();
                }
                if (_enabledBookingFields.Value.Contains(BookingFields.FirstName.ToString()))
                {
                    builder.OpenComponent<BookingSummaryRow>(23);
                    builder.AddAttribute(24, "Key", _translate["First Name"]);
                    builder.AddAttribute(25, "Value", _stateService.CurrentBookingModel.FirstName);
                    builder.CloseComponent();
                }
                builder.OpenComponent<BookingSummaryRow>(26);
                builder.AddAttribute(27, "Key", _translate["E-mail"]);
                builder.AddAttribute(28, "Value", _stateService.CurrentBookingModel.EmailAddress);
                builder.CloseComponent();
                if (_enabledBookingFields.Value.Contains(BookingFields.PhoneNumber.ToString()))
                {
                    builder.OpenComponent<BookingSummaryRow>(29);
                    builder.AddAttribute(30, "Key", _translate["Phone"]);
                    builder.AddAttribute(31, "Value", _stateService.CurrentBookingModel.PhoneNumber);
                    builder.CloseComponent();
                }
                if (_enabledBookingFields.Value.Contains(BookingFields.Note.ToString()))
                {
                    builder.OpenComponent<BookingSummaryRow>(32);
                    builder.AddAttribute(33, "Key", _translate["NoteSummary"]);
                    builder.AddAttribute(34, "Value", _stateService.CurrentBookingModel.Note);
                    builder.CloseComponent();
                }
                // The special demands row depends only on the text being non-empty, not on the
                // enabled field list.
                if (!string.IsNullOrEmpty(_stateService.CurrentBookingModel.SpecialDemands))
                {
                    builder.OpenComponent<BookingSummaryRow>(35);
                    builder.AddAttribute(36, "Key", _translate["Special"]);
                    builder.AddAttribute(37, "Value", _stateService.CurrentBookingModel.SpecialDemands);
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.AddMarkupContent(38, "\r\n            ");
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "d-flex flex-column " + (_stateService.IsEvvanix ? "col-12 col-md-6" : ""));
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "fw-bold mb-3 mt-2");
                builder.AddAttribute(43, "style", "font-size:24px;color:var(--booking-summary-subtitle-text-color)");
                builder.AddContent(44, _translate["Booking Data"]);
                builder.CloseElement();
                builder.AddMarkupContent(45, "\r\n                ");
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "mb-3");
                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "class", "fw-bold");
                builder.AddAttribute(50, "style", "color:var(--booking-current-branch-name-color)");
                // CurrentBranch may be null here; the null-conditional then renders no text
                // instead of throwing.
                builder.AddContent(51, _stateService.CurrentBranch?.Name);
                builder.CloseElement();
                builder.AddMarkupContent(52, "\r\n                    ");
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "style", "color:var(--booking-current-branch-address-color)");
                builder.AddContent(55, _stateService.CurrentBranch?.Address);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(56, "\r\n                ");
                builder.OpenComponent<BookingSummaryRow>(57);
                builder.AddAttribute(58, "Key", _translate["Service"]);
                builder.AddAttribute(59, "Value", _stateService.CurrentBookingModel.ServiceName);
                builder.CloseComponent();
                if (!string.IsNullOrEmpty(_stateService.CurrentBookingModel.ClerkName))
                {
                    builder.OpenComponent<BookingSummaryRow>(60);
                    builder.AddAttribute(61, "Key", _translate["Clerk"]);
                    builder.AddAttribute(62, "Value", _stateService.CurrentBookingModel.ClerkName);
                    builder.CloseComponent();
                }
                builder.OpenComponent<BookingSummaryRow>(63);
                builder.AddAttribute(64, "Key", _translate["Date"]);
                // The pattern gives the year, the full month name, the two-digit day and the full
                // weekday name, all taken from the current UI culture's names.
                builder.AddAttribute(65, "Value", _stateService.CurrentBookingModel.Date.ToString("yyyy. MMMM dd., dddd", CultureInfo.CurrentCulture));
                builder.CloseComponent();
                builder.AddMarkupContent(66, "\r\n                ");
                builder.OpenComponent<BookingSummaryRow>(67);
                builder.AddAttribute(68, "Key", _translate["Time"]);
                builder.AddAttribute(69, "Value", _stateService.CurrentBookingModel.Time);
                builder.CloseComponent();
                builder.CloseElement();
                // The same configuration key is checked again in IsNextButtonDisabled, so the
                // captcha markup and the Save gating switch on and off together.
                if (_config.GetValue<bool>("isCaptchaEnabled"))
                {
                    builder.OpenElement(70, "div");
                    builder.AddAttribute(71, "class", "d-flex flex-column");
                    builder.AddMarkupContent(72, "<div class=\"fw-bold mb-3\" style=\"font-size:24px;color:var(--booking-summary-subtitle-text-color)\">Captcha</div>\r\n                    ");
                    // The captcha shows plain digits with two random circles and two random lines
                    // as noise, plus a refresh button. Refreshing produces a new value, which is
                    // pushed into _captcha.
                    builder.OpenComponent<DNTCaptcha.Blazor.DntInputCaptcha>(73);
                    builder.AddAttribute(74, "Language", DNTCaptcha.Blazor.NumberToWordLanguage.English);
                    builder.AddAttribute(75, "DisplayMode", DNTCaptcha.Blazor.DisplayMode.ShowDigits);
                    builder.AddAttribute(76, "RandomCirclesCount", 2);
                    builder.AddAttribute(77, "RandomLinesCount", 2);
                    builder.AddAttribute(78, "AllowThousandsSeparators", false);
                    builder.AddAttribute(79, "ShowRefreshButton", true);
                    builder.AddAttribute(80, "RefreshButtonClass", "oi oi-reload captcha-reload");
                    builder.AddAttribute(81, "FontSize", 28);
                    builder.AddAttribute(82, "Padding", 20);
                    builder.AddAttribute(83, "Value", _captcha);
                    builder.AddAttribute(84, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _captcha = value));
                    builder.CloseComponent();
                    builder.AddMarkupContent(85, "\r\n                    ");
                    builder.OpenElement(86, "div");
                    builder.AddAttribute(87, "class", "mt-2");
                    builder.OpenComponent<CustomInput>(88);
                    builder.AddAttribute(89, "placeholder", _translate["CAPTCHA"]);
                    builder.AddAttribute(90, "Value", _captchaResult);
                    builder.AddAttribute(91, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _captchaResult = value));
                    // The ValueExpression identifies _captchaResult as the bound field, as Blazor
                    // input binding expects alongside Value and ValueChanged.
                    builder.AddAttribute(92, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => _captchaResult));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // The checkbox appears only when terms are enabled; otherwise
                // _isTermsConditionsAccepted is never read.
                if (_config.GetValue<bool>("isTermsAndConditionsEnabled"))
                {
                    builder.OpenElement(93, "div");
                    builder.AddAttribute(94, "class", "d-flex m-3 " + (_stateService.IsEvvanix ? "col-12 col-md-6" : ""));
                    builder.AddAttribute(95, "style", "position:relative");
                    builder.OpenComponent<CustomCheckBox>(96);
                    builder.AddAttribute(97, "Text", _translate["Accept terms and conditions"]);
                    builder.AddAttribute(98, "IsChecked", _isTermsConditionsAccepted);
                    builder.AddAttribute(99, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, value => _isTermsConditionsAccepted = value));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                builder.OpenElement(100, "div");
                builder.AddAttribute(101, "class", "mt-3 " + (_stateService.IsEvvanix ? "col-12 col-md-6" : ""));
                // Only the button order and style differ between the layouts. Evvanix shows a
                // non-orange Modify button first and then Save; the other layout shows Save first
                // and then Modify. Both buttons call the same handlers.
                if (_stateService.IsEvvanix)
                {
                    builder.OpenElement(102, "div");
                    builder.AddAttribute(103, "class", "mb-2");
                    builder.OpenComponent<CustomButton>(104);
                    builder.AddAttribute(105, "IsOrangeButton", false);
                    builder.AddAttribute(106, "OnClick", EventCallback.Factory.Create(this, GoToAction));
                    builder.AddAttribute(107, "Text", _translate["ModifySummary"]);
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.AddMarkupContent(108, "\r\n                    ");
                    builder.OpenElement(109, "div");
                    builder.AddAttribute(110, "class", "mb-2");
                    builder.OpenComponent<CustomButton>(111);
                    builder.AddAttribute(112, "OnClick", EventCallback.Factory.Create(this, SaveClick));
                    // The Disabled value is recomputed on every render. Each bound EventCallback
                    // is created with this component as its receiver, so any change to the captcha
                    // text or the checkbox re-renders the page and updates the button straight
                    // away.
                    builder.AddAttribute(113, "Disabled", IsNextButtonDisabled());
                    builder.AddAttribute(114, "Text", _translate["Save"]);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(115, "div");
                    builder.AddAttribute(116, "class", "mb-2");
                    builder.OpenComponent<CustomButton>(117);
                    builder.AddAttribute(118, "OnClick", EventCallback.Factory.Create(this, SaveClick));
                    builder.AddAttribute(119, "Disabled", IsNextButtonDisabled());
                    builder.AddAttribute(120, "Text", _translate["Save"]);
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.AddMarkupContent(121, "\r\n                    ");
                    builder.OpenElement(122, "div");
                    builder.AddAttribute(123, "class", "mb-2");
                    builder.OpenComponent<CustomButton>(124);
                    builder.AddAttribute(125, "OnClick", EventCallback.Factory.Create(this, GoToAction));
                    builder.AddAttribute(126, "Text", _translate["ModifySummary"]);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(127, "\r\n        ");
                // The popup displays _bookingResult. Its confirmation runs
                // NavigateToPageAfterBooking, which navigates away and clears the shared booking
                // model.
                builder.OpenComponent<BookingTicketPopup>(128);
                builder.AddAttribute(129, "BookingResult", _bookingResult);
                builder.AddAttribute(130, "OnConfirm", EventCallback.Factory.Create(this, NavigateToPageAfterBooking));
                builder.AddAttribute(131, "IsVisible", _popupVisible);
                builder.AddAttribute(132, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => _popupVisible = value));
                builder.CloseComponent();
                builder.AddMarkupContent(133, "\r\n        ");
                // The toast has a fixed ID and an "Info" title, closes after 5000 milliseconds and
                // is centred horizontally. Its content is filled in only by the catch block in
                // SaveClick.
                builder.OpenComponent<SfToast>(134);
                builder.AddAttribute(135, "ID", "toast_default");
                builder.AddAttribute(136, "Title", "Info");
                builder.AddAttribute(137, "Timeout", 5000);
                builder.AddAttribute(138, "ChildContent", (RenderFragment)(toastBuilder =>
                {
                    toastBuilder.OpenComponent<ToastPosition>(139);
                    toastBuilder.AddAttribute(140, "X", "Center");
                    toastBuilder.CloseComponent();
                }));
                // The toast is reached only through this reference, which is assigned when it
                // renders. The toast exists only in the non-Pridatro branch.
                builder.AddComponentReferenceCapture(141, value => _toastRef = (SfToast)value);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                // In Pridatro mode none of this page's fields render, and _toastRef is never
                // assigned, so save errors raised from OnInitializedAsync show no toast.
                builder.OpenComponent<PridatroBookingSummary>(142);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Assigned by the reference capture during rendering; it is null until the first render
        /// has completed.
        /// </summary>
        private SfToast _toastRef;
        
        /// <summary>
        /// Reads through to the state service on every access with no caching, so changes made
        /// there are picked up on the next render.
        /// </summary>
        public CDSMainframeSetting _enabledBookingFields
        {
            get
            {
                return _stateService.EnabledBookingFields;
            }
        }

        /// <summary>
        /// The flag is set after the optional save has finished. SaveClick handles its own
        /// exceptions, so this line is reached even when that save fails.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (_stateService.NoSummaryPage)
            {
                // When no summary page is wanted, the booking is saved straight away during
                // initialization, without the captcha or terms checks. _toastRef is assigned only
                // once the first render has run, so an exception before that shows no message.
                await SaveClick();
            }

            _stateService.BookingSummaryHit = true;
        }
        
        /// <summary>
        /// Returns to the booking page of the current branch when a branch id is set, and otherwise
        /// to the map. For example, branch id 12 leads to "booking/12". Both calls use forceLoad
        /// false and replace false, so the navigation stays inside the app and adds a history
        /// entry.
        /// </summary>
        private void GoToAction()
        {
            if (_stateService.CurrentBranchId != 0)
            {
                _navigationManager.NavigateTo($"booking/{_stateService.CurrentBranchId}", false, false);
            }
            else
            {
                _navigationManager.NavigateTo("map", false, false);
            }
        }
        
        /// <summary>
        /// The two checks are independent, and either one alone disables Save. For example, with
        /// both features enabled, a matching captcha but an unchecked terms box still returns true.
        /// With both features turned off in configuration the method always returns false.
        /// </summary>
        private bool IsNextButtonDisabled()
        {
            var res = false;

            if (_config.GetValue<bool>("isCaptchaEnabled") && _captchaResult != _captcha)
            {
                res = true;
            }

            if (_config.GetValue<bool>("isTermsAndConditionsEnabled") && !_isTermsConditionsAccepted)
            {
                res = true;
            }

            return res;
        }
        
        /// <summary>
        /// Called from the Save button and also from OnInitializedAsync when the summary page is
        /// skipped. The loading flag is set before the try and cleared after the catch, so it is
        /// reset on success and on any exception the catch handles. Any exception is reported in
        /// the toast, once it has rendered, instead of being thrown to the renderer.
        /// </summary>
        private async Task SaveClick()
        {
            // The request is built from a snapshot of the current model before the loading flag is
            // raised. Edits made to the model during the awaits below are not included.
            var booking = GetCurrentBooking();
            _stateService.IsLoading = true;
            try
            {
                MainframeBooking? bookingResult;

                // An Id of 0 marks a booking that has not been saved yet. Any other Id is treated
                // as an existing booking and sent to Modify.
                if (booking.Id == 0)
                {
                    bookingResult = await CreateBooking(booking);
                }
                else
                {
                    bookingResult = await ModifyBooking(booking);
                }

                // This check looks for the literal "SpecialDemands", while the render tree checks
                // BookingFields values by name. Specials are sent only for a result with a valid Id.
                if (_stateService.EnabledBookingFields.Value.Contains("SpecialDemands") && bookingResult.Id > 0)
                {
                    await AddSpecialDemands(bookingResult.Id);
                }

                // A result whose Id is not positive is neither stored nor shown. The page stays as
                // it is with no popup and no toast.
                if (bookingResult.Id > 0)
                {
                    // Browser storage holds every booking made from this browser as one list under
                    // the "bookings" key. A modified booking replaces its earlier entry.
                    if (await _localStorage.ContainKeyAsync("bookings"))
                    {
                        var bookings = await _localStorage.GetItemAsync<List<MainframeBooking>>("bookings");
                        // Removing before adding puts the updated entry at the end of the list.
                        // For example, stored ids [5, 7] become [7, 5] after booking 5 is
                        // modified.
                        bookings.RemoveAll(x => x.Id == bookingResult.Id);
                        bookings.Add(bookingResult);
                        await _localStorage.SetItemAsync<List<MainframeBooking>>("bookings", bookings);
                    }
                    else
                    {
                        await _localStorage.SetItemAsync<List<MainframeBooking>>("bookings", new List<MainframeBooking>() { bookingResult });
                    }
                    
                    // Setting the result before making the popup visible means the popup's first
                    // render already has the new booking. The re-render happens when the Save
                    // callback completes.
                    _bookingResult = bookingResult;
                    _popupVisible = true;
                }
            }
            catch (Exception ex)
            {
                // The exception message is used as a key for the localizer, so server messages
                // that have translation entries are shown translated. Before the first render
                // there is no toast to show it in.
                if (_toastRef != null)
                {
                    _toastRef.Content = _translate[ex.Message];
                    await _toastRef.ShowAsync();
                }
            }

            // This runs after both the success path and the handled-exception path, so the loading
            // state is always cleared once SaveClick returns.
            _stateService.IsLoading = false;
        }
        
        /// <summary>
        /// Copies the current BookingModel field by field into the API request; only Source comes
        /// from the state service rather than from the model. BookingTime joins the date, a "T" and
        /// the time followed by ":00". This assumes Time is an hours-and-minutes string: a Time of
        /// "09:30" ends up as "…T09:30:00". The date is formatted without an explicit culture, so
        /// the current culture's calendar is used.
        /// </summary>
        private CreateBooking GetCurrentBooking()
        {
            BookingModel model = _stateService.CurrentBookingModel;

            string stringDate = model.Date.ToString("yyyy-MM-dd");

            return new CreateBooking
            {
                Id = model.Id,
                FirstName = model.FirstName,
                LastName = model.LastName,
                BookingTime = stringDate + "T" + model.Time + ":00",
                ServiceId = model.ServiceId,
                BranchId = model.BranchId,
                ClerkId = model.ClerkId,
                ClientName = model.ClientName,
                CustomerId = model.CustomerId,
                EmailAddress = model.EmailAddress,
                LanguageId = model.LanguageId,
                Note = model.Note,
                PhoneNumber = model.PhoneNumber,
                RepresentativeId = model.RepresentativeId,
                BookingCode = model.BookingCode,
                Source = _stateService.BookingSource,
                SpecialDemands = model.SpecialDemands
            };
        }
        
        /// <summary>
        /// Sends the Ids of the specials flagged Selected, as strings and in their stored order.
        /// For example, specials 3 (selected), 4 (not selected) and 9 (selected) send ["3", "9"].
        /// The call is made even if the filtered list is empty.
        /// </summary>
        private async Task AddSpecialDemands(int bookingId)
        {
            var specials = _stateService.BookingSpecials.Where(x => x.Selected).Select(x => x.Id.ToString()).ToList();
            await _bookingApi.AddSpecialDemands(specials, bookingId);
        }
        
        /// <summary>
        /// A thin wrapper that returns whatever the booking API's Create call returns. Exceptions
        /// propagate to the catch block in SaveClick.
        /// </summary>
        private async Task<MainframeBooking> CreateBooking(CreateBooking booking)
        {
            return await _bookingApi.Create(booking);
        }
        
        /// <summary>
        /// Same as CreateBooking, but for a booking that already has an Id; its exceptions are also
        /// handled by SaveClick.
        /// </summary>
        private async Task<MainframeBooking> ModifyBooking(CreateBooking booking)
        {
            return await _bookingApi.Modify(booking);
        }
        
        /// <summary>
        /// In no-summary mode it returns to the branch booking page with backMode=1 and
        /// noSummaryPage=true in the query. For example, branch 12 gives
        /// "booking/12?backMode=1&amp;noSummaryPage=true". Otherwise it goes to the configured
        /// pageAfterBooking. Either way the shared model is replaced with a new, empty
        /// BookingModel, so the next booking starts from scratch.
        /// </summary>
        private void NavigateToPageAfterBooking()
        {
            if (_stateService.NoSummaryPage)
            {
                _navigationManager.NavigateTo($"booking/{_stateService.CurrentBranchId}?backMode=1&noSummaryPage=true", false, false);
            }
            else
            {
                _navigationManager.NavigateTo(_config.GetValue<string>("pageAfterBooking"), false, false);
            }

            _stateService.CurrentBookingModel = new BookingModel();
        }
    }
}
