using System.Text.Json;

namespace Aether.Services;

/// <summary>
/// Local crash-tolerant metadata for backup lifecycle, verification and failure state: one JSON
/// line per event, appended to a file in DataDir, so a backup is listed from the moment it starts
/// even if the program dies before it ends.
/// </summary>
public static class BackupCatalog
{
    static string FileName => Path.Combine(Backend.DataDir, "backup-catalog.jsonl");

    /// <summary>One backup in its latest state; a line of the file holds the fields an event sets.</summary>
    public class Entry
    {
        public string Id { get; set; } = "";
        public string State { get; set; } = "";
        public DateTime CreatedUtc { get; set; }
        public string Kind { get; set; } = "";
        public string Source { get; set; } = "";
        public string ImagePath { get; set; } = "";
        public long SourceBytes { get; set; }
        public bool Encrypted { get; set; }
        public bool Incremental { get; set; }
        public string Verification { get; set; } = "";
        public long ImageBytes { get; set; }
        public string Reason { get; set; } = "";
    }

    public static string Begin(string kind, string source, string imagePath, long sourceBytes, bool encrypted, bool incremental)
    {
        var id = Guid.NewGuid().ToString("N");
        Append(new Entry
        {
            Id = id, State = "Started", CreatedUtc = DateTime.UtcNow, Kind = kind, Source = source, ImagePath = imagePath,
            SourceBytes = sourceBytes, Encrypted = encrypted, Incremental = incremental, Verification = "Pending"
        });
        return id;
    }

    /// <summary><paramref name="verification"/> is "Verified" or "NotPerformed".</summary>
    public static void Complete(string id, string verification, long imageBytes) =>
        Append(new Entry { Id = id, State = "Completed", Verification = verification, ImageBytes = imageBytes });

    public static void Fail(string id, string reason) => Append(new Entry { Id = id, State = "Failed", Reason = reason });

    static void Append(Entry e)
    {
        // Like History, a catalog that cannot be written never stops the backup itself.
        try
        {
            using var f = new FileStream(FileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
            // A line torn by a crash is ended first, so this record stands on a line of its own.
            if (f.Length > 0) { f.Seek(-1, SeekOrigin.End); if (f.ReadByte() != '\n') f.WriteByte((byte)'\n'); }
            f.Write(System.Text.Encoding.UTF8.GetBytes(JsonSerializer.Serialize(e) + "\n"));
            f.Flush(true);
        }
        catch { }
    }

    /// <summary>Every backup, newest first. A line that does not parse is skipped.</summary>
    public static List<Entry> ReadAll()
    {
        var all = new List<Entry>();
        var byId = new Dictionary<string, Entry>();
        string[] lines;
        try { lines = File.ReadAllLines(FileName); } catch { return all; }
        foreach (var line in lines)
        {
            Entry? e;
            try { e = JsonSerializer.Deserialize<Entry>(line); } catch { continue; }
            if (e == null) continue;
            if (e.State == "Started") { if (byId.TryAdd(e.Id, e)) all.Add(e); continue; }
            if (!byId.TryGetValue(e.Id, out var b)) continue;
            if (e.State == "Completed") { b.State = e.State; b.Verification = e.Verification; b.ImageBytes = e.ImageBytes; }
            // A failed capture also fails the verify that depended on it; the first reason is the real one.
            else if (e.State == "Failed" && b.State != "Failed") { b.State = e.State; b.Reason = e.Reason; }
        }
        all.Reverse();
        return all;
    }
}
