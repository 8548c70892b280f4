namespace EasyQBlazor.Models;

public class PridatroOrderNumber
{
    public string Value { get; set; }
    /// <summary>
    /// Set when the visitor tries to go on; only then does an empty value count as invalid.
    /// </summary>
    public bool IsDirty { get; set; }
    public bool IsValid => !IsDirty || !string.IsNullOrEmpty(Value);
}
