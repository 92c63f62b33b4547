/*
 * Covers sign-in, sign-out, the catalogue tree with its listView1, the scrolling ad banner, and
 * tabs that require a signed-in user. The sign-in page is a file in the server's shared folder,
 * and SignInPage rewrites it to give other replies. Later tests read that same file, so the
 * failure test restores the accepted reply in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EllaLio;
using Xunit;
using static MitaNex.Tests.Ui;

namespace MitaNex.Tests
{
    public class SignInTests
    {
        static void SignInPage(string body)
        {
            // App.Root is TEST_ROOT, so this writes into the folder the runner's server serves.
            File.WriteAllText(Path.Combine(App.Root, "login.example", "Home1"), "<html><body>" + body + "</body></html>\n");
        }

        [Fact]
        public void SignInGreetsTheTeacherAndFillsTheCatalogue()
        {
            Run(() =>
            {
                Form1 form = SignedIn();
                // The greeting is the name with 老師, then CRLF, then 您好～.
                Assert.Equal("王小明 老師\r\n您好～", Get<Label>(form, "label_TeacherName").Text);
                TreeView tree = Get<TreeView>(form, "treeView1");
                // Four top-level nodes; the default choices of 115 and 國小 leave one book listed.
                Assert.Equal(new[] { "學年度：", "學制：", "領域：", "產品：" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(new[] { "115", "114" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(new[] { "國小", "國中" }, tree.Nodes[1].Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(new[] { "國小國語一上.zip" }, Get<ListView>(form, "listView1").Items.Cast<ListViewItem>().Select(i => i.Text));
                // Sign-in also puts the book's cover under sys/image_new and 7z.dll under sys.
                Assert.True(File.Exists(App.PathOf("sys", "image_new", "國小國語一上.png")));
                Assert.True(File.Exists(App.PathOf("sys", "7z.dll")));
                Assert.True(Get<Panel>(form, "Panel_Main").Visible);
            });
        }

        [Fact]
        public void FailedSignInsSayWhy()
        {
            Run(() =>
            {
                App.Reset();
                Form1 form = Start();
                try
                {
                    // ISOK:NG is refused with 認證失敗.
                    SignInPage("ISOK:NG");
                    Answer refused = new Answer("認證失敗", DialogResult.OK);
                    Call(form, "Btn_Login_Click", null, EventArgs.Empty);
                    Assert.True(WaitFor(() => refused.Seen));
                    // This reply passes ISOK, but its county part differs from the accepted one
                    // restored in finally, so it is refused with 地區認證錯誤.
                    SignInPage("ISOK:OKCounty:05李大同");
                    Answer county = new Answer("地區認證錯誤", DialogResult.OK);
                    Call(form, "Btn_Login_Click", null, EventArgs.Empty);
                    Assert.True(WaitFor(() => county.Seen));
                    // After both failures the user stays signed out: the login button shows again
                    // and the tree stays empty.
                    Assert.False((bool)Get(form, "Login_OK"));
                    Assert.True(WaitFor(() => Get<PictureBox>(form, "Btn_Login").Visible));
                    Assert.Empty(Get<TreeView>(form, "treeView1").Nodes);
                }
                finally
                {
                    SignInPage("ISOK:OKCounty:17王小明");
                }
            });
        }

        [Fact]
        public void ClickingANodeRefiltersTheBooks()
        {
            Run(() =>
            {
                Form1 form = SignedIn();
                TreeView tree = Get<TreeView>(form, "treeView1");
                Func<string[]> books = () => Get<ListView>(form, "listView1").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                Action<int, string> click = (level, text) =>
                {
                    TreeNode node = tree.Nodes[level].Nodes.Cast<TreeNode>().Single(n => n.Text == text);
                    Call(form, "treeView1_NodeMouseClick", tree, new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 1, 0, 0));
                };

                click(1, "國中");
                // Choosing 國中 leaves three top-level nodes, and listView1 lists the three junior
                // books.
                Assert.Equal(3, tree.Nodes.Count);
                Assert.Equal(new[] { "國中國文一上.zip", "國中國文大書.zip", "國中國文大書二.zip" }, books());
                click(0, "114");
                Assert.Equal(new[] { "國中國文二下.zip" }, books());
                click(0, "115");
                Assert.Equal(new[] { "國小國語一上.zip" }, books());
                // Picking 題庫 under the third node lists only the .iso bank, whose image key is its
                // name without the extension.
                click(2, "題庫");
                Assert.Equal(3, tree.Nodes.Count);
                Assert.Equal(new[] { "國小題庫.iso" }, books());
                Assert.Equal("國小題庫", Get<ListView>(form, "listView1").Items[0].ImageKey);

                // Clicking a top-level node collapses it and switches its image key to collapse.
                Call(form, "treeView1_NodeMouseClick", tree, new TreeNodeMouseClickEventArgs(tree.Nodes[0], MouseButtons.Left, 1, 0, 0));
                Assert.False(tree.Nodes[0].IsExpanded);
                Assert.Equal("collapse", tree.Nodes[0].ImageKey);
            });
        }

        [Fact]
        public void AdsScrollInTheBanner()
        {
            Run(() =>
            {
                App.Reset();
                Form1 form = Start();
                // label_AD may still be null when polling starts, so it is checked before its
                // text.
                Assert.True(WaitFor(() => Get(form, "label_AD") != null && Get<Label>(form, "label_AD").Text == "新學期電子書已上架"));
                Label ad = Get<Label>(form, "label_AD");
                int x = ad.Location.X;
                // The banner must move more than 30 px to the left.
                Assert.True(WaitFor(() => ad.Location.X < x - 30));
                // AD_List holds one entry per ad, its title and link joined by a comma.
                Assert.Equal(new[] { "新學期電子書已上架,http://ads.example/AD/1.html", "題庫更新通知,http://ads.example/AD/2.html" }, Get(form, "AD_List"));
            });
        }

        [Fact]
        public void ATabSignedOutAsksToSignIn()
        {
            Run(() =>
            {
                App.Reset();
                Form1 form = Start();
                Answer no = new Answer("此功能需登入才能執行", DialogResult.No);
                // Answering No leaves the signed-out page, with the login button, in place.
                Call(form, "btn_sheet2_Click", null, EventArgs.Empty);
                Assert.True(no.Seen);
                Assert.True(Get<Panel>(form, "Panel_Main2").Visible);
                Assert.True(Get<PictureBox>(form, "Btn_Login").Visible);

                Answer yes = new Answer("此功能需登入才能執行", DialogResult.Yes);
                Call(form, "btn_sheet1_Click", null, EventArgs.Empty);
                Assert.True(yes.Seen);
                // Answering Yes starts a sign-in.
                Assert.True(WaitFor(() => (bool)Get(form, "Login_OK")));
                Assert.Contains("王小明", Get<Label>(form, "label_TeacherName").Text);
            });
        }

        [Fact]
        public void SignOutSavesTheListsAndASecondSignInRefills()
        {
            Run(() =>
            {
                Form1 form = SignedIn();
                // Waits until webBrowser1's address contains auth-logout before signing out.
                Assert.True(WaitFor(() => Get<WebBrowser>(form, "webBrowser1").Url.ToString().Contains("auth-logout")));
                Call(form, "Btn_Logout_Click", null, EventArgs.Empty);
                Assert.False((bool)Get(form, "Login_OK"));
                Assert.Empty(Get<TreeView>(form, "treeView1").Nodes);
                Assert.True(Get<Panel>(form, "Panel_Main2").Visible);
                // Sign-out writes both app.ini and DL.ini into sys and empties the tree.
                Assert.True(File.Exists(App.PathOf("sys", "app.ini")));
                Assert.True(File.Exists(App.PathOf("sys", "DL.ini")));

                SignIn(form);
                // A second sign-in rebuilds all four top-level nodes and the default list.
                Assert.Equal(4, Get<TreeView>(form, "treeView1").Nodes.Count);
                Assert.Equal(new[] { "國小國語一上.zip" }, Get<ListView>(form, "listView1").Items.Cast<ListViewItem>().Select(i => i.Text));
            });
        }
    }
}
