// Stand-in for Syncfusion.Blazor (Notifications): sets the horizontal place ("Left", "Center", "Right") of the enclosing SfToast.
using Microsoft.AspNetCore.Components;

namespace Syncfusion.Blazor.Notifications;

public class ToastPosition : ComponentBase
{
    [CascadingParameter] private SfToast Toast { get; set; }

    [Parameter] public string X { get; set; }

    protected override void OnParametersSet()
    {
        if (Toast != null)
            Toast.X = X;
    }
}
