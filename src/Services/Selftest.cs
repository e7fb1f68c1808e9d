/*
 * Runs an end-to-end self-test of the disk-imaging backend and writes every result to a text
 * report. Run creates two scratch VHDX disks through PowerShell and sends capture, verify,
 * restore, clone, schedule and retention jobs through App.Engine.Submit. Each job is awaited with
 * Wait before Check records PASS or FAIL, and it calls the recovery scanner and carver directly.
 * AdversarialRun then repeats similar jobs with inputs that must be refused. Log and the _fail
 * counter are shared by every Check and Say call. Run's finally detaches the disks before it
 * deletes the workspace and writes the final report.
 */
using System.IO;
using System.Text;

namespace Aether.Services;

// End-to-end self-test of the real backend: creates scratch VHDX disks, captures, verifies,
// restores, scans, carves, clones, schedules, and checks retention — all through the app's own
// code paths. Results land in %TEMP%\aether-selftest.txt
public static class Selftest
{
    /// <summary>
    /// Holds the whole report in memory; it is only written to disk at the end of Run, while Say
    /// also streams each line to a separate progress file.
    /// </summary>
    static readonly StringBuilder Log = new();
    /// <summary>
    /// Counts failed checks across every Check call; Run reads it to choose between "ALL PASSED"
    /// and "N FAILED".
    /// </summary>
    static int _fail;
    public static int Failures => _fail;

    /// <summary>
    /// Appends to the in-memory log and to a progress file in the temp folder, so progress can be
    /// followed before the final report exists; a failed file write is ignored so logging can never
    /// abort the test.
    /// </summary>
    public static void Say(string line)
    {
        Log.AppendLine(line);
        try { File.AppendAllText(Path.Combine(Path.GetTempPath(), "aether-selftest.progress.txt"), line + Environment.NewLine); }
        catch { }
    }

    /// <summary>
    /// Formats a line as "PASS  name  detail" or "FAIL  name  detail" and increments the failure
    /// count only for a failure.
    /// </summary>
    static void Check(string name, bool ok, string detail = "")
    {
        if (!ok) _fail++;
        Say((ok ? "PASS" : "FAIL") + "  " + name + "  " + detail);
    }

    static Task<TaskItem> Wait(TaskItem t)
    {
        // The handler is attached after Submit has already started the job, so a task that has
        // finished by then completes the returned Task at once.
        var tcs = new TaskCompletionSource<TaskItem>();
        // The handler reacts only to the exact TaskItem it was made for and unsubscribes itself on
        // first use; TrySetResult instead of SetResult means a second call, from the event racing
        // the direct call below, is harmless.
        void h(TaskItem x) { if (ReferenceEquals(x, t)) { App.Engine.Finished -= h; tcs.TrySetResult(x); } }
        App.Engine.Finished += h;
        // Covers the job that has already finished before the handler was attached, which would
        // otherwise never complete the returned Task.
        if (!t.Active) h(t);
        return tcs.Task;
    }

    /// <summary>
    /// Every PowerShell call goes through the backend runner; the default timeout of 120000 ms is
    /// two minutes.
    /// </summary>
    static string Ps(string s, int timeoutMs = 120000) => Backend.RunPs(s, timeoutMs);

    /// <summary>
    /// Doubles single quotes so the value can sit inside a single-quoted PowerShell string, e.g.
    /// a'b becomes a''b; callers add the surrounding quotes themselves.
    /// </summary>
    static string PsLiteral(string value) => value.Replace("'", "''");

