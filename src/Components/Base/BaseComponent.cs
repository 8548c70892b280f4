/*
 * Shared base for components that inject the API clients, state service, navigation,
 * configuration, JS interop, local storage and localizer. After the first render it subscribes to
 * the localizer's language change event so the component re-renders in the new language. Dispose
 * removes that subscription.
 */
using Blazored.LocalStorage;
using BlazorLocalizerService.Interfaces;
using EasyQBlazor.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;

namespace EasyQBlazor.Components.Base;

public class BaseComponent : ComponentBase, IDisposable
{
  [Inject] private IWareHouseApi _wareHouseApi { get; set; }
  [Inject] private IETicketApi _eticketApi { get; set; }
  [Inject] private IBookingApi _bookingApi { get; set; }
  [Inject] private IStateService _stateService { get; set; }
  [Inject] private NavigationManager _navigationManager { get; set; }
  [Inject] private IConfiguration _config { get; set; }
  [Inject] private IJSRuntime _jsRuntime { get; set; }
  [Inject] private ILocalStorageService _localStorage { get; set; }
  [Inject] private IBlazorLocalizer _translate { get; set; }

  /// <summary>
  /// Empty override, so a subclass that defines no markup of its own renders nothing.
  /// </summary>
  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
  }

  protected override void OnAfterRender(bool firstRender)
  {
    if (firstRender)
    {
      // Subscribing only on the first render attaches the handler exactly once, however many times
      // the component renders.
      _translate.LanguageChanged += ReRender;
    }
  }
  
  private void ReRender()
  {
    StateHasChanged();
  }

  public virtual void Dispose()
  {
    // Detaching the handler keeps the localizer from calling StateHasChanged on a disposed
    // component.
    _translate.LanguageChanged -= ReRender;
  }
}
