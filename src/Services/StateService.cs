using CDS.CommonClasses.Data;
using CDSBooking.Api.Dto;
using EasyQBlazor.Interfaces;
using EasyQBlazor.Models;

namespace EasyQBlazor.Services;

/// <summary>
/// this is not the best way, but it's easier to pass objects to the next page
/// </summary>
public class StateService: IStateService
{
    /// <summary>
    /// current select branch
    /// </summary>
    public int CurrentBranchId { get; set; }
    /// <summary>
    /// current selected language id
    /// </summary>
    public int CurrentLanguageId { get; set; }
    
    /// <summary>
    /// current syriro token
    /// </summary>
    public string CurrentSyriroToken { get; set; }
    
    /// <summary>
    /// model from CustomDataPage
    /// </summary>
    public BookingModel CurrentBookingModel { get; set; } = new BookingModel();
    /// <summary>
    /// model from CustomDataPage
    /// </summary>
    public EticketModel CurrentEticketModel { get; set; } = new EticketModel();
    
    /// <summary>
    /// list of branches
    /// </summary>
    public List<Branch> Branches { get; set; }
    /// <summary>
    /// selected branch
    /// </summary>
    public Branch CurrentBranch { get; set; }
    
    /// <summary>
    /// Raw settings list. The two enabled-fields entries below are read through Value by the
    /// validators, so they must be set before any form validates.
    /// </summary>
    public List<CDSMainframeSetting> Settings { get; set; }
    public CDSMainframeSetting EnabledBookingFields { get; set; }
    public CDSMainframeSetting EnabledEticketFields { get; set; }
    public List<Language> Languages { get; set; } = new ();
    /// <summary>
    /// Raised only when IsLoading actually changes, so subscribers are not notified of repeated
    /// sets to the same value.
    /// </summary>
    public Action IsLoadingChanged { get; set; }

    private bool _isLoading;
    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            // Skipping equal values avoids re-rendering subscribers for nothing.
            if (_isLoading == value) 
                return;
            
            _isLoading = value;
            IsLoadingChanged?.Invoke();
        }
    }

    public bool BookingSummaryHit { get; set; }
    
    public List<BookingSpecialSelectModel> BookingSpecials { get; set; } = new();
    
    public PridatroBookingDataModel CurrentPridatroBookingModel { get; set; } = new();
    
    /// <summary>
    /// Starts at 1 for every visit.
    /// </summary>
    public int BookingSource { get; set; } = 1; 
    /// <summary>
    /// Id 0 is the unknown vehicle, listed last, so lookups by Id reach it only when no real
    /// vehicle matches.
    /// </summary>
    public List<PridatroVehicle> PridatroVehicles { get; set; } = new List<PridatroVehicle>()
            {
                new() {Id = 1, Img = "./img/pridatro/vehicle_0.png", Text = "Van"},
                new() {Id = 2, Img = "./img/pridatro/vehicle_1.png", Text = "Tail Lift Truck"},
                new() {Id = 3, Img = "./img/pridatro/vehicle_2.png", Text = "Platform Truck"},
                new() {Id = 4, Img = "./img/pridatro/vehicle_3.png", Text = "Trailer Truck"},
                new() {Id = 0, Img = "./img/pridatro/unknown.png", Text = "Unknown"}
            };
        
    public PridatroBookingDeliveryNotes CurrentPridatroBookingDeliveryNotes { get; set; } = new PridatroBookingDeliveryNotes();
    
    /// <summary>
    /// points that the final summary page will not be displayed
    /// </summary>
    public bool NoSummaryPage { get; set; }
    
    public bool IsEvvanix { get; set; }
}
