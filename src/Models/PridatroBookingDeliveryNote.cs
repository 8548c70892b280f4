/*
 * One delivery-note file as its name and raw bytes; IWareHouseApi.AddFiles sends a list of them.
 */
namespace EasyQBlazor.Models;

public class PridatroBookingDeliveryNote
{
    public string Name { get; set; }
    public byte[] Data { get; set; }
}
