/*
 * E-ticket calls on the booking server. Create makes a ticket and List returns a client's tickets.
 * The remaining ticket calls take a client id plus a ticket id, and GetServices lists the services
 * of a branch.
 */
using CDSBooking.Api.Dto;
using CDSBooking.Api.Dto.Eticket;

namespace EasyQBlazor.Interfaces;

public interface IETicketApi
{
    Task<ETicketResult> Create(CreateTicket ticket);
    Task<List<ETicketInfo>> List(string clientId);
    Task<object> Delete(string clientId, int id);
    Task<object> Arrive(string clientId, int id);
    Task<ResultBase> Activate(string clientId, int id, string activationCode);
    Task<TicketStatusResponse> Status(string clientId, int id);
    Task<List<Service>> GetServices(int branchId, int languageId);
}
