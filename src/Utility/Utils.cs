/*
 * Static helpers for formatting time spans, snapping angles to right angles, drawing random
 * numbers and converting a DateTime to milliseconds.
 */
using Godot;
using System;

public static class Utils
{
  public static DateTime GetCurrentDateTimeUTC() => DateTime.UtcNow;

  public static string FormattedTimeSpan(this in TimeSpan timeSpan)
  {
    if (timeSpan >= TimeSpan.FromHours(1))
    {
      // Hours come from TotalHours, so whole days fold into the hour count. For example, 26 h 5
      // min 3 s gives "26h 05m 03s", 90 s gives "1m 30s" and 45 s gives "45s".
      return string.Format("{0}h {1:mm}m {2:ss}s", (int)timeSpan.TotalHours, timeSpan, timeSpan);
    }
    else if (timeSpan >= TimeSpan.FromMinutes(1))
    {
      return string.Format("{0}m {1:ss}s", timeSpan.Minutes, timeSpan);
    }
    else
    {
      return string.Format("{0}s", timeSpan.Seconds);
    }
  }

  public static string FormattedTimeSpanShort(in TimeSpan timeSpan)
  {
    if (timeSpan >= TimeSpan.FromHours(1))
    {
      return string.Format("{0}h {1:mm}m", (int)timeSpan.TotalHours, timeSpan);
    }
    else if (timeSpan >= TimeSpan.FromMinutes(1))
    {
      return string.Format("{0}m {1:ss}s", timeSpan.Minutes, timeSpan);
    }
    else
    {
      return string.Format("{0}s", timeSpan.Seconds);
    }
  }

  public static string FormattedTimeSpanClock(in TimeSpan timeSpan)
  {
    if (timeSpan >= TimeSpan.FromHours(1))
    {
      // For example, 3725 s gives "1:02:05". Under an hour, 307 s gives "5:07".
      return string.Format("{0}:{1:mm}:{2:ss}", (int)timeSpan.TotalHours, timeSpan, timeSpan);
    }
    else
    {
      return string.Format("{0}:{1:ss}", timeSpan.Minutes, timeSpan);
    }
  }

  public static float ToRightAngleCeil(in float deg)
  {
    if (deg % 90 == 0) return deg;
    // Rounds up to the next multiple of 90. For example, 100 gives 180 and -100 gives -90.
    return Mathf.Ceil(deg / 90f) * 90f;
  }

  public static float ToRightAngleWrapped(in float deg)
  {
    float rad = Mathf.Deg2Rad(deg);
    float wrappedDeg = Mathf.Rad2Deg(WrapTauSigned(in rad));
    // The angle is first wrapped into [-180, 180). Then 30 gives -90, 90 gives 0, -90 gives 180
    // and 180 gives 90.
    if (wrappedDeg >= -45 && wrappedDeg < 45)
    {
      return -90;
    }
    else if (wrappedDeg >= 45 && wrappedDeg < 135)
    {
      return 0;
    }
    else if (wrappedDeg >= -135 && wrappedDeg < -45)
    {
      return 180;
    }
    else
    {
      return 90;
    }
  }

  public static float WrapTauSigned(in float rad)
  {
    return Mathf.Wrap(rad, -Mathf.Pi, Mathf.Pi);
  }

  private static readonly RandomNumberGenerator _rng = new RandomNumberGenerator();

  public static int NextRandInt(in int start, in int end)
  {
    _rng.Randomize();
    return _rng.RandiRange(start, end);
  }

  public static float NextRandFloat(in float start, in float end)
  {
    _rng.Randomize();
    return _rng.RandfRange(start, end);
  }

  public static float RandFloatND()
  {
    _rng.Randomize();
    return _rng.Randfn(0f, 1f);
  }

  public static long DateTimeToMillis(in DateTime dateTime)
  {
    // Counts milliseconds from DateTime.MinValue, not from the Unix epoch. Convert.ToInt64 rounds
    // any fractional milliseconds to the nearest whole number.
    return Convert.ToInt64(dateTime.Subtract(DateTime.MinValue).TotalMilliseconds);
  }
}
