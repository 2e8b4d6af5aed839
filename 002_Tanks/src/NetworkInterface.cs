/// <summary>
/// Синглтон обращений к серверу
/// </summary>
public class NetworkInterface : NetworkInterfaceModel
{
    /// <summary>
    /// Shared instance, created on first access through Instance.
    /// </summary>
    private static NetworkInterface instance;

    public static NetworkInterface Instance
    {
        // Created lazily on first read and reused for all later calls.
        get { return instance ?? (instance = new NetworkInterface()); }
    }
}
