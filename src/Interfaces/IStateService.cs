/*
 * App-wide state shared by pages and services. Startup registers it as a singleton, so every
 * consumer reads and writes the same instance. Startup.LoadState fills Settings, the two
 * enabled-field settings, Branches and Languages before the first render, then reads
 * CurrentLanguageId. ValidationService reads Settings to find the phone prefix.
 */
using CDS.CommonClasses.Data;
using CDSBooking.Api.Dto;
using EasyQBlazor.Models;

namespace EasyQBlazor.Interfaces;

public interface IStateService
{
    int CurrentBranchId { get; set; }
    int CurrentLanguageId { get; set; }
    string CurrentSyriroToken { get; set; }
    BookingModel CurrentBookingModel { get; set; }
    EticketModel CurrentEticketModel { get; set; }
    List<Branch> Branches { get; set; }
    Branch CurrentBranch { get; set; }
    List<CDSMainframeSetting> Settings { get; set; }
    CDSMainframeSetting EnabledBookingFields { get; set; }
    CDSMainframeSetting EnabledEticketFields { get; set; }
    List<Language> Languages { get; set; }
    Action IsLoadingChanged { get; set; }
    bool IsLoading { get; set; }
    bool BookingSummaryHit { get; set; }
    List<BookingSpecialSelectModel> BookingSpecials { get; set; }
    PridatroBookingDataModel CurrentPridatroBookingModel { get; set; }
    int BookingSource { get; set; }
    List<PridatroVehicle> PridatroVehicles { get; set; }
    PridatroBookingDeliveryNotes CurrentPridatroBookingDeliveryNotes { get; set; }
    bool NoSummaryPage { get; set; }
    bool IsEvvanix { get; set; }
}
