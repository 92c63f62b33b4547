/*
 * Checks start-up housekeeping. After App.Reset the test builds a temporary file, an image_new
 * folder, one book folder under Download/Ebook and an app.ini naming two packages, then starts the
 * form. It expects the main panel shown, the shelf listing only that book, the ini cut down to its
 * entry, the temporary file gone and image_new turned into image.
 */
using System.IO;
using System.Windows.Forms;
using EllaLio;
using Xunit;
using static MitaNex.Tests.Ui;

namespace MitaNex.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartListsTheBooksStillOnDiskAndCleansUp()
        {
            Run(() =>
            {
                App.Reset();
                Directory.CreateDirectory(App.PathOf("sys", "temp"));
                Directory.CreateDirectory(App.PathOf("sys", "image_new"));
                Directory.CreateDirectory(App.PathOf("Download", "Ebook", "國中國文一上"));
                File.WriteAllText(App.PathOf("sys", "temp", "P0.tmp"), "");
                // Only the first entry has a matching book folder, so the second is the one
                // expected to drop out.
                File.WriteAllText(App.PathOf("sys", "app.ini"), App.AppIni("Local/115/國中/國文/電子書/國中國文一上.zip", "Local/115/國小/題庫/題庫/國小題庫.iso"));

                Form1 form = Start();
                Assert.True(Get<Panel>(form, "Panel_Main2").Visible);
                ListView shelf = Get<ListView>(form, "listView2");
                Assert.Single(shelf.Items);
                Assert.Equal("國中國文一上", shelf.Items[0].Text);
                Assert.Equal(new[] { "Local/115/國中/國文/電子書/國中國文一上.zip" }, App.ReadIni("app.ini", "<APPINI_KEY>", "<APPINI_IV>"));
                Assert.False(File.Exists(App.PathOf("sys", "temp", "P0.tmp")));
                Assert.True(Directory.Exists(App.PathOf("sys", "image")));
                Assert.False(Directory.Exists(App.PathOf("sys", "image_new")));
            });
        }
    }
}
