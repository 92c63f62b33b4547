/*
 * Drives the catalogue's download list through Form1's private handlers and checks each row's
 * status label, the files under Download and Form1.DownloadIniList. Activate selects a book, after
 * clicking a level node when one is named, and fires the item-activate handler. The other helpers
 * read rows by index: row i of panel_Download lines up with row i of label_Status and of the
 * button lists. Each test starts from SignedIn inside its own process via Run, so the first
 * download is row 0. As the asserts show, the number after the comma in DownloadIniList follows
 * the row: 1 for 暫停, 2 for 完成, 3 for 已安裝.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EllaLio;
using Xunit;
using static MitaNex.Tests.Ui;

namespace MitaNex.Tests
{
    // Downloads and installs through Form1's handlers, the children being the built MitaNex.exe.
    public class DownloadTests
    {
        /// <summary>
        /// Server-side path of the book, passed to App.Served to get the bytes the downloaded file
        /// must equal.
        /// </summary>
        const string Primary = "KNSHEDISC03/115/01國小/01國語/01電子書/國小國語一上.zip";
        const string Junior = "KNSHEDISC03/115/02國中/01國文/01電子書/國中國文一上.zip";

        // A double-click on the book in the catalogue; level picks 國中 first where asked.
        internal static void Activate(Form1 form, string name, string level = null)
        {
            if (level != null)
            {
                TreeView tree = Get<TreeView>(form, "treeView1");
                // Nodes[1] is the second top-level node (學制： in the sign-in test). Single fails
                // the test unless exactly one child carries this text.
                TreeNode node = tree.Nodes[1].Nodes.Cast<TreeNode>().Single(n => n.Text == level);
                // Clicking the level refilters listView1, so the book has to be looked up only
                // after this call.
                Call(form, "treeView1_NodeMouseClick", tree, new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 1, 0, 0));
            }
            ListView list = Get<ListView>(form, "listView1");
            // Clearing first leaves this book as the only selected item when the handler runs.
            list.SelectedItems.Clear();
            list.Items.Cast<ListViewItem>().Single(i => i.Text == name).Selected = true;
            Call(form, "listView1_ItemActivate", list, EventArgs.Empty);
        }

        // The book downloaded through a double-click, its row (the last) at 完成.
        internal static void Downloaded(Form1 form, string name, string level = null)
        {
            Activate(form, name, level);
            // The newest row is the last panel. For example, after one earlier download the count
            // is 2, so row 1 is the one awaited, for up to 60 s.
            int row = Get<List<Panel>>(form, "panel_Download").Count - 1;
            Assert.True(WaitFor(() => Status(form, row) == "完成"));
        }

        /// <summary>
        /// label_Status is indexed in step with panel_Download, so a row number picks both.
        /// </summary>
        internal static string Status(Form1 form, int row)
        {
            return Get<List<Label>>(form, "label_Status")[row].Text;
        }

        internal static void Click(Form1 form, string list, int row)
        {
            // Sends the row's picture box from the named list (btn_install or btn_delete) as the
            // sender of the shared btn_Click handler.
            Call(form, "btn_Click", Get<List<PictureBox>>(form, list)[row], EventArgs.Empty);
        }

        internal static bool Shown(Form1 form, int row)
        {
            return Get<List<Panel>>(form, "panel_Download")[row].Visible;
        }

        [Fact]
        public void DoubleClickDownloadsTheBookOnce()
        {
            Run(() =>
            {
                Form1 form = SignedIn();
                Activate(form, "國小國語一上.zip");
                // The download panel is shown and row 0 reads 下載中 right after the handler returns,
                // before the transfer ends.
                Assert.True(Get<Panel>(form, "panel_MainDownload").Visible);
                Assert.Equal("下載中", Status(form, 0));
                Assert.True(WaitFor(() => Status(form, 0) == "完成"));
                Assert.Equal(App.Served(Primary), File.ReadAllBytes(App.PathOf("Download", "Iso", "國小國語一上.zip")));
                // One finished book gives one list entry ending in 2.
                Assert.Equal(new[] { "國小國語一上.zip,2" }, Form1.DownloadIniList);

                Activate(form, "國小國語一上.zip");
                // Activating a book that is already listed adds no second row.
                Assert.Single(Get<List<Panel>>(form, "panel_Download"));
            });
        }

        [Fact]
        public void PauseThenResumeEndsWithTheServedFile()
        {
            Run(() =>
            {
                Form1 form = SignedIn();
                string file = App.PathOf("Download", "Iso", "國中國文大書.zip");
                Activate(form, "國中國文大書.zip", "國中");
                // Waits up to 30 s for a non-empty partial file, so the pause lands partway
                // through the 48 MiB book.
                Assert.True(WaitFor(() => File.Exists(file) && new FileInfo(file).Length > 0, 30));
                Click(form, "btn_install", 0);
                Assert.Equal("暫停", Status(form, 0));
                // A paused row is recorded with 1.
                Assert.Equal(new[] { "國中國文大書.zip,1" }, Form1.DownloadIniList);
                long paused = new FileInfo(file).Length;
                // The condition is never true, so WaitFor just pumps messages for 2 s and returns
                // false; the length check then decides, and the file must not have grown while
                // paused.
                Assert.True(WaitFor(() => false, 2) || new FileInfo(file).Length == paused);

                Click(form, "btn_install", 0);
                Assert.Equal("下載中", Status(form, 0));
                Assert.True(WaitFor(() => Status(form, 0) == "完成"));
                // The resumed download must end byte-for-byte equal to the served file.
                Assert.Equal(App.Served(App.BigBook), File.ReadAllBytes(file));
            });
        }

        [Fact]
        public void DeleteRemovesTheFileAndTheRow()
        {
            Run(() =>
            {
                Form1 form = SignedIn();
                Downloaded(form, "國小國語一上.zip");
                Click(form, "btn_delete", 0);
                Assert.False(File.Exists(App.PathOf("Download", "Iso", "國小國語一上.zip")));
                Assert.False(Shown(form, 0));
                Assert.Empty(Form1.DownloadIniList);
            });
        }

        [Fact]
        public void InstallUnpacksTheBookAndAgainReinstalls()
        {
            Run(() =>
            {
                Form1 form = SignedIn();
                Downloaded(form, "國小國語一上.zip");
                // The archive unpacks to Download/Ebook under the file name without .zip.
                string content = App.PathOf("Download", "Ebook", "國小國語一上", "K1國語", "內容.txt");

                Click(form, "btn_install", 0);
                Assert.Equal("安裝中", Status(form, 0));
                Assert.True(WaitFor(() => Status(form, 0) == "已安裝"));
                Assert.True(File.Exists(content));
                // app.ini, decrypted with its own key pair, must hold one line: the Local path of
                // the installed book.
                Assert.Equal(new[] { "Local/115/國小/國語/電子書/國小國語一上.zip" }, App.ReadIni("app.ini", "<APPINI_KEY>", "<APPINI_IV>"));
                Assert.Equal(new[] { "國小國語一上.zip,3" }, Form1.DownloadIniList);

                // Removing one unpacked file and installing again proves a reinstall extracts the
                // archive anew.
                File.Delete(content);
                Click(form, "btn_install", 0);
                Assert.Equal("安裝中", Status(form, 0));
                Assert.True(WaitFor(() => Status(form, 0) == "已安裝"));
                Assert.True(File.Exists(content));

                // Overwriting the archive with plain text makes the install fail.
                File.WriteAllText(App.PathOf("Download", "Iso", "國小國語一上.zip"), "not an archive");
                Click(form, "btn_install", 0);
                // The wait ends on any status other than 安裝中, so a failed install is seen too.
                Assert.True(WaitFor(() => Status(form, 0) != "安裝中"));
                // After the failure the row returns to 完成 and its list entry to 2.
                Assert.Equal("完成", Status(form, 0));
                Assert.Equal(new[] { "國小國語一上.zip,2" }, Form1.DownloadIniList);
            });
        }

        [Fact]
        public void FilterShowsTheRowsOfTheChosenState()
        {
            Run(() =>
            {
                Form1 form = SignedIn();
                Activate(form, "國小國語一上.zip");
                Activate(form, "國中國文一上.zip", "國中");
                // Both rows must finish first, so that installing row 1 leaves one 完成 row and one
                // 已安裝 row to filter.
                Assert.True(WaitFor(() => Status(form, 0) == "完成" && Status(form, 1) == "完成"));
                Click(form, "btn_install", 1);
                Assert.True(WaitFor(() => Status(form, 1) == "已安裝"));

                ComboBox filter = Get<ComboBox>(form, "comboBox_DLfilter");
                // Setting SelectedItem raises the combobox's change event; rows whose status
                // differs from the choice are hidden.
                filter.SelectedItem = "完成";
                Assert.True(Shown(form, 0));
                Assert.False(Shown(form, 1));
                filter.SelectedItem = "已安裝";
                Assert.False(Shown(form, 0));
                Assert.True(Shown(form, 1));
                filter.SelectedItem = "下載中";
                // No row is 下載中, so both are hidden; 全部 shows them again.
                Assert.False(Shown(form, 0) || Shown(form, 1));
                filter.SelectedItem = "全部";
                Assert.True(Shown(form, 0) && Shown(form, 1));
            });
        }
    }
}
