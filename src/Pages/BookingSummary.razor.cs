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
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Notifications;
using System.Globalization;

namespace EasyQBlazor.Pages
{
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

        private bool _isTermsConditionsAccepted = false;

        private string _captcha = "";
        private string _captchaResult = "";

        private MainframeBooking _bookingResult = new MainframeBooking();
        private bool _popupVisible = false;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The whole page is replaced by PridatroBookingSummary when isPridatro is set. None of
            // the captcha, terms, save or popup markup below is rendered in that case.
            if (!_config.GetValue<bool>("isPridatro"))
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "d-flex flex-fill flex-column fadeInAnimation");
                __builder.OpenComponent<CustomSpinner>(2);
                __builder.CloseComponent();
                __builder.AddMarkupContent(3, "\r\n        ");
                __builder.OpenComponent<Header>(4);
                __builder.AddAttribute(5, "ChildContent", (RenderFragment)((__builder2) =>
                {
                    __builder2.OpenComponent<BackButton>(6);
                    __builder2.AddAttribute(7, "OnClick", RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, new System.Action(GoToAction))));
                    __builder2.AddAttribute(8, "Text", RuntimeHelpers.TypeCheck<string>(_translate["Booking"]));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(9, "\r\n            ");
                    __builder2.OpenComponent<LanguageSelector>(10);
                    __builder2.CloseComponent();
                }));
                __builder.CloseComponent();
                __builder.AddMarkupContent(11, "\r\n        ");
                __builder.OpenElement(12, "div");
                // The IsEvvanix layout centres the content and limits each block to half width on
                // medium screens. It also changes the order of the buttons further down.
                __builder.AddAttribute(13, "class", "d-flex flex-column flex-fill " + (_stateService.IsEvvanix ? "align-items-center" : "") + " m-4");
                __builder.OpenElement(14, "div");
                __builder.AddAttribute(15, "class", "d-flex flex-column " + (_stateService.IsEvvanix ? "col-12 col-md-6" : ""));
                __builder.OpenElement(16, "div");
                __builder.AddAttribute(17, "class", "fw-bold mb-3");
                __builder.AddAttribute(18, "style", "font-size:24px;color:var(--booking-summary-subtitle-text-color)");
                __builder.AddContent(19, _translate["Personal Data"]);
                __builder.CloseElement();
                // Each personal field row appears only if its name is in the enabled booking
                // fields setting. E-mail has no such check, so it is always shown.
                if (_enabledBookingFields.Value.Contains(BookingFields.LastName.ToString()))
                {
                    __builder.OpenComponent<BookingSummaryRow>(20);
                    __builder.AddAttribute(21, "Key", RuntimeHelpers.TypeCheck<string>(_translate["Last Name"]));
                    __builder.AddAttribute(22, "Value", RuntimeHelpers.TypeCheck<string>(_stateService.CurrentBookingModel.LastName));
                    __builder.CloseComponent();
                }
                if (_enabledBookingFields.Value.Contains(BookingFields.FirstName.ToString()))
                {
                    __builder.OpenComponent<BookingSummaryRow>(23);
                    __builder.AddAttribute(24, "Key", RuntimeHelpers.TypeCheck<string>(_translate["First Name"]));
                    __builder.AddAttribute(25, "Value", RuntimeHelpers.TypeCheck<string>(_stateService.CurrentBookingModel.FirstName));
                    __builder.CloseComponent();
                }
                __builder.OpenComponent<BookingSummaryRow>(26);
                __builder.AddAttribute(27, "Key", RuntimeHelpers.TypeCheck<string>(_translate["E-mail"]));
                __builder.AddAttribute(28, "Value", RuntimeHelpers.TypeCheck<string>(_stateService.CurrentBookingModel.EmailAddress));
                __builder.CloseComponent();
                if (_enabledBookingFields.Value.Contains(BookingFields.PhoneNumber.ToString()))
                {
                    __builder.OpenComponent<BookingSummaryRow>(29);
                    __builder.AddAttribute(30, "Key", RuntimeHelpers.TypeCheck<string>(_translate["Phone"]));
                    __builder.AddAttribute(31, "Value", RuntimeHelpers.TypeCheck<string>(_stateService.CurrentBookingModel.PhoneNumber));
                    __builder.CloseComponent();
                }
                if (_enabledBookingFields.Value.Contains(BookingFields.Note.ToString()))
                {
                    __builder.OpenComponent<BookingSummaryRow>(32);
                    __builder.AddAttribute(33, "Key", RuntimeHelpers.TypeCheck<string>(_translate["NoteSummary"]));
                    __builder.AddAttribute(34, "Value", RuntimeHelpers.TypeCheck<string>(_stateService.CurrentBookingModel.Note));
                    __builder.CloseComponent();
                }
                // Special demands and the clerk are shown only when the model has a non-empty
                // value, whatever the field settings say.
                if (!string.IsNullOrEmpty(_stateService.CurrentBookingModel.SpecialDemands))
                {
                    __builder.OpenComponent<BookingSummaryRow>(35);
                    __builder.AddAttribute(36, "Key", RuntimeHelpers.TypeCheck<string>(_translate["Special"]));
                    __builder.AddAttribute(37, "Value", RuntimeHelpers.TypeCheck<string>(_stateService.CurrentBookingModel.SpecialDemands));
                    __builder.CloseComponent();
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(38, "\r\n            ");
                __builder.OpenElement(39, "div");
                __builder.AddAttribute(40, "class", "d-flex flex-column " + (_stateService.IsEvvanix ? "col-12 col-md-6" : ""));
                __builder.OpenElement(41, "div");
                __builder.AddAttribute(42, "class", "fw-bold mb-3 mt-2");
                __builder.AddAttribute(43, "style", "font-size:24px;color:var(--booking-summary-subtitle-text-color)");
                __builder.AddContent(44, _translate["Booking Data"]);
                __builder.CloseElement();
                __builder.AddMarkupContent(45, "\r\n                ");
                __builder.OpenElement(46, "div");
                __builder.AddAttribute(47, "class", "mb-3");
                __builder.OpenElement(48, "div");
                __builder.AddAttribute(49, "class", "fw-bold");
                __builder.AddAttribute(50, "style", "color:var(--booking-current-branch-name-color)");
                __builder.AddContent(51, _stateService.CurrentBranch?.Name);
                __builder.CloseElement();
                __builder.AddMarkupContent(52, "\r\n                    ");
                __builder.OpenElement(53, "div");
                __builder.AddAttribute(54, "style", "color:var(--booking-current-branch-address-color)");
                __builder.AddContent(55, _stateService.CurrentBranch?.Address);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(56, "\r\n                ");
                __builder.OpenComponent<BookingSummaryRow>(57);
                __builder.AddAttribute(58, "Key", RuntimeHelpers.TypeCheck<string>(_translate["Service"]));
                __builder.AddAttribute(59, "Value", RuntimeHelpers.TypeCheck<string>(_stateService.CurrentBookingModel.ServiceName));
                __builder.CloseComponent();
                if (!string.IsNullOrEmpty(_stateService.CurrentBookingModel.ClerkName))
                {
                    __builder.OpenComponent<BookingSummaryRow>(60);
                    __builder.AddAttribute(61, "Key", RuntimeHelpers.TypeCheck<string>(_translate["Clerk"]));
                    __builder.AddAttribute(62, "Value", RuntimeHelpers.TypeCheck<string>(_stateService.CurrentBookingModel.ClerkName));
                    __builder.CloseComponent();
                }
                __builder.OpenComponent<BookingSummaryRow>(63);
                __builder.AddAttribute(64, "Key", RuntimeHelpers.TypeCheck<string>(_translate["Date"]));
                // The date uses the current culture for month and day names. The fixed pattern
                // puts the year first with dots, for example "2024. March 05., Tuesday".
                __builder.AddAttribute(65, "Value", RuntimeHelpers.TypeCheck<string>(_stateService.CurrentBookingModel.Date.ToString("yyyy. MMMM dd., dddd", CultureInfo.CurrentCulture)));
                __builder.CloseComponent();
                __builder.AddMarkupContent(66, "\r\n                ");
                __builder.OpenComponent<BookingSummaryRow>(67);
                __builder.AddAttribute(68, "Key", RuntimeHelpers.TypeCheck<string>(_translate["Time"]));
                __builder.AddAttribute(69, "Value", RuntimeHelpers.TypeCheck<string>(_stateService.CurrentBookingModel.Time));
                __builder.CloseComponent();
                __builder.CloseElement();
                // When the captcha is enabled, the Save button stays disabled until _captchaResult
                // equals _captcha (see IsNextButtonDisabled).
                if (_config.GetValue<bool>("isCaptchaEnabled"))
                {
                    __builder.OpenElement(70, "div");
                    __builder.AddAttribute(71, "class", "d-flex flex-column");
                    __builder.AddMarkupContent(72, "<div class=\"fw-bold mb-3\" style=\"font-size:24px;color:var(--booking-summary-subtitle-text-color)\">Captcha</div>\r\n                    ");
                    __builder.OpenComponent<DNTCaptcha.Blazor.DntInputCaptcha>(73);
                    __builder.AddAttribute(74, "Language", RuntimeHelpers.TypeCheck<DNTCaptcha.Blazor.NumberToWordLanguage>(DNTCaptcha.Blazor.NumberToWordLanguage.English));
                    __builder.AddAttribute(75, "DisplayMode", RuntimeHelpers.TypeCheck<DNTCaptcha.Blazor.DisplayMode>(DNTCaptcha.Blazor.DisplayMode.ShowDigits));
                    __builder.AddAttribute(76, "RandomCirclesCount", RuntimeHelpers.TypeCheck<int>(2));
                    __builder.AddAttribute(77, "RandomLinesCount", RuntimeHelpers.TypeCheck<int>(2));
                    __builder.AddAttribute(78, "AllowThousandsSeparators", RuntimeHelpers.TypeCheck<bool>(false));
                    __builder.AddAttribute(79, "ShowRefreshButton", true);
                    __builder.AddAttribute(80, "RefreshButtonClass", "oi oi-reload captcha-reload");
                    __builder.AddAttribute(81, "FontSize", RuntimeHelpers.TypeCheck<int>(28));
                    __builder.AddAttribute(82, "Padding", RuntimeHelpers.TypeCheck<int>(20));
                    __builder.AddAttribute(83, "Value", RuntimeHelpers.TypeCheck<string>(_captcha));
                    // This holds the value bound from DntInputCaptcha, which is what the typed
                    // answer is compared with.
                    __builder.AddAttribute(84, "ValueChanged", RuntimeHelpers.TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>(this, RuntimeHelpers.CreateInferredEventCallback(this, __value => _captcha = __value, _captcha))));
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(85, "\r\n                    ");
                    __builder.OpenElement(86, "div");
                    __builder.AddAttribute(87, "class", "mt-2");
                    __builder.OpenComponent<CustomInput>(88);
                    __builder.AddAttribute(89, "placeholder", RuntimeHelpers.TypeCheck<object>(_translate["CAPTCHA"]));
                    __builder.AddAttribute(90, "Value", RuntimeHelpers.TypeCheck<string>(_captchaResult));
                    __builder.AddAttribute(91, "ValueChanged", RuntimeHelpers.TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>(this, RuntimeHelpers.CreateInferredEventCallback(this, __value => _captchaResult = __value, _captchaResult))));
                    __builder.AddAttribute(92, "ValueExpression", RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<Func<string>>>((() => _captchaResult)));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                if (_config.GetValue<bool>("isTermsAndConditionsEnabled"))
                {
                    __builder.OpenElement(93, "div");
                    __builder.AddAttribute(94, "class", "d-flex m-3 " + (_stateService.IsEvvanix ? "col-12 col-md-6" : ""));
                    __builder.AddAttribute(95, "style", "position:relative");
                    __builder.OpenComponent<CustomCheckBox>(96);
                    __builder.AddAttribute(97, "Text", RuntimeHelpers.TypeCheck<string>(_translate["Accept terms and conditions"]));
                    __builder.AddAttribute(98, "IsChecked", RuntimeHelpers.TypeCheck<bool>(_isTermsConditionsAccepted));
                    __builder.AddAttribute(99, "IsCheckedChanged", RuntimeHelpers.TypeCheck<EventCallback<bool>>(EventCallback.Factory.Create<bool>(this, RuntimeHelpers.CreateInferredEventCallback(this, __value => _isTermsConditionsAccepted = __value, _isTermsConditionsAccepted))));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }
                __builder.OpenElement(100, "div");
                __builder.AddAttribute(101, "class", "mt-3 " + (_stateService.IsEvvanix ? "col-12 col-md-6" : ""));
                if (_stateService.IsEvvanix)
                {
                    __builder.OpenElement(102, "div");
                    __builder.AddAttribute(103, "class", "mb-2");
                    __builder.OpenComponent<CustomButton>(104);
                    __builder.AddAttribute(105, "IsOrangeButton", RuntimeHelpers.TypeCheck<bool>(false));
                    __builder.AddAttribute(106, "OnClick", RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, new System.Action(GoToAction))));
                    __builder.AddAttribute(107, "Text", RuntimeHelpers.TypeCheck<string>(_translate["ModifySummary"]));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(108, "\r\n                    ");
                    __builder.OpenElement(109, "div");
                    __builder.AddAttribute(110, "class", "mb-2");
                    __builder.OpenComponent<CustomButton>(111);
                    __builder.AddAttribute(112, "OnClick", RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, new System.Func<Task>(SaveClick))));
                    // Disabled is worked out again on each render. Typing into the bound inputs
                    // triggers a re-render, which updates this state.
                    __builder.AddAttribute(113, "Disabled", RuntimeHelpers.TypeCheck<bool>(IsNextButtonDisabled()));
                    __builder.AddAttribute(114, "Text", RuntimeHelpers.TypeCheck<string>(_translate["Save"]));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(115, "div");
                    __builder.AddAttribute(116, "class", "mb-2");
                    __builder.OpenComponent<CustomButton>(117);
                    __builder.AddAttribute(118, "OnClick", RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, new System.Func<Task>(SaveClick))));
                    __builder.AddAttribute(119, "Disabled", RuntimeHelpers.TypeCheck<bool>(IsNextButtonDisabled()));
                    __builder.AddAttribute(120, "Text", RuntimeHelpers.TypeCheck<string>(_translate["Save"]));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(121, "\r\n                    ");
                    __builder.OpenElement(122, "div");
                    __builder.AddAttribute(123, "class", "mb-2");
                    __builder.OpenComponent<CustomButton>(124);
                    __builder.AddAttribute(125, "OnClick", RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, new System.Action(GoToAction))));
                    __builder.AddAttribute(126, "Text", RuntimeHelpers.TypeCheck<string>(_translate["ModifySummary"]));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(127, "\r\n        ");
                __builder.OpenComponent<BookingTicketPopup>(128);
                // The popup gets the booking result only after a successful save. Before that it
                // holds an empty MainframeBooking.
                __builder.AddAttribute(129, "BookingResult", RuntimeHelpers.TypeCheck<MainframeBooking>(_bookingResult));
                __builder.AddAttribute(130, "OnConfirm", RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, new System.Action(NavigateToPageAfterBooking))));
                __builder.AddAttribute(131, "IsVisible", RuntimeHelpers.TypeCheck<bool>(_popupVisible));
                __builder.AddAttribute(132, "IsVisibleChanged", RuntimeHelpers.TypeCheck<EventCallback<bool>>(EventCallback.Factory.Create<bool>(this, RuntimeHelpers.CreateInferredEventCallback(this, __value => _popupVisible = __value, _popupVisible))));
                __builder.CloseComponent();
                __builder.AddMarkupContent(133, "\r\n        ");
                __builder.OpenComponent<SfToast>(134);
                __builder.AddAttribute(135, "ID", "toast_default");
                __builder.AddAttribute(136, "Title", "Info");
                __builder.AddAttribute(137, "Timeout", RuntimeHelpers.TypeCheck<int>(5000));
                __builder.AddAttribute(138, "ChildContent", (RenderFragment)((__builder2) =>
                {
                    __builder2.OpenComponent<ToastPosition>(139);
                    __builder2.AddAttribute(140, "X", "Center");
                    __builder2.CloseComponent();
                }));
                // The toast is reached only through this reference, which is assigned when it
                // renders. The toast exists only in the non-Pridatro branch.
                __builder.AddComponentReferenceCapture(141, (__value) => _toastRef = (SfToast)__value);
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenComponent<PridatroBookingSummary>(142);
                __builder.CloseComponent();
            }
        }

        private SfToast _toastRef;
        
        /// <summary>
        /// The enabled-fields setting comes from shared state, and its Value is searched for field
        /// names as plain text.
        /// </summary>
        public CDSMainframeSetting _enabledBookingFields
        {
            get
            {
                return _stateService.EnabledBookingFields;
            }
        }

        protected override async Task OnInitializedAsync()
        {
            if (_stateService.NoSummaryPage)
            {
                // When no summary page is wanted, the booking is saved straight away during
                // initialization, without the captcha or terms checks. _toastRef is assigned only
                // once the first render has run, so an exception before that shows no message.
                await SaveClick();
            }

            // This is set after the save awaited above has finished, whether or not that save
            // showed the popup.
            _stateService.BookingSummaryHit = true;
        }
        
        /// <summary>
        /// A branch Id of 0 means no branch is chosen, so the user goes back to the map instead of
        /// a branch booking page.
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
        /// Returns true while any enabled gate has not been passed. A disabled gate never blocks
        /// the button. With both the captcha and the terms turned off, the button is always
        /// enabled.
        /// </summary>
        private bool IsNextButtonDisabled()
        {
            var res = false;

            // The typed answer must equal the captcha value bound from DntInputCaptcha exactly, as
            // an ordinal string comparison.
            if (_config.GetValue<bool>("isCaptchaEnabled") && _captchaResult != _captcha)
            {
                res = true;
            }

            if ((_config.GetValue<bool>("isTermsAndConditionsEnabled") && !_isTermsConditionsAccepted))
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
            var booking = GetCurrentBooking();
            _stateService.IsLoading = true;
            try
            {
                MainframeBooking? bookingResult;

                // A model Id of 0 means a new booking. Any other value is sent to Modify, so the
                // Id must come from an earlier saved booking.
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

                // Only a positive Id is stored and shown. A result with Id 0 or less does nothing
                // more: no popup and no message.
                if (bookingResult.Id > 0)
                {
                    // Browser storage holds every booking made from this browser as one list under
                    // the "bookings" key. A modified booking replaces its earlier entry.
                    if (await _localStorage.ContainKeyAsync("bookings"))
                    {
                        var bookings = await _localStorage.GetItemAsync<List<MainframeBooking>>("bookings");
                        bookings.RemoveAll(x => x.Id == bookingResult.Id);
                        bookings.Add(bookingResult);
                        await _localStorage.SetItemAsync<List<MainframeBooking>>("bookings", bookings);
                    }
                    else
                    {
                        await _localStorage.SetItemAsync<List<MainframeBooking>>("bookings", new List<MainframeBooking>() { bookingResult });
                    }
                    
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

            _stateService.IsLoading = false;
        }
        
        private CreateBooking GetCurrentBooking()
        {
            BookingModel model = _stateService.CurrentBookingModel;

            // The date is written in invariant digits and joined with the stored time text plus
            // seconds. For example, date 2024-03-05 and Time "09:30" give "2024-03-05T09:30:00".
            // This assumes Time is in "HH:mm" form.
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
        
        private async Task AddSpecialDemands(int bookingId)
        {
            // Only the specials the user selected are sent, as their Id values turned into
            // strings. If none are selected, an empty list is still sent.
            var specials = _stateService.BookingSpecials.Where(x => x.Selected).Select(x => x.Id.ToString()).ToList();
            await _bookingApi.AddSpecialDemands(specials, bookingId);
        }
        
        private async Task<MainframeBooking> CreateBooking(CreateBooking booking)
        {
            return await _bookingApi.Create(booking);
        }
        
        private async Task<MainframeBooking> ModifyBooking(CreateBooking booking)
        {
            return await _bookingApi.Modify(booking);
        }
        
        /// <summary>
        /// Runs when the ticket popup is confirmed. The booking model is reset after NavigateTo is
        /// called, so the next booking flow starts with empty data.
        /// </summary>
        private void NavigateToPageAfterBooking()
        {
            if (_stateService.NoSummaryPage)
            {
                // In the no-summary flow, the user returns to the same branch booking page. The
                // backMode and noSummaryPage query values are read by that page.
                _navigationManager.NavigateTo($"booking/{_stateService.CurrentBranchId}?backMode=1&noSummaryPage=true", false, false);
            }
            else
            {
                // The target page comes from configuration.
                _navigationManager.NavigateTo(_config.GetValue<string>("pageAfterBooking"), false, false);
            }

            _stateService.CurrentBookingModel = new BookingModel();
        }
    }
}
