/*
 * Models disks and their partitions as records and derives size figures and display text from
 * them. A Disk holds its list of Part records, and its used space, unallocated space and
 * drive-letter list are recomputed from that list on each access.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aether.Services;

public record Part(string Letter, string Label, string Fs, long Size, long Offset, long Free, string Type)
{
    /// <summary>
    /// Clamped at zero, so a Free larger than Size never reports negative usage.
    /// </summary>
    public long Used => Math.Max(0, Size - Free);
    /// <summary>
    /// For example, letter "C" with an empty label gives "Local Disk (C:)". Without a letter, the
    /// type or "Partition" is shown.
    /// </summary>
    public string Title => Letter.Length > 0 ? (Label.Length > 0 ? Label : "Local Disk") + " (" + Letter + ":)" : (Type.Length > 0 ? Type : "Partition");
}

public record Disk(int Number, string Name, long Size, string Bus, string Style, bool Offline, bool ReadOnly, bool System,
                  string Health, List<Part> Parts, string Serial = "")
{
    /// <summary>
    /// Only partitions that have a drive letter count toward usage.
    /// </summary>
    public long Used => Parts.Where(p => p.Letter.Length > 0).Sum(p => p.Used);

    public long Unallocated
    {
        get
        {
            // Leftover space of 1 GiB or less reports 0. For example, 512 MiB left over gives 0.
            long u = Size - Parts.Sum(p => p.Size);
            return u > 1073741824L ? u : 0; // ignore slack and the small reserved partitions
        }
    }

    public string Letters => string.Join(" ", Parts.Where(p => p.Letter.Length > 0).Select(p => p.Letter + ":"));
    public bool Removable => Bus is "USB" or "SD" or "MMC";
    public string Title => "Disk " + Number + " - " + (Name.Length > 0 ? Name : "Unknown disk");

    public string Detail => Fmt.Bytes(Size) + "  |  " + Bus + "  |  " + Style + "  |  " + (Letters.Length > 0 ? Letters : "no drive letters")
                            + (Serial.Length > 0 ? "  |  S/N " + Serial : "");

    /// <summary>
    /// Characters that are not letters or digits become '-', and leading and trailing dashes are
    /// trimmed. For example, "My Disk!" gives "My-Disk".
    /// </summary>
    public string SafeName => new string((Name.Length > 0 ? Name : "disk").Select(c => char.IsLetterOrDigit(c) ? c : '-').ToArray()).Trim('-');
}
