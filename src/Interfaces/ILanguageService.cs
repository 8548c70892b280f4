/*
 * Startup.LoadState awaits Init before it reads CurrentLanguageId to pick texts and culture.
 */
namespace EasyQBlazor.Interfaces;

public interface ILanguageService
{
    Task Init();
}
