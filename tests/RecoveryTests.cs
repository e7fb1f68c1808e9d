/*
 * Tests for Recovery's volume scan, its tail scan that finds an NTFS volume by the boot-sector
 * copy in its last sector, its boot-sector parser and its file carving. All of them run on zeroed
 * in-memory disks holding hand-built boot sectors and files with known start and end markers.
 */
using System.Text;
using Aether.Services;

namespace Aether.Tests;

public class RecoveryTests
{
    const int MiB = 1 << 20;

    /// <summary>
    /// Writes 512 bytes per sector at 11 and the 0x55 0xAA signature at 510. The signature goes in
    /// after fill, so fill cannot clear it.
    /// </summary>
    static byte[] Boot(string oem, Action<byte[]> fill)
    {
        var b = new byte[512];
        Encoding.ASCII.GetBytes(oem).CopyTo(b, 3);
        BitConverter.GetBytes((ushort)512).CopyTo(b, 11);
        fill(b);
        b[510] = 0x55; b[511] = 0xAA;
        return b;
    }

    /// <summary>
    /// Puts eight sectors per cluster at 0x0D and the sector count less one at 0x28, which is 8191
    /// for 4 MiB of 512-byte sectors.
    /// </summary>
    static byte[] Ntfs(long bytes, ushort sector = 512) =>
        Boot("NTFS    ", b => { BitConverter.GetBytes(sector).CopyTo(b, 11); b[0x0D] = 8; BitConverter.GetBytes(bytes / sector - 1).CopyTo(b, 0x28); });
    /// <summary>
    /// exFAT keeps the sector size as a power of two at 0x6C, 9 for 512, and the length in sectors
    /// at 0x48.
    /// </summary>
    static byte[] ExFat(long bytes) => Boot("EXFAT   ", b => { b[0x6C] = 9; BitConverter.GetBytes(bytes >> 9).CopyTo(b, 0x48); });
    /// <summary>
    /// FAT32 keeps its sector count at 0x20 and its type name at 0x52.
    /// </summary>
    static byte[] Fat32(long bytes) => Boot("MSDOS5.0", b => { BitConverter.GetBytes((uint)(bytes / 512)).CopyTo(b, 0x20); Encoding.ASCII.GetBytes("FAT32   ").CopyTo(b, 0x52); });

    /// <summary>A file of this size: the head, bytes with no 0xFF and no zeros, the tail.</summary>
    static byte[] Made(byte[] head, int size, byte[] tail)
    {
        var b = new byte[size];
        // Seeding by size makes each file repeatable. The body then holds neither 0xFF nor zero,
        // so only the placed head and tail form markers.
        new Random(size).NextBytes(b);
        for (int i = 0; i < b.Length; i++) if (b[i] is 0xFF or 0) b[i] = 1;
        head.CopyTo(b, 0);
        tail.CopyTo(b, size - tail.Length);
        return b;
    }

    static byte[] A(string s) => Encoding.ASCII.GetBytes(s);
    static byte[] Jpeg(int size) => Made([0xFF, 0xD8, 0xFF], size, [0xFF, 0xD9]);
    static byte[] Zip(int size, string comment)
    {
        // The end record is 22 bytes, with the comment length at 20 and the comment after it.
        var end = new byte[22 + comment.Length];
        A("PK\u0005\u0006").CopyTo(end, 0);
        BitConverter.GetBytes((ushort)comment.Length).CopyTo(end, 20);
        A(comment).CopyTo(end, 22);
        return Made(A("PK\u0003\u0004"), size, end);
    }

    static string TempDir() => Directory.CreateTempSubdirectory("aether-carve-").FullName;

    [Fact]
    public void FindsLostPartitionsAndAnNtfsVolumeThroughTheCopyAtItsEnd()
    {
        var disk = new byte[48 * MiB];
        Ntfs(4 * MiB).CopyTo(disk, 1 * MiB);
        ExFat(4 * MiB).CopyTo(disk, 8 * MiB);
        Fat32(4 * MiB).CopyTo(disk, 16 * MiB);
        // The NTFS volume at 24 MiB lost its first sector; only the mirror in its last one is left.
        Ntfs(8 * MiB).CopyTo(disk, 32 * MiB - 512);
        // So did the one at 32 MiB, whose sectors, and so its mirror, are 4096 bytes long.
        Ntfs(12 * MiB, 4096).CopyTo(disk, 44 * MiB - 4096);
        using var s = new MemoryStream(disk);

        var found = Recovery.Scan(s, disk.Length);
        Assert.Equal(new[] { ("NTFS", 1L * MiB, 4L * MiB), ("exFAT", 8L * MiB, 4L * MiB), ("FAT32", 16L * MiB, 4L * MiB) },
            found.Select(v => (v.Fs, v.Offset, v.Size)));
        // Each mirror's sector ends at 32 and 44 MiB, so the volumes start 8 and 12 MiB earlier,
        // at 24 and 32 MiB.
        var tail = Recovery.ScanTail(s, disk.Length);
        Assert.Equal(new[] { ("NTFS", 24L * MiB, 8L * MiB), ("NTFS", 32L * MiB, 12L * MiB) }, tail.Select(v => (v.Fs, v.Offset, v.Size)));
        Assert.All(tail, v => Assert.NotEmpty(v.Note));
    }

