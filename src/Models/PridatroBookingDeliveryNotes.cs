/*
 * Wraps a list of delivery-note files that starts empty; IStateService holds one as
 * CurrentPridatroBookingDeliveryNotes.
 */
namespace EasyQBlazor.Models;

public class PridatroBookingDeliveryNotes
{
    public List<PridatroBookingDeliveryNote> DeliveryNotes { get; set; } = new();
}
