/*
 * Renders one vehicle as a clickable card with its image and a localized label. The card gets a
 * blue border when `CurrentVehicle` has the same `Id` as `Vehicle`, and a click reports `Vehicle`
 * through `CurrentVehicleChanged`, so the selection itself is held by whoever supplies
 * `CurrentVehicle`.
 */
using BlazorLocalizerService.Interfaces;
using EasyQBlazor.Components.Base;
using EasyQBlazor.Interfaces;
using EasyQBlazor.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using System;
using System.Resources;
using System.Threading.Tasks;
using Blazored.LocalStorage;

namespace EasyQBlazor.Components.Pridatro
{
    public class PridatroTruckType : BaseComponent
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

        [Parameter]
        public PridatroVehicle Vehicle { get; set; }

        [Parameter]
        public PridatroVehicle CurrentVehicle { get; set; }

        [Parameter]
        public EventCallback<PridatroVehicle> CurrentVehicleChanged { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Both `Vehicle` and `CurrentVehicle` must be set before rendering, because both `Id`s
            // are read here; with `Id`s 3 and 3 the border is added, with 3 and 5 the string is
            // empty.
            string selectedBorder = CurrentVehicle.Id == Vehicle.Id ? "border:2px solid #2626a8" : "";

            // The sequence numbers are fixed literals that Blazor's diffing relies on, so each
            // must stay unique and unchanged for its position when elements are added or moved.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column bg-light shadow p-3 m-3");
            builder.AddAttribute(2, "style", "border-radius:24px;" + selectedBorder + ";cursor:pointer");
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnVehicleClick));

            builder.OpenElement(4, "img");
            builder.AddAttribute(5, "class", "mb-2");
            builder.AddAttribute(6, "style", "width:208px;height:86px;");
            builder.AddAttribute(7, "src", Vehicle.Img);
            builder.CloseElement();

            builder.AddMarkupContent(8, "\r\n    ");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "d-flex justify-content-center align-items-center flex-fill fw-bold border-top pt-1");
            // `Vehicle.Text` is used as a lookup key into the localizer, not shown as-is.
            builder.AddContent(11, _translate[Vehicle.Text]);
            builder.CloseElement();

            builder.CloseElement();
        }

        async Task OnVehicleClick ()
        {
            // The highlight only moves once a new `CurrentVehicle` arrives as a parameter; raising
            // the callback alone does not change it.
            await CurrentVehicleChanged.InvokeAsync(Vehicle);
            StateHasChanged();
        }
    }
}
