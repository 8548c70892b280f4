// Stand-in for Syncfusion.Blazor (Spinner): the spinner look; only Fabric is used.
namespace Syncfusion.Blazor.Spinner;

public enum SpinnerType
{
    Fabric
}
