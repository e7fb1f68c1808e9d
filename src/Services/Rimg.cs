using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Aether.Services;

/// <summary>
/// The .rimg sector-level image format, shared with SystemGuard: 64-byte
/// RIMGDSK2 header — magic, version, virtual disk bytes, sparse flag at
/// offset 36 — then the data.
/// </summary>
public static class Rimg
{
    /// <summary>
    /// The image header — null when the path is not a readable .rimg.
    /// </summary>
    public static RimgHeader? Header(string path)
    {
        // Any I/O failure, including a missing or locked file, ends in null rather than an
        // exception.
        try
        {
            // ReadWrite sharing lets the header be read while another process still holds the
            // image open for writing.
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read,
                                          FileShare.ReadWrite);
            var head = new byte[64];
            // A short read means the file is smaller than the header, so it is treated like a
            // wrong magic and yields null.
            if (fs.Read(head, 0, head.Length) < head.Length ||
                Encoding.ASCII.GetString(head, 0, 8) != "RIMGDSK2")
                return null;
            // Fields are read in the machine's byte order; version 3 at offset 8 marks an
            // encrypted image, the sparse flag at offset 36 a thin one.
            return new RimgHeader(System.BitConverter.ToInt64(head, 12), // virtual disk bytes
                                 System.BitConverter.ToUInt32(head, 8) == 3, // encrypted image
                                 head[36] == 1);                        // thin image
        }
        catch { return null; }
    }

    /// <summary>
    /// Each argument becomes a single-quoted PowerShell literal; an embedded quote is doubled, so
    /// "it's" becomes 'it''s'.
    /// </summary>
    private static string Q(string a) => "'" + a.Replace("'", "''") + "'";

    /// <summary>
    /// Run a command with the disk (and the source disk, when given) taken
    /// offline, brought back online afterwards; exits with the command's code.
    /// </summary>
    public static string[] OfflineWrap(int disk, IEnumerable<string> command,
                                        int? source = null)
    {
        // The first element is the program run through the call operator; the rest are its
        // arguments.
        var body = string.Join(" ", command.Select(Q));
        // The source disk goes offline first and comes back online last, bracketing the target
        // disk.
        var sourceOffline = source is { } s ? $"Set-Disk -Number {s} -IsOffline $true -ErrorAction SilentlyContinue; " : "";
        var sourceOnline = source is { } s2 ? $"Set-Disk -Number {s2} -IsOffline $false -ErrorAction SilentlyContinue; " : "";
        // The exit code is saved before the disks come back online, because the Set-Disk calls
        // would otherwise replace it.
        return Backend.PowerShell(
            $"{sourceOffline}Set-Disk -Number {disk} -IsOffline $true -ErrorAction SilentlyContinue; & {body}; $rc = $LASTEXITCODE; Set-Disk -Number {disk} -IsOffline $false -ErrorAction SilentlyContinue; {sourceOnline}exit $rc");
    }

    /// <summary>
    /// The "extend into free space" action: grows the last lettered partition
    /// on the disk to the largest size it supports.
    /// </summary>
    public static string[] GrowLastPartitionArgv(int disk)
        => Backend.PowerShell(
            $"Update-Disk -Number {disk} -ErrorAction SilentlyContinue; " +
            $"$p = Get-Partition -DiskNumber {disk} -ErrorAction SilentlyContinue | Where-Object {{ $_.DriveLetter }} | Sort-Object Offset -Descending | Select-Object -First 1; " +
            "if (-not $p) { Write-Host 'No lettered partition to extend.'; exit 0 } " +
            "$sup = Get-PartitionSupportedSize -DriveLetter $p.DriveLetter -ErrorAction SilentlyContinue; " +
            "if (-not $sup -or $sup.SizeMax -le $p.Size) { Write-Host \"Nothing to extend: $($p.DriveLetter): already uses all the space after it.\"; exit 0 } " +
            "Resize-Partition -DriveLetter $p.DriveLetter -Size $sup.SizeMax; " +
            "Write-Host \"Extended $($p.DriveLetter): to $([math]::Round($sup.SizeMax/1GB,1)) GB.\"");

    /// <summary>The phrase a disk capture demands when the disk is in use — its number when empty.</summary>
    public static string ErasePhrase(Disk d) => d.Used <= 0 ? d.Number.ToString() : $"ERASE {d.Number}";

    /// <summary>The name a disk capture gets: <c>&lt;PC&gt;_Disk1_&lt;model&gt;_&lt;stamp&gt;.rimg</c>.</summary>
    public static string NewName(Disk d) =>
        $"{System.Environment.MachineName}_Disk{d.Number}_{d.SafeName}_{System.DateTime.Now:yyyyMMdd-HHmmss}.rimg";

    /// <summary>
    /// The suggested destination folder for a capture: the image area on the
    /// lettered partition with the most free space on any other disk
    /// (<c>SystemGuard\Images\&lt;PC&gt;</c>); empty when no other disk has
    /// space.
    /// </summary>
    public static string SuggestFolder(Disk source)
    {
        // The source disk is excluded so a capture is never suggested onto the disk being imaged.
        var vol = Disks.Last
            .Where(d => d.Number != source.Number)
            .SelectMany(d => d.Parts)
            .Where(p => p.Letter.Length > 0 && p.Free > 0)
            .OrderByDescending(p => p.Free)   // most room — a real target over a tiny ESP/MSR
            .FirstOrDefault();
        // For letter D on a PC named WS1 this gives D:\SystemGuard\Images\WS1.
        return vol is null ? "" : Path.Combine(vol.Letter + ":\\", "SystemGuard", "Images",
                                    System.Environment.MachineName);
    }
}
