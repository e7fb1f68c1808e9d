/*
 * Turns byte counts and durations in seconds into short readable strings.
 */
using System;

namespace Aether.Services
{
    // Shared formatting helpers used across services and views.
    public static class Fmt
    {
        public static string Bytes(double n)
        {
            var u = new[] { "B","KB","MB","GB","TB" };
            int i=0;
            // Divides by 1024 until below 1024 or at TB, e.g. 1536 gives "1.5 KB".
            while (n >= 1024 && i < u.Length-1) { n /= 1024; i++; }
            // Plain bytes show no decimals.
            return i == 0 ? $"{n:0} B" : $"{n:0.#} {u[i]}";
        }
        public static string Time(double sec)
        {
            if (sec < 0 || double.IsInfinity(sec)) return "-";
            var t = TimeSpan.FromSeconds(sec);
            // For example 3725 s gives "1 h 2 min", and seconds are dropped.
            if (t.TotalHours >= 1) return $"{(int)t.TotalHours} h {t.Minutes} min";
            if (t.TotalMinutes >= 1) return $"{t.Minutes} min {t.Seconds} s";
            return $"{t.Seconds} s";
        }
    }
}
