/*
 * Reads JSON text into an object of the given type with the game's JSON settings and converters
 * (JsonHelper.JsonTo), called on the text itself.
 */
public static class JsonExtensions
{
    public static T JsonTo<T>(this string data)
    {
        return JsonHelper.JsonTo<T>(data);
    }
}
