using System.IO;
using System.Text;

namespace Aether.Services;

// Recovery techniques for disks that Windows can no longer read.
// All of them work on the raw device (\\.\PhysicalDriveN) — they do not
// need the file system itself.
public static class Recovery
{
    // The sector size used for every boot-sector read and for aligning lengths.
    private const int Sector = 512;
    /// <summary>
    /// Only boot records that start on a 1 MiB boundary are found by Scan.
    /// </summary>
    private const long Step = 1024 * 1024;

    // ---------------------------------------------------------------- raw

    // Open the whole disk read-only, letting other handles keep reading,
    // writing and deleting.
    public static FileStream OpenDisk(int number) =>
        new($@"\\.\PhysicalDrive{number}", FileMode.Open, FileAccess.Read,
            FileShare.ReadWrite | FileShare.Delete, 4096);

    // A boot record identifies a volume: its file system and its size.
    public static (string kind, long size)? ParseBoot(ReadOnlySpan<byte> b)
    {
        // Without the 55 AA signature at bytes 510 and 511, the sector is not a boot record.
        if (b.Length < Sector || b[510] != 0x55 || b[511] != 0xAA) return null;
        int bytesPerSector = BitConverter.ToUInt16(b.Slice(11, 2));
        string oem = Encoding.ASCII.GetString(b.Slice(3, 8));

        // NTFS boot sector. Require every field to be sane - otherwise stray
        // sectors that merely look like boot records are reported as volumes.
        if (oem == "NTFS    ")
        {
            long total = BitConverter.ToInt64(b.Slice(0x28, 8));
            int perCluster = b[0x0D];
            // The sector-count field leaves out the mirror sector, which is why one is added
            // before multiplying. For example, 2,047,999 sectors of 512 bytes gives 1,048,576,000
            // bytes.
            if (bytesPerSector is 512 or 1024 or 2048 or 4096
                && perCluster is 1 or 2 or 4 or 8 or 16 or 32 or 64 or 128
                && total > 2048)
                return ("NTFS", (total + 1) * bytesPerSector);
            return null;
        }
        // exFAT
        if (oem == "EXFAT   ")
        {
            long sectors = BitConverter.ToInt64(b.Slice(0x48, 8));
            int shift = b[0x6C];
            // The shift is log2 of the bytes per sector, so 9 to 12 covers 512 to 4096. A count of
            // 4,000,000 with shift 9 gives 2,048,000,000 bytes.
            if (shift >= 9 && shift <= 12 && sectors > 2048)
                return ("exFAT", sectors << shift);
            return null;
        }
        // FAT32 (volume label "FAT32   " at 0x52)
        if (Encoding.ASCII.GetString(b.Slice(0x52, 8)) == "FAT32   ")
        {
            long sectors = BitConverter.ToUInt32(b.Slice(0x20, 4));
            if (bytesPerSector is 512 or 1024 or 2048 or 4096 && sectors > 2048) return ("FAT32", sectors * bytesPerSector);
        }
        return null;
    }

    // 1. The boot sectors still on the disk, checked at every megabyte
    //    (boot sector analysis). Volumes that no longer have an entry in
    //    the partition table are found again this way.
    public static List<FoundVolume> Scan(Stream disk, long diskSize, Func<double, bool>? progress = null)
    {
        var result = new List<FoundVolume>();
        long skipUntil = 0; // inside an already found volume -> skip forward
        int n = 0;
        byte[] b = new byte[Sector];
        for (long off = 0; off + Sector <= diskSize; off += Step)
        {
            if (off >= skipUntil)
            {
                // Seek before every read.
                disk.Seek(off, SeekOrigin.Begin);
                if (disk.Read(b, 0, Sector) == Sector)
                {
                    var id = ParseBoot(b);
                    // A volume that would reach past the end of the disk is treated as a stray
                    // sector.
                    if (id != null && off + id.Value.size <= diskSize)
                    {
                        result.Add(new FoundVolume(off, id.Value.size, id.Value.kind, ""));
                        // Blocks inside a found volume are not read, so boot-like data inside it
                        // cannot add volumes.
                        skipUntil = off + id.Value.size;
                    }
                }
            }
            // The callback runs every 512 steps, which is every 512 MiB. Returning false stops the
            // scan and keeps what was found so far.
            if (++n % 512 == 0 && progress != null && !progress((double)off / diskSize)) break;
        }
        return result;
    }

