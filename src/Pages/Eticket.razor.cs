/*
 * Shows a page for branch Id where the user picks a service, fills in the phone and e-mail fields
 * that settings enable, accepts the terms and requests an e-ticket. OnInitializedAsync loads the
 * branch's services and sets the current branch on the shared state service, and the page shows
 * only a spinner while the state's IsLoading flag is set. Form data lives in the state service's
 * CurrentEticketModel rather than in this component. The chosen service comes back from a bottom
 * popup as an index into _services. On submit the model is mapped to a ticket request and sent to
 * the e-ticket API. A result with a positive ticket id is appended to a list in browser local
 * storage, shown in a popup, and the model is replaced with an empty one, while exceptions are
 * reported in a toast.
 */
using CDS.CommonClasses.Data;
using CDS.CommonClasses.Enums;
using CDSBooking.Api.Dto;
using CDSBooking.Api.Dto.Eticket;
using EasyQBlazor.Components;
using EasyQBlazor.Components.Booking;
using EasyQBlazor.Components.Eticket;
using EasyQBlazor.Interfaces;
using EasyQBlazor.Models;
using EasyQBlazor.Components.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Notifications;
using BlazorLocalizerService.Interfaces;
using Blazored.LocalStorage;

namespace EasyQBlazor.Pages
{
    [Route("/e-ticket/{Id:int}")]
    public class Eticket : BaseComponent
    {
        [Parameter]
        public int Id { get; set; }
        /// <summary>
        /// Bound two-way to the service picker popup, so the popup can clear it when it closes.
        /// </summary>
        private bool _showBottomPopup = false;
        /// <summary>
        /// Read from the state service on every access, so replacing CurrentEticketModel after a
        /// successful ticket makes the form bind to the new instance on the next render.
        /// </summary>
        private EticketModel _eticketModel => _stateService.CurrentEticketModel;
        /// <summary>
        /// A service counts as chosen only when its name is non-empty; ServiceId is not checked.
        /// </summary>
        private bool _isServiceSelected => !string.IsNullOrEmpty(_eticketModel.ServiceName);
        /// <summary>
        /// Set by the reference capture on the EditForm, so it stays null until the form has
        /// rendered once and never gets set when there are no services.
        /// </summary>
        private EditForm? _formRef;
        private List<Service> _services = new List<Service>();
        /// <summary>
        /// Starts as an empty result so EticketPopup always receives a non-null object, even before
        /// any ticket is created.
        /// </summary>
        private ETicketResult _eticketResult = new ETicketResult();
        /// <summary>
        /// Captured only when the services branch renders, which is the only branch that offers the
        /// submit button.
        /// </summary>
        private SfToast? _toastRef;
        private bool _popupVisible = false;
        private bool _isTermsConditionsAccepted = false;
        private List<CDSMainframeSetting> _settings => _stateService.Settings;
        /// <summary>
        /// Its Value is searched for field names to decide whether the phone and e-mail inputs
        /// appear.
        /// </summary>
        private CDSMainframeSetting _enabledEticketFields=> _stateService.EnabledEticketFields;

        [Inject]
        private IWareHouseApi _wareHouseApi { get; set; } = null!;

        [Inject]
        private IETicketApi _eticketApi { get; set; } = null!;

        [Inject]
        private IBookingApi _bookingApi { get; set; } = null!;

        [Inject]
        private IStateService _stateService { get; set; } = null!;
        
        [Inject]
        private NavigationManager _navigationManager { get; set; } = null!;

        [Inject]
        private IConfiguration _config { get; set; } = null!;

        [Inject]
        private IJSRuntime _jsRuntime { get; set; } = null!;

        [Inject]
        private ILocalStorageService _localStorage { get; set; } = null!;

        [Inject]
        private IBlazorLocalizer _translate { get; set; } = null!;

        /// <summary>
        /// Only null falls back to the localized "Service" label; an empty name would be shown as
        /// an empty button text.
        /// </summary>
        private string _serviceText => _eticketModel.ServiceName ?? _translate["Service"];
        /// <summary>
        /// Drives the submit button's Disabled state. The form must validate, the terms must be
        /// accepted and a service must be chosen. Because it calls Validate, every render that
        /// reads it runs the form's validators and refreshes their messages.
        /// </summary>
        private bool _isFormFilledOut
        {
            get
            {
                // On the first render of the form the reference is not yet captured, so the button
                // starts disabled.
                if (_formRef == null)
                    return false;
                return _formRef.EditContext.Validate() &&
                    _isTermsConditionsAccepted &&
                    _isServiceSelected;
            }
        }

