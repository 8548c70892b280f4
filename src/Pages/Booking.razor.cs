/*
 * Drives the booking form page, reached either with a branch id for a new booking or with a client
 * id and booking id for changing an existing one. Initialization copies route and query values
 * into the state service, loads services and clerks in the order set by the
 * ServiceClerkSelectOrder setting, and fills personal data from Syriro and settings. For an
 * existing booking it also restores names, specials and free times. The page renders personal-data
 * inputs inside an EditForm, then select buttons that open one shared bottom popup whose header,
 * body and footer depend on _bottomPopupType. Footer callbacks pass the picked index to the
 * matching handler, which updates the booking model in the state service and reloads dependent
 * lists such as free days; the Next button moves on to the summary page.
 */
using BlazorLocalizerService.Interfaces;
using CDS.CommonClasses.Data;
using CDS.CommonClasses.Enums;
using CDSBooking.Api.Dto;
using EasyQBlazor.Components;
using EasyQBlazor.Components.Booking;
using EasyQBlazor.Enums;
using EasyQBlazor.ExtensionMethods;
using EasyQBlazor.Interfaces;
using EasyQBlazor.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using System.Globalization;
using System.Linq.Expressions;
using CDSBooking.Api.Dto.Booking;
using EasyQBlazor.Components.Pridatro;
using Blazored.LocalStorage;
using EasyQBlazor.Components.Base;
using Clerk = CDSBooking.Api.Dto.Booking.Clerk;

namespace EasyQBlazor.Pages;

/// <summary>
/// The first route supplies only Id, and the second supplies ClientId, BookingId and Lang. On the
/// second route Id starts at 0 and is filled from the loaded booking's branch in
/// OnInitializedAsync.
/// </summary>
[Route("/booking/{Id:int}")]
[Route("/booking-modification/{ClientId}/{BookingId:int}/{Lang}")]
public class Booking : BaseComponent
{
    [Parameter] public int Id { get; set; }
    [Parameter] public string ClientId { get; set; }
    [Parameter] public int BookingId { get; set; }
    [Parameter] public string Lang { get; set; }
    /// <summary>
    /// Read from the query string as text and turned into a number with int.Parse during
    /// initialization, so a non-numeric value throws a FormatException there.
    /// </summary>
    [Parameter] [SupplyParameterFromQuery(Name = "bookingsource")] public string Bookingsource { get; set; }
    [Parameter] [SupplyParameterFromQuery(Name = "noSummaryPage")] public bool NoSummaryPage { get; set; }
    /// <summary>
    /// When 0 (the default when the query omits it), the header shows a back button leading to the
    /// map page; any other value hides it.
    /// </summary>
    [Parameter] [SupplyParameterFromQuery(Name = "backMode")] public int BackMode { get; set; }

    /// <summary>
    /// Every read goes through the state service, so replacing CurrentBookingModel, as the
    /// modification route does, changes what all the derived flags and texts below see.
    /// </summary>
    private BookingModel _bookingModel => _stateService.CurrentBookingModel;

    /// <summary>
    /// DateTime.MinValue is the "no date" marker; ServiceSelected and SetDateTimeValues reset the
    /// date to it whenever the free days are reloaded.
    /// </summary>
    private bool _isDateSelected => _bookingModel.Date != DateTime.MinValue;

    private bool _isServiceSelected => !string.IsNullOrEmpty(_bookingModel.ServiceName);

    private bool _isTimeSelected => !string.IsNullOrEmpty(_bookingModel.Time);

    private bool _isClerkSelected => !string.IsNullOrEmpty(_bookingModel.ClerkName);

    private bool _isAnySpecialSelected => !string.IsNullOrEmpty(_bookingModel.SpecialDemands);

    /// <summary>
    /// Evvanix mode uses wider spacing and also switches placeholders and column layout elsewhere
    /// in the render tree.
    /// </summary>
    private string _marginBottom => _stateService.IsEvvanix ? "mb-3" : "mb-2";

    [Inject] private IWareHouseApi _wareHouseApi { get; set; }

    [Inject] private IETicketApi _eticketApi { get; set; }

    [Inject] private IBookingApi _bookingApi { get; set; }

    [Inject] private IStateService _stateService { get; set; }

    [Inject] private NavigationManager _navigationManager { get; set; }

    [Inject] private IConfiguration _config { get; set; }

    [Inject] private IJSRuntime _jsRuntime { get; set; }

    [Inject] private ILocalStorageService _localStorage { get; set; }

    [Inject] private IBlazorLocalizer _translate { get; set; }

