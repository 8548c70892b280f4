/*
 * Wraps the booking back end's HTTP endpoints behind IBookingApi, so pages call typed methods
 * instead of building URLs. Each method builds a relative path under the "booking" prefix, or
 * "customdata" for the token lookups, and interpolates its arguments into the query string. It
 * then passes the path to the injected IHttpService, which performs the GET or POST and returns
 * the typed reply. List replies arrive as IList or IEnumerable and are copied into List instances;
 * other replies are returned as received.
 */
using CDS.CommonClasses.BookingApi.Booking;
using CDS.CommonClasses.Data;
using CDS.CommonClasses.Enums;
using CDSBooking.Api.Dto;
using CDSBooking.Api.Dto.Booking;
using EasyQBlazor.Interfaces;
using EasyQBlazor.Models;

namespace EasyQBlazor.Services;
public class BookingApi: IBookingApi
{
    private readonly IHttpService _httpService;
    /// <summary>
    /// Relative prefix joined to most booking paths; GetBookings, GetSpecialDemands and
    /// AddSpecialDemands spell the same "booking" prefix out literally.
    /// </summary>
    private const string BaseUrl = "booking";

    public BookingApi(IHttpService httpService)
    {
        _httpService = httpService;
    }
    
    public async Task<List<Branch>> GetBranches()
    {
        var response = await _httpService.Get<IList<Branch>>( $"{BaseUrl}/branches");
        // ToList copies the IList reply into a concrete List; if the reply were null, ToList would
        // throw ArgumentNullException rather than return null.
        return response.ToList();
    }
    
    public async Task<List<Service>> GetServices(int branchId, int languageId, int clerkId)
    {
        var response = await _httpService.Get<IList<Service>>($"{BaseUrl}/services?branchId={branchId}&languageId={languageId}&clerkId={clerkId}");
        return response.ToList();
    }

    public async Task<List<FreeDay>> GetFreeDays(int branchId, int serviceId, int clerkId, string startDate)
    {
        // startDate goes into the query as an already formatted string, so the caller must match
        // the endpoint's date format. For example, branchId 3, serviceId 7, clerkId 2 yields
        // booking/freedays?branchId=3&serviceId=7&clerkId=2&startDate=...
        var response = await _httpService.Get<IList<FreeDay>>($"{BaseUrl}/freedays?branchId={branchId}&serviceId={serviceId}&clerkId={clerkId}&startDate={startDate}");
        return response.ToList();
    }

    public async Task<List<FreeTime>> GetFreeTimes(int branchId, int serviceId, int clerkId, string startDate)
    {
        var response = await _httpService.Get<IList<FreeTime>>($"{BaseUrl}/freetimes?branchId={branchId}&serviceId={serviceId}&clerkId={clerkId}&startDate={startDate}");
        return response.ToList();
    }

    public async Task<MainframeBooking> Create(CreateBooking booking)
    {
        // Create and Modify send the same CreateBooking shape; only the path differs, so the
        // endpoint decides whether a booking is new or changed.
        return await _httpService.Post<MainframeBooking>($"{BaseUrl}/create", booking);
    }

    public async Task<MainframeBooking> Modify(CreateBooking booking)
    {
        return await _httpService.Post<MainframeBooking>($"{BaseUrl}/modify", booking);
    }

    public async Task<DeleteResult> Delete(string clientId, int id)
    {
        // Deletion is a GET, not a POST, with clientId and id placed in the query string as given.
        return await _httpService.Get<DeleteResult>($"{BaseUrl}/delete?clientId={clientId}&id={id}");
    }

    public async Task<List<Language>> GetLanguages()
    {
        var response = await _httpService.Get<IList<Language>>( $"{BaseUrl}/languages");
        return response.ToList();
    }

    public async Task<List<CDSMainframeSetting>> GetSettings()
    {
        var response = await _httpService.Get<IList<CDSMainframeSetting>>( $"{BaseUrl}/settings");
        return response.ToList();
    }
    
    public async Task<List<Clerk>> GetClerks(int branchId, int serviceId)
    {
        var response = await _httpService.Get<IList<Clerk>>($"{BaseUrl}/clerks?branchId={branchId}&serviceId={serviceId}");
        return response.ToList();
    }
    
    public async Task<List<MainframeBooking>> GetBookings(string clientId)
    {
        // Built by concatenation rather than from BaseUrl, so this path must be edited by hand if
        // the prefix ever changes.
        var response = await _httpService.Get<IList<MainframeBooking>>("booking/list?clientId=" + clientId);
        return response.ToList();
    }
    
    public async Task<bool> Activate(string clientId, int id)
    {
        return await _httpService.Get<bool>($"{BaseUrl}/activate?clientId={clientId}&id={id}");
    }

    public async Task<List<Branch>> GetSyriroBranches(string token)
    {
        // Uses the "customdata" prefix instead of BaseUrl, sending the token as the id query
        // value.
        var response = await _httpService.Get<IList<Branch>>("customdata/branches?id="+ token);
        return response.ToList();
    }

    public async Task<Dictionary<BookingFields, string>> GetSyriroPersonalData(string token)
    {
        // The reply is keyed by BookingFields, so callers can look up a prefilled value for each
        // form field.
        return await _httpService.Get<Dictionary<BookingFields, string>>("customdata/getpersonaldata?id=" + token);
    }

    public async Task<List<BookingSpecialSelectModel>> GetSpecialDemands()
    {
        var response = await _httpService.Get<IEnumerable<SpecialDemand>>( $"booking/specialdemands");
        // A null reply is passed on as null, not turned into an empty list, so callers must check
        // for it.
        if (response == null)
            return null;
        var models = new List<BookingSpecialSelectModel>();
        foreach (var specialDemand in response)
        {
            // Every model starts with Selected false, so the form opens with no special demand
            // chosen; two demands in gives two unselected models out.
            models.Add(new BookingSpecialSelectModel{Id = specialDemand.Id, Name = specialDemand.Name, Active = specialDemand.Active, Selected = false});
        }
        return models;
    }

    public async Task AddSpecialDemands(List<string> specialDemandIds, int bookingId)
    {
        var specialDemandsBooking = new SpecialDemandsBooking()
        {
            BookingId = bookingId.ToString(),
            SpecialDemandIds = specialDemandIds
        };
        // The bool reply is discarded, so this method reports nothing about the outcome to its
        // caller.
        await _httpService.Post<bool>("booking/addspecialdemandstobooking", specialDemandsBooking);
    }
}