        /// <summary>
        /// IsLoading is set before the await, so the render that happens while services load shows
        /// the spinner. When Id is not among the state's branches, an empty Branch is used, so the
        /// name and address render blank instead of throwing.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _stateService.IsLoading = true;
            _services = await _eticketApi.GetServices(Id, _stateService.CurrentLanguageId);
            _stateService.CurrentBranch = _stateService.Branches.FirstOrDefault(x => x.Id == Id) ?? new Branch();
            _stateService.IsLoading = false;
        }

        /// <summary>
        /// The index comes from the popup footer and must lie within the _services list currently
        /// loaded.
        /// </summary>
        private async Task ServiceSelected(int index)
        {
            var service = _services[index];
            _eticketModel.ServiceName = service.Name;
            _eticketModel.ServiceId = service.Id;
        }

        /// <summary>
        /// Copies the state service's current language id into the booking model and refetches this
        /// branch's services, so names in the picker follow the selected language; the name already
        /// stored on the model is left as it was.
        /// </summary>
        private async Task LanguageChanged(int languageId)
        {
            _stateService.CurrentBookingModel.LanguageId = _stateService.CurrentLanguageId;
            _services = await _eticketApi.GetServices(Id, _stateService.CurrentLanguageId);
        }

        private async Task OnCreateEticket()
        {
            await CreateEticket(GetCurrentEticket());
        }

        /// <summary>
        /// Maps the form model to the API request. The language id is sent as a string.
        /// </summary>
        private CreateTicket GetCurrentEticket()
        {
            return new CreateTicket
            {
                BranchId = Id,
                EmailAddress = _eticketModel.EmailAddress,
                LanguageId = _stateService.CurrentLanguageId.ToString(),
                ServiceId = _eticketModel.ServiceId,
                PhoneNumber = _eticketModel.PhoneNumber
            };
        }

        /// <summary>
        /// Only a positive TicketInfo.Id counts as success; any other result changes nothing on
        /// screen. On success the ticket is appended to the stored "e-tickets" list, or a one-item
        /// list is created if the key is absent. For example, two stored tickets become three.
        /// </summary>
        private async Task CreateEticket(CreateTicket ticket)
        {
            try
            {
                var eticketResult = await _eticketApi.Create(ticket);
                if (eticketResult.TicketInfo.Id > 0)
                {
                    if (await _localStorage.ContainKeyAsync("e-tickets"))
                    {
                        var storedTickets = await _localStorage.GetItemAsync<List<ETicketResult>>("e-tickets");
                        storedTickets.Add(eticketResult);
                        await _localStorage.SetItemAsync("e-tickets", storedTickets);
                    }
                    else
                    {
                        await _localStorage.SetItemAsync("e-tickets", new List<ETicketResult> { eticketResult });
                    }
                    // The result is kept for the popup before the model is reset, so the popup
                    // shows the ticket while the form clears.
                    _eticketResult = eticketResult;
                    _popupVisible = true;
                    // A new model instance also makes the EditForm build a fresh EditContext, so
                    // old validation messages go away. The terms checkbox flag is not reset here.
                    _stateService.CurrentEticketModel = new EticketModel();
                }
            }
            catch (Exception ex)
            {
                // The exception message is used as a localization key for the toast text.
                _toastRef!.Title = _translate["Failure"];
                _toastRef.Content = _translate[ex.Message];
                await _toastRef.ShowAsync();
            }
        }

        private void GoToMap()
        {
            // A relative path, resolved against the app's base URI.
            _navigationManager.NavigateTo("map");
        }

        /// <summary>
        /// Sequence numbers are fixed literals, and the services and no-services branches use
        /// separate ranges so the renderer can tell their frames apart when the branch switches.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The early return skips the whole page, including the toast and form references,
            // until loading finishes.
            if (_stateService.IsLoading)
            {
                builder.OpenComponent<CustomSpinner>(0);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "d-flex flex-fill flex-column fadeInAnimation");

