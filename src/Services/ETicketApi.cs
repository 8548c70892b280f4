/*
 * Calls the e-ticket endpoints under the "eticket" prefix through IHttpService. Ticket creation is
 * a POST; listing, deleting, marking arrival, activating, checking status and fetching services
 * are GETs with query parameters. List replies are requested as List directly and returned without
 * being copied.
 */
using CDS.CommonClasses.Data;
using CDSBooking.Api.Dto;
using CDSBooking.Api.Dto.Booking;
using CDSBooking.Api.Dto.Eticket;
using EasyQBlazor.Interfaces;

namespace EasyQBlazor.Services;

public  class ETicketApi: IETicketApi
{
    private readonly IHttpService _httpService;
    private const string BaseUrl = "eticket";
    
    public ETicketApi(IHttpService httpService) 
    {
        _httpService = httpService;
    }

    public async Task<ETicketResult> Create(CreateTicket ticket)
    {
        return await _httpService.Post<ETicketResult>($"{BaseUrl}/create", ticket);
    }
    
    public async Task<List<ETicketInfo>> List(string clientId)
    {
        return await _httpService.Get<List<ETicketInfo>>($"{BaseUrl}/list?clientId={clientId}");
    }
    
    public async Task<object> Delete(string clientId, int id)
    {
        // The reply is awaited so the request finishes, then dropped; Delete and Arrive therefore
        // always return null.
        await _httpService.Get<object>($"{BaseUrl}/delete?clientId={clientId}&id={id}");
        return null;
    }
    
    public async Task<object> Arrive(string clientId, int id)
    {
        await _httpService.Get<object>($"{BaseUrl}/arrive?clientId={clientId}&id={id}");
        return null;
    }
    
    public async Task<ResultBase> Activate(string clientId, int id, string activationCode)
    {
        // The activation code travels in the query string next to clientId and id, inserted as
        // given.
        return await _httpService.Get<ResultBase>($"{BaseUrl}/activate?clientId={clientId}&id={id}&activationCode={activationCode}");
    }
    
    public async Task<TicketStatusResponse> Status(string clientId, int id)
    {
        return await _httpService.Get<TicketStatusResponse>($"{BaseUrl}/status?clientId={clientId}&id={id}");
    }
    
    public async Task<List<Service>> GetServices(int branchId, int languageId)
    {
        return await _httpService.Get<List<Service>>($"{BaseUrl}/services?branchId={branchId}&languageId={languageId}");
    }
}
