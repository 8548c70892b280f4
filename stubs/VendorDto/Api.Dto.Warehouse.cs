// Stand-in for the vendor's DTO library: warehouse (delivery) data of a booking.
namespace CDSBooking.Api.Dto.Warehouse;

public class BookingData
{
    public int BookingId { get; set; }
    public string ClientId { get; set; }
    public int HasBireg { get; set; }
    public List<string> OrderNumbers { get; set; } = new();
    public int Palette { get; set; }
    public string PlateNumber1 { get; set; }
    public string PlateNumber2 { get; set; }
    public int VehicleType { get; set; }
}
