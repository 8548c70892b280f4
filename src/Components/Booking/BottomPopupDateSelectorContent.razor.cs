/*
 * Date picker content for a bottom popup. It supports two-way binding of the selected date and
 * disables calendar days that have no free booking places.
 */
using CDSBooking.Api.Dto.Booking;
using EasyQBlazor.Components.Base;
using Microsoft.AspNetCore.Components;
using Syncfusion.Blazor.Calendars;

namespace EasyQBlazor.Components.Booking;

public partial class BottomPopupDateSelectorContent : BaseComponent
{
  private DateTime _selectedDate;

  [Parameter] public List<FreeDay> FreeDays { get; set; } 

  [Parameter]
  public DateTime SelectedDate
  {
    get => _selectedDate;
    set
    {
      // The early return skips the callback when the value is unchanged. This stops a parent that
      // writes the same date back from triggering another notification.
      if (value == _selectedDate) return;
      _selectedDate = value;
      SelectedDateChanged.InvokeAsync(value);
    }
  }

  [Parameter] public EventCallback<DateTime> SelectedDateChanged { get; set; }
  
  /// <summary>
  /// Day-cell hook for the Syncfusion calendar. A day with no matching FreeDay entry, or with
  /// FreePlacesCount 0, is disabled. Any other day is left as the calendar set it.
  /// </summary>
  public void CustomDates(RenderDayCellEventArgs args)
  {
    var date = FreeDays.FirstOrDefault(x => x.DateTime.Date == args.Date.Date);
    if (date == null || date.FreePlacesCount == 0)
    {
      args.IsDisabled = true;
      return;
    }
  }
}
