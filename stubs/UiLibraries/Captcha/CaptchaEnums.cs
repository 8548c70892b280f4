// Stand-in for DNTCaptcha.Blazor: the display-mode and language options (only the used members).
namespace DNTCaptcha.Blazor;

public enum DisplayMode
{
    ShowDigits
}

public enum NumberToWordLanguage
{
    English
}
