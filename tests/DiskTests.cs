/*
 * Tests for the raw-image header reader, the disk snapshot and its refresh, the choice of
 * destination folder, the slack, used-space and erase-phrase rules, and byte and time formatting.
 * Several rely on the one-disk snapshot that the module initializer writes.
 */
using System.Globalization;
using System.Text;
using Aether.Services;

namespace Aether.Tests;

public class DiskTests
{
    const long GiB = 1L << 30;

    static Part P(string letter, long size, long free) => new(letter, "", "NTFS", size, 0, free, "Basic");

    /// <summary>
    /// Writes the magic at 0, the version at 8, a 256 MiB size at 12 and the flag byte at 36, then
    /// cuts the file to length so a short file can be tried.
    /// </summary>
    static string Header(uint version, byte sparse, string magic = "RIMGDSK2", int length = 64)
    {
        var b = new byte[Math.Max(length, 64)];
        Encoding.ASCII.GetBytes(magic).CopyTo(b, 0);
        BitConverter.GetBytes(version).CopyTo(b, 8);
        BitConverter.GetBytes(256L << 20).CopyTo(b, 12);
        b[36] = sparse;
        var path = Path.GetTempFileName();
        File.WriteAllBytes(path, b[..length]);
        return path;
    }

    [Fact]
    public void HeaderReadsSizeThinAndEncryptedAndRefusesWhatIsNoImage()
    {
        // Version 2 with the flag set and version 3 with it clear give opposite flag pairs. A
        // wrong magic, 63 bytes or a missing file give null.
        Assert.Equal(new RimgHeader(256L << 20, false, true), Rimg.Header(Header(2, 1)));
        Assert.Equal(new RimgHeader(256L << 20, true, false), Rimg.Header(Header(3, 0)));
        Assert.Null(Rimg.Header(Header(2, 0, "RIMGDSK1")));
        Assert.Null(Rimg.Header(Header(2, 0, length: 63)));
        Assert.Null(Rimg.Header(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rimg")));
    }

    [Fact]
    public void LastHoldsTheSnapshotSavedByTheLastRun()
    {
        var d = Assert.Single(Disks.Last);
        Assert.Equal((2, "Samsung SSD 980", 500107862016L, "NVMe", true, "S64"), (d.Number, d.Name, d.Size, d.Bus, d.System, d.Serial));
        var p = Assert.Single(d.Parts);
        // Used is Size minus Free: 499000000000 - 200000000000 = 299000000000.
        Assert.Equal(("C", "Windows", "NTFS", 299000000000L), (p.Letter, p.Label, p.Fs, p.Used));
    }

    [Fact]
    public void RefreshKeepsTheLastSnapshotWhenPowerShellGivesNothing()
    {
        var before = Disks.Last;
        // In the test run Refresh is expected to get nothing, so it returns the same object,
        // reports failure and still stamps the time.
        Assert.Same(before, Disks.Refresh());
        Assert.Same(before, Disks.Last);
        Assert.False(Disks.LastRefreshSucceeded);
        Assert.True(Disks.LastRefreshUtc > DateTime.UtcNow.AddMinutes(-1));
    }

    [Fact]
    public void SuggestFolderNeverChoosesTheSourceDisk()
    {
        var system = Disks.Last[0];
        Assert.Equal("", Rimg.SuggestFolder(system));
        // Only the number changes, so disk 2's C: no longer counts as the source, and the expected
        // folder is on C: under the machine name.
        var other = system with { Number = 5 };
        Assert.StartsWith("C:", Rimg.SuggestFolder(other));
        Assert.Contains(Environment.MachineName, Rimg.SuggestFolder(other));
    }

    [Fact]
    public void UnallocatedUsedAndTheErasePhraseFollowTheirRules()
    {
        // Exactly 1 GiB outside the partitions is slack; the unlettered partition's data is not counted.
        var d = new Disk(3, "x", 10 * GiB, "SATA", "GPT", false, false, false, "Healthy", [P("D", 4 * GiB, 1 * GiB), P("", 5 * GiB, 0)]);
        Assert.Equal((0L, 3 * GiB, "ERASE 3"), (d.Unallocated, d.Used, Rimg.ErasePhrase(d)));
        var empty = d with { Size = 10 * GiB + 1, Parts = [P("", 9 * GiB, 0)] };
        // A single byte over 1 GiB of slack makes it count in full, as 1 GiB + 1. With no lettered
        // partition Used is 0 and the phrase is the bare number.
        Assert.Equal((GiB + 1, 0L, "3"), (empty.Unallocated, empty.Used, Rimg.ErasePhrase(empty)));
        // Partitions larger than the disk give 0, not a negative value.
        Assert.Equal(0, (d with { Size = GiB }).Unallocated);
    }

    [Fact]
    public void FmtWritesBytesAndTimes()
    {
        // Invariant culture fixes the decimal point. 90000 s stays 25 h, and 2048 TiB stays in TB.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Assert.Equal(new[] { "512 B", "1.5 KB", "1 MB", "2048 TB" },
            new[] { 512, 1536, 1 << 20, 2048.0 * (1L << 40) }.Select(Fmt.Bytes));
        Assert.Equal(new[] { "-", "-", "59 s", "1 min 1 s", "25 h 0 min" },
            new[] { -1, double.PositiveInfinity, 59, 61, 90000 }.Select(Fmt.Time));
    }
}
