using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.CSharp;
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
        File.SetLastWriteTime(mine, DateTime.Now.AddDays(-1));
        File.WriteAllText(Path.Combine(current, "UpdateTest.txt"), "new");
        Directory.CreateDirectory(Path.Combine(current, "upd"));
        File.WriteAllText(Path.Combine(current, "upd", "Added.txt"), "added");
        try
        {
            Assert.True(UpdateLib.UpdateFileProg(null));
            Assert.Equal("new", File.ReadAllText(mine));
            Assert.Equal("old", File.ReadAllText(Path.Combine(Dir, "#UpdateTest.txt")));
            Assert.Equal("added", File.ReadAllText(added));

            Assert.False(UpdateLib.UpdateFileProg(null));
            Assert.False(File.Exists(Path.Combine(Dir, "#UpdateTest.txt")));
        }
        finally
        {
            Directory.Delete(current, true);
            Directory.CreateDirectory(current);
            File.Delete(mine);
            File.Delete(Path.Combine(Dir, "#UpdateTest.txt"));
            Directory.Delete(Path.Combine(Dir, "upd"), true);
        }
    }

    [Fact]
    public void ACopyRunningInAnotherProcessIsSeenAndASecondStartIsRefused()
    {
        // The other copy: a small program of this folder that takes the program's one-copy lock.
        string exe = Path.Combine(Dir, "OtherCopy.exe");
        var options = new CompilerParameters(new[] { "System.Windows.Forms.dll", typeof(CheckOneInstance).Assembly.Location }, exe) { GenerateExecutable = true };
        var compiled = new CSharpCodeProvider().CompileAssemblyFromSource(options,
            "class P { static void Main() { System.Console.WriteLine(TypeLib.CheckOneInstance.IsInstanceExist(true)); System.Console.ReadLine(); } }");
        Assert.False(compiled.Errors.HasErrors);
        var other = Process.Start(new ProcessStartInfo("mono", exe) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
        try
        {
            Assert.Equal("False", other.StandardOutput.ReadLine());
            Assert.True(CheckOneInstance.IsInstExist(CheckOneInstance.MutexName));
            Assert.True(CheckOneInstance.IsInstanceExist(true));
        }
        finally
        {
            other.StandardInput.Close();
            other.WaitForExit(10000);
        }
        Assert.False(CheckOneInstance.IsInstExist(CheckOneInstance.MutexName));
    }
}
