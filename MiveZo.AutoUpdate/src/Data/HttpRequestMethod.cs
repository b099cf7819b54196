/*
 * HTTP verbs; RequestUtility uses the member name as the request method.
 */
namespace MiveZo.Data
{
    public enum HttpRequestMethod
    {
        POST,
        GET
    }

}