    // 2. The volume header at the other end of the volume (NTFS mirrors its
    //    boot record at the last sector): when the START of the disk is
    //    damaged, the copy at the tail still locates the volume.
    //    Reading only the last `span` bytes.
    public static List<FoundVolume> ScanTail(Stream disk, long diskSize, long span = 64L << 20)
    {
        var result = new List<FoundVolume>();
        // The start is rounded down to a sector boundary, so every candidate offset below is
        // sector-aligned. It is clamped at 0 on disks smaller than `span`.
        long start = Math.Max(0, (diskSize - span) / Sector * Sector);
        disk.Seek(start, SeekOrigin.Begin);
        byte[] tail = new byte[diskSize - start];
        int len = 0;
        while (len < tail.Length)
        {
            int r = disk.Read(tail, len, tail.Length - len);
            if (r <= 0) break;
            len += r;
        }
        for (int off = 0; off + Sector <= len; off += Sector)
        {
            var id = ParseBoot(tail.AsSpan(off, Sector));
            if (id is not ("NTFS", var size)) continue;
            // The NTFS mirror sits in the last sector of the volume, which is as long as the
            // volume's own sector size, so the start is found by walking back the whole size. For
            // example, a 512-byte mirror at byte 1,048,575,488 with a size of 1,048,576,000 gives a
            // start of 0.
            long vol = start + off + BitConverter.ToUInt16(tail, off + 11) - size; // the mirror is the LAST sector
            if (vol >= 0) result.Add(new FoundVolume(vol, size, "NTFS", "start damaged - located through the copy at the end of the volume"));
        }
        return result;
    }

    // --------------------------------------------------------------- carving

    private record Sig(string Kind, string Ext, byte[] Head, byte[] End, int EndExtra, long Max);
    private static readonly Sig[] Sigs =
    [
        new("JPEG picture",  "jpg", [0xFF, 0xD8, 0xFF], [0xFF, 0xD9], 2, 40L << 20),
        new("PNG picture",   "png", [0x89,0x50,0x4E,0x47,0x0D,0x0A,0x1A,0x0A], Encoding.ASCII.GetBytes("IEND"), 8, 60L << 20),
        new("PDF document",  "pdf", Encoding.ASCII.GetBytes("%PDF-"), Encoding.ASCII.GetBytes("%%EOF"), 5, 80L << 20),
        new("ZIP / Office document", "zip", [0x50,0x4B,0x03,0x04], [0x50,0x4B,0x05,0x06], 22, 400L << 20),
    ];

    private static int IndexOf(byte[] data, int len, byte[] pat, int from, bool last)
    {
        if (last)
        {
            // When `last` is set, the search runs backwards so it finds the last match at or after
            // `from`.
            for (int i = len - pat.Length; i >= from; i--)
                if (data.AsSpan(i, pat.Length).SequenceEqual(pat)) return i;
            return -1;
        }
        int idx = data.AsSpan(from, len - from).IndexOf(pat);
        return idx >= 0 ? idx + from : -1;
    }

