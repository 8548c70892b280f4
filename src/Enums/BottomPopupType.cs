/*
 * The kinds of bottom popup: service, clerk, date, time and special.
 */
namespace EasyQBlazor.Enums;

public enum BottomPopupType
{
    Service,
    Clerk,
    Date,
    Time,
    Special
}
