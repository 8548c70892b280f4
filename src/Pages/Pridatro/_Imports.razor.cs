/*
 * In Razor, directives in an _Imports file apply to every component in its folder; here that means
 * the Layout attribute naming PridatroLayout for the Pridatro pages. Compiled as a component of
 * its own, it derives from BaseComponent, and its BuildRenderTree adds no frames.
 */
using EasyQBlazor.Components.Base;
using EasyQBlazor.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using EasyQBlazor.Shared;
using System.Dynamic;
using Microsoft.Extensions.Configuration;
using EasyQBlazor.Components;
using Microsoft.AspNetCore.Components.Forms;
using System.ComponentModel.DataAnnotations;
using System;

namespace EasyQBlazor.Pages.Pridatro;

/// <summary>
/// Empty component carrying the Pridatro layout; its render tree outputs nothing, and none of the
/// injected services are used here.
/// </summary>
[Layout(typeof(PridatroLayout))]
public class _Imports : BaseComponent
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
    }

    [Inject] private IWareHouseApi _wareHouseApi { get; set; }

    [Inject] private IETicketApi _eticketApi { get; set; }

    [Inject] private IBookingApi _bookingApi { get; set; }

    [Inject] private IStateService _stateService { get; set; }

    [Inject] private NavigationManager _navigationManager { get; set; }

    [Inject] private IConfiguration _config { get; set; }

    [Inject] private IJSRuntime _jsRuntime { get; set; }

    [Inject] private Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; }

    [Inject] private BlazorLocalizerService.Interfaces.IBlazorLocalizer _translate { get; set; }
}
