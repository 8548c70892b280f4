/*
 * Popup content that receives the list of services to offer for selection.
 */
using CDSBooking.Api.Dto;
using EasyQBlazor.Components.Base;
using Microsoft.AspNetCore.Components;

namespace EasyQBlazor.Components.Booking;

public partial class BottomPopupServiceSelectorContent : BaseComponent
{
  [Parameter] public List<Service> Services { get; set; }
}
