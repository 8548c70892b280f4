/*
 * Lists the bookings that the parent passes in through MyBookings, one PridatroMyBookingDetails
 * per entry, or shows a PridatroNoTicket message when the list is empty. When a detail component
 * raises Delete, BookingDeleted awaits the parent's GetBookings. The list shown here changes only
 * when the parent passes a new MyBookings. Both the header's back button and the no-ticket button
 * go to the premises page.
 */
using BlazorLocalizerService.Interfaces;
using Blazored.LocalStorage;
using CDS.CommonClasses.Data;
using EasyQBlazor.Components.Base;
using EasyQBlazor.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;

namespace EasyQBlazor.Components.Pridatro
{
    public class PridatroBookings : BaseComponent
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
        /// Supplied by the parent to reload the bookings; it must be set whenever a detail
        /// component can raise Delete, because BookingDeleted invokes it directly.
        /// </summary>
        [Parameter] public Func<Task> GetBookings { get; set; }

        /// <summary>
        /// Defaults to an empty list, so a parent that never sets it gets the no-ticket message
        /// instead of an exception from Any().
        /// </summary>
        [Parameter] public List<MainframeBooking> MyBookings { get; set; } = new();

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
            builder.CloseComponent();
            builder.AddMarkupContent(12, "\r\n    ");

            builder.OpenElement(13, "div");
            // Vertical centering is added only when there are no bookings, so the no-ticket
            // message sits in the middle while a list starts at the top.
            builder.AddAttribute(14, "class", "d-flex flex-column " + (MyBookings.Any() ? "" : "justify-content-center") + " align-items-center flex-fill m-4");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "d-flex flex-column col-10 col-md-8");

            if (MyBookings.Any())
            {
                // Every booking reuses sequence numbers 17 to 19, which is the expected pattern
                // for frames emitted inside a loop.
                foreach (var booking in MyBookings)
                {
                    builder.OpenComponent<PridatroMyBookingDetails>(17);
                    builder.AddAttribute(18, "Delete", EventCallback.Factory.Create(this, BookingDeleted));
                    builder.AddAttribute(19, "Model", booking);
                    builder.CloseComponent();
                }
            }
            else
            {
                builder.OpenComponent<PridatroNoTicket>(20);
                builder.AddAttribute(21, "OnClick", EventCallback.Factory.Create(this, GoToAction));
                builder.AddAttribute(22, "Title", _translate["We are sorry!"]);
                builder.AddAttribute(23, "Description", _translate["You dont have any booked appointment"]);
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void GoToAction()
        {
            _navigationManager.NavigateTo("premises", false, false);
        }

        /// <summary>
        /// Does not touch MyBookings itself. The refreshed list arrives only when the parent's
        /// GetBookings leads it to pass new parameters.
        /// </summary>
        private async Task BookingDeleted()
        {
            await GetBookings();
        }
    }
}
