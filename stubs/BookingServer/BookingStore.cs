// Stands in for the booking API server: all state (seed + bookings, tickets, warehouse data) and the rules.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using CDS.CommonClasses.BookingApi.Booking;
using CDS.CommonClasses.Data;
using CDS.CommonClasses.Enums;
using CDSBooking.Api.Dto;
using CDSBooking.Api.Dto.Booking;
using CDSBooking.Api.Dto.Eticket;
using CDSBooking.Api.Dto.Warehouse;

namespace BookingServer;

/// <summary>Answered as HTTP 400 with body {"message": Message}.</summary>
public class BookingException(string message) : Exception(message);

public record DeliveryNoteFile(string Name, byte[] Data);

public class SeedBranch
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Address { get; set; }
    public int SlotMinutes { get; set; }
    /// <summary>Weekday ("Mon".."Sun") → [open, close] as "HH:mm".</summary>
    public Dictionary<string, string[]> Hours { get; set; } = new();
}

public class SeedService
{
    public int Id { get; set; }
    public int BranchId { get; set; }
    /// <summary>Language short id → name.</summary>
    public Dictionary<string, string> Names { get; set; } = new();
    public bool IsOnlineBookingEnabled { get; set; }
    public string OnlineBookingLink { get; set; }
    public bool ShowClerkSelectionOnBooking { get; set; }
    public bool Booking { get; set; }
    public bool Eticket { get; set; }
}

public class SeedClerk
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int BranchId { get; set; }
    public List<int> ServiceIds { get; set; } = new();
}

public class SeedToken
{
    public string Token { get; set; }
    public List<int> BranchIds { get; set; } = new();
    public Dictionary<BookingFields, string> PersonalData { get; set; } = new();
}

public class Seed
{
    public List<Language> Languages { get; set; } = new();
    public List<CDSMainframeSetting> Settings { get; set; } = new();
    public List<SpecialDemand> SpecialDemands { get; set; } = new();
    public List<SeedBranch> Branches { get; set; } = new();
    public List<SeedService> Services { get; set; } = new();
    public List<SeedClerk> Clerks { get; set; } = new();
    public List<SeedToken> Tokens { get; set; } = new();
}

public class StoredBooking
{
    public MainframeBooking Data { get; set; }
    public int ClerkId { get; set; }
}

public class StoredTicket
{
    public ETicketInfo Info { get; set; }
    public int BranchId { get; set; }
    public string ActivationCode { get; set; }
}

public class BookingStore
{
    public const string SlotTaken = "The selected time is no longer available";
    public const string NoService = "Service not found at this branch";
    public const string NoClerk = "Clerk not found for this service";
    public const string BadTime = "Invalid booking time";
    public const string BadDate = "Invalid start date";
    public const string NoBooking = "Booking not found";
    public const string NoTicket = "Ticket not found";
    public const string WrongCode = "Wrong activation code";
    public const string NoToken = "Unknown token";
    public const string NoDemand = "Special demand not found";

    private readonly object _lock = new();
    private readonly Dictionary<int, int> _ticketCounters = new();
    private int _nextBookingId = 1, _nextTicketId = 1;

    public Seed Seed { get; }
    public List<StoredBooking> Bookings { get; } = new();
    public List<StoredTicket> Tickets { get; } = new();
    /// <summary>Keyed by booking id.</summary>
    public Dictionary<int, BookingData> BookingData { get; } = new();
    /// <summary>Delivery-note files keyed by booking id.</summary>
    public Dictionary<int, List<DeliveryNoteFile>> Files { get; } = new();

