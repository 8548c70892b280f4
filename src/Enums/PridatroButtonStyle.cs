/*
 * The two styles a Pridatro button can take: light blue or white.
 */
namespace EasyQBlazor.Enums;

public enum PridatroButtonStyle
{
    LightBlue,
    White
}
