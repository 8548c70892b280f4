/*
 * One special demand with active and selected flags, as IBookingApi.GetSpecialDemands returns.
 */
namespace EasyQBlazor.Models;

public class BookingSpecialSelectModel
{
    public int Id { get; set; }
    public string Name { get; set; }
    public bool Active { get; set; }
    public bool Selected { get; set; }
}