    private CDSMainframeSetting _enabledBookingFields => _stateService.EnabledBookingFields;
    /// <summary>
    /// Replaced by the settings entry with Id 80 when one exists. When its Value is "1" and the
    /// booking already exists, the service and clerk buttons are locked, leaving only date and time
    /// changeable.
    /// </summary>
    private CDSMainframeSetting _onlyDateTimeModifiable = new();
    private List<CDSMainframeSetting> _settings => _stateService.Settings;
    /// <summary>
    /// Filled in OnInitializedAsync, and refetched when the language changes or, in clerk-first
    /// mode, when a clerk is picked.
    /// </summary>
    private List<Service> _services = new();
    /// <summary>
    /// Always starts with a placeholder clerk of Id 0, inserted by GetClerks, so popup index 0
    /// means "no clerk".
    /// </summary>
    private List<Clerk> _clerks = new();
    /// <summary>
    /// Two-way bound to the date popup; DateSelected reads it rather than using the index it
    /// receives.
    /// </summary>
    private DateTime _selectedDate = DateTime.Today;
    /// <summary>
    /// 0 means service first: services are loaded unfiltered and clerks depend on the chosen
    /// service. Any other value renders the clerk button first, but only 1 makes ClerkSelected
    /// refetch services for the picked clerk.
    /// </summary>
    private int _serviceClerkSelectOrder;
    /// <summary>
    /// Each of these texts shows the chosen value, or a placeholder when nothing is chosen. In
    /// Evvanix mode the placeholder is a generic "Select" instead of the field name.
    /// </summary>
    private string _serviceText => !_isServiceSelected ? GetDefaultSelectPlaceholder(BottomPopupType.Service) : _bookingModel.ServiceName;
    private string _dateText => !_isDateSelected ? GetDefaultSelectPlaceholder(BottomPopupType.Date) : _bookingModel.Date.ToString("yyyy-MM-dd");
    private string _timeText => !_isTimeSelected ? GetDefaultSelectPlaceholder(BottomPopupType.Time) : _bookingModel.Time;
    private string _clerkText => !_isClerkSelected ? GetDefaultSelectPlaceholder(BottomPopupType.Clerk) : _bookingModel.ClerkName;
    private string _specialText => !_isAnySpecialSelected ? GetDefaultSelectPlaceholder(BottomPopupType.Special) : _bookingModel.SpecialDemands;

    private bool _showBottomPopup;
    private bool _showOnlineBookingPopup;
    private BottomPopupType _bottomPopupType;
    /// <summary>
    /// Set by the component reference capture in BuildRenderTree, so it is null until the first
    /// render has completed.
    /// </summary>
    private EditForm _formRef;

