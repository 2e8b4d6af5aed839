/// <summary>
/// Holds one request's key, integer value and string value, which UpdateData overwrites together.
/// </summary>
public class RequestParameters
{
    public string s;
    public int i;
    public string n;

    public void UpdateData(string parameterKey, int intValue, string stringValue)
    {
        s = parameterKey;
        i = intValue;
        n = stringValue;
    }
}