            builder.OpenComponent<Header>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenComponent<BackButton>(5);
                headerBuilder.AddAttribute(6, "OnClick", EventCallback.Factory.Create(this, GoToMap));
                headerBuilder.AddAttribute(7, "Text", _translate["Number booking"]);
                headerBuilder.CloseComponent();
                headerBuilder.OpenComponent<LanguageSelector>(9);
                headerBuilder.AddAttribute(10, "OnClick", EventCallback.Factory.Create<int>(this, LanguageChanged));
                headerBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            // With no services for this branch, a NoTicket message replaces the form and offers a
            // way back to the map.
            if (_services.Count > 0)
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "d-flex flex-column flex-fill m-4");

                // The form's child content receives the EditContext but does not use it; the
                // fields bind directly to _eticketModel.
                builder.OpenComponent<EditForm>(13);
                builder.AddAttribute(14, "Model", _eticketModel);
                builder.AddAttribute(15, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                {
                    formBuilder.OpenComponent<DataAnnotationsValidator>(16);
                    formBuilder.CloseComponent();

                    formBuilder.OpenElement(18, "div");
                    formBuilder.AddAttribute(19, "class", "mb-3");
                    formBuilder.OpenElement(20, "div");
                    formBuilder.AddAttribute(21, "class", "fw-bold");
                    formBuilder.AddContent(22, _stateService.CurrentBranch?.Name);
                    formBuilder.CloseElement();
                    formBuilder.OpenElement(24, "div");
                    formBuilder.AddContent(25, _stateService.CurrentBranch?.Address);
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();

                    formBuilder.OpenElement(27, "div");
                    formBuilder.AddAttribute(28, "class", "fw-bold mb-2");
                    formBuilder.AddAttribute(29, "style", "font-size:24px;color:var(--booking-summary-subtitle-text-color)");
                    formBuilder.AddContent(30, _translate["Personal Data"]);
                    formBuilder.CloseElement();

                    formBuilder.OpenElement(32, "div");
                    formBuilder.AddAttribute(33, "class", "mb-2");
                    formBuilder.OpenComponent<CustomSelectButton>(34);
                    formBuilder.AddAttribute(35, "Text", _serviceText);
                    formBuilder.AddAttribute(36, "OnClick", EventCallback.Factory.Create(this, () => { _showBottomPopup = true; }));
                    formBuilder.CloseComponent();
                    formBuilder.CloseElement();

                    // Checks whether the setting's Value contains the enum member's name, so each
                    // input appears only when settings list it.
                    if (_enabledEticketFields.Value.Contains(ETicketFields.PhoneNumber.ToString()))
                    {
                        formBuilder.OpenElement(37, "div");
                        formBuilder.AddAttribute(38, "class", "mb-2");
                        formBuilder.OpenComponent<CustomInput>(39);
                        formBuilder.AddAttribute(40, "type", "tel");
                        formBuilder.AddAttribute(41, "placeholder", _translate["Phone"]);
                        formBuilder.AddAttribute(42, "Value", _eticketModel.PhoneNumber);
                        formBuilder.AddAttribute(43, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _eticketModel.PhoneNumber = value));
                        formBuilder.AddAttribute(44, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => _eticketModel.PhoneNumber));
                        formBuilder.CloseComponent();
                        formBuilder.OpenComponent<ValidationMessage<string>>(46);
                        // The For expression names the model property, so the message shows the
                        // DataAnnotations errors for that field.
                        formBuilder.AddAttribute(47, "For", (System.Linq.Expressions.Expression<Func<string>>)(() => _eticketModel.PhoneNumber));
                        formBuilder.CloseComponent();
                        formBuilder.CloseElement();
                    }

                    if (_enabledEticketFields.Value.Contains(ETicketFields.EmailAddress.ToString()))
                    {
                        formBuilder.OpenElement(48, "div");
                        formBuilder.AddAttribute(49, "class", "mb-2");
                        formBuilder.OpenComponent<CustomInput>(50);
                        formBuilder.AddAttribute(51, "type", "email");
                        formBuilder.AddAttribute(52, "placeholder", _translate["E-mail"]);
                        formBuilder.AddAttribute(53, "Value", _eticketModel.EmailAddress);
                        formBuilder.AddAttribute(54, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _eticketModel.EmailAddress = value));
                        formBuilder.AddAttribute(55, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => _eticketModel.EmailAddress));
                        formBuilder.CloseComponent();
                        formBuilder.OpenComponent<ValidationMessage<string>>(57);
                        formBuilder.AddAttribute(58, "For", (System.Linq.Expressions.Expression<Func<string>>)(() => _eticketModel.EmailAddress));
                        formBuilder.CloseComponent();
                        formBuilder.CloseElement();
                    }
                }));
                // Capturing the form lets _isFormFilledOut call Validate on its EditContext.
                builder.AddComponentReferenceCapture(59, value => _formRef = (EditForm)value);
                builder.CloseComponent();

                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "d-flex m-3");
                builder.AddAttribute(63, "style", "position:relative");
                // Bound two-way; a change triggers a render that re-evaluates the button's
                // Disabled state.
                builder.OpenComponent<CustomCheckBox>(64);
                builder.AddAttribute(65, "Text", _translate["Accept terms and conditions"]);
                builder.AddAttribute(66, "IsChecked", _isTermsConditionsAccepted);
                builder.AddAttribute(67, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, value => _isTermsConditionsAccepted = value));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(69, "div");
                builder.AddAttribute(70, "class", "mt-3");
                builder.OpenComponent<CustomButton>(71);
                // Recomputed on each render from the validation, terms and service checks.
                builder.AddAttribute(72, "Disabled", !_isFormFilledOut);
                builder.AddAttribute(73, "OnClick", EventCallback.Factory.Create(this, OnCreateEticket));
                builder.AddAttribute(74, "Text", _translate["Get your e-Ticket"]);
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(76, "div");
                builder.AddAttribute(77, "class", "d-flex justify-content-center");

                // The service picker; its footer reports the picked index to ServiceSelected,
                // which updates the model and the select button text.
                builder.OpenComponent<BottomPopup>(78);
                builder.AddAttribute(79, "ShowPopUp", _showBottomPopup);
                builder.AddAttribute(80, "ShowPopUpChanged", EventCallback.Factory.Create<bool>(this, value => _showBottomPopup = value));
                builder.AddAttribute(81, "PopupHeader", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.OpenComponent<BottomPopupHeader>(82);
                    headerBuilder.AddAttribute(83, "Title", _translate["Service"]);
                    headerBuilder.AddAttribute(84, "Description", _translate["Please pick a service from the list!"]);
                    headerBuilder.CloseComponent();
                }));
                builder.AddAttribute(85, "PopupBody", (RenderFragment)(bodyBuilder =>
                {
                    bodyBuilder.OpenComponent<BottomPopupSelector>(86);
                    bodyBuilder.AddAttribute(87, "ChildContent", (RenderFragment)(selectorBuilder =>
                    {
                        selectorBuilder.OpenComponent<BottomPopupServiceSelectorContent>(88);
                        selectorBuilder.AddAttribute(89, "Services", _services);
                        selectorBuilder.CloseComponent();
                    }));
                    bodyBuilder.CloseComponent();
                }));
                builder.AddAttribute(90, "PopupFooter", (RenderFragment)(footerBuilder =>
                {
                    footerBuilder.OpenComponent<BottomPopupFooter>(91);
                    footerBuilder.AddAttribute(92, "ItemSelected", EventCallback.Factory.Create<int>(this, ServiceSelected));
                    footerBuilder.CloseComponent();
                }));
                builder.CloseComponent();

                // Shown after a successful ticket. Confirming navigates to the path read from the
                // "pageAfterBooking" configuration key.
                builder.OpenComponent<EticketPopup>(94);
                builder.AddAttribute(95, "EticketResult", _eticketResult);
                builder.AddAttribute(96, "OnConfirm", EventCallback.Factory.Create(this, () =>
                {
                    _navigationManager.NavigateTo(_config.GetValue<string>("pageAfterBooking"));
                }));
                builder.AddAttribute(97, "IsVisible", _popupVisible);
                builder.AddAttribute(98, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => _popupVisible = value));
                builder.CloseComponent();

                // Shown for 5000 ms, centered horizontally, when ticket creation throws.
                builder.OpenComponent<SfToast>(100);
                builder.AddAttribute(101, "ID", "toast_default");
                builder.AddAttribute(102, "Timeout", 5000);
                builder.AddAttribute(103, "ChildContent", (RenderFragment)(toastBuilder =>
                {
                    toastBuilder.OpenComponent<ToastPosition>(104);
                    toastBuilder.AddAttribute(105, "X", "Center");
                    toastBuilder.CloseComponent();
                }));
                builder.AddComponentReferenceCapture(106, value => _toastRef = (SfToast)value);
                builder.CloseComponent();

                builder.CloseElement();
            }
            else
            {
                // Fallback when the services list loaded empty.
                builder.OpenElement(107, "div");
                builder.AddAttribute(108, "class", "d-flex flex-column flex-fill p-3 justify-content-center");
                builder.OpenComponent<NoTicket>(109);
                builder.AddAttribute(110, "OnClick", EventCallback.Factory.Create(this, GoToMap));
                builder.AddAttribute(111, "Title", _translate["We are sorry!"]);
                builder.AddAttribute(112, "Description", _translate["Eticket cannot be drawn"]);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