    private bool _isFormFilledOut
    {
        get
        {
            // Evaluated as formRef null, or else all three of: the form is unmodified, the summary
            // page was not hit, and the booking is new. In that case nothing is validated, so
            // Validate does not mark validation messages on an untouched new form.
            if (_formRef == null || !_formRef.EditContext.IsModified() && !_stateService.BookingSummaryHit && _bookingModel.Id == 0)
            {
                return false;
            }

            // Validate runs the DataAnnotations rules and updates the validation messages. The
            // booking also needs a service, a date and a time; a clerk and specials are optional.
            return _formRef.EditContext.Validate() && _isServiceSelected && _isTimeSelected && _isDateSelected;
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // Shows the spinner for the whole initialization; it is cleared at the end of this method.
        _stateService.IsLoading = true;
        #region variables to set before get bookingModel

        if (Bookingsource != null)
        {
            _stateService.BookingSource = int.Parse(Bookingsource);
        }

        // Modification route: the booking is looked up among the client's bookings by BookingId.
        // When it is found, it becomes the current model and its branch replaces Id. When it is
        // not found, Id stays 0 and the existing model is kept.
        if (ClientId != null)
        {
            var bookings = await _bookingApi.GetBookings(ClientId);
            var booking = bookings.FirstOrDefault(x => x.Id == BookingId);
            if (booking != null)
            {
                Id = booking.BranchId;
                _stateService.CurrentBookingModel = booking.CastToBookingModel();
            }
        }

        if (Lang != null)
        {
            await _translate.LoadLanguage(Lang);
            // Sets both the formatting culture and the UI culture for threads created from now on,
            // so dates and numbers follow the requested language.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(Lang);
        }

        _stateService.NoSummaryPage = NoSummaryPage;
        _stateService.CurrentBranchId = Id;
        // Falls back to an empty Branch when Id is not among the known branches, so the branch
        // name and address render blank instead of failing.
        _stateService.CurrentBranch = _stateService.Branches.FirstOrDefault(x => x.Id == Id)??new Branch();
        _bookingModel.BranchId = Id;
        _bookingModel.LanguageId = _stateService.CurrentLanguageId;
        _serviceClerkSelectOrder = _settings.GetSettingAsTValue<int>(MainframeSettingKey.ServiceClerkSelectOrder);
        // Service-first order: all services for the branch (clerk 0), then clerks limited to the
        // model's current service, which is 0 for a new booking.
        if (_serviceClerkSelectOrder == 0)
        {
            _services = await _bookingApi.GetServices(Id, _stateService.CurrentLanguageId, 0);
            await GetClerks(_bookingModel.ServiceId);
        }
        else
        {
            // Clerk-first order: every clerk for the branch (service 0), then services limited to
            // the model's current clerk.
            await GetClerks(0);
            _services = await _bookingApi.GetServices(Id, _stateService.CurrentLanguageId, _bookingModel.ClerkId);
        }

        // Uses an empty Service when the model's ServiceId matches nothing, so later reads of
        // ShowClerkSelectionOnBooking do not hit null.
        _bookingModel.SelectedService = _services.FirstOrDefault(x => x.Id == _bookingModel.ServiceId)??new Service();
        // Specials are fetched only once, while the shared list is empty, and sorted by name.
        // Later visits reuse the list, and LoadModifyData re-marks it for existing bookings.
        if (_enabledBookingFields.Value.Contains("SpecialDemands") && !_stateService.BookingSpecials.Any())
        {
            _stateService.BookingSpecials = (await _bookingApi.GetSpecialDemands()).OrderBy(x=>x.Name).ToList();
            // Deferred query: both the loop and the string.Join below re-run the filter over the
            // same list, giving the same items.
            var selected = _stateService.BookingSpecials.Where(x => _bookingModel.SpecialDemandIds.Contains(x.Id));
            foreach (var s in selected)
            {
                s.Selected = true;
            }

            // For example, ids matching "Ramp" and "Wheelchair" give "Ramp,Wheelchair", in name
            // order.
            _bookingModel.SpecialDemands = string.Join(",", selected.Select(x => x.Name));
        }

        var checkMobileTicket = _stateService.Settings.FirstOrDefault(x => x.Id == 80); //Mobiljegy Mód
        if (checkMobileTicket != null)
        {
            _onlyDateTimeModifiable = checkMobileTicket;
        }


        #endregion

        #region before get bookingModel, we need load SYRIRO personal data

        // Each listed field is overwritten with the value stored under its BookingFields key,
        // including fields already loaded from an existing booking.
        if (_stateService.CurrentSyriroToken != null)
        {
            var syriroData = await _bookingApi.GetSyriroPersonalData(_stateService.CurrentSyriroToken);
            _bookingModel.FirstName = syriroData.GetValueOrDefault(BookingFields.FirstName);
            _bookingModel.LastName = syriroData.GetValueOrDefault(BookingFields.LastName);
            _bookingModel.PhoneNumber = syriroData.GetValueOrDefault(BookingFields.PhoneNumber);
            _bookingModel.EmailAddress = syriroData.GetValueOrDefault(BookingFields.EmailAddress);
            _bookingModel.Note = syriroData.GetValueOrDefault(BookingFields.Note);
            _bookingModel.CustomerId = syriroData.GetValueOrDefault(BookingFields.CustomerId);
        }

        // The phone prefix from setting 11 fills the field only when the Syriro data above
        // returned no number and the phone field is enabled.
        if (string.IsNullOrEmpty(_bookingModel.PhoneNumber))
        {
            if (_enabledBookingFields.Value.Contains(BookingFields.PhoneNumber.ToString()))
            {
                var phoneNumberHead = _stateService.Settings.FirstOrDefault(x => x.Id == 11); //Telefonszám előhívandó előtagja
                _bookingModel.PhoneNumber = phoneNumberHead?.Value;
            }
        }

        #endregion

        // Only existing bookings (Id above 0) need names, free days and times restored from their
        // ids.
        if (_bookingModel.Id > 0)
        {
            await LoadModifyData();
        }

        _stateService.IsLoading = false;
    }

    /// <summary>
    /// Rebuilds display data for an existing booking from the ids it carries, using the service and
    /// clerk lists that OnInitializedAsync has just loaded. Names stay null when an id is not
    /// found.
    /// </summary>
    private async Task LoadModifyData()
    {
        _bookingModel.ClerkName = _clerks.FirstOrDefault(x => x.Id == _bookingModel.ClerkId)?.Name;
        _bookingModel.ServiceName = _services.FirstOrDefault(x => x.Id == _bookingModel.ServiceId)?.Name;
        // Free days are always requested from today onward, formatted as eight digits yyyyMMdd.
        _bookingModel.FreeDays = await _bookingApi.GetFreeDays(Id, _bookingModel.ServiceId, _bookingModel.ClerkId, DateTime.Now.ToString("yyyyMMdd"));
        // The Selected flags live on the shared specials list, so flags left from an earlier
        // booking are cleared before this booking's ids are marked.
        _stateService.BookingSpecials.ForEach(x => x.Selected = false);
        foreach (var specialId in _bookingModel.SpecialDemandIds)
        {
            var toggleSpecial = _stateService.BookingSpecials.FirstOrDefault(x => x.Id == specialId);
            if (toggleSpecial != null)
            {
                toggleSpecial.Selected = true;
            }
        }

        // Built from the flags rather than the ids, so ids with no matching special are left out
        // of the text.
        _bookingModel.SpecialDemands = string.Join(",", _stateService.BookingSpecials.Where(x => x.Selected).Select(x => x.Name));
        var selectedDay = _bookingModel.FreeDays.FirstOrDefault(x => x.DateTime.Date == _bookingModel.Date.Date);
        // When the booked date is not among the returned free days, or that day has no time list,
        // FreeTimes is left unchanged and the date stays as booked.
        if (selectedDay is not { FreeTimes: not null })
        {
            return;
        }

        // Only slots with at least one free place are offered; for example, counts 0, 2 and 1
        // leave the last two.
        _bookingModel.FreeTimes = selectedDay.FreeTimes.Where(x => x.FreePlacesCount > 0).ToList();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Forces a second render right after the first, because _formRef is only captured
            // during the first render, and _isFormFilledOut needs it before it can enable the Next
            // button.
            StateHasChanged();
            await Task.CompletedTask;
        }
    }

