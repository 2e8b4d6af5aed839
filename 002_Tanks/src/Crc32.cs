/*
 * CRC-32 (the common polynomial 0xEDB88320) of a damage value, sent with it so that the receiver
 * can tell a changed value from the one sent.
 */
public static class Crc32
{
    private static readonly uint[] table = BuildTable();

    public static int CountCrc(int value)
    {
        uint crc = 0xFFFFFFFF;
        for (int i = 0; i < 4; i++)
        {
            byte b = (byte)(value >> (8 * i));
            crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
        }
        return (int)(crc ^ 0xFFFFFFFF);
    }

    private static uint[] BuildTable()
    {
        uint[] result = new uint[256];
        for (uint n = 0; n < 256; n++)
        {
            uint c = n;
            for (int k = 0; k < 8; k++)
            {
                c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            result[n] = c;
        }
        return result;
    }
}
