/*
 * Closes the form with one book installed, one paused and one partly downloaded, then checks that
 * DL.ini lists them in that order with 3, 1 and 0 after their names. After a new start and
 * sign-in, the installed and paused rows keep 已安裝 and 暫停. The third download resumes and reaches
 * 完成 with the full served bytes.
 */
using System.IO;
using EllaLio;
using Xunit;
using static MitaNex.Tests.DownloadTests;
using static MitaNex.Tests.Ui;

namespace MitaNex.Tests
{
    public class ComeBackTests
    {
        [Fact]
        public void ClosingDuringADownloadResumesItAfterTheNextSignIn()
        {
            Run(() =>
            {
                Form1 form = SignedIn();
                Downloaded(form, "國小國語一上.zip");
                Click(form, "btn_install", 0);
                Assert.True(WaitFor(() => Status(form, 0) == "已安裝"));
                string paused = App.PathOf("Download", "Iso", "國中國文大書二.zip"), big = App.PathOf("Download", "Iso", "國中國文大書.zip");
                Activate(form, "國中國文大書二.zip", "國中");
                Assert.True(WaitFor(() => File.Exists(paused) && new FileInfo(paused).Length > 0, 30));
                Click(form, "btn_install", 1);
                Assert.Equal("暫停", Status(form, 1));
                Activate(form, "國中國文大書.zip");
                Assert.True(WaitFor(() => File.Exists(big) && new FileInfo(big).Length > 0, 30));
                // Closing now, while 國中國文大書.zip is still shorter than the served book, is what
                // leaves a download to resume after the next sign-in.
                form.Close();
                Assert.True(new FileInfo(big).Length < App.Served(App.BigBook).Length);
                Assert.Equal(new[] { "國小國語一上.zip,3", "國中國文大書二.zip,1", "國中國文大書.zip,0" }, App.ReadIni("DL.ini", "<DLINI_KEY>", "<DLINI_IV>"));

                form = Start();
                SignIn(form);
                Assert.Equal("已安裝", Status(form, 0));
                Assert.Equal("暫停", Status(form, 1));
                Assert.True(WaitFor(() => Status(form, 2) == "完成"));
                Assert.Equal(App.Served(App.BigBook), File.ReadAllBytes(big));
                Assert.Equal("暫停", Status(form, 1));
                Assert.True(new FileInfo(paused).Length < new FileInfo(big).Length);
            });
        }
    }
}
