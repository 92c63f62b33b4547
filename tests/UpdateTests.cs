/*
 * Tests the version update path end to end. NewVersionServed places a copy of this build, with a
 * V7 marker in its config, at the path the form asks for, and starts a server announcing V7. Each
 * test signs in with a scripted answer to the update prompt. Yes must install the package, replace
 * the config, remove Update.zip, add a desktop shortcut and restart the program, while No must
 * leave files and sign-in untouched.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using EllaLio;
using Xunit;
using static MitaNex.Tests.Ui;

namespace MitaNex.Tests
{
    // Info03.xml announcing V7 while the program is V6.
    public class UpdateTests
    {
        static readonly string Config = App.Exe + ".config";

        // The update package, at the path the program asks for, holding this build marked as new.
        static Process NewVersionServed(out string package)
        {
            string path;
            // The form is built only to read its SetupZipPath value and is disposed right away, so
            // the package lands where a real run would look.
            using (Form1 unshown = new Form1()) path = (string)Get(unshown, "SetupZipPath");
            package = Path.Combine(App.Root, "downloads.example", path);
            Directory.CreateDirectory(Path.Combine(package, "sys"));
            File.Copy(App.Exe, Path.Combine(package, "sys", "MitaNex.exe"), true);
            // The marker comment is how the tests later tell the installed config apart from the
            // original.
            File.WriteAllText(Path.Combine(package, "sys", "MitaNex.exe.config"), File.ReadAllText(Config).Replace("</configuration>", "<!-- V7 --></configuration>"));
            return App.OwnServer("V7");
        }

        // The program started again: a MitaNex.exe with no argument.
        static Process Restarted()
        {
            // Reads each process's command line from /proc, so this lookup works only where that
            // Linux file system exists; trailing NUL bytes are trimmed before the suffix test.
            return Process.GetProcesses().FirstOrDefault(p => File.Exists("/proc/" + p.Id + "/cmdline") && File.ReadAllText("/proc/" + p.Id + "/cmdline").TrimEnd('\0').EndsWith("MitaNex.exe"));
        }

        [Fact]
        public void YesInstallsTheNewVersionAndStartsIt()
        {
            Run(() =>
            {
                App.Reset();
                string package, original = File.ReadAllText(Config);
                Process server = NewVersionServed(out package);
                try
                {
                    // Emptying the desktop lets the later Single() find exactly the shortcut the
                    // update makes.
                    foreach (string link in Directory.GetFiles(Path.Combine(App.Root, "home", "Desktop"))) File.Delete(link);
                    Answer yes = new Answer("目前程式版本非最新版", DialogResult.Yes);
                    Form1 form = Start();
                    SignIn(form);
                    Process restarted = null;
                    // Polls up to 600 times at 100 ms, about a minute, and stops as soon as a
                    // restarted process shows up.
                    for (int i = 0; i < 600 && (restarted = Restarted()) == null; i++) Thread.Sleep(100);
                    Assert.True(yes.Seen);
                    Assert.NotNull(restarted);
                    Assert.True(WaitFor(() => form.IsDisposed || !form.Visible));
                    Assert.False(restarted.HasExited);
                    restarted.Kill();
                    Assert.Contains("<!-- V7 -->", File.ReadAllText(Config));
                    Assert.True(File.Exists(App.PathOf("Update", "sys", "MitaNex.exe")));
                    Assert.False(File.Exists(App.PathOf("Update.zip")));
                    string shortcut = File.ReadAllText(Directory.GetFiles(Path.Combine(App.Root, "home", "Desktop"), "*.lnk").Single());
                    // Backslashes before the file name are turned into slashes, so a Windows-style
                    // target still matches App.Exe.
                    Assert.Contains("TargetPath=" + App.Exe, shortcut.Replace("\\MitaNex.exe", "/MitaNex.exe"));
                }
                finally
                {
                    // The update overwrites the shared config, so it is put back even when an
                    // assertion fails.
                    File.WriteAllText(Config, original);
                    Directory.Delete(package, true);
                    server.Kill();
                }
            });
        }

        [Fact]
        public void NoKeepsTheProgramAsItIs()
        {
            Run(() =>
            {
                App.Reset();
                string package, original = File.ReadAllText(Config);
                Process server = NewVersionServed(out package);
                try
                {
                    Answer no = new Answer("目前程式版本非最新版", DialogResult.No);
                    Form1 form = Start();
                    SignIn(form);
                    // Waiting for the worker to finish keeps the checks below from passing only
                    // because the update had not run yet.
                    Assert.True(WaitFor(() => no.Seen && !Get<System.ComponentModel.BackgroundWorker>(form, "BW_UpdateApp").IsBusy));
                    Assert.False(Directory.Exists(App.PathOf("Update")));
                    Assert.Equal(original, File.ReadAllText(Config));
                    Assert.True(form.Visible);
                    Assert.True((bool)Get(form, "Login_OK"));
                }
                finally
                {
                    Directory.Delete(package, true);
                    server.Kill();
                }
            });
        }
    }
}
