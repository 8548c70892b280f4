/*
 * Routes /branchaction/{Id} to a page that shows the user's bookings when Id is 0 and otherwise
 * passes the branch id to a branch-action component as a cascading int value. Both cases are
 * wrapped in the same animated flex container and followed by a footer.
 */
using EasyQBlazor.Components;
using EasyQBlazor.Components.Booking;
using EasyQBlazor.Interfaces;
using EasyQBlazor.Components.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using EasyQBlazor.Components.BranchAction;
using EasyQBlazor.Models;
using BlazorLocalizerService.Interfaces;
using Blazored.LocalStorage;

namespace EasyQBlazor.Pages
{
    /// <summary>
    /// The int constraint means only integer segments reach this page, and 0 is a valid value that
    /// selects the bookings view.
    /// </summary>
    [Route("/branchaction/{Id:int}")]
    public class BranchAction : BaseComponent
    {
        [Parameter]
        public int Id { get; set; }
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

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-fill flex-column fadeInAnimation");
            if (Id == 0)
            {
                builder.OpenComponent<MyBookings>(2);
                builder.CloseComponent();
            }
            else
            {
                // Any descendant that declares an int cascading parameter receives Id through this
                // wrapper, so Id is not set as a parameter on BranchSelectedAction itself.
                builder.OpenComponent<CascadingValue<int>>(3);
                builder.AddAttribute(4, "Value", Id);
                builder.AddAttribute(5, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    childBuilder.OpenComponent<BranchSelectedAction>(6);
                    childBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
            // The footer sits outside the if/else, so it renders for both the bookings view and
            // the branch view.
            builder.OpenComponent<Footer>(7);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