    // 3. Carving: every 4 KB block of a non-empty buffer is checked for the
    //    starting bytes of a known format; the end comes from the format
    //    itself (see EndOf). A header inside an already carved file is
    //    skipped.
    public static Dictionary<string, int> Carve(Stream disk, long diskSize, string dest,
        Func<double, Dictionary<string, int>, bool>? progress = null, Action<CarvedFile>? found = null)
    {
        var counts = new Dictionary<string, int>();
        var buf = new byte[4 << 20];
        long doneUntil = 0; // end of the last carved file: headers before it belong to that file
        for (long pos = 0; pos < diskSize;)
        {
            disk.Seek(pos, SeekOrigin.Begin);
            // Read until the buffer is full; a single read may return less.
            int want = (int)Math.Min(buf.Length, diskSize - pos), got = 0;
            while (got < want)
            {
                int r = disk.Read(buf, got, want - got);
                if (r <= 0) break;
                got += r;
            }
            // Nothing could be read at this position, so the loop ends instead of spinning.
            if (got == 0) break;
            // A buffer of nothing but zeros holds no file - skip it as a whole
            // before checking every 4096th byte.
            if (buf.AsSpan(0, got).IndexOfAnyExcept((byte)0) >= 0)
                for (int i = 0; i + 8 <= got; i += 4096)
                {
                    long at = pos + i;
                    if (at < doneUntil) continue;
                    foreach (var s in Sigs)
                    {
                        if (!buf.AsSpan(i, s.Head.Length).SequenceEqual(s.Head)) continue;
                        long end = EndOf(disk, at, diskSize, s);
                        // The heads differ in their first byte, so no other signature can match
                        // this block. Leaving the loop here loses nothing.
                        if (end <= 0) break; // header found, but no valid end
                        counts[s.Ext] = counts.GetValueOrDefault(s.Ext) + 1;
                        string dir = Path.Combine(dest, s.Ext);
                        Directory.CreateDirectory(dir);
                        string file = Path.Combine(dir, $"{counts[s.Ext]:000000}_at{at}.{s.Ext}");
                        disk.Seek(at, SeekOrigin.Begin);
                        // The read length is rounded up to whole sectors; for example, an end of
                        // 1000 reads 1024 bytes. Only `end` bytes are written.
                        byte[] tmp = new byte[(end + Sector - 1) / Sector * Sector];
                        int len = 0;
                        while (len < tmp.Length)
                        {
                            int r = disk.Read(tmp, len, tmp.Length - len);
                            if (r <= 0) break;
                            len += r;
                        }
                        using (var f = File.Create(file)) f.Write(tmp, 0, (int)Math.Min(end, len));
                        found?.Invoke(new CarvedFile(s.Kind, at, end, file));
                        // Do not start the next within it.
                        doneUntil = at + (end + 4095) / 4096 * 4096;
                        break;
                    }
                }
            // The read advances by the bytes actually got. A head that straddles two buffers is
            // still checked, because `pos` stays 4 KB-aligned while full buffers are read.
            pos += got;
            if (progress != null && !progress((double)pos / diskSize, counts)) break;
        }
        return counts;
    }

    // The end is given by the file format itself: JPEG uses the last FF D9
    // before a run of at least 4 KB of zeros, ZIP the end-of-central-directory
    // record plus its comment length, the others the first end marker plus
    // its trailing bytes. Returns 0 when no plausible end is found.
    private static long EndOf(Stream disk, long at, long diskSize, Sig s)
    {
        // A trailing fragment smaller than a sector is discarded: it is not a
        // readable file anyway, and it keeps every buffer boundary aligned.
        long span = Math.Min(s.Max, diskSize - at) / Sector * Sector;
        if (span < Sector) return 0;
        var b = new byte[span];
        disk.Seek(at, SeekOrigin.Begin);
        int len = 0;
        while (len < span)
        {
            int r = disk.Read(b, len, (int)span - len);
            if (r <= 0) break;
            len += r;
        }
        int haystack = len;
        if (s.Ext == "jpg")
        {
            // The head bytes are never zero, so `pad` is either -1 or greater than 0. A result of
            // 0 cannot occur.
            int pad = b.AsSpan(0, len).IndexOf(new byte[4096]); // padding at least 4 KB of zeros
            if (pad > 0) haystack = pad;
        }
        // The search starts after the head so the marker cannot match inside it. JPEG takes the
        // last FF D9, since embedded thumbnails carry their own.
        int endPos = s.Ext == "jpg" ? IndexOf(b, haystack, s.End, s.Head.Length, true)
                                    : IndexOf(b, haystack, s.End, s.Head.Length, false);
        if (endPos < 0) return 0;
        long end = s.Ext == "zip"
            ? (endPos + 22 <= haystack ? endPos + 22 + BitConverter.ToUInt16(b, endPos + 20) : 0)
            : endPos + s.EndExtra;
        // An end no further than one sector past the head, or one that runs past the searched
        // data, is rejected as implausible.
        return end > s.Head.Length + Sector && end <= haystack ? end : 0;
    }
}
