/*
 * A vehicle option with id, image and text; IStateService keeps a list of them.
 */
namespace EasyQBlazor.Models;

public class PridatroVehicle
{
    public int Id { get; set; }
    public string Img { get; set; }
    public string Text { get; set; }
}
