/*
 * Drives the program's download and extract child modes and checks the files they leave and their
 * exit codes. Each test resets App, builds a D or E argument with Download or Extract, and passes
 * it to App.Child. It then compares the result with the bytes App.Served gives for the same book.
 */
using System.IO;
using EllaLio;
using Xunit;
using static MitaNex.Tests.Ui;

namespace MitaNex.Tests
{
    // MitaNex.exe D<token> and E<token>, started as Form1 starts them.
    public class ChildModeTests
    {
        const string Book = "KNSHEDISC03/115/02國中/01國文/01電子書/國中國文一上.zip";

        static string Download(string source, string target, string mode)
        {
            // The plain token is source, target, a two-flag mode and 0.tmp joined by commas; with
            // mode "1,0" the test below expects the child to resume a partial file.
            return "D" + Form1.aesEncrypt_timeout(source + "," + target + "," + mode + ",0.tmp", "<DOWNLOAD_KEY>", "<DOWNLOAD_IV>");
        }

        static string Extract(string archive, string folder)
        {
            return "E" + Form1.aesEncrypt_normal(archive + "," + folder, "<EXTRACT_KEY>", "<EXTRACT_IV>");
        }

        [Fact]
        public void DownloadChildFetchesTheBook()
        {
            Run(() =>
            {
                App.Reset();
                string target = App.PathOf("book.zip");
                // A stale file at the target must be replaced, not appended to or kept: the result
                // has to equal the served bytes exactly.
                File.WriteAllText(target, "an older copy");
                Assert.Equal(0, App.Child(Download(Book, target, "0,0")));
                Assert.Equal(App.Served(Book), File.ReadAllBytes(target));
            });
        }

        [Fact]
        public void DownloadChildInResumeModeAsksForTheRest()
        {
            Run(() =>
            {
                App.Reset();
                string target = App.PathOf("book.zip");
                byte[] served = App.Served(App.BigBook);
                // Writes the first 1 << 20 = 1,048,576 bytes, so the child must add only the rest
                // for the file to match the whole book.
                using (FileStream part = File.Create(target)) part.Write(served, 0, 1 << 20);
                Assert.Equal(0, App.Child(Download(App.BigBook, target, "1,0")));
                Assert.Equal(served, File.ReadAllBytes(target));
            });
        }

        [Fact]
        public void DownloadChildWithALateOrDamagedTokenDoesNothing()
        {
            Run(() =>
            {
                App.Reset();
                File.Delete("/tmp/old.zip");
                App.Child("D" + App.Expired());
                Assert.False(File.Exists("/tmp/old.zip"));
                string target = App.PathOf("damaged.zip");
                File.Delete(target);
                // Cutting the token to its first 40 characters damages it; no exit code is
                // checked, only that no file appears.
                App.Child(Download(Book, target, "0,0").Substring(0, 40));
                Assert.False(File.Exists(target));
            });
        }

        [Fact]
        public void ExtractChildUnpacksZipAndIsoAfterFetchingTheLibrary()
        {
            Run(() =>
            {
                App.Reset();
                Directory.CreateDirectory(App.PathOf("Download", "Iso"));
                string zip = App.PathOf("Download", "Iso", "國中國文一上.zip"), iso = App.PathOf("Download", "Iso", "國小題庫.iso");
                File.WriteAllBytes(zip, App.Served(Book));
                File.WriteAllBytes(iso, App.Served("KNSHEDISC03/115/01國小/02題庫/01題庫/國小題庫.iso"));

                Assert.Equal(0, App.Child(Extract(zip, App.PathOf("Download", "Ebook", "國中國文一上"))));
                Assert.True(File.Exists(App.PathOf("sys", "7z.dll")));
                Assert.Equal("國中國文一上\n", File.ReadAllText(App.PathOf("Download", "Ebook", "國中國文一上", "ebook", "內容.txt")));

                Assert.Equal(0, App.Child(Extract(iso, App.PathOf("Download", "Ebook", "國小題庫"))));
                Assert.Equal("國小題庫\n", File.ReadAllText(App.PathOf("Download", "Ebook", "國小題庫", "內容.txt")));

                // Overwriting the archive with text must make the child exit non-zero.
                File.WriteAllText(zip, "not an archive");
                Assert.NotEqual(0, App.Child(Extract(zip, App.PathOf("Download", "Ebook", "國中國文一上"))));
            });
        }
    }
}
