/*
 * Holds a Pridatro booking form: the slot (branch, service, date, time), the vehicle and its
 * plates, the goods text and the order numbers. The DataAnnotations attributes check the e-mail,
 * the first plate and the palette. Each order number carries its own IsValid instead.
 */
using System.ComponentModel.DataAnnotations;

namespace EasyQBlazor.Models;

/// <summary>
/// Form model of the Pridatro booking page; the fields its form marks with '*' are required.
/// </summary>
public class PridatroBookingDataModel
{
    public int Id { get; set; }
    public string BookingCode { get; set; }
    public int BranchId { get; set; }
    public string BranchName { get; set; }
    public int LanguageId { get; set; }
    public int ServiceId { get; set; }
    public string GoodsText { get; set; }
    public DateTime Date { get; set; }
    public string Time { get; set; }
    /// <summary>
    /// EmailAddressAttribute lets null through, so a null e-mail passes and only a value that is
    /// not null is checked.
    /// </summary>
    [EmailAddress(ErrorMessage = "Invalid e-mail address")] public string EmailAddress { get; set; }
    /// <summary>
    /// RequiredAttribute rejects null, empty and whitespace-only strings.
    /// </summary>
    [Required(ErrorMessage = "This field is required")] public string PlateNumber1 { get; set; }
    public string PlateNumber2 { get; set; }
    public bool HasBireg { get; set; }
    [Required(ErrorMessage = "This field is required")] public string Palette { get; set; }
    public int VehicleType { get; set; }
    public string VehicleTypeText { get; set; }
    /// <summary>
    /// Starts with one blank order number, which counts as valid until its IsDirty is set.
    /// </summary>
    public List<PridatroOrderNumber> OrderNumbers { get; set; } = new() { new PridatroOrderNumber() };
}
