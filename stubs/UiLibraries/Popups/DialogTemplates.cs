// Stand-in for Syncfusion.Blazor (Popups): hands its Header, Content and FooterTemplate to the enclosing SfDialog.
using Microsoft.AspNetCore.Components;

namespace Syncfusion.Blazor.Popups;

public class DialogTemplates : ComponentBase
{
    [CascadingParameter] private SfDialog Dialog { get; set; }

    [Parameter] public RenderFragment Header { get; set; }
    [Parameter] public RenderFragment Content { get; set; }
    [Parameter] public RenderFragment FooterTemplate { get; set; }

    protected override void OnParametersSet() => Dialog?.SetTemplates(this);
}