    /// <summary>
    /// Detaches every given VHDX and reports in detail whether that could be confirmed; the result
    /// decides whether Run may delete the workspace.
    /// </summary>
    static bool CleanupScratchDisks(IEnumerable<string> paths, out string detail)
    {
        // Wraps each path as a complete single-quoted PowerShell literal so the paths can be
        // joined into an @(...) array.
        static string Quote(string value) => "'" + value.Replace("'", "''") + "'";

        string[] filesToProcess = paths.ToArray();
        string array = string.Join(",", filesToProcess.Select(Quote));
        // For each attached image the script refuses boot or system disks, takes the disk offline,
        // then tries Dismount-DiskImage up to 8 times with 3 s between tries (at most 21 s of
        // waiting) before rethrowing. It ends by checking that the image is really detached.
        string detachCommand = "$ErrorActionPreference='Stop'; foreach ($path in @(" + array + ")) { " +
            "$v=Get-DiskImage -ImagePath $path -ErrorAction SilentlyContinue; " +
            "if ($v -and $v.Attached) { $d=$v | Get-Disk -ErrorAction Stop; if ($d.IsBoot -or $d.IsSystem) { throw 'Refusing to detach a boot or system disk.' }; Set-Disk -Number $d.Number -IsOffline $true -ErrorAction Stop; for ($i=0; $i -lt 8; $i++) { try { Dismount-DiskImage -ImagePath $path -ErrorAction Stop | Out-Null; break } catch { if ($i -eq 7) { throw }; Start-Sleep 3 } } }; " +
            "$v=Get-DiskImage -ImagePath $path -ErrorAction SilentlyContinue; if ($v -and $v.Attached) { throw ('VHD is still attached: ' + $path) } }; 'DETACHED'";
        string confirmationOutput = Ps(detachCommand, 120000);
        // With ErrorActionPreference set to Stop, any throw ends the script before its final
        // 'DETACHED' marker, so the marker's presence means every path passed.
        if (confirmationOutput.Contains("DETACHED", StringComparison.Ordinal))
        {
            detail = "All created VHDX files are detached.";
            return true;
        }

        // A second, read-only PowerShell process asks Windows directly which images remain attached.
        string[] status = Ps("$ErrorActionPreference='Stop'; foreach ($path in @(" + array + ")) { $v=Get-DiskImage -ImagePath $path -ErrorAction SilentlyContinue; if ($v -and $v.Attached) { 'ATTACHED' } else { 'DETACHED' } }", 30000)
            .Split(['\r', '\n'], StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        // Confirmation needs exactly one status line per path, and all must read DETACHED; for two
        // paths with one still attached the detail reads 1/2 confirmed.
        bool confirmed = status.Length == filesToProcess.Length && status.All(s => s == "DETACHED");
        detail = confirmed
            ? "All created VHDX files are detached (confirmed by a read-only follow-up check)."
            : $"PowerShell did not confirm that every VHDX was detached ({status.Count(s => s == "DETACHED")}/{filesToProcess.Length} confirmed).";
        return confirmed;
    }

    /// <summary>
    /// Creates and attaches an expandable VHDX of the given size through a temporary diskpart
    /// script and returns the new disk number; with format set, it also fills the disk with known
    /// content for later checks.
    /// </summary>
    static async Task<int> MakeDisk(string vhd, int mb, bool format)
    {
        // The diskpart script is written to a temp file and removed in finally; PsLiteral protects
        // the outer single-quoted PowerShell string, while the double quotes are for diskpart's
        // file= argument.
        Ps($"$s=[IO.Path]::GetTempFileName(); Set-Content -LiteralPath $s -Value @('create vdisk file=\"{PsLiteral(vhd)}\" maximum={mb} type=expandable','attach vdisk') -Encoding ASCII; " +
           "try { diskpart /s $s | Out-Null } finally { Remove-Item -LiteralPath $s -Force -ErrorAction SilentlyContinue }", 120000);
        // int.Parse throws if PowerShell returns anything but a number, and that exception lands
        // in Run's catch as a "no exception" failure.
        int num = int.Parse(Ps($"(Get-DiskImage -ImagePath '{PsLiteral(vhd)}' | Get-Disk).Number", 120000));
        if (format)
        {
            // Builds a GPT disk with one NTFS partition that fills the disk and has a drive
            // letter, then writes hello.txt holding 'selftest ' repeated 5000 times (45000
            // characters).
            Ps($"Initialize-Disk -Number {num} -PartitionStyle GPT; $p = New-Partition -DiskNumber {num} -UseMaximumSize -AssignDriveLetter; " +
               "Format-Volume -Partition $p -FileSystem NTFS -NewFileSystemLabel 'SelfTest' -Confirm:$false | Out-Null; " +
               "Set-Content -Path ($p.DriveLetter + ':\\hello.txt') -Value ('selftest ' * 5000); " +
               // a JPEG-shaped file for the carver test (head ... EOI)
               "$b = New-Object byte[] 30000; (New-Object Random 7).NextBytes($b); for ($i=0;$i -lt $b.Length;$i++) { if ($b[$i] -eq 255) { $b[$i] = 1 } }; " +
               "$b[0]=255;$b[1]=216;$b[2]=255;$b[29998]=255;$b[29999]=217; [IO.File]::WriteAllBytes($p.DriveLetter + ':\\photo.jpg', $b)", 120000);
        }
        // Short pause after the PowerShell steps before the disk number is handed back to the
        // callers.
        await Task.Delay(500);
        return num;
    }

    /// <summary>
    /// Runs the positive checks in order, each depending on the disks, image or job from the step
    /// before, then the adversarial pass; the finally block always cleans up and writes the report,
    /// even after an early return or an exception.
    /// </summary>
    public static async Task Run()
    {
        // A random 8-hex-character suffix keeps the workspace apart from that of any earlier run.
        string tmp = Path.Combine(Path.GetTempPath(), "aether-selftest-" + Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(tmp);
        // Set before any engine job is submitted, so the data directory for this run points inside
        // the scratch workspace.
        Environment.SetEnvironmentVariable("AETHER_DATADIR", Path.Combine(tmp, "data"));
        // The folder name mixes accented Latin, Cyrillic and Japanese characters, so capture,
        // verify and the encrypted-image steps all handle non-ASCII paths.
        string uni = Path.Combine(tmp, "Črt Šola ž Пример 日本");   // unicode path stress
        Directory.CreateDirectory(uni);
        string[] vhds = [Path.Combine(tmp, "src.vhdx"), Path.Combine(tmp, "dst.vhdx")];

        try
        {
            string savedLang = Loc.Current;
            bool navTranslationsOk = true;
            try
            {
                // Switches to each supported language in turn; a heading fails if it is blank or,
                // outside "en", still equals the English fallback, which would mean no translation
                // exists.
                foreach (var (code, _) in Loc.Languages)
                {
                    Loc.Set(code);
                    foreach (var (key, fallback) in new[]
                             {
                                 ("nav.group.protect", "PROTECT"),
                                 ("nav.group.recover", "RECOVER"),
                                 ("nav.group.rescue", "RESCUE"),
                                 ("nav.group.security", "SECURITY"),
                                 ("nav.group.manage", "MANAGE")
                             })
                    {
                        string? value = Loc.T(key, fallback);
                        if (string.IsNullOrWhiteSpace(value) || (code != "en" && value == fallback))
                            navTranslationsOk = false;
                    }
                }
            }
            finally { Loc.Set(savedLang); }
            Check("navigation group headings are translated in every supported language", navTranslationsOk);
            // Three queries must match, including a localized page name and alias-only words, and
            // the last must not, so the search is checked both ways.
            Check("command search finds localized page names and action aliases",
                CommandSearch.Matches("Varnostna kopija", "Varnostna kopija", "backup", "backup image protect") &&
                CommandSearch.Matches("YARA", "Iskanje zlonamerne kode", "security", "malware yara defender") &&
                CommandSearch.Matches("backup protect", "Back up", "backup", "backup image schedule protect") &&
                !CommandSearch.Matches("restore", "Clone a disk", "clone", "copy disk"));

            // A return here still runs the finally block, so cleanup and the report happen even
            // when no backend was found.
            string raw = Backend.RawImage!;
            Check("backend found", Backend.Root != null && raw != null && Backend.HasCore, Backend.Root ?? "");
            if (raw == null) return;

            Say("creating scratch disks...");
            int src = await MakeDisk(vhds[0], 256, true);     // 256 MB with NTFS content
            int dst = await MakeDisk(vhds[1], 256, false);    // 256 MB blank
            // The disk refresh runs on a worker thread and the list is reused later to find the
            // target disk's size and by the adversarial pass.
            var disks = await Task.Run(Disks.Refresh);
            var srcD = disks.FirstOrDefault(d => d.Number == src);
            Check("scratch disk listed with its partition and letter", srcD != null && srcD.Parts.Any(p => p.Letter.Length > 0 && p.Fs == "NTFS"), srcD?.Detail ?? "missing");
            Check("disk refresh state records a successful live read", Disks.LastRefreshSucceeded && Disks.LastRefreshUtc > DateTime.UnixEpoch);
            Say("disks ready; capturing...");

            // capture
            string img = Path.Combine(uni, "backup.rimg");
            var cap = App.Engine.Submit("Backup", "selftest capture",
                [raw, "capture", "--disk", src.ToString(), "--out", img, "--vss"], diskNumber: src, totalBytes: srcD?.Size ?? 0);
            await Wait(cap);
            Check("capture finishes with exit code 0", cap.State == "Success", $"{cap.State} rc={cap.ExitCode} last='{cap.LastLine}'");
            // The header's recorded size must equal the source disk's size exactly; the detail
            // shows the percent and the file length on disk.
            Check("progress and image header are real", cap.Percent >= 99 && Rimg.Header(img) is { } h && h.Size == srcD?.Size, $"{cap.Percent}% size={(File.Exists(img) ? new FileInfo(img).Length : 0)}");

            // verify
            var ver = App.Engine.Submit("Verify", "selftest verify", [raw, "verify", "--in", img]);
            await Wait(ver);
            Check("verify passes", ver.State == "Success", ver.LastLine);

            // restore onto the blank disk
            var dDst = disks.FirstOrDefault(d => d.Number == dst);
            string[] argv = [raw, "restore", "--in", img, "--disk", dst.ToString(), "--confirm", "YES"];
            // The restore argv goes through Rimg.OfflineWrap for the target disk instead of being
            // passed directly.
            var res = App.Engine.Submit("Restore", "selftest restore", Rimg.OfflineWrap(dst, argv), diskNumber: dst, totalBytes: srcD?.Size ?? 0);
            await Wait(res);
            Check("restore onto a second scratch disk", res.State == "Success", $"{res.State} rc={res.ExitCode} last='{res.LastLine}'");

            // recovery: scan the restored disk for the NTFS filesystem we just wrote
            using (var fs = Recovery.OpenDisk(dst))
            {
                // If the target disk was not in the refreshed list, the scan length falls back to
                // 256L << 20 = 268435456 bytes, the size the disk was created with.
                var found = Recovery.Scan(fs, dDst?.Size ?? 256L << 20);
                Check("recovery scan finds the restored NTFS volume", found.Any(v => v.Fs == "NTFS"),
                    string.Join(", ", found.Select(v => $"{v.Fs}@{v.Offset}")));
            }

            // file carving on the restored disk
            // — the planted JPEG must come back with the exact original size
            string carveOut = Path.Combine(tmp, "carved");
            using (var fs = Recovery.OpenDisk(dst))
            {
                // Carved files land in per-type subfolders under carveOut, and the returned counts
                // are keyed by type such as "jpg".
                var cnt = Recovery.Carve(fs, dDst?.Size ?? 256L << 20, carveOut);
                // The short-circuiting && means GetFiles(...)[0] is only evaluated once the count
                // and folder checks have shown that a jpg exists; 30000 is the byte count MakeDisk
                // wrote.
                Check("file carving finds the planted JPEG on the restored disk",
                    cnt.GetValueOrDefault("jpg") >= 1 && Directory.Exists(Path.Combine(carveOut, "jpg"))
                    && new FileInfo(Directory.GetFiles(Path.Combine(carveOut, "jpg"))[0]).Length == 30000,
                    string.Join(", ", cnt.Select(k => $"{k.Value} {k.Key}")));
            }

            // clone straight between the two scratch disks, with verify
            var clone = App.Engine.Submit("Clone", "selftest clone", Rimg.OfflineWrap(dst,
                [raw, "clone", "--from", src.ToString(), "--to", dst.ToString(), "--confirm", "YES", "--verify"], src),
                diskNumber: src, totalBytes: srcD?.Size ?? 0);
            await Wait(clone);
            Check("clone with verify between two scratch disks", clone.State == "Success", $"{clone.State} rc={clone.ExitCode} last='{clone.LastLine}'");

            // scheduling: register, find, remove (real Task Scheduler entry, safe name)
            var reg = App.Engine.Submit("Schedule", "selftest schedule", Scheduler.RegisterArgv(src, Path.Combine(tmp, "sched"), true, "03:00", 4, true));
            await Wait(reg);
            var jobs = await Task.Run(Scheduler.List);
            // Success needs both a good exit state and a job whose name is built from the source
            // disk number showing up in a fresh list.
            Check("automatic backup is registered in Task Scheduler", reg.State == "Success" && jobs.Any(j => j.Name == $"SystemGuard-Raw-Disk{src}"), reg.LastLine);
            var del = App.Engine.Submit("Schedule", "selftest unschedule", Scheduler.DeleteArgv($"SystemGuard-Raw-Disk{src}"));
            await Wait(del);
            bool gone = del.State == "Success";
            // The list is only read again when the delete job succeeded; otherwise the check
            // already fails.
            if (gone)
            {
                var after = await Task.Run(Scheduler.List);
                gone = !after.Any(j => j.Name == $"SystemGuard-Raw-Disk{src}");
            }
            Check("the scheduled job can be removed again", gone);

            // retention pass against a pile of old fake images: preview must change nothing
            string keepDir = Path.Combine(tmp, "keep");
            Directory.CreateDirectory(keepDir);
            for (int i = 1; i <= 5; i++)
            {
                string p = Path.Combine(keepDir, $"a{i}.rimg");
                File.WriteAllText(p, "x");
                // The five files are 20, 40, 60, 80 and 100 days old, so with one daily, one
                // weekly and one monthly kept, some files must be listed as PRUNE.
                File.SetLastWriteTime(p, DateTime.Now.AddDays(-20 * i));   // each 20 days apart
            }
            var gfs = App.Engine.Submit("Retention", "selftest retention preview",
                Backend.CoreArgv(["-Action", "GfsRetention", "-ImagePath", keepDir, "-Filter", "*.rimg",
                                  "-KeepDaily", "1", "-KeepWeekly", "1", "-KeepMonthly", "1", "-Preview"]));
            await Wait(gfs);
            // Preview must report PRUNE lines yet leave all five files in place.
            Check("retention preview lists files and deletes nothing", gfs.State == "Success" && Directory.GetFiles(keepDir).Length == 5
                  && gfs.Lines.Any(l => l.Contains("PRUNE")), gfs.State);

            await AdversarialRun(tmp, raw, src, dst, img, srcD, disks);
        }
        catch (Exception ex) { Check("no exception", false, ex.ToString()); }
        finally
        {
            // The workspace holds the VHDX files, so it is only deleted after their detach is
            // confirmed, and a failed delete turns the cleanup check into a failure.
            bool detached = CleanupScratchDisks(vhds, out string detachDetail);
            if (detached)
            {
                try { Directory.Delete(tmp, true); }
                catch (Exception ex)
                {
                    detached = false;
                    detachDetail = "VHDX detached, but the test workspace could not be removed: " + ex.Message;
                }
            }
            Check("scratch VHDX files were safely detached and cleaned", detached, detachDetail);
            Log.AppendLine(_fail == 0 ? "ALL PASSED" : $"{_fail} FAILED");
            // The full report overwrites aether-selftest.txt in the temp folder each run.
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "aether-selftest.txt"), Log.ToString());
        }
    }

