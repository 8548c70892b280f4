// Stand-in for Syncfusion.Blazor (Inputs): uploader event handlers and their argument types.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace Syncfusion.Blazor.Inputs;

public class UploaderEvents : ComponentBase
{
    [CascadingParameter] private SfUploader Uploader { get; set; }

    [Parameter] public EventCallback<ClearingEventArgs> OnClear { get; set; }
    [Parameter] public EventCallback<RemovingEventArgs> OnRemove { get; set; }
    [Parameter] public EventCallback<UploadChangeEventArgs> ValueChange { get; set; }

    protected override void OnInitialized()
    {
        if (Uploader != null)
            Uploader.Events = this;
    }
}

public class ClearingEventArgs
{
}

public class FileInfo
{
    public string Name { get; set; }
    public double Size { get; set; }
}

public class RemovingEventArgs
{
    public List<FileInfo> FilesData { get; set; }
}

public class UploadChangeEventArgs
{
    public List<UploadFiles> Files { get; set; }
}

public class UploadFiles
{
    public IBrowserFile File { get; set; }
    public FileInfo FileInfo { get; set; }
}