    /// <summary>
    /// Sets the popup type together with the visibility flag, so the shared popup's header, body
    /// and footer all switch to the requested list.
    /// </summary>
    private void ShowPopup(BottomPopupType type)
    {
        _showBottomPopup = true;
        _bottomPopupType = type;
    }

    private async Task LanguageChanged(int languageId)
    {
        // Takes the language from the state service instead of the argument; services are
        // refetched without a clerk filter, even in clerk-first mode.
        _bookingModel.LanguageId = _stateService.CurrentLanguageId;
        _services = await _bookingApi.GetServices(Id, _stateService.CurrentLanguageId, 0);
    }

    /// <summary>
    /// Commits the date held in _selectedDate, not the index. If that date is not a free day,
    /// nothing changes and any earlier choice stays.
    /// </summary>
    private async Task DateSelected(int index)
    {
        var selectedDay = _bookingModel.FreeDays.FirstOrDefault(x => x.DateTime.Date == _selectedDate.Date);
        if (selectedDay is null)
        {
            return;
        }

        _bookingModel.Date = _selectedDate;
        _bookingModel.FreeTimes = selectedDay.FreeTimes.Where(x => x.FreePlacesCount > 0).ToList();
        // The previous time may not exist on the new day, so it is cleared; _isTimeSelected
        // becomes false and the Next button is disabled again.
        _bookingModel.Time = "";
    }

    private async Task TimeSelected(int index)
    {
        // An index outside FreeTimes yields null and is ignored.
        var time = _bookingModel.FreeTimes.ElementAtOrDefault(index);
        if (time is null)
        {
            return;
        }

        // Stored as 24-hour text; for example, 9:05 in the morning becomes "09:05".
        _bookingModel.Time = time.Time.ToString("HH:mm");
    }


    /// <summary>
    /// Called by the special-demands footer after the user toggles Selected flags on the shared
    /// list. It rebuilds both the id list and the comma-joined display text from those flags.
    /// </summary>
    private void SpecialsSelected()
    {
        _bookingModel.SpecialDemandIds = _stateService.BookingSpecials.Where(x => x.Selected).Select(x => x.Id).ToList();
        _bookingModel.SpecialDemands = string.Join(',', _stateService.BookingSpecials.Where(x => x.Selected).Select(x => x.Name));
    }

    private async Task ServiceSelected(int index)
    {
        // ElementAtOrDefault makes an out-of-range index a no-op instead of throwing.
        var service = _services.ElementAtOrDefault(index);
        if (service is null)
        {
            return;
        }

        _bookingModel.SelectedService = service;
        _bookingModel.ServiceName = service.Name;
        _bookingModel.ServiceId = service.Id;
        // Services that allow online booking open the OnlineBookingPopup, which closes itself
        // through OnConfirm or IsVisibleChanged.
        if (service.IsOnlineBookingEnabled)
        {
            _showOnlineBookingPopup = true;
        }

        // In service-first mode the clerk list depends on the service, so the old clerk is
        // cleared. When the service offers clerk selection, free days are not loaded here but when
        // a clerk is picked, so the earlier service's date, time and free days are cleared.
        if (_serviceClerkSelectOrder == 0)
        {
            _bookingModel.ClerkId = 0;
            _bookingModel.ClerkName = string.Empty;
            if (_bookingModel.SelectedService.ShowClerkSelectionOnBooking)
            {
                _bookingModel.Date = DateTime.MinValue;
                _bookingModel.Time = null;
                _bookingModel.FreeDays = new();
                await GetClerks(service.Id);
                return;
            }
        }

        // Reached in clerk-first mode, or when the service hides clerk selection. Free days are
        // loaded for this service and the current clerk, which is 0 in service-first mode.
        await SetDateTimeValues();
    }

