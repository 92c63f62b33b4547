/*
 * Runs each xUnit test in a Mono process of its own, started from the test assembly's folder and
 * pointed at a local HTTP server through http_proxy. In the runner, Fixture's first use copies the
 * server's files, adds two 48 MiB books, starts server.exe and registers a handler that kills the
 * server and deletes the copy when the runner exits. Ui.Run in the runner relaunches Tests.exe
 * with the test's name and environment; there Ui.Main finds that [Fact] and calls it, and Run
 * executes the body on an STA thread. Ui's Get, Set and Call reach Form1's private members by
 * reflection. Every test shares one program folder, and Reset kills every other MitaNex process,
 * so parallel runs are turned off.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using EllaLio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MitaNex.Tests
{
    // The server stand-in and the program's environment (http_proxy, the browser engine, a HOME with a
    // Desktop), made once by the test runner's process and shared by every test, each of which runs in a
    // process of its own from the program's folder (see Ui.Run).
    static class Fixture
    {
        /// <summary>
        /// The runner's process id in the name gives each run a separate folder.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "mitanex-tests-" + Process.GetCurrentProcess().Id);
        public static readonly string Proxy;
        // A download token made when the tests start, run out by the time a test needs it (App.Expired).
        public static readonly string OldToken = Form1.aesEncrypt_timeout(App.BigBook + ",/tmp/old.zip,0,0,0.tmp", "<DOWNLOAD_KEY>", "<DOWNLOAD_IV>");
        /// <summary>
        /// These ticks reach the child in OLD_TOKEN, so Expired measures the token's age from this
        /// moment.
        /// </summary>
        public static readonly DateTime Made = DateTime.Now;
        static Process server;

        static Fixture()
        {
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the build folder until a parent holds stubs/server/root.
            while (!Directory.Exists(Path.Combine(repo, "stubs", "server", "root")))
            {
                // TrimEnd makes GetDirectoryName step up one level: "/repo/tests/bin/" becomes
                // "/repo/tests/bin", whose parent is "/repo/tests".
                repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            }
            Copy(Path.Combine(repo, "stubs", "server", "root"), Root);
            // 48 << 20 is 50,331,648 bytes. Seed 7 gives the same bytes on every run, and both
            // books get this same data as ebook/data.bin.
            byte[] data = new byte[48 << 20];
            new Random(7).NextBytes(data);
            // The second book's path comes from replacing 大書 with 大書二 in BigBook.
            foreach (string book in new[] { App.BigBook, App.BigBook.Replace("大書", "大書二") })
            {
                string big = Path.Combine(Root, "downloads.example", book, "ebook");
                Directory.CreateDirectory(big);
                File.WriteAllBytes(Path.Combine(big, "data.bin"), data);
            }
            // Children get HOME set to this folder, so it needs a Desktop.
            Directory.CreateDirectory(Path.Combine(Root, "home", "Desktop"));
            server = App.Server(Root, "V6", out Proxy);
            // The cleanup is registered for both process exit and domain unload. HasExited turns a
            // later call into a no-op once the first one has killed the server.
            EventHandler stop = delegate
            {
                if (server.HasExited) return;
                server.Kill();
                Directory.Delete(Root, true);
            };
            AppDomain.CurrentDomain.ProcessExit += stop;
            AppDomain.CurrentDomain.DomainUnload += stop;
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            // Recursively copies files first, then each subfolder under the same name.
            foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from)) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }

    // The program's folder as a test sees it.
    static class App
    {
        /// <summary>
        /// In a test's child process this is the test assembly's folder, where MitaNex.exe is built
        /// alongside.
        /// </summary>
        public static readonly string Dir = Application.StartupPath;
        public static readonly string Exe = Path.Combine(Dir, "MitaNex.exe");
        /// <summary>
        /// Set by Run for the child, so there it names the runner's Fixture.Root; in the runner
        /// itself it is null.
        /// </summary>
        public static readonly string Root = Environment.GetEnvironmentVariable("TEST_ROOT");
        public const string BigBook = "KNSHEDISC03/115/02國中/01國文/01電子書/國中國文大書.zip";

        // The server stand-in on a free port of 127.0.0.1, serving root.
        public static Process Server(string root, string version, out string proxy)
        {
            // Binding port 0 lets the system choose a free loopback port. The listener is stopped
            // so that server.exe can take the port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            proxy = "http://127.0.0.1:" + port;
            // server.exe gets the port, the folder to serve and the version string as its three
            // arguments.
            Process server = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server.exe") + " " + port + " " + root + " " + version) { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server prints its first line, so no request is sent before it
            // listens.
            server.StandardOutput.ReadLine(); // "listening on ..."
            return server;
        }

        // Points this test's program at a server of its own (before its first request).
        public static Process OwnServer(string version)
        {
            // Serves the shared Root. http_proxy changes only in this process, so only requests
            // made afterwards go to the new server.
            string proxy;
            Process server = Server(Root, version, out proxy);
            Environment.SetEnvironmentVariable("http_proxy", proxy);
            return server;
        }

        public static string Expired()
        {
            // ?? touches Fixture only when OLD_TOKEN is absent, so a child process builds no
            // second fixture or server. The value is the token, a space, then the ticks of
            // DateTime.Now.
            string[] old = (Environment.GetEnvironmentVariable("OLD_TOKEN") ?? Fixture.OldToken + " " + Fixture.Made.Ticks).Split(' ');
            // The token counts as stale 62 s after it was made. Made at t with now at t+40 s, left
            // is 22 s and the method sleeps that long; past t+62 s it returns at once.
            TimeSpan left = new DateTime(long.Parse(old[1])).AddSeconds(62) - DateTime.Now;
            if (left > TimeSpan.Zero) Thread.Sleep(left);
            return old[0];
        }

        // A clean program folder: no sys, no downloads, no children left running.
        public static void Reset()
        {
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    // Also kills download and extract children left by an earlier test; the
                    // current process is kept by its Id.
                    if (p.ProcessName.Contains("MitaNex") && p.Id != Process.GetCurrentProcess().Id) { p.Kill(); p.WaitForExit(); }
                }
                catch (InvalidOperationException)
                {
                    // gone already
                }
            }
            foreach (string dir in new[] { "sys", "Download", "Update" })
            {
                // Only these three folders are removed from the program folder; anything else in
                // it stays.
                if (Directory.Exists(Path.Combine(Dir, dir))) Directory.Delete(Path.Combine(Dir, dir), true);
            }
            // These are the trace files written by the shelf tests' launchers. File.Delete does
            // not throw for a missing file.
            foreach (string trace in new[] { "ebook-opened", "bank-opened" }) File.Delete(Path.Combine(Dir, trace));
        }

        public static string PathOf(params string[] parts)
        {
            // PathOf("sys", "app.ini") gives Dir/sys/app.ini.
            return Path.Combine(new[] { Dir }.Concat(parts).ToArray());
        }

        public static byte[] Served(string path)
        {
            // Fetches the bytes from the server at call time; tests compare the downloaded file
            // with them.
            return new WebClient().DownloadData("http://downloads.example//" + path);
        }

        public static string AppIni(params string[] books)
        {
            // One encrypted line per book, each ending in CRLF, in the given order; ReadIni
            // reverses this.
            return string.Concat(books.Select(b => Form1.aesEncrypt_normal(b, "<APPINI_KEY>", "<APPINI_IV>") + "\r\n"));
        }

        public static string[] ReadIni(string file, string key, string iv)
        {
            // Reads a file under sys and decrypts each line with the given key pair.
            return File.ReadAllLines(PathOf("sys", file)).Select(l => Form1.aesDecrypt_normal(l, key, iv)).ToArray();
        }

        // A child of the program as Form1 starts one: MitaNex.exe <mode><token>.
        public static int Child(string argument)
        {
            using (Process child = Process.Start(new ProcessStartInfo(Exe, argument) { UseShellExecute = false }))
            {
                // Waits at most 120000 ms (two minutes); a child still running after that fails
                // the test.
                Assert.True(child.WaitForExit(120000));
                return child.ExitCode;
            }
        }
    }

    static class Ui
    {
        // Runs a test's body as the program runs: in a process started from the program's folder (this
        // assembly's Main), on a thread with a WinForms message queue as the program's UI thread.
        public static void Run(Action body, [CallerMemberName] string test = null)
        {
            // The paths match only inside Tests.exe started from its own folder. In the test
            // runner they differ, so the test is relaunched there. TrimEnd ignores a trailing '/'
            // on either side.
            if (Application.StartupPath.TrimEnd('/') != AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'))
            {
                // test comes from CallerMemberName, so it is the [Fact] method's name, which Main
                // looks up.
                ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tests.exe") + "\" " + test) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
                start.EnvironmentVariables["http_proxy"] = Fixture.Proxy;
                start.EnvironmentVariables["MONO_BROWSER_ENGINE"] = "webkit";
                start.EnvironmentVariables["HOME"] = Path.Combine(Fixture.Root, "home");
                start.EnvironmentVariables["TEST_ROOT"] = Fixture.Root;
                start.EnvironmentVariables["OLD_TOKEN"] = Fixture.OldToken + " " + Fixture.Made.Ticks;
                // Xvfb now and then refuses a connection made while others are being made: such a start is tried again.
                for (int attempt = 1; ; attempt++)
                {
                    using (Process process = Process.Start(start))
                    {
                        // Both pipes are drained asynchronously before WaitForExit, so a full pipe
                        // cannot stall the child.
                        var output = process.StandardOutput.ReadToEndAsync();
                        var errors = process.StandardError.ReadToEndAsync();
                        process.WaitForExit();
                        // Retries only after attempts 1 and 2, and only for a nonzero exit whose
                        // output mentions the display, so a test starts at most three times.
                        if (process.ExitCode != 0 && attempt < 3 && (output.Result + errors.Result).Contains("Could not open display")) continue;
                        // The child's combined output, which holds the exception Main printed,
                        // becomes the failure message.
                        Assert.True(process.ExitCode == 0, output.Result + errors.Result);
                        break;
                    }
                }
                return;
            }

            // Written on the worker thread and read after Join.
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                // Code that posts to the current context lands in this thread's message queue,
                // which WaitFor pumps.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                try { body(); }
                catch (Exception e) { failure = e; }
                finally
                {
                    // Runs even on failure, and disposes every open form so none outlives the
                    // body. ToArray copies the list first, because Dispose changes OpenForms.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray()) form.Dispose();
                }
            });
            // WinForms controls such as WebBrowser need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            // Rethrows with the original message and keeps the failure as the inner exception.
            if (failure != null) throw new Exception(failure.Message, failure);
        }

        static int Main(string[] args)
        {
            // args[0] must match exactly one [Fact] method across the assembly; none or two with
            // that name makes Single throw.
            MethodInfo test = typeof(Ui).Assembly.GetTypes().SelectMany(t => t.GetMethods()).Single(m => m.Name == args[0] && m.GetCustomAttributes(typeof(FactAttribute), false).Length > 0);
            try
            {
                // A new instance of the test class is made for each call.
                test.Invoke(Activator.CreateInstance(test.DeclaringType), null);
                return 0;
            }
            catch (TargetInvocationException e)
            {
                // The inner exception is the test's real failure; printing it puts it in the
                // output Run reads.
                Console.WriteLine(e.InnerException);
                return 1;
            }
        }

        // Shows a Form1 as Program.Main does; its children are the built MitaNex.exe, as in the program's folder.
        public static Form1 Start()
        {
            Form1 form = new Form1();
            form.Show();
            // ExtractorPath is static (null target); DownloaderPath belongs to the form. Both
            // point at MitaNex.exe, so the children are the built program.
            Set(null, "ExtractorPath", App.Exe);
            Set(form, "DownloaderPath", App.Exe);
            return form;
        }

        // A clean program folder, the program started and signed in.
        public static Form1 SignedIn()
        {
            App.Reset();
            Form1 form = Start();
            SignIn(form);
            return form;
        }

        public static void SignIn(Form1 form)
        {
            // Fires the login handler with a null sender.
            Call(form, "Btn_Login_Click", null, EventArgs.Empty);
            // Sign-in counts as done once Login_OK is true and the teacher label contains 老師, for
            // up to 60 s.
            Assert.True(WaitFor(() => (bool)Get(form, "Login_OK") && Get<Label>(form, "label_TeacherName").Text.Contains("老師")));
        }

        public static bool WaitFor(Func<bool> done, int seconds = 60)
        {
            // The condition is checked before any pumping, so one that already holds returns at
            // once. Otherwise the loop polls every 20 ms, running pending messages, timers and
            // handlers on this thread through DoEvents, and gives false once the time is up.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > end) return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        // Answers the next message box whose text holds `text`, as a person would; Seen tells it came.
        public class Answer
        {
            /// <summary>
            /// Written by the watcher thread and read by the test thread, hence volatile.
            /// </summary>
            public volatile bool Seen;

            public Answer(string text, DialogResult result)
            {
                new Thread(() =>
                {
                    // At most 1200 checks 100 ms apart, about 120 s; a match ends the loop after
                    // the current sweep. IsBackground keeps the watcher from holding the process
                    // open.
                    for (int i = 0; i < 1200 && !Seen; i++)
                    {
                        Thread.Sleep(100);
                        // A box is matched by type name and by its private msgbox_text field
                        // containing text.
                        foreach (Form box in Application.OpenForms.Cast<Form>().ToArray().Where(f => f.GetType().Name == "MessageBoxForm"))
                        {
                            if (((string)Get(box, "msgbox_text")).Contains(text))
                            {
                                Seen = true;
                                // DialogResult is set on the box's own thread through BeginInvoke;
                                // setting it closes the modal box with that result.
                                box.BeginInvoke((Action)(() => box.DialogResult = result));
                            }
                        }
                    }
                }) { IsBackground = true }.Start();
            }
        }

        static FieldInfo Field(Type type, string name)
        {
            // GetField does not return private fields declared in base classes, so the loop walks
            // up the hierarchy itself.
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return field;
            }
            throw new MissingFieldException(name);
        }

        public static object Get(object target, string name)
        {
            // A null target reads a static field of Form1.
            return Field(target == null ? typeof(Form1) : target.GetType(), name).GetValue(target);
        }

        public static T Get<T>(object target, string name)
        {
            return (T)Get(target, name);
        }

        public static void Set(object target, string name, object value)
        {
            Field(target == null ? typeof(Form1) : target.GetType(), name).SetValue(target, value);
        }

        public static object Call(object target, string name, params object[] args)
        {
            // The method is always looked up on Form1, whatever the target. For handlers, args are
            // the sender, which may be null, and the event args.
            return typeof(Form1).GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }
    }
}