    [Fact]
    public void ParseBootRefusesBadSignaturesAndInsaneFields()
    {
        Assert.Equal(("NTFS", 4L * MiB), Recovery.ParseBoot(Ntfs(4 * MiB)));
        var noSignature = Ntfs(4 * MiB); noSignature[511] = 0;
        // Setting byte 11 to 1 makes 0x0201 = 513 bytes per sector. In the FAT32 copy, setting
        // byte 12 to 3 gives 0x0300 = 768, and neither value is a power of two.
        var oddSector = Ntfs(4 * MiB); oddSector[11] = 1;
        var oddCluster = Ntfs(4 * MiB); oddCluster[0x0D] = 3;
        var oddShift = ExFat(4 * MiB); oddShift[0x6C] = 13;
        var oddFatSector = Fat32(4 * MiB); oddFatSector[12] = 3;
        foreach (var b in new[] { noSignature, oddSector, oddCluster, oddShift, oddFatSector, Ntfs(1 * MiB), ExFat(1 * MiB), Fat32(1 * MiB) })
            Assert.Null(Recovery.ParseBoot(b));
        Assert.Null(Recovery.ParseBoot(Ntfs(4 * MiB).AsSpan(0, 511)));
    }

    [Fact]
    public void ScanSkipsInsideAFoundVolumeAndIgnoresOneRunningPastTheDisk()
    {
        var disk = new byte[16 * MiB];
        Ntfs(4 * MiB).CopyTo(disk, 1 * MiB);
        Fat32(2 * MiB).CopyTo(disk, 2 * MiB);     // inside the NTFS volume
        ExFat(16 * MiB).CopyTo(disk, 8 * MiB);    // would end 8 MiB past the disk
        ExFat(4 * MiB).CopyTo(disk, 12 * MiB);
        using var s = new MemoryStream(disk);
        // The FAT32 at 2 MiB lies inside the NTFS at 1 to 5 MiB, and the 16 MiB exFAT at 8 MiB
        // would end at 24 MiB. So only the exFAT at 12 MiB, ending at 16, joins NTFS.
        Assert.Equal(new[] { ("NTFS", 1L * MiB), ("exFAT", 12L * MiB) }, Recovery.Scan(s, disk.Length).Select(v => (v.Fs, v.Offset)));
    }

    [Fact]
    public void CarveWritesEachPlacedFileBackWithItsExactSize()
    {
        var files = new Dictionary<string, byte[]>
        {
            ["jpg"] = Jpeg(3000),
            ["png"] = Made([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A], 2000, [.. A("IEND"), 0xAE, 0x42, 0x60, 0x82]),
            ["pdf"] = Made(A("%PDF-1.7"), 5000, A("%%EOF")),
            ["zip"] = Zip(1500, ""),
        };
        var disk = new byte[8 * MiB];
        int at = MiB;
        foreach (var data in files.Values) { data.CopyTo(disk, at); at += MiB; }
        var dest = TempDir();
        using var s = new MemoryStream(disk);

        var counts = Recovery.Carve(s, disk.Length, dest);
        Assert.Equal(files.Keys.Order(), counts.Keys.Order());
        foreach (var (ext, data) in files)
        {
            Assert.Equal(1, counts[ext]);
            // Equal bytes show each file is cut right after its tail, and the ZIP after its whole
            // end record.
            Assert.Equal(data, File.ReadAllBytes(Assert.Single(Directory.GetFiles(Path.Combine(dest, ext)))));
        }
    }

    [Fact]
    public void CarveFindsTheRightEndsAndStopsWhenAsked()
    {
        var disk = new byte[12 * MiB];
        A("%PDF-1.7").CopyTo(disk, 1 * MiB);      // a header with no end: passed over
        var jpeg = Jpeg(3000);
        jpeg[1000] = 0xFF; jpeg[1001] = 0xD9;     // a thumbnail's end inside the picture
        jpeg.CopyTo(disk, 2 * MiB);
        disk[2 * MiB + 9000] = 0xFF; disk[2 * MiB + 9001] = 0xD9;   // past the zero padding: not the picture's
        var zip = Zip(1500, "a comment");
        zip.CopyTo(disk, 9 * MiB);
        using var s = new MemoryStream(disk);

        // A callback that always returns false stops after the first file, so only the JPEG is
        // counted.
        var stopped = Recovery.Carve(s, disk.Length, TempDir(), (_, _) => false);
        Assert.Equal(new[] { "jpg" }, stopped.Keys);

        var dest = TempDir();
        var counts = Recovery.Carve(s, disk.Length, dest);
        Assert.Equal(new[] { "jpg", "zip" }, counts.Keys.Order());
        // All 3000 bytes come back: past the inner end at 1000, but not on to the one at 9000.
        Assert.Equal(jpeg, File.ReadAllBytes(Directory.GetFiles(Path.Combine(dest, "jpg"))[0]));
        // The ZIP must include its nine-character comment after the end record.
        Assert.Equal(zip, File.ReadAllBytes(Directory.GetFiles(Path.Combine(dest, "zip"))[0]));
    }
}
