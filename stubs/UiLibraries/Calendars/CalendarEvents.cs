// Stand-in for Syncfusion.Blazor (Calendars): registers the day-cell handler with the enclosing SfCalendar.
using Microsoft.AspNetCore.Components;

namespace Syncfusion.Blazor.Calendars;

public class CalendarEvents<TValue> : ComponentBase
{
    [CascadingParameter] private SfCalendar<TValue> Calendar { get; set; }

    [Parameter] public EventCallback<RenderDayCellEventArgs> OnRenderDayCell { get; set; }

    protected override void OnInitialized()
    {
        if (Calendar != null)
            Calendar.Events = this;
    }
}

public class RenderDayCellEventArgs
{
    public DateTime Date { get; set; }
    public bool IsDisabled { get; set; }
}
