/*
 * Same language-driven re-render setup as BaseComponent, but built on InputText so subclasses take
 * part in form binding and validation.
 */
using Blazored.LocalStorage;
using BlazorLocalizerService.Interfaces;
using EasyQBlazor.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;

namespace EasyQBlazor.Components.Base;

public class BaseInputComponent : InputText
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
  /// Empty override replaces the input element that InputText would render. A subclass must supply
  /// its own markup or nothing appears.
  /// </summary>
  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
  }

  protected override void OnAfterRender(bool firstRender)
  {
    if (firstRender)
    {
      // Subscribing only on the first render adds the handler once.
      _translate.LanguageChanged += ReRender;
    }
  }
  
  private void ReRender()
  {
    StateHasChanged();
  }

  /// <summary>
  /// Unsubscribes before base cleanup so a language change can no longer reach this disposed input.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    _translate.LanguageChanged -= ReRender;
    base.Dispose(disposing);
  }
}