    /// <summary>
    /// Index 0 is the "Clerk not selected" placeholder, which sets ClerkId 0 but a non-empty
    /// ClerkName, so _isClerkSelected is true and in clerk-first mode the service button appears.
    /// </summary>
    private async Task ClerkSelected(int index)
    {
        var clerk = _clerks.ElementAtOrDefault(index);
        if (clerk is null)
        {
            return;
        }

        _bookingModel.ClerkId = clerk.Id;
        _bookingModel.ClerkName = clerk.Name;
        // Clerk-first mode: the services depend on the clerk, so they are refetched and the old
        // service is cleared. The free days loaded next use ServiceId 0, and the date button stays
        // disabled until a service is picked, which loads them again.
        if (_serviceClerkSelectOrder == 1)
        {
            _services = await _bookingApi.GetServices(Id, _stateService.CurrentLanguageId, clerk.Id);
            _bookingModel.ServiceId = 0;
            _bookingModel.ServiceName = string.Empty;
        }

        await SetDateTimeValues();
    }

    /// <summary>
    /// Passing 0 requests clerks without a service filter. For example, three clerks from the API
    /// become four entries, and popup index 2 picks the second clerk from the API.
    /// </summary>
    private async Task GetClerks(int serviceId)
    {
        _clerks = await _bookingApi.GetClerks(Id, serviceId);
        _clerks.Insert(0, new Clerk()
        {
            Id = 0,
            Name = _translate["Clerk not selected"]
        });
    }

    /// <summary>
    /// Clears the date and time before reloading, because free days depend on service and clerk.
    /// The spinner shows while GetFreeDays runs.
    /// </summary>
    private async Task SetDateTimeValues()
    {
        _bookingModel.Date = DateTime.MinValue;
        _bookingModel.Time = null;
        var fromDate = DateTime.Now.ToString("yyyyMMdd");
        _stateService.IsLoading = true;
        _bookingModel.FreeDays = await _bookingApi.GetFreeDays(Id, _bookingModel.ServiceId, _bookingModel.ClerkId, fromDate);
        _stateService.IsLoading = false;
    }

    /// <summary>
    /// Both navigations use relative paths, resolved against the app's base address.
    /// </summary>
    private void GoToAction()
    {
        _navigationManager.NavigateTo("map");
    }

    private void GoToSummary()
    {
        _navigationManager.NavigateTo("booking-summary");
    }

    /// <summary>
    /// In Evvanix mode every empty select shows the generic "Select" text; otherwise it shows the
    /// field name.
    /// </summary>
    private string GetDefaultSelectPlaceholder(BottomPopupType type)
    {
        if (_stateService.IsEvvanix)
        {
            return _translate["Select"];
        }

        return GetDefaultTextByType(type);
    }

    /// <summary>
    /// Supplies both the placeholder text and the header of the select buttons and popup; unknown
    /// types fall back to "Select".
    /// </summary>
    private string GetDefaultTextByType(BottomPopupType type)
    {
        return type switch
        {
            BottomPopupType.Service => _translate["Service"],
            BottomPopupType.Clerk => _translate["Clerk"],
            BottomPopupType.Date => _translate["Date"],
            BottomPopupType.Time => _translate["Time"],
            BottomPopupType.Special => _translate["Special"],
            _ => _translate["Select"]
        };
    }

    /// <summary>
    /// Sequence numbers are fixed per source position so Blazor can diff renders; helper methods
    /// take a base number and add offsets to it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When the isPridatro config flag is true, the whole page is replaced by PridatroBooking
        // and none of the markup below is built.
        if (_config.GetValue<bool>("isPridatro"))
        {
            builder.OpenComponent<PridatroBooking>(223);
            builder.AddAttribute(224, "Services", _services);
            builder.AddAttribute(225, "Id", Id);
            builder.AddAttribute(226, "BookingId", BookingId);
            builder.AddAttribute(227, "ClientId", ClientId);
            builder.CloseComponent();
            return;
        }

