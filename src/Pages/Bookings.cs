/*
 * Shows the visitor's booked appointments, either as this page's own markup or, when the
 * "isPridatro" setting is true, through a PridatroBookings component that receives the list and a
 * reload delegate. Bookings are kept in browser local storage under "bookings", and that store
 * mostly serves as a record of which client ids to query. With a ClientId in the route, that
 * client's bookings are fetched and merged into the store. Without one, expired entries are
 * pruned, and the bookings of every stored client are fetched again from the API. A booking action
 * shows a toast and then repeats that reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using BlazorLocalizerService.Interfaces;
using CDS.CommonClasses.Data;
using EasyQBlazor.Components;
using EasyQBlazor.Components.Pridatro;
using EasyQBlazor.Components.Base;
using EasyQBlazor.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Notifications;

namespace EasyQBlazor.Pages
{
    /// <summary>
    /// ClientId and Lang are optional trailing segments, so either may be null depending on which
    /// route matched.
    /// </summary>
    [Route("/bookings")]
    [Route("/bookings/{ClientId}")]
    [Route("/bookings/{ClientId}/{Lang}")]
    public class Bookings : BaseComponent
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
        /// The first render happens while OnInitializedAsync is still awaiting, so it sees this
        /// empty list.
        /// </summary>
        private List<MainframeBooking> _myBookings = new List<MainframeBooking>();

        [Parameter]
        public string ClientId { get; set; }

        [Parameter]
        public string Lang { get; set; }

        /// <summary>
        /// When true, every fetched booking is shown, not only those with Activated == 1.
        /// </summary>
        private bool _openedFromEmail => ClientId != null;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A missing "isPridatro" setting reads as false, so the default markup below is used.
            if (!_config.GetValue<bool>("isPridatro"))
            {
                // The sequence numbers are fixed literals so the renderer can diff successive
                // renders. Reordering or reusing them changes how elements are matched.
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "d-flex flex-fill flex-column fadeInAnimation");
                builder.OpenComponent<CustomSpinner>(2);
                builder.CloseComponent();
                builder.OpenComponent<Header>(3);
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.OpenComponent<BackButton>(5);
                    headerBuilder.AddAttribute(6, "OnClick", EventCallback.Factory.Create(this, GoToMap));
                    headerBuilder.AddAttribute(7, "Text", _translate["Booking"]);
                    headerBuilder.CloseComponent();
                    headerBuilder.OpenComponent<LanguageSelector>(8);
                    headerBuilder.AddAttribute(9, "LangFromUrl", Lang);
                    headerBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                builder.OpenElement(10, "div");
                // Centering applies only when no booking is visible, which is the case where the
                // NoTicket block is shown.
                builder.AddAttribute(11, "class", "d-flex flex-column " + (!_myBookings.Any(x => x.Activated == 1 || _openedFromEmail) ? "justify-content-center" : "") + " align-items-center flex-fill m-4");
                if (_myBookings.Any(x => x.Activated == 1 || _openedFromEmail))
                {
                    foreach (var booking in _myBookings.Where(x => x.Activated == 1 || _openedFromEmail))
                    {
                        // Every loop iteration reuses sequence 12 without a key, so booking
                        // components are matched by position between renders.
                        builder.OpenComponent<MyBookingDetails>(12);
                        // A booking starts expanded only when it is the single visible one. With
                        // two visible bookings, both start collapsed.
                        builder.AddAttribute(13, "IsOpened", _myBookings.Where(x => x.Activated == 1 || _openedFromEmail).Count() == 1 && _myBookings.First(x => x.Activated == 1 || _openedFromEmail) == booking);
                        builder.AddAttribute(14, "ClientId", ClientId);
                        builder.AddAttribute(15, "RefreshAndShowPopup", EventCallback.Factory.Create<string>(this, ShowPopup));
                        builder.AddAttribute(16, "Model", booking);
                        builder.CloseComponent();
                    }
                }
                else
                {
                    builder.OpenComponent<NoTicket>(17);
                    builder.AddAttribute(18, "OnClick", EventCallback.Factory.Create(this, GoToMap));
                    builder.AddAttribute(19, "Title", _translate["We are sorry!"]);
                    builder.AddAttribute(20, "Description", _translate["You dont have any booked appointment"]);
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.OpenComponent<Footer>(21);
                builder.CloseComponent();
                builder.OpenComponent<SfToast>(22);
                builder.AddAttribute(23, "ID", "toast_default");
                builder.AddAttribute(24, "Title", "Info");
                builder.AddAttribute(25, "Timeout", 5000);
                builder.AddAttribute(26, "ChildContent", (RenderFragment)(toastBuilder =>
                {
                    toastBuilder.OpenComponent<ToastPosition>(27);
                    toastBuilder.AddAttribute(28, "X", "Center");
                    toastBuilder.CloseComponent();
                }));
                // ShowPopup uses this reference, which exists only after this branch has rendered.
                builder.AddComponentReferenceCapture(29, value => _toastRef = (SfToast)value);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<PridatroBookings>(30);
                builder.AddAttribute(31, "MyBookings", _myBookings);
                // The alternative view receives the reload delegate; the page redraws with the reloaded list.
                builder.AddAttribute(32, "GetBookings", (Func<Task>)(async () => { await GetBookingsForClient(); StateHasChanged(); }));
                builder.CloseComponent();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // The loading flag is cleared after every await below finishes, and also when one of
            // them throws.
            _stateService.IsLoading = true;
            try
            {
                if(ClientId != null)
                {
                    // The route client's bookings come straight from the API and replace the list,
                    // whatever the store holds.
                    _myBookings = await _bookingApi.GetBookings(ClientId);

                    var savedBookings = await _localStorage.GetItemAsync<List<MainframeBooking>>("bookings");
                    if(savedBookings == null)
                    {
                        savedBookings = new List<MainframeBooking>();
                    }

                    foreach(var booking in _myBookings)
                    {
                        // Merging is by Id, and existing stored entries are not updated. For
                        // example, stored Ids {1,2} and fetched Ids {2,3} become {1,2,3}, and
                        // entry 2 keeps its stored copy.
                        if (!savedBookings.Any(x => x.Id == booking.Id))
                        {
                            savedBookings.Add(booking); 
                        }
                    }

                    // Saving here lets a later visit without a ClientId find this client in the
                    // store.
                    await _localStorage.SetItemAsync("bookings", savedBookings);
                }
                else
                {
                    await GetBookingsForClient();
                }

                // This runs after either branch, so a failure above skips it, and the loading flag
                // is still cleared.
                _stateService.BookingSpecials = await _bookingApi.GetSpecialDemands();
            }
            finally
            {
                _stateService.IsLoading = false;
            }
        }

        private async Task GetBookingsForClient()
        {
            // Resetting first keeps repeated reloads from ShowPopup or the GetBookings delegate
            // from appending duplicates.
            _myBookings = new List<MainframeBooking>();

            // Pruning comes first, so a client whose stored bookings have all passed is no longer
            // queried.
            await RemoveExpiredBookings();

            if (await _localStorage.ContainKeyAsync("bookings"))
            {
                var bookings = await _localStorage.GetItemAsync<List<MainframeBooking>>("bookings");

                // Only the client ids of the stored entries are used. Stored bookings for clients
                // A, A and B give two API calls, and the displayed data is whatever those calls
                // return.
                foreach (var booking in bookings.DistinctBy(x => x.ClientId))
                {
                    var result = await _bookingApi.GetBookings(booking.ClientId);
                    _myBookings.AddRange(result);
                }
            }
        }

        private async Task RemoveExpiredBookings()
        {
            var bookings = await _localStorage.GetItemAsync<List<MainframeBooking>>("bookings");

            if (bookings == null)
            {
                return;
            }

            // The comparison is with local time, and a booking exactly at the current instant is
            // kept.
            var bookingsToRemove = bookings.Where(x => x.BookingTime < DateTime.Now).ToList();
            // Except removes the very objects picked above from the same list, so only past
            // entries drop out.
            var bookingsNew = bookings.Except(bookingsToRemove).ToList();

            await _localStorage.SetItemAsync("bookings", bookingsNew);
        }

        private SfToast _toastRef;
        private bool _showDeletedPopup;
        private async Task ShowPopup(string message)
        {
            _toastRef.Content = message;
            // The toast appears before the reload, so the message shows while the list is fetched
            // again.
            await _toastRef.ShowAsync();

            // The reload covers every stored client, even when the page was opened with a
            // ClientId. The EventCallback re-renders this component after the handler finishes.
            await GetBookingsForClient();
        }

        private void GoToMap()
        {
            // The relative path is resolved against the app's base URI.
            _navigationManager.NavigateTo("map");
        }
    }
}
