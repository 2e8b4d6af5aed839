/*
 * HTTP methods of a request to the Bravadex (Odnoklassniki) API.
 */
namespace Bravadex.HTTP
{
    public enum Method
    {
        GET,
        POST
    }
}
