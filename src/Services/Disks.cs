/*
 * Runs a PowerShell script that prints the disk inventory as one compressed JSON document, parses
 * it into Disk records that each carry their Part list, and exposes the result through Last. Last
 * starts from a cached copy of the last accepted script output in the data directory, so a
 * snapshot exists before any refresh. Refresh replaces Last and rewrites the cache only when the
 * output is non-empty and parses to at least one disk. Otherwise Last stays as it was. Every
 * attempt records whether it succeeded and when it ran.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Aether.Services
{
    // Disk/partition inventory via Get-Disk + Get-Partition + Get-Volume.
    public static class Disks
    {
        // Disk + its partitions collapsed into one JSON object per disk; -Compress so the
        // output parses as one clean document.
        private const string Script =
            @"$sys=(Get-Partition -DriveLetter $env:SystemDrive[0] -ErrorAction SilentlyContinue).DiskNumber;Get-Disk | ForEach-Object { $d=$_; $parts=@(Get-Partition -DiskNumber $d.Number -ErrorAction SilentlyContinue | ForEach-Object { $p=$_; $v=if($p.DriveLetter){Get-Volume -DriveLetter $p.DriveLetter -ErrorAction SilentlyContinue}; [pscustomobject]@{Letter=[string]$p.DriveLetter;Label=$v.FileSystemLabel;FS=$v.FileSystem;Size=[int64]$p.Size;Offset=[int64]$p.Offset;Free=[int64]$v.SizeRemaining;Type=[string]$p.Type} }); [pscustomobject]@{Number=$d.Number;Name=$d.FriendlyName;Serial=[string]$d.SerialNumber;Size=[int64]$d.Size;Bus=[string]$d.BusType;Style=[string]$d.PartitionStyle;Offline=[bool]$d.IsOffline;ReadOnly=[bool]$d.IsReadOnly;System=($d.Number -eq $sys -or $d.IsBoot -or $d.IsSystem);Health=[string]$d.HealthStatus;Parts=$parts} } | ConvertTo-Json -Depth 4 -Compress";

        /// <summary>
        /// Filled from the cache file the first time the class is used, and empty when no cache
        /// exists or it can't be read.
        /// </summary>
        public static List<Disk> Last { get; private set; } = LoadCache();

        /// <summary>
        /// Stays false after loading from cache until a Refresh accepts new output.
        /// </summary>
        public static bool LastRefreshSucceeded { get; private set; }

        // Time of the last refresh attempt.
        public static DateTime LastRefreshUtc { get; private set; }

        private static string CacheFile => Path.Combine(Backend.DataDir, "disks-cache.json");

        /// <summary>
        /// Returns "" for a missing or null property, and other kinds are rendered as text, so a
        /// number 3 becomes "3".
        /// </summary>
        private static string S(JsonElement e, string n) =>
            e.TryGetProperty(n, out var v) && v.ValueKind != JsonValueKind.Null ? v.ToString() : "";

        /// <summary>
        /// Keeps only the first character, and only when it is a letter, so "C" stays "C" while
        /// empty or non-letter input gives "".
        /// </summary>
        private static string Letter(string s) =>
            s.Length > 0 && char.IsLetter(s[0]) ? s.Substring(0, 1) : "";
        /// <summary>
        /// Returns 0 when the property is missing or not a number, and a number that doesn't fit in
        /// a long makes GetInt64 throw out of Parse.
        /// </summary>
        private static long L(JsonElement e, string n) =>
            e.TryGetProperty(n, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt64() : 0;
        /// <summary>
        /// True only for a JSON true, and missing, null or false all give false.
        /// </summary>
        private static bool B(JsonElement e, string n) =>
            e.TryGetProperty(n, out var v) && v.ValueKind == JsonValueKind.True;

        // Parse PowerShell Get-Disk|ConvertTo-Json output into Disk models (Parts nest under each Disk).
        private static List<Disk> Parse(string json)
        {
            var list = new List<Disk>();
            using var doc = JsonDocument.Parse(json);
            // ConvertTo-Json emits a lone object instead of an array when there is one disk, so
            // both shapes are normalised to a list.
            var arr = doc.RootElement.ValueKind == JsonValueKind.Array
                ? doc.RootElement.EnumerateArray().ToList()
                : new List<JsonElement> { doc.RootElement };

            foreach (var o in arr)
            {
                var parts = new List<Part>();
                if (o.TryGetProperty("Parts", out var pv))
                {
                    // The same single-versus-array handling applies to Parts, and non-object
                    // entries such as null are skipped.
                    var pa = pv.ValueKind == JsonValueKind.Array
                        ? pv.EnumerateArray().ToList()
                        : new List<JsonElement> { pv };
                    foreach (var p in pa)
                        if (p.ValueKind == JsonValueKind.Object)
                            parts.Add(new Part(Letter(S(p, "Letter")), S(p, "Label"), S(p, "FS"),
                                               L(p, "Size"), L(p, "Offset"), L(p, "Free"), S(p, "Type")));
                }
                list.Add(new Disk((int)L(o, "Number"), S(o, "Name"), L(o, "Size"), S(o, "Bus"),
                                  S(o, "Style"), B(o, "Offline"), B(o, "ReadOnly"), B(o, "System"),
                                  S(o, "Health"), parts, S(o, "Serial")));
            }
            // The result is sorted by disk number regardless of the order the script emitted.
            return list.OrderBy(d => d.Number).ToList();
        }

        // Last best-known disk snapshot, cached in Backend.DataDir so it survives
        // refresh failures and app restarts.
        private static List<Disk> LoadCache()
        {
            // Any read or parse failure yields an empty list rather than an exception during
            // static initialisation.
            try { return File.Exists(CacheFile) ? Parse(File.ReadAllText(CacheFile)) : new List<Disk>(); }
            catch { return new List<Disk>(); }
        }

        // On any failure the previous Last is returned unchanged.
        public static List<Disk> Refresh()
        {
            // Exceptions from the script or from Parse land in the catch with Last untouched, and
            // LastRefreshUtc is stamped on every path.
            try
            {
                string json = Backend.RunPs(Script, 40000);
                if (json.Length == 0) { LastRefreshSucceeded = false; return Last; }
                var parsed = Parse(json);
                // An output with no disks never replaces an existing snapshot.
                if (parsed.Count == 0) { LastRefreshSucceeded = false; return Last; }
                Last = parsed;
                LastRefreshSucceeded = true;
                // The raw output is cached, so LoadCache parses the same format, and a failed
                // write is ignored without changing LastRefreshSucceeded.
                try { File.WriteAllText(CacheFile, json); } catch { }
            }
            catch { LastRefreshSucceeded = false; }
            finally { LastRefreshUtc = DateTime.UtcNow; }
            return Last;
        }
    }
}
