/*
 * Online booking dialog for one service. Visibility is two-way bound, and confirmation is passed
 * to the parent through OnConfirm.
 */
using CDSBooking.Api.Dto;
using EasyQBlazor.Components.Base;
using Microsoft.AspNetCore.Components;

namespace EasyQBlazor.Components.Booking;

public partial class OnlineBookingPopup : BaseComponent
{
  [Parameter] public bool IsVisible { get; set; }
  [Parameter] public EventCallback<bool> IsVisibleChanged { get; set; }
  
  [Parameter] public string DialogueTextColorCssVariable { get; set; }
  
  [Parameter] public Service Service { get; set; }

  [Parameter] public EventCallback OnConfirm { get; set; }
  
  /// <summary>
  /// Clears visibility locally and reports false, so the parent's bound flag also closes the
  /// dialog.
  /// </summary>
  private async Task CloseModal()
  {
    IsVisible = false;
    await IsVisibleChanged.InvokeAsync(IsVisible);
  }


}
