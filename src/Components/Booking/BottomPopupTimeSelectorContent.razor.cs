/*
 * Popup content that receives the free time slots to show for selection.
 */
using CDSBooking.Api.Dto.Booking;
using EasyQBlazor.Components.Base;
using Microsoft.AspNetCore.Components;

namespace EasyQBlazor.Components.Booking;

public partial class BottomPopupTimeSelectorContent : BaseComponent
{
  [Parameter] public List<FreeTime> FreeTimes { get; set; } 
}
