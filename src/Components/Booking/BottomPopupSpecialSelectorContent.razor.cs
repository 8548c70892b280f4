/*
 * Popup content that lists special booking options taken from shared state.
 */
using EasyQBlazor.Components.Base;
using EasyQBlazor.Models;

namespace EasyQBlazor.Components.Booking;

public partial class BottomPopupSpecialSelectorContent : BaseComponent
{
  private List<BookingSpecialSelectModel> _specialStatuses => _stateService.BookingSpecials;
}