        // The spinner is rendered in addition to the page, not instead of it, so the form stays in
        // the tree while data loads.
        if (_stateService.IsLoading)
        {
            builder.OpenComponent<CustomSpinner>(0);
            builder.CloseComponent();
        }

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "d-flex flex-fill flex-column fadeInAnimation");
        builder.OpenComponent<Header>(3);
        builder.AddAttribute(4, "ChildContent", new RenderFragment(RenderHeaderContent));
        builder.CloseComponent();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "d-flex flex-column flex-fill " + (_stateService.IsEvvanix ? "align-items-center" : "") + " m-4");
        builder.OpenComponent<EditForm>(13);
        builder.AddAttribute(14, "Model", _bookingModel);
        builder.AddAttribute(15, "class", _stateService.IsEvvanix ? "col-12 col-md-6" : "");
        // The EditContext argument is not used; the form body is always the personal-data
        // fragment, bound to the booking model.
        builder.AddAttribute(16, "ChildContent", (RenderFragment<EditContext>)(context => new RenderFragment(RenderPersonalData)));
        // Runs after each render and stores the EditForm instance that _isFormFilledOut needs.
        builder.AddComponentReferenceCapture(87, value => _formRef = (EditForm)value);
        builder.CloseComponent();

        builder.OpenElement(89, "div");
        builder.AddAttribute(90, "class", "d-flex flex-column " + (_stateService.IsEvvanix ? "col-12 col-md-6" : ""));
        builder.OpenElement(91, "div");
        builder.AddAttribute(92, "class", "fw-bold " + _marginBottom + " mt-2");
        builder.AddAttribute(93, "style", "font-size:24px;color:var(--booking-summary-subtitle-text-color)");
        builder.AddContent(94, _translate["Booking Data"]);
        builder.AddContent(95, " ");
        builder.OpenElement(96, "span");
        builder.AddAttribute(97, "style", "font-size:16px;");
        builder.AddContent(98, _translate["Booking header note"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "mb-3");
        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "fw-bold");
        builder.AddAttribute(104, "style", "color:var(--booking-current-branch-name-color)");
        builder.AddContent(105, _stateService.CurrentBranch?.Name);
        builder.CloseElement();
        builder.OpenElement(107, "div");
        builder.AddAttribute(108, "style", "color:var(--booking-current-branch-address-color)");
        builder.AddContent(109, _stateService.CurrentBranch?.Address);
        builder.CloseElement();
        builder.OpenElement(111, "div");
        builder.AddAttribute(112, "style", "color:var(--booking-data-note-color)");
        // MarkupString renders the translated text as raw HTML, so the translation can contain
        // tags.
        builder.AddContent(113, new MarkupString(_translate["Booking data note"]));
        builder.CloseElement();
        builder.CloseElement();

        // Applied only to the service and clerk buttons. Date and time depend only on whether a
        // service and a date are chosen, so they stay editable.
        var isLocked = _onlyDateTimeModifiable.Value == "1" && _bookingModel.Id > 0;
        if (_serviceClerkSelectOrder == 0)
        {
            RenderSelectButton(builder, 114, BottomPopupType.Service, _serviceText, isLocked);
            // In service-first mode the clerk button appears only after a service is chosen and
            // only when that service allows clerk selection.
            if (_isServiceSelected && _bookingModel.SelectedService.ShowClerkSelectionOnBooking)
            {
                RenderSelectButton(builder, 121, BottomPopupType.Clerk, _clerkText, isLocked);
            }
        }
        else
        {
            RenderSelectButton(builder, 128, BottomPopupType.Clerk, _clerkText, isLocked);
            if (_isClerkSelected)
            {
                RenderSelectButton(builder, 135, BottomPopupType.Service, _serviceText, isLocked);
            }
        }

        // A disabled date button means no service is chosen yet; the time button likewise waits
        // for a date.
        RenderSelectButton(builder, 142, BottomPopupType.Date, _dateText, !_isServiceSelected);
        RenderSelectButton(builder, 150, BottomPopupType.Time, _timeText, !_isDateSelected);
        builder.CloseElement();

        builder.OpenElement(158, "div");
        builder.AddAttribute(159, "class", "mt-3 " + (_stateService.IsEvvanix ? "col-12 col-md-6" : ""));
        builder.OpenComponent<CustomButton>(160);
        // _isFormFilledOut is recomputed on every render, which also runs Validate once the form
        // counts as touched.
        builder.AddAttribute(161, "Disabled", !_isFormFilledOut);
        builder.AddAttribute(162, "OnClick", EventCallback.Factory.Create(this, GoToSummary));
        builder.AddAttribute(163, "Text", _translate["Next"]);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(165, "div");
        builder.AddAttribute(166, "class", "d-flex justify-content-center");
        builder.OpenComponent<OnlineBookingPopup>(167);
        builder.AddAttribute(168, "OnConfirm", EventCallback.Factory.Create(this, () => { _showOnlineBookingPopup = false; }));
        builder.AddAttribute(169, "Service", _bookingModel.SelectedService);
        builder.AddAttribute(170, "IsVisible", _showOnlineBookingPopup);
        builder.AddAttribute(171, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => { _showOnlineBookingPopup = value; }));
        builder.CloseComponent();

        // One popup serves every select; its three fragments read _bottomPopupType when they
        // render, so ShowPopup decides what they show.
        builder.OpenComponent<BottomPopup>(173);
        builder.AddAttribute(174, "ShowPopUp", _showBottomPopup);
        builder.AddAttribute(175, "ShowPopUpChanged", EventCallback.Factory.Create<bool>(this, value => { _showBottomPopup = value; }));
        builder.AddAttribute(176, "PopupHeader", new RenderFragment(RenderPopupHeader));
        builder.AddAttribute(192, "PopupBody", new RenderFragment(RenderPopupBody));
        builder.AddAttribute(212, "PopupFooter", new RenderFragment(RenderPopupFooter));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderHeaderContent(RenderTreeBuilder builder)
    {
        // BackMode 0 shows the back button to the map page; the language selector is shown in
        // every case.
        if (BackMode == 0)
        {
            builder.OpenComponent<BackButton>(5);
            builder.AddAttribute(6, "OnClick", EventCallback.Factory.Create(this, GoToAction));
            builder.AddAttribute(7, "Text", _translate["Booking"]);
            builder.CloseComponent();
        }

        builder.OpenComponent<LanguageSelector>(8);
        builder.AddAttribute(9, "OnClick", EventCallback.Factory.Create<int>(this, LanguageChanged));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each field appears only when its BookingFields name is in the enabled-fields setting, except
    /// e-mail, which is always shown. CustomerId has no validation message.
    /// </summary>
    private void RenderPersonalData(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataAnnotationsValidator>(17);
        builder.CloseComponent();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "fw-bold " + _marginBottom);
        builder.AddAttribute(21, "style", "font-size:24px;color:var(--booking-summary-subtitle-text-color)");
        builder.AddContent(22, _translate["Personal Data"]);
        builder.CloseElement();

        if (IsFieldEnabled(BookingFields.LastName))
        {
            RenderInput(builder, 23, "Last Name", null, _bookingModel.LastName, value => _bookingModel.LastName = value, () => _bookingModel.LastName, true);
        }

        if (IsFieldEnabled(BookingFields.FirstName))
        {
            RenderInput(builder, 33, "First Name", null, _bookingModel.FirstName, value => _bookingModel.FirstName = value, () => _bookingModel.FirstName, true);
        }

        if (IsFieldEnabled(BookingFields.CustomerId))
        {
            RenderInput(builder, 43, "CustomerId", null, _bookingModel.CustomerId, value => _bookingModel.CustomerId = value, () => _bookingModel.CustomerId, false);
        }

        RenderInput(builder, 50, "E-mail", "email", _bookingModel.EmailAddress, value => _bookingModel.EmailAddress = value, () => _bookingModel.EmailAddress, true);

        if (IsFieldEnabled(BookingFields.PhoneNumber))
        {
            RenderInput(builder, 61, "Phone", null, _bookingModel.PhoneNumber, value => _bookingModel.PhoneNumber = value, () => _bookingModel.PhoneNumber, true);
        }

        if (IsFieldEnabled(BookingFields.Note))
        {
            RenderInput(builder, 71, "Note", null, _bookingModel.Note, value => _bookingModel.Note = value, () => _bookingModel.Note, true);
        }

        if (_enabledBookingFields.Value.Contains("SpecialDemands"))
        {
            // Passing null leaves Disabled unset, so the CustomSelectButton's own default applies.
            RenderSelectButton(builder, 81, BottomPopupType.Special, _specialText, null);
        }
    }

    /// <summary>
    /// Matches by enum name inside the setting's text value using Contains.
    /// </summary>
    private bool IsFieldEnabled(BookingFields field)
    {
        return _enabledBookingFields.Value.Contains(field.ToString());
    }

    /// <summary>
    /// Uses up to ten consecutive sequence numbers starting at sequence: offsets 3 and 8–9 only
    /// when type is set or validation is shown. ValueExpression tells the input and the
    /// ValidationMessage which model property they belong to.
    /// </summary>
    private void RenderInput(RenderTreeBuilder builder, int sequence, string placeholderKey, string type, string value, Action<string> valueChanged, Expression<Func<string>> valueExpression, bool showValidation)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", _marginBottom);
        builder.OpenComponent<CustomInput>(sequence + 2);
        if (type != null)
        {
            builder.AddAttribute(sequence + 3, "type", type);
        }

        builder.AddAttribute(sequence + 4, "placeholder", _translate[placeholderKey]);
        builder.AddAttribute(sequence + 5, "Value", value);
        builder.AddAttribute(sequence + 6, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
        builder.AddAttribute(sequence + 7, "ValueExpression", valueExpression);
        builder.CloseComponent();
        if (showValidation)
        {
            builder.OpenComponent<ValidationMessage<string>>(sequence + 8);
            builder.AddAttribute(sequence + 9, "For", valueExpression);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence numbers from sequence to sequence + 6. The header text is always the field
    /// name, even in Evvanix mode, where the button text shows "Select".
    /// </summary>
    private void RenderSelectButton(RenderTreeBuilder builder, int sequence, BottomPopupType type, string text, bool? disabled)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", _marginBottom);
        builder.OpenComponent<CustomSelectButton>(sequence + 2);
        if (disabled.HasValue)
        {
            builder.AddAttribute(sequence + 3, "Disabled", disabled.Value);
        }

        builder.AddAttribute(sequence + 4, "Text", text);
        builder.AddAttribute(sequence + 5, "HeaderText", GetDefaultTextByType(type));
        builder.AddAttribute(sequence + 6, "OnClick", EventCallback.Factory.Create(this, () => ShowPopup(type)));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Chooses the translation key for the description by popup type; an unknown type renders no
    /// header at all.
    /// </summary>
    private void RenderPopupHeader(RenderTreeBuilder builder)
    {
        string descriptionKey = _bottomPopupType switch
        {
            BottomPopupType.Service => "Please pick a service from the list!",
            BottomPopupType.Clerk => "Please pick a clerk from the list!",
            BottomPopupType.Date => "Select a day!",
            BottomPopupType.Time => "Please pick a timeslot from the list!",
            BottomPopupType.Special => "Select special options by clicking on them",
            _ => null
        };
        if (descriptionKey is null)
        {
            return;
        }

        builder.OpenComponent<BottomPopupHeader>(0);
        builder.AddAttribute(1, "Title", GetDefaultTextByType(_bottomPopupType));
        builder.AddAttribute(2, "Description", _translate[descriptionKey]);
        builder.CloseComponent();
    }

    /// <summary>
    /// The date body binds _selectedDate both ways and receives the current free days. The other
    /// lists are passed at render time, so after a reload the next render shows the new data.
    /// </summary>
    private void RenderPopupBody(RenderTreeBuilder builder)
    {
        switch (_bottomPopupType)
        {
            case BottomPopupType.Service:
                builder.OpenComponent<BottomPopupSelector>(0);
                builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<BottomPopupServiceSelectorContent>(2);
                    content.AddAttribute(3, "Services", _services);
                    content.CloseComponent();
                }));
                builder.CloseComponent();
                break;
            case BottomPopupType.Clerk:
                builder.OpenComponent<BottomPopupSelector>(4);
                builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<BottomPopupClerkSelectorContent>(6);
                    content.AddAttribute(7, "Clerks", _clerks);
                    content.CloseComponent();
                }));
                builder.CloseComponent();
                break;
            case BottomPopupType.Date:
                builder.OpenComponent<BottomPopupDateSelectorContent>(8);
                builder.AddAttribute(9, "FreeDays", _bookingModel.FreeDays);
                builder.AddAttribute(10, "SelectedDate", _selectedDate);
                builder.AddAttribute(11, "SelectedDateChanged", EventCallback.Factory.Create<DateTime>(this, value => { _selectedDate = value; }));
                builder.CloseComponent();
                break;
            case BottomPopupType.Time:
                builder.OpenComponent<BottomPopupSelector>(12);
                builder.AddAttribute(13, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<BottomPopupTimeSelectorContent>(14);
                    content.AddAttribute(15, "FreeTimes", _bookingModel.FreeTimes);
                    content.CloseComponent();
                }));
                builder.CloseComponent();
                break;
            case BottomPopupType.Special:
                builder.OpenComponent<BottomPopupSelector>(16);
                builder.AddAttribute(17, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<BottomPopupSpecialSelectorContent>(18);
                    content.CloseComponent();
                }));
                builder.CloseComponent();
                break;
        }
    }

    /// <summary>
    /// Specials get their own footer, which confirms the multi-select through SpecialsSelected.
    /// Every other type gets a footer whose selected index goes to the handler for that type, and
    /// an unknown type gets no footer.
    /// </summary>
    private void RenderPopupFooter(RenderTreeBuilder builder)
    {
        if (_bottomPopupType == BottomPopupType.Special)
        {
            builder.OpenComponent<BottomPopupSpecialSelectorFooter>(0);
            builder.AddAttribute(1, "SpecialsSelected", EventCallback.Factory.Create(this, SpecialsSelected));
            builder.CloseComponent();
            return;
        }

        Func<int, Task> itemSelected = _bottomPopupType switch
        {
            BottomPopupType.Service => ServiceSelected,
            BottomPopupType.Clerk => ClerkSelected,
            BottomPopupType.Date => DateSelected,
            BottomPopupType.Time => TimeSelected,
            _ => null
        };
        if (itemSelected is null)
        {
            return;
        }

        builder.OpenComponent<BottomPopupFooter>(2);
        builder.AddAttribute(3, "ItemSelected", EventCallback.Factory.Create<int>(this, itemSelected));
        builder.CloseComponent();
    }
}