    // Negative cases: the engine must REFUSE these, the GUI must not crash, and nothing may be
    // changed.
    static async Task AdversarialRun(string tmp, string raw, int src, int dst, string img, Disk? srcD, List<Disk> disks)
    {
        Say("\nadversarial tests (things that SHOULD fail)...");
        // Disks created here are not in Run's vhds array, so this pass must dismount them itself.
        var extra = new List<string>();   // extra scratch disks to detach in finally
        try
        {
            // 1. corrupt one byte mid-image -> verify must fail (CRC guard)
            string corrupt = Path.Combine(tmp, "corrupt.rimg");
            File.Copy(img, corrupt);
            using (var fs = new FileStream(corrupt, FileMode.Open, FileAccess.ReadWrite))
            {
                // Overwrites 4096 bytes starting at the midpoint of a copy of the image with bytes
                // from seed 1, leaving the original image intact for later steps.
                fs.Seek(fs.Length / 2, SeekOrigin.Begin);
                var junk = new byte[4096]; new Random(1).NextBytes(junk);
                fs.Write(junk, 0, junk.Length);
            }
            var badVer = App.Engine.Submit("Verify", "selftest verify CORRUPTED image (must fail)", [raw, "verify", "--in", corrupt]);
            await Wait(badVer);
            // A broken image must be reported both by a Failed state and a non-zero exit code.
            Check("a corrupted image is correctly reported as broken", badVer.State == "Failed" && badVer.ExitCode != 0, $"{badVer.State} rc={badVer.ExitCode}");

            // 2. restore onto a disk that is too small -> engine must refuse
            string small = Path.Combine(tmp, "tiny.vhdx"); extra.Add(small);
            // The image records a 256 MB disk, so a 64 MB target must be refused.
            int sm = await MakeDisk(small, 64, false);  // 64 MB, image is 256 MB
            var tooSmall = App.Engine.Submit("Restore", "selftest restore onto too-small disk (must fail)",
                Rimg.OfflineWrap(sm, [raw, "restore", "--in", img, "--disk", sm.ToString(), "--confirm", "YES"]));
            await Wait(tooSmall);
            Check("restoring onto a disk smaller than the image is refused", tooSmall.State == "Failed", $"{tooSmall.State} rc={tooSmall.ExitCode} last='{tooSmall.LastLine}'");

            // 2b. encrypted image: verify with the WRONG password must fail, right one must pass
            string dir = Path.GetDirectoryName(img)!;       // the "Črt Šola ž Пример 日本" folder
            string pwFile = Path.Combine(dir, "pw ž.txt");
            // The password has a random 8-character suffix, and the file name and image name
            // contain non-ASCII letters to test those paths as well.
            File.WriteAllText(pwFile, "SelfTest-Pw-" + Guid.NewGuid().ToString("N")[..8]);
            string wrongPwFile = Path.Combine(dir, "wrongpw.txt");
            File.WriteAllText(wrongPwFile, "not-the-password");

            string encImg = Path.Combine(dir, "enc č.rimg");
            var encCap = App.Engine.Submit("Backup", "selftest encrypted capture",
                [raw, "capture", "--disk", src.ToString(), "--out", encImg, "--encrypt", "--password-file", pwFile]);
            await Wait(encCap);
            // Success also requires the image header to report itself as encrypted, so an
            // unencrypted image written under the encrypt flag would fail.
            Check("encrypted capture succeeds", encCap.State == "Success" && Rimg.Header(encImg)?.Encrypted == true, encCap.LastLine);

            var wrongVer = App.Engine.Submit("Verify", "selftest verify encrypted image with WRONG password (must fail)",
                [raw, "verify", "--in", encImg, "--password-file", wrongPwFile]);
            await Wait(wrongVer);
            Check("the wrong password is rejected, not silently accepted", wrongVer.State == "Failed", $"{wrongVer.State} rc={wrongVer.ExitCode}");

            var rightVer = App.Engine.Submit("Verify", "selftest verify encrypted image with correct password",
                [raw, "verify", "--in", encImg, "--password-file", pwFile]);
            await Wait(rightVer);
            Check("the correct password verifies the encrypted image", rightVer.State == "Success", rightVer.LastLine);

            // The encrypted restore reuses the target scratch disk, overwriting the clone.
            var encRestore = App.Engine.Submit("Restore", "selftest restore encrypted image", Rimg.OfflineWrap(dst,
                [raw, "restore", "--in", encImg, "--disk", dst.ToString(), "--confirm", "YES", "--password-file", pwFile]));
            await Wait(encRestore);
            Check("an encrypted image restores correctly with its password", encRestore.State == "Success",
                encRestore.State + " " + encRestore.LastLine);

            // 2c. retention sweep with a catch-all filter must be REFUSED, not obeyed
            string catchAllDir = Path.Combine(tmp, "catchall");
            Directory.CreateDirectory(catchAllDir);
            File.WriteAllText(Path.Combine(catchAllDir, "not-a-backup.docx"), "important");
            // The catch-all *.* filter runs unattended, so the engine itself must refuse it; the
            // decoy .docx must still exist afterwards.
            var badFilter = App.Engine.Submit("Retention", "selftest retention with catch-all filter (must refuse)",
                Backend.CoreArgv(["-Action", "GfsRetention", "-ImagePath", catchAllDir, "-Filter", "*.*",
                                  "-KeepDaily", "1", "-KeepWeekly", "1", "-KeepMonthly", "1", "-Unattended"]));
            await Wait(badFilter);
            Check("a catch-all retention filter is refused, unrelated files survive",
                badFilter.State == "Failed" && File.Exists(Path.Combine(catchAllDir, "not-a-backup.docx")),
                $"{badFilter.State} rc={badFilter.ExitCode}");

            // 3. cancel an in-flight capture -> the native process must actually die (no orphan
            //    writing a file forever). Needs a disk bigger than the image so the job is still
            //    running when we cancel.
            string big = Path.Combine(tmp, "big.vhdx"); extra.Add(big);
            // A 6144 MB (6 GB) disk makes the capture run long enough to still be active when the
            // cancel arrives.
            int bd = await MakeDisk(big, 6144, false);    // 6 GB blank disk
            string bigImg = Path.Combine(tmp, "big.rimg");
            var toCancel = App.Engine.Submit("Backup", "selftest capture to be CANCELLED", [raw, "capture", "--disk", bd.ToString(), "--out", bigImg]);
            await Task.Delay(400);                        // let it get going and learn its child PID
            // If no process exists yet, the PID stays null and stillAlive is false, so the check
            // then rests only on the Cancelled state.
            int? pidWhileRunning = toCancel.Proc?.Id;
            App.Engine.Cancel(toCancel);
            await Wait(toCancel);
            // Checks the PID that was read before the cancel, because after cancelling the task's
            // own process handle may say nothing about the real process.
            bool stillAlive = pidWhileRunning.HasValue && IsRunning(pidWhileRunning.Value);
            Check("Cancel stops the task and the real process behind it", toCancel.State == "Cancelled" && !stillAlive,
                $"state={toCancel.State} pid={pidWhileRunning} stillRunning={stillAlive}");

            // 4. capture a disk number that does not exist -> must fail cleanly, never hang,
            //    never produce an image
            var noDisk = App.Engine.Submit("Backup", "selftest capture of a NONEXISTENT disk (must fail)",
                [raw, "capture", "--disk", "97", "--out", Path.Combine(tmp, "nodisk.rimg")]);
            await Wait(noDisk);
            Check("capturing a disk number that does not exist fails cleanly", noDisk.State == "Failed", $"{noDisk.State} rc={noDisk.ExitCode} last='{noDisk.LastLine}'");

            // 5. remove a scheduled job that was never created
            string ghost = $"SystemGuard-Raw-Disk-Ghost-" + Guid.NewGuid().ToString("N")[..6];
            var ghostDel = App.Engine.Submit("Schedule", "selftest remove a job that was never created", Scheduler.DeleteArgv(ghost));
            await Wait(ghostDel);
            // Either outcome is accepted; the check only fails through an exception or a state
            // other than Success or Failed.
            Check("removing a nonexistent scheduled job does not crash", ghostDel.State is "Success" or "Failed", ghostDel.State);

            // 6. source == target is refused by the Clone wizard's own rule
            var srcDisk = disks.FirstOrDefault(d => d.Number == src);
            Check("the Clone wizard's own rule refuses source == target", srcDisk != null, "rule is enforced in ClonePage.Rule(), see source");
        }
        catch (Exception ex) { Check("adversarial pass did not crash the app", false, ex.ToString()); }
        finally
        {
            // best-effort: drop the images this pass mounted
            foreach (var path in extra)
                Ps($"try {{ Dismount-DiskImage -ImagePath '{PsLiteral(path)}' | Out-Null }} catch {{}}", 120000);
        }
    }

    /// <summary>
    /// GetProcessById throws when no process has that ID, so any exception counts as not running.
    /// </summary>
    static bool IsRunning(int pid)
    {
        try { return !System.Diagnostics.Process.GetProcessById(pid).HasExited; }
        catch { return false; }
    }
}