    public BookingStore(string seedPath)
    {
        Seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), new JsonSerializerOptions(JsonSerializerDefaults.Web));
    }

    private static DateTime Now => DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);

    /// <summary>First 16 hex chars of SHA-256 of the lower-cased e-mail (or phone); random when both are empty.</summary>
    public static string ClientIdOf(string email, string phone)
    {
        var key = !string.IsNullOrWhiteSpace(email) ? email : !string.IsNullOrWhiteSpace(phone) ? phone : Guid.NewGuid().ToString();
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key.Trim().ToLowerInvariant())))[..16].ToLowerInvariant();
    }

    private string Name(SeedService s, int languageId)
    {
        var def = Seed.Languages.First(l => l.IsDefault).ShortId;
        var lang = Seed.Languages.FirstOrDefault(l => l.Id == languageId)?.ShortId ?? def;
        return s.Names.GetValueOrDefault(lang) ?? s.Names.GetValueOrDefault(def);
    }

    private Service ToDto(SeedService s, int languageId) => new()
    {
        Id = s.Id, Name = Name(s, languageId), IsOnlineBookingEnabled = s.IsOnlineBookingEnabled,
        OnlineBookingLink = s.OnlineBookingLink, ShowClerkSelectionOnBooking = s.ShowClerkSelectionOnBooking
    };

    private static Branch ToDto(SeedBranch b) => new() { Id = b.Id, Name = b.Name, Address = b.Address };

    public List<Branch> Branches() => Seed.Branches.Select(ToDto).ToList();

    public List<Service> Services(int branchId, int languageId, int clerkId, bool eticket)
    {
        var clerk = Seed.Clerks.FirstOrDefault(c => c.Id == clerkId && c.BranchId == branchId);
        return Seed.Services
            .Where(s => s.BranchId == branchId && (eticket ? s.Eticket : s.Booking))
            .Where(s => clerkId == 0 || clerk != null && clerk.ServiceIds.Contains(s.Id))
            .Select(s => ToDto(s, languageId)).ToList();
    }

    public List<Clerk> Clerks(int branchId, int serviceId) => Seed.Clerks
        .Where(c => c.BranchId == branchId && (serviceId == 0 || c.ServiceIds.Contains(serviceId)))
        .Select(c => new Clerk { Id = c.Id, Name = c.Name }).ToList();

    /// <summary>Slot start times of the branch on that day (none when closed).</summary>
    private static IEnumerable<DateTime> Slots(SeedBranch b, DateTime day)
    {
        if (!b.Hours.TryGetValue(day.DayOfWeek.ToString()[..3], out var h) || h.Length < 2) yield break;
        var close = day.Date + TimeSpan.Parse(h[1], CultureInfo.InvariantCulture);
        for (var t = day.Date + TimeSpan.Parse(h[0], CultureInfo.InvariantCulture); t.AddMinutes(b.SlotMinutes) <= close; t = t.AddMinutes(b.SlotMinutes))
            yield return t;
    }

    /// <summary>Capacity (clerks of the branch offering the service, or 1 for a given clerk offering it) less the bookings
    /// at the same branch and time for that service (or with that clerk); 0 for past slots.</summary>
    private int FreePlaces(int branchId, int serviceId, int clerkId, DateTime time, int exceptBookingId = 0)
    {
        if (time <= Now) return 0;
        var clerks = Seed.Clerks.Where(c => c.BranchId == branchId && c.ServiceIds.Contains(serviceId) && (clerkId == 0 || c.Id == clerkId)).Count();
        var used = Bookings.Count(b => b.Data.Id != exceptBookingId && b.Data.BranchId == branchId && b.Data.BookingTime == time
                                       && (clerkId == 0 ? b.Data.ServiceId == serviceId : b.ClerkId == clerkId));
        return Math.Max(0, clerks - used);
    }

    private List<FreeTime> FreeTimesOf(SeedBranch b, int serviceId, int clerkId, DateTime day) =>
        Slots(b, day).Select(t => new FreeTime { Time = t, FreePlacesCount = FreePlaces(b.Id, serviceId, clerkId, t) }).ToList();

    private static DateTime ParseDay(string startDate) =>
        DateTime.TryParseExact(startDate, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : throw new BookingException(BadDate);

    /// <summary>The open days of the 30 days from startDate (yyyyMMdd) with their slots.</summary>
    public List<FreeDay> FreeDays(int branchId, int serviceId, int clerkId, string startDate)
    {
        lock (_lock)
        {
            var b = Seed.Branches.FirstOrDefault(x => x.Id == branchId);
            var start = ParseDay(startDate);
            if (b == null) return new();
            return Enumerable.Range(0, 30).Select(i => start.AddDays(i))
                .Select(d => new FreeDay { DateTime = d, FreeTimes = FreeTimesOf(b, serviceId, clerkId, d) })
                .Where(d => d.FreeTimes.Count > 0)
                .Select(d => { d.FreePlacesCount = d.FreeTimes.Sum(t => t.FreePlacesCount); return d; }).ToList();
        }
    }

    public List<FreeTime> FreeTimes(int branchId, int serviceId, int clerkId, string startDate)
    {
        lock (_lock)
        {
            var b = Seed.Branches.FirstOrDefault(x => x.Id == branchId);
            var day = ParseDay(startDate);
            return b == null ? new() : FreeTimesOf(b, serviceId, clerkId, day);
        }
    }

    /// <summary>Create (modify false) or move/update booking request.Id (modify true).</summary>
    public MainframeBooking Save(CreateBooking r, bool modify)
    {
        lock (_lock)
        {
            var stored = modify ? Bookings.FirstOrDefault(b => b.Data.Id == r.Id) ?? throw new BookingException(NoBooking) : null;
            var service = Seed.Services.FirstOrDefault(s => s.Id == r.ServiceId && s.BranchId == r.BranchId && s.Booking)
                          ?? throw new BookingException(NoService);
            if (r.ClerkId != 0 && !Seed.Clerks.Any(c => c.Id == r.ClerkId && c.BranchId == r.BranchId && c.ServiceIds.Contains(r.ServiceId)))
                throw new BookingException(NoClerk);
            if (!DateTime.TryParse(r.BookingTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
                throw new BookingException(BadTime);
            var branch = Seed.Branches.First(b => b.Id == r.BranchId);
            if (!Slots(branch, time).Contains(time) || FreePlaces(r.BranchId, r.ServiceId, r.ClerkId, time, r.Id) == 0)
                throw new BookingException(SlotTaken);

            if (stored == null)
            {
                stored = new StoredBooking
                {
                    Data = new MainframeBooking
                    {
                        Id = _nextBookingId++, BookingCode = RandomCode(), ClientId = ClientIdOf(r.EmailAddress, r.PhoneNumber)
                    }
                };
                Bookings.Add(stored);
                // Stands in for the e-mail that carries the visitor's link to the bookings page.
                Console.WriteLine($"Booking {stored.Data.BookingCode} (id {stored.Data.Id}) to {r.EmailAddress}: bookings/{stored.Data.ClientId}");
            }
            var m = stored.Data;
            stored.ClerkId = r.ClerkId;
            m.BranchId = branch.Id;
            m.BranchName = branch.Name;
            m.ServiceId = service.Id;
            m.LanguageId = r.LanguageId;
            m.ServiceName = Name(service, r.LanguageId);
            m.BookingTime = time;
            // On modify, fields the request leaves out keep their stored values.
            m.FirstName = r.FirstName ?? m.FirstName;
            m.LastName = r.LastName ?? m.LastName;
            m.Email = r.EmailAddress ?? m.Email;
            m.PhoneNumber = r.PhoneNumber ?? m.PhoneNumber;
            m.CustomerId = r.CustomerId ?? m.CustomerId;
            m.Note = r.Note ?? m.Note;
            m.SpecialDemands = r.SpecialDemands ?? m.SpecialDemands;
            return m;
        }
    }

    private static string RandomCode() =>
        new(Enumerable.Range(0, 6).Select(_ => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[RandomNumberGenerator.GetInt32(32)]).ToArray());

    private StoredBooking Find(string clientId, int id) =>
        Bookings.FirstOrDefault(b => b.Data.Id == id && b.Data.ClientId == clientId) ?? throw new BookingException(NoBooking);

    public List<MainframeBooking> List(string clientId)
    {
        lock (_lock) return Bookings.Where(b => b.Data.ClientId == clientId).Select(b => b.Data).ToList();
    }

    public bool Activate(string clientId, int id)
    {
        lock (_lock) Find(clientId, id).Data.Activated = 1;
        return true;
    }

    public DeleteResult Delete(string clientId, int id)
    {
        lock (_lock)
        {
            Bookings.Remove(Find(clientId, id));
            BookingData.Remove(id);
            Files.Remove(id);
        }
        return new DeleteResult();
    }

    public bool AddSpecialDemands(SpecialDemandsBooking r)
    {
        lock (_lock)
        {
            var m = Bookings.FirstOrDefault(b => b.Data.Id.ToString() == r.BookingId)?.Data ?? throw new BookingException(NoBooking);
            var demands = (r.SpecialDemandIds ?? new()).Select(id => Seed.SpecialDemands.FirstOrDefault(d => d.Id.ToString() == id)
                                                                     ?? throw new BookingException(NoDemand)).ToList();
            m.SpecialDemandIds = demands.Select(d => d.Id).ToList();
            m.SpecialDemands = string.Join(", ", demands.Select(d => d.Name));
            return true;
        }
    }

    private SeedToken Token(string token) => Seed.Tokens.FirstOrDefault(t => t.Token == token) ?? throw new BookingException(NoToken);

    public List<Branch> TokenBranches(string token)
    {
        var t = Token(token);
        return Seed.Branches.Where(b => t.BranchIds.Contains(b.Id)).Select(ToDto).ToList();
    }

    public Dictionary<BookingFields, string> PersonalData(string token) => Token(token).PersonalData;

    public ETicketResult CreateTicket(CreateTicket r)
    {
        lock (_lock)
        {
            var service = Seed.Services.FirstOrDefault(s => s.Id == r.ServiceId && s.BranchId == r.BranchId && s.Eticket)
                          ?? throw new BookingException(NoService);
            var branch = Seed.Branches.First(b => b.Id == r.BranchId);
            var now = Now;
            var close = branch.Hours.TryGetValue(now.DayOfWeek.ToString()[..3], out var h) && h.Length > 1
                ? now.Date + TimeSpan.Parse(h[1], CultureInfo.InvariantCulture) : now.Date;
            var number = _ticketCounters[branch.Id] = _ticketCounters.GetValueOrDefault(branch.Id) + 1;
            var t = new StoredTicket
            {
                BranchId = branch.Id,
                ActivationCode = RandomNumberGenerator.GetInt32(100000, 1000000).ToString(),
                Info = new ETicketInfo
                {
                    Id = _nextTicketId++, ClientHashedId = ClientIdOf(r.EmailAddress, r.PhoneNumber), CreatedTime = now,
                    // After closing time (or on a closed day) the ticket stays valid until the end of the day.
                    ValidUntil = close > now ? close : now.Date.AddDays(1).AddSeconds(-1),
                    BranchName = branch.Name, BranchAddress = branch.Address, EmailAddress = r.EmailAddress,
                    ServiceName = Name(service, int.TryParse(r.LanguageId, out var l) ? l : 0), TicketNumber = $"A{number:000}"
                }
            };
            Tickets.Add(t);
            // Stands in for the e-mail/SMS that carries the activation code.
            Console.WriteLine($"E-ticket {t.Info.TicketNumber} (id {t.Info.Id}, client {t.Info.ClientHashedId}, to {r.EmailAddress ?? r.PhoneNumber}): activation code {t.ActivationCode}");
            return new ETicketResult { TicketInfo = t.Info };
        }
    }

    private StoredTicket FindTicket(string clientId, int id) =>
        Tickets.FirstOrDefault(t => t.Info.Id == id && t.Info.ClientHashedId == clientId) ?? throw new BookingException(NoTicket);

    public List<ETicketInfo> TicketList(string clientId)
    {
        lock (_lock) return Tickets.Where(t => t.Info.ClientHashedId == clientId).Select(t => t.Info).ToList();
    }

    public TicketStatusResponse Status(string clientId, int id)
    {
        lock (_lock)
        {
            var t = FindTicket(clientId, id);
            return new TicketStatusResponse
            {
                Status = TicketStatus.Waiting, CurrentTime = Now,
                QueuePosition = Tickets.Count(x => x.BranchId == t.BranchId && x.Info.Id < t.Info.Id)
            };
        }
    }

    public bool Arrive(string clientId, int id)
    {
        lock (_lock) FindTicket(clientId, id).Info.ClientArrived = 1;
        return true;
    }

    public ResultBase ActivateTicket(string clientId, int id, string code)
    {
        lock (_lock)
        {
            var t = FindTicket(clientId, id);
            if (t.ActivationCode != code) throw new BookingException(WrongCode);
            t.Info.Activated = 1;
        }
        return new ResultBase();
    }

    public bool DeleteTicket(string clientId, int id)
    {
        lock (_lock) Tickets.Remove(FindTicket(clientId, id));
        return true;
    }

    public BookingData GetBookingData(string clientId, int bookingId)
    {
        lock (_lock)
        {
            Find(clientId, bookingId);
            return BookingData.GetValueOrDefault(bookingId) ?? new BookingData { BookingId = bookingId, ClientId = clientId };
        }
    }

    public bool SetBookingData(BookingData data)
    {
        lock (_lock)
        {
            Find(data.ClientId, data.BookingId);
            BookingData[data.BookingId] = data;
        }
        return true;
    }

    public bool SetFiles(string clientId, int bookingId, List<DeliveryNoteFile> files)
    {
        lock (_lock)
        {
            Find(clientId, bookingId);
            Files[bookingId] = files ?? new();
        }
        return true;
    }
}
