/*
 * Random helpers over one shared generator, plus conversions between Unix timestamps and DateTime.
 */
using System;

public class Utils
{
    protected static Random random = new Random((int)DateTime.Now.Ticks);
    public static int Random(int min, int max)
    {
        // Adding 1 makes max inclusive: Random(1, 3) can return 3.
        return random.Next(min, max + 1);
    }

    public static float Random(float min, float max)
    {
        // Returns a value in [min, max): Random(0f, 2f) never reaches 2.
        return (float)random.NextDouble() * (max - min) + min;
    }

    public static DateTime GetTime(long timestamp)
    {
        DateTime retDate;

        // Thirteen digits are read as milliseconds and anything else as seconds, added to an epoch
        // set eight hours ahead.
        if (timestamp.ToString().Length == 13)
        {
            retDate = new DateTime(1970, 1, 1, 8, 0, 0).AddMilliseconds(timestamp);
        }
        else
        {
            retDate = new DateTime(1970, 1, 1, 8, 0, 0).AddSeconds(timestamp);
        }

        return retDate;
    }

    /// <summary>
    /// 将datetime转为unix时间戳
    /// </summary>
    /// <param name="time">需要转化的datetime时间</param>
    /// <returns></returns>
    public static long GetTime(DateTime time)
    {
        DateTime dt = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, 0));
        // There are 10000 ticks per millisecond, so the result is milliseconds from the epoch
        // converted to local time.
        return (time.Ticks - dt.Ticks) / TimeSpan.TicksPerMillisecond;
    }
}
