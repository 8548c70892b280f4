// Stands in for the booking API server: a minimal API over BookingStore, seeded from seed.json.
using BookingServer;
using CDS.CommonClasses.BookingApi.Booking;
using CDSBooking.Api.Dto.Booking;
using CDSBooking.Api.Dto.Eticket;
using CDSBooking.Api.Dto.Warehouse;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSingleton(new BookingStore(Path.Combine(AppContext.BaseDirectory, "seed.json")));
builder.Services.AddCors(o => o.AddDefaultPolicy(p => p
    .WithOrigins(builder.Configuration.GetSection("AllowedOrigins").Get<string[]>() ?? [])
    .AllowAnyHeader().AllowAnyMethod()));

var app = builder.Build();
app.UseCors();
app.Use(async (ctx, next) =>
{
    try { await next(); }
    catch (BookingException e)
    {
        ctx.Response.StatusCode = StatusCodes.Status400BadRequest;
        await ctx.Response.WriteAsJsonAsync(new { message = e.Message });
    }
});

app.MapGet("booking/branches", (BookingStore s) => s.Branches());
app.MapGet("booking/languages", (BookingStore s) => s.Seed.Languages);
app.MapGet("booking/settings", (BookingStore s) => s.Seed.Settings);
app.MapGet("booking/specialdemands", (BookingStore s) => s.Seed.SpecialDemands);
app.MapGet("booking/services", (BookingStore s, int branchId, int languageId, int clerkId) => s.Services(branchId, languageId, clerkId, false));
app.MapGet("booking/clerks", (BookingStore s, int branchId, int serviceId) => s.Clerks(branchId, serviceId));
app.MapGet("booking/freedays", (BookingStore s, int branchId, int serviceId, int clerkId, string startDate) => s.FreeDays(branchId, serviceId, clerkId, startDate));
app.MapGet("booking/freetimes", (BookingStore s, int branchId, int serviceId, int clerkId, string startDate) => s.FreeTimes(branchId, serviceId, clerkId, startDate));
app.MapPost("booking/create", (BookingStore s, CreateBooking b) => s.Save(b, false));
app.MapPost("booking/modify", (BookingStore s, CreateBooking b) => s.Save(b, true));
app.MapGet("booking/list", (BookingStore s, string clientId) => s.List(clientId));
app.MapGet("booking/activate", (BookingStore s, string clientId, int id) => s.Activate(clientId, id));
app.MapGet("booking/delete", (BookingStore s, string clientId, int id) => s.Delete(clientId, id));
app.MapPost("booking/addspecialdemandstobooking", (BookingStore s, SpecialDemandsBooking b) => s.AddSpecialDemands(b));

app.MapGet("customdata/branches", (BookingStore s, string id) => s.TokenBranches(id));
app.MapGet("customdata/getpersonaldata", (BookingStore s, string id) => s.PersonalData(id));

app.MapGet("eticket/services", (BookingStore s, int branchId, int languageId) => s.Services(branchId, languageId, 0, true));
app.MapPost("eticket/create", (BookingStore s, CreateTicket t) => s.CreateTicket(t));
app.MapGet("eticket/list", (BookingStore s, string clientId) => s.TicketList(clientId));
app.MapGet("eticket/status", (BookingStore s, string clientId, int id) => s.Status(clientId, id));
app.MapGet("eticket/arrive", (BookingStore s, string clientId, int id) => s.Arrive(clientId, id));
app.MapGet("eticket/activate", (BookingStore s, string clientId, int id, string activationCode) => s.ActivateTicket(clientId, id, activationCode));
app.MapGet("eticket/delete", (BookingStore s, string clientId, int id) => s.DeleteTicket(clientId, id));

app.MapGet("warehouse/bookingdata", (BookingStore s, string clientId, int bookingId) => s.GetBookingData(clientId, bookingId));
app.MapPost("warehouse/bookingdata", (BookingStore s, BookingData d) => s.SetBookingData(d));
app.MapPost("warehouse/files", (BookingStore s, string clientId, int bookingId, List<DeliveryNoteFile> files) => s.SetFiles(clientId, bookingId, files));

app.Run();

public partial class Program { }
