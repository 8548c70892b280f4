/*
 * JSON GET and POST that return T; HttpService throws when the status is not success.
 */
namespace EasyQBlazor.Interfaces;

public interface IHttpService
{
    Task<T> Get<T>(string uri);
    Task<T> Post<T>(string uri, object value);
}
