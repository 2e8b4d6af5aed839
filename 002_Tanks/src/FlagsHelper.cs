/// <summary>
/// Treats an int as a bit set where flag is a bit index: HasFlag(5, 2) tests 1 &lt;&lt; 2 = 4
/// against 5, so it returns true.
/// </summary>
public class FlagsHelper
{
    public static bool HasFlag(int mask, int flag)
    {
        return (mask & 1 << flag) != 0;
    }

    public static int Add(int mask, int flag)
    {
        return mask | 1 << flag;
    }

    public static int Remove(int mask, int flag)
    {
        return mask & ~(1 << flag);
    }
}
