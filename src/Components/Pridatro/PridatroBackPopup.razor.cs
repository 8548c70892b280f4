/*
 * Confirmation dialog with configurable text and colour. It supports two-way bound visibility and
 * a confirm callback for the parent.
 */
using EasyQBlazor.Components.Base;
using Microsoft.AspNetCore.Components;

namespace EasyQBlazor.Components.Pridatro;

public partial class PridatroBackPopup : BaseComponent
{
  [Parameter] public bool IsVisible { get; set; }
  [Parameter] public EventCallback<bool> IsVisibleChanged { get; set; }
  
  [Parameter] public string DialogueText { get; set; }
  
  [Parameter] public string DialogueTextColorCssVariable { get; set; }

  [Parameter] public EventCallback OnConfirm { get; set; }
  
  /// <summary>
  /// Hides the dialog and sends false through IsVisibleChanged so the parent's binding stays in
  /// sync.
  /// </summary>
  private async Task CloseModal()
  {
    IsVisible = false;
    await IsVisibleChanged.InvokeAsync(IsVisible);
  }


}
