/*
 * Lists the booking server calls the app awaits: lookups of branches, services, clerks, free days,
 * languages, settings and special demands, plus creating, changing, deleting, activating and
 * listing bookings. Delete, Activate and GetBookings address bookings by a client id string, with
 * a numeric id where one booking is meant. GetSyriroBranches and GetSyriroPersonalData take a
 * token instead. Startup.LoadState awaits GetSettings, GetBranches and GetLanguages before the
 * first page renders.
 */
using CDS.CommonClasses.Data;
using CDS.CommonClasses.Enums;
using CDSBooking.Api.Dto;
using CDSBooking.Api.Dto.Booking;
using EasyQBlazor.Models;

namespace EasyQBlazor.Interfaces;

public interface IBookingApi
{
    Task<List<Branch>> GetBranches();
    Task<List<Service>> GetServices(int branchId, int languageId, int clerkId);
    Task<List<FreeDay>> GetFreeDays(int branchId, int serviceId, int clerkId, string startDate);
    Task<MainframeBooking> Create(CreateBooking booking);
    Task<MainframeBooking> Modify(CreateBooking booking);
    Task<DeleteResult> Delete(string clientId, int id);
    Task<List<Language>> GetLanguages();
    Task<List<CDSMainframeSetting>> GetSettings();
    Task<List<Clerk>> GetClerks(int branchId, int serviceId);
    Task<List<MainframeBooking>> GetBookings(string clientId);
    Task<bool> Activate(string clientId, int id);
    Task<List<Branch>> GetSyriroBranches(string token);
    Task<Dictionary<BookingFields, string>> GetSyriroPersonalData(string token);
    Task<List<BookingSpecialSelectModel>> GetSpecialDemands();
    Task AddSpecialDemands(List<string> specialDemandIds, int bookingId);
}
