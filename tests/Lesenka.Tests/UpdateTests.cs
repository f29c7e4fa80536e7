using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TypeLib;
using Xunit;

// The self-update against the stand-in update service that test.sh starts (its folder of current
// files is STANDIN_UPDATE_FOLDER), and the one-copy check seen from another process.
public class UpdateTests
{
    private static string Dir => Application.StartupPath;

    [Fact]
    public void UpdateLoadsTheNewerFilesRenamesTheReplacedOneAndThenFindsNothingNewer()
    {
        string current = Environment.GetEnvironmentVariable("STANDIN_UPDATE_FOLDER");
        string mine = Path.Combine(Dir, "UpdateTest.txt"), added = Path.Combine(Dir, "upd", "Added.txt");
        File.WriteAllText(mine, "old");
        // A day older, so the server's copy counts as newer.
        File.SetLastWriteTime(mine, DateTime.Now.AddDays(-1));
        File.WriteAllText(Path.Combine(current, "UpdateTest.txt"), "new");
        Directory.CreateDirectory(Path.Combine(current, "upd"));
        File.WriteAllText(Path.Combine(current, "upd", "Added.txt"), "added");
        try
        {
            // True when files were brought in.
            Assert.True(UpdateLib.UpdateFileProg(null));
            Assert.Equal("new", File.ReadAllText(mine));
            // The replaced file is kept under its name with a leading "#".
            Assert.Equal("old", File.ReadAllText(Path.Combine(Dir, "#UpdateTest.txt")));
            // A file in a folder that did not exist yet is created along with the folder.
            Assert.Equal("added", File.ReadAllText(added));

            // The second run finds nothing newer and removes the "#" copy.
            Assert.False(UpdateLib.UpdateFileProg(null));
            Assert.False(File.Exists(Path.Combine(Dir, "#UpdateTest.txt")));
        }
        finally
        {
            // The folder is left empty for the other tests.
            Directory.Delete(current, true);
            Directory.CreateDirectory(current);
            File.Delete(mine);
            File.Delete(Path.Combine(Dir, "#UpdateTest.txt"));
            Directory.Delete(Path.Combine(Dir, "upd"), true);
        }
    }

    private static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

    [Fact]
    public void RestoringPutsEachMarkedFileBackUnderItsName()
    {
        string dir = NewFolder();
        var names = new[] { "a", "b", "c", "d", "e", "f", "g", "h" };
        for (int i = 0; i < names.Length; i++)
        {
            // Only even indexes have a current file; restoring has to work with and without one.
            if (i % 2 == 0) File.WriteAllText(Path.Combine(dir, names[i] + ".txt"), "new");
            // The first four are marked "#" and the last four "~"; each holds its own name as
            // text.
            File.WriteAllText(Path.Combine(dir, (i < 4 ? "#" : "~") + names[i] + ".txt"), names[i]);
        }
        Assert.True(MyFiles.RestoreTmpFiles(dir));
        foreach (var n in names) Assert.Equal(n, File.ReadAllText(Path.Combine(dir, n + ".txt")));
        // No marked file is left; only the eight restored ones.
        Assert.Equal(names.Length, Directory.GetFiles(dir).Length);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void TheFileListTakesBigFilesAndAStartFolderGivenWithItsSeparator()
    {
        string dir = NewFolder();
        File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
        Directory.CreateDirectory(Path.Combine(dir, "upd"));
        // 3 GiB (3,221,225,472 bytes), more than an int holds, so the length must be read as a
        // long.
        using (var big = File.Create(Path.Combine(dir, "upd", "big.bin"))) big.SetLength(3L << 30);
        // The folder is given with a trailing separator; a file at its top still gets an empty
        // FileDir.
        var list = new MyFiles.MyListFiles(dir + Path.DirectorySeparatorChar).ListFiles;
        Assert.Equal("", list.Single(f => f.FileName == "a.txt").FileDir);
        Assert.Equal(3L << 30, list.Single(f => f.FileName == "big.bin").FileLength);
        Directory.Delete(dir, true);
    }

    [Fact]
    public async Task ARestartWhoseNewCopyEndsAtItsStartFails()
    {
        // The copy restarted here is xunit.console, which ends at once on "\update" without the program's lock.
        var restart = Task.Run(() => UpdateLib.UpdateTelvoRa.RestartProgramm((m, d, v) => { }));
        // The 30-second guard makes a hang fail instead of blocking the run.
        Assert.Same(restart, await Task.WhenAny(restart, Task.Delay(TimeSpan.FromSeconds(30))));
        Assert.False(await restart);
    }

    [Fact]
    public void TheRunningProgramIsSeenFromAnotherProcessAndASecondStartIsRefused()
    {
        // The program from this folder; without Key\key.reg it waits at the key prompt.
        var program = Process.Start(new ProcessStartInfo("mono", "Lesenka.exe") { WorkingDirectory = Dir, UseShellExecute = false });
        try
        {
            var until = DateTime.Now.AddSeconds(60);
            // Polls for up to 60 seconds while the program starts and takes its mutex.
            while (!CheckOneInstance.IsInstExist(CheckOneInstance.MutexName) && DateTime.Now < until)
                Thread.Sleep(200);
            // With the program running, a second start is refused.
            Assert.True(CheckOneInstance.IsInstanceExist(true));
        }
        finally
        {
            program.Kill();
            program.WaitForExit();
            // The killed program cannot remove its lock file, so it goes here before checking that
            // no instance is seen.
            File.Delete(Path.Combine(Path.GetTempPath(), CheckOneInstance.MutexName + "." + program.Id + ".lock"));
        }
        Assert.False(CheckOneInstance.IsInstExist(CheckOneInstance.MutexName));
    }
}
