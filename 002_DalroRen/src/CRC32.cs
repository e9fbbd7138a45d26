/// <summary>
/// Computes a table-driven CRC-32 over a byte array, one byte at a time. The first call builds a
/// 256-entry table, which is reused afterwards. The register starts with all 32 bits set, shifts
/// right for each byte and is inverted at the end. Values are kept in long, so results are never
/// negative.
/// </summary>
public static class CRC32
{
    static long[] Crc32Table;
    public static void GetCRC32Table()
    {
        if (Crc32Table == null)
        {
            Crc32Table = new long[256];
            long crc;
            for (int i = 0; i < 256; i++)
            {
                crc = i;
                for (int j = 8; j > 0; j--)
                {
                    if ((crc & 1L) == 1L)
                    {
                        crc = (crc >> 1) ^ 3988292384L;
                    }
                    else
                    {
                        crc = (crc >> 1);
                    }
                }
                Crc32Table[i] = crc;
            }
        }
    }

    public static long GetCRC32(byte[] buffer)
    {
        GetCRC32Table();
        long crc32Result = 4294967295L;
        int len = buffer.Length;
        for (int i = 0; i < len; i++)
        {
            crc32Result = ((crc32Result >> 8) ^ (Crc32Table[(crc32Result & 255L) ^ buffer[i]]));
        }
        return crc32Result ^ 4294967295L;
    }
}
