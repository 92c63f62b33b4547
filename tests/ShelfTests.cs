/*
 * Exercises the bookshelf, listView2, which is built from an encrypted sys/app.ini listing three
 * installed books, each with an empty folder under Download/Ebook. Shelf resets the program
 * folder, writes those files and starts Form1 without signing in. The tests then search, open and
 * delete through Form1's private handlers. Items in listView2 are keyed by the book's full Local
 * path, which Open and the delete test use to find them.
 */
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EllaLio;
using Microsoft.CSharp;
using Xunit;
using static MitaNex.Tests.Ui;

namespace MitaNex.Tests
{
    public class ShelfTests
    {
        const string Junior = "Local/115/國中/國文/電子書/國中國文一上.zip";
        const string Bank = "Local/115/國小/題庫/題庫/國小題庫.iso";
        const string Primary = "Local/115/國小/國語/電子書/國小國語一上.zip";

        static Form1 Shelf()
        {
            App.Reset();
            foreach (string book in new[] { Junior, Bank, Primary })
            {
                // The folder is named after the file without its extension, such as 國中國文一上.
                Directory.CreateDirectory(App.PathOf("Download", "Ebook", Path.GetFileNameWithoutExtension(book)));
            }
            Directory.CreateDirectory(App.PathOf("sys"));
            File.WriteAllText(App.PathOf("sys", "app.ini"), App.AppIni(Junior, Bank, Primary));
            return Start();
        }

        // A book's launcher: a small program that leaves the trace file named.
        static void Launcher(string path, string trace)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Compiles a tiny exe that writes "opened" to the trace path, so a test can tell it
            // was started. The verbatim @ string keeps backslashes in the path literal.
            CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = path },
                "class Launcher { static void Main() { System.IO.File.WriteAllText(@\"" + trace + "\", \"opened\"); } }");
            // Any compile error fails the test before the launcher is used.
            Assert.Empty(built.Errors);
        }

        static void Open(Form1 form, string book)
        {
            ListView shelf = Get<ListView>(form, "listView2");
            shelf.SelectedItems.Clear();
            // The string indexer finds an item by its key, the Local path.
            shelf.Items[book].Selected = true;
            Call(form, "listView2_ItemActivate", shelf, System.EventArgs.Empty);
        }

        [Fact]
        public void SearchFiltersTheShelf()
        {
            Run(() =>
            {
                Form1 form = Shelf();
                Get<TextBox>(form, "textBox_filter").Text = "國小";
                Call(form, "btn_filter_Click", null, System.EventArgs.Empty);
                // Searching 國小 keeps two books, in app.ini order; btn_sheet3 brings back all
                // three.
                Assert.Equal(new[] { "國小題庫", "國小國語一上" }, Get<ListView>(form, "listView2").Items.Cast<ListViewItem>().Select(i => i.Text));
                Call(form, "btn_sheet3_Click", null, System.EventArgs.Empty);
                Assert.Equal(3, Get<ListView>(form, "listView2").Items.Count);
            });
        }

        [Fact]
        public void DoubleClickStartsTheBooksLauncher()
        {
            Run(() =>
            {
                Form1 form = Shelf();
                // The e-book launcher sits at ebook/ebook.exe in its folder, while the question
                // bank's launcher sits directly in its folder as 開啟題庫.exe.
                Launcher(App.PathOf("Download", "Ebook", "國中國文一上", "ebook", "ebook.exe"), App.PathOf("ebook-opened"));
                Launcher(App.PathOf("Download", "Ebook", "國小題庫", "開啟題庫.exe"), App.PathOf("bank-opened"));
                Open(form, Junior);
                Assert.True(WaitFor(() => File.Exists(App.PathOf("ebook-opened"))));
                // Opening the e-book must not start the bank's launcher.
                Assert.False(File.Exists(App.PathOf("bank-opened")));
                Open(form, Bank);
                Assert.True(WaitFor(() => File.Exists(App.PathOf("bank-opened"))));
            });
        }

        [Fact]
        public void DeleteKeyAnsweredYesRemovesTheBook()
        {
            Run(() =>
            {
                Form1 form = Shelf();
                ListView shelf = Get<ListView>(form, "listView2");
                shelf.Items[Bank].Selected = true;
                Answer no = new Answer("確定刪除檔案?", DialogResult.No);
                Call(form, "listView2_KeyUp", shelf, new KeyEventArgs(Keys.Delete));
                // Answering No leaves all three books.
                Assert.True(no.Seen);
                Assert.Equal(3, shelf.Items.Count);

                Answer yes = new Answer("確定刪除檔案?", DialogResult.Yes);
                Call(form, "listView2_KeyUp", shelf, new KeyEventArgs(Keys.Delete));
                Assert.True(yes.Seen);
                // Answering Yes drops the bank from FileIniList; the other two keep their order.
                Assert.Equal(new[] { Junior, Primary }, Form1.FileIniList);
                Assert.Equal(2, shelf.Items.Count);
            });
        }
    }
}
