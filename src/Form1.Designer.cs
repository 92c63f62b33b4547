namespace EllaLio
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.Panel_Main = new System.Windows.Forms.Panel();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.imageList_Small = new System.Windows.Forms.ImageList(this.components);
            this.listView1 = new System.Windows.Forms.ListView();
            this.imageList_Large = new System.Windows.Forms.ImageList(this.components);
            this.panel_MainDownload = new System.Windows.Forms.Panel();
            this.comboBox_DLfilter = new System.Windows.Forms.ComboBox();
            this.pictureBox_baner = new System.Windows.Forms.PictureBox();
            this.btn_sheet3 = new System.Windows.Forms.PictureBox();
            this.btn_sheet2 = new System.Windows.Forms.PictureBox();
            this.btn_sheet1 = new System.Windows.Forms.PictureBox();
            this.label_TeacherName = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.imageList_SwitchMain = new System.Windows.Forms.ImageList(this.components);
            this.Panel_Main2 = new System.Windows.Forms.Panel();
            this.btn_filter = new System.Windows.Forms.Button();
            this.textBox_filter = new System.Windows.Forms.TextBox();
            this.listView2 = new System.Windows.Forms.ListView();
            this.imageList_DownloadBtn = new System.Windows.Forms.ImageList(this.components);
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.webBrowser2 = new System.Windows.Forms.WebBrowser();
            this.pictureBox_loading = new System.Windows.Forms.PictureBox();
            this.webBrowser_log = new System.Windows.Forms.WebBrowser();
            this.BW_UpdateProgress = new System.ComponentModel.BackgroundWorker();
            this.BW_UpdateApp = new System.ComponentModel.BackgroundWorker();
            this.Btn_Login = new System.Windows.Forms.PictureBox();
            this.Btn_Logout = new System.Windows.Forms.PictureBox();
            this.BW_PlayAD = new System.ComponentModel.BackgroundWorker();
            this.webBrowser_AD = new System.Windows.Forms.WebBrowser();
            this.timer_web = new System.Windows.Forms.Timer(this.components);
            this.Panel_Main.SuspendLayout();
            this.panel_MainDownload.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_baner)).BeginInit();
            this.pictureBox_baner.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btn_sheet3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btn_sheet2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btn_sheet1)).BeginInit();
            this.Panel_Main2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_loading)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Btn_Login)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Btn_Logout)).BeginInit();
            this.SuspendLayout();
            // 
            // Panel_Main
            // 
            this.Panel_Main.BackColor = System.Drawing.SystemColors.Window;
            this.Panel_Main.Controls.Add(this.treeView1);
            this.Panel_Main.Controls.Add(this.listView1);
            this.Panel_Main.Location = new System.Drawing.Point(0, 172);
            this.Panel_Main.Name = "Panel_Main";
            this.Panel_Main.Size = new System.Drawing.Size(1008, 506);
            this.Panel_Main.TabIndex = 0;
            this.Panel_Main.VisibleChanged += new System.EventHandler(this.Panel_Main_VisibleChanged);
            // 
            // treeView1
            // 
            this.treeView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.treeView1.Font = new System.Drawing.Font("微軟正黑體", 17F, System.Drawing.FontStyle.Bold);
            this.treeView1.ImageIndex = 0;
            this.treeView1.ImageList = this.imageList_Small;
            this.treeView1.ItemHeight = 35;
            this.treeView1.Location = new System.Drawing.Point(23, 50);
            this.treeView1.Name = "treeView1";
            this.treeView1.SelectedImageIndex = 0;
            this.treeView1.ShowLines = false;
            this.treeView1.ShowPlusMinus = false;
            this.treeView1.ShowRootLines = false;
            this.treeView1.Size = new System.Drawing.Size(178, 452);
            this.treeView1.TabIndex = 0;
            this.treeView1.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeCollapse);
            this.treeView1.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeExpand);
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            this.treeView1.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView1_NodeMouseClick);
            // 
            // imageList_Small
            // 
            this.imageList_Small.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList_Small.ImageStream")));
            this.imageList_Small.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList_Small.Images.SetKeyName(0, "collapse");
            this.imageList_Small.Images.SetKeyName(1, "expand");
            this.imageList_Small.Images.SetKeyName(2, "empty");
            // 
            // listView1
            // 
            this.listView1.Alignment = System.Windows.Forms.ListViewAlignment.SnapToGrid;
            this.listView1.BackColor = System.Drawing.SystemColors.Window;
            this.listView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listView1.Font = new System.Drawing.Font("微軟正黑體", 11F);
            this.listView1.LargeImageList = this.imageList_Large;
            this.listView1.Location = new System.Drawing.Point(203, 50);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(800, 452);
            this.listView1.SmallImageList = this.imageList_Small;
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.ItemActivate += new System.EventHandler(this.listView1_ItemActivate);
            // 
            // imageList_Large
            // 
            this.imageList_Large.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList_Large.ImageStream")));
            this.imageList_Large.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList_Large.Images.SetKeyName(0, "folder");
            this.imageList_Large.Images.SetKeyName(1, "file");
            // 
            // panel_MainDownload
            // 
            this.panel_MainDownload.AutoScroll = true;
            this.panel_MainDownload.BackColor = System.Drawing.SystemColors.Window;
            this.panel_MainDownload.Controls.Add(this.comboBox_DLfilter);
            this.panel_MainDownload.Location = new System.Drawing.Point(0, 202);
            this.panel_MainDownload.Name = "panel_MainDownload";
            this.panel_MainDownload.Size = new System.Drawing.Size(1008, 476);
            this.panel_MainDownload.TabIndex = 1;
            this.panel_MainDownload.VisibleChanged += new System.EventHandler(this.panel_MainDownload_VisibleChanged);
            // 
            // comboBox_DLfilter
            // 
            this.comboBox_DLfilter.Cursor = System.Windows.Forms.Cursors.Hand;
            this.comboBox_DLfilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_DLfilter.Font = new System.Drawing.Font("微軟正黑體", 13F);
            this.comboBox_DLfilter.FormattingEnabled = true;
            this.comboBox_DLfilter.Items.AddRange(new object[] {
            "全部",
            "下載中",
            "暫停",
            "完成",
            "安裝中",
            "已安裝"});
            this.comboBox_DLfilter.Location = new System.Drawing.Point(847, 10);
            this.comboBox_DLfilter.Name = "comboBox_DLfilter";
            this.comboBox_DLfilter.Size = new System.Drawing.Size(130, 30);
            this.comboBox_DLfilter.TabIndex = 0;
            this.comboBox_DLfilter.SelectedIndexChanged += new System.EventHandler(this.comboBox_DLfilter_SelectedIndexChanged);
            // 
            // pictureBox_baner
            // 
            this.pictureBox_baner.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox_baner.BackgroundImage")));
            this.pictureBox_baner.Controls.Add(this.btn_sheet3);
            this.pictureBox_baner.Controls.Add(this.btn_sheet2);
            this.pictureBox_baner.Controls.Add(this.btn_sheet1);
            this.pictureBox_baner.Controls.Add(this.label_TeacherName);
            this.pictureBox_baner.Dock = System.Windows.Forms.DockStyle.Top;
            this.pictureBox_baner.Location = new System.Drawing.Point(0, 0);
            this.pictureBox_baner.Name = "pictureBox_baner";
            this.pictureBox_baner.Size = new System.Drawing.Size(1008, 201);
            this.pictureBox_baner.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox_baner.TabIndex = 1;
            this.pictureBox_baner.TabStop = false;
            this.pictureBox_baner.MouseEnter += new System.EventHandler(this.pictureBox_baner_MouseEnter);
            // 
            // btn_sheet3
            // 
            this.btn_sheet3.BackColor = System.Drawing.Color.Transparent;
            this.btn_sheet3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btn_sheet3.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_sheet3.Location = new System.Drawing.Point(309, 172);
            this.btn_sheet3.Name = "btn_sheet3";
            this.btn_sheet3.Size = new System.Drawing.Size(138, 29);
            this.btn_sheet3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.btn_sheet3.TabIndex = 6;
            this.btn_sheet3.TabStop = false;
            this.btn_sheet3.Click += new System.EventHandler(this.btn_sheet3_Click);
            this.btn_sheet3.MouseEnter += new System.EventHandler(this.btn_sheet3_MouseEnter);
            this.btn_sheet3.MouseLeave += new System.EventHandler(this.btn_sheet3_MouseLeave);
            // 
            // btn_sheet2
            // 
            this.btn_sheet2.BackColor = System.Drawing.Color.Transparent;
            this.btn_sheet2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btn_sheet2.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_sheet2.Location = new System.Drawing.Point(171, 172);
            this.btn_sheet2.Name = "btn_sheet2";
            this.btn_sheet2.Size = new System.Drawing.Size(138, 29);
            this.btn_sheet2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.btn_sheet2.TabIndex = 5;
            this.btn_sheet2.TabStop = false;
            this.btn_sheet2.Click += new System.EventHandler(this.btn_sheet2_Click);
            this.btn_sheet2.MouseEnter += new System.EventHandler(this.btn_sheet2_MouseEnter);
            this.btn_sheet2.MouseLeave += new System.EventHandler(this.btn_sheet2_MouseLeave);
            // 
            // btn_sheet1
            // 
            this.btn_sheet1.BackColor = System.Drawing.Color.Transparent;
            this.btn_sheet1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btn_sheet1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_sheet1.Location = new System.Drawing.Point(33, 172);
            this.btn_sheet1.Name = "btn_sheet1";
            this.btn_sheet1.Size = new System.Drawing.Size(138, 29);
            this.btn_sheet1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.btn_sheet1.TabIndex = 4;
            this.btn_sheet1.TabStop = false;
            this.btn_sheet1.Click += new System.EventHandler(this.btn_sheet1_Click);
            this.btn_sheet1.MouseEnter += new System.EventHandler(this.btn_sheet1_MouseEnter);
            this.btn_sheet1.MouseLeave += new System.EventHandler(this.btn_sheet1_MouseLeave);
            // 
            // label_TeacherName
            // 
            this.label_TeacherName.BackColor = System.Drawing.Color.Transparent;
            this.label_TeacherName.Font = new System.Drawing.Font("微軟正黑體", 11F, System.Drawing.FontStyle.Bold);
            this.label_TeacherName.ForeColor = System.Drawing.Color.Black;
            this.label_TeacherName.Location = new System.Drawing.Point(814, 64);
            this.label_TeacherName.Name = "label_TeacherName";
            this.label_TeacherName.Size = new System.Drawing.Size(145, 52);
            this.label_TeacherName.TabIndex = 10;
            this.label_TeacherName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label_TeacherName.MouseClick += new System.Windows.Forms.MouseEventHandler(this.label_TeacherName_MouseClick);
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // imageList_SwitchMain
            // 
            this.imageList_SwitchMain.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList_SwitchMain.ImageStream")));
            this.imageList_SwitchMain.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList_SwitchMain.Images.SetKeyName(0, "線上書城2.png");
            this.imageList_SwitchMain.Images.SetKeyName(1, "下載紀錄2.png");
            this.imageList_SwitchMain.Images.SetKeyName(2, "我的書櫃2.png");
            this.imageList_SwitchMain.Images.SetKeyName(3, "線上書城3.jpg");
            this.imageList_SwitchMain.Images.SetKeyName(4, "下載紀錄3.jpg");
            this.imageList_SwitchMain.Images.SetKeyName(5, "我的書櫃3.jpg");
            // 
            // Panel_Main2
            // 
            this.Panel_Main2.BackColor = System.Drawing.SystemColors.Window;
            this.Panel_Main2.Controls.Add(this.btn_filter);
            this.Panel_Main2.Controls.Add(this.textBox_filter);
            this.Panel_Main2.Controls.Add(this.listView2);
            this.Panel_Main2.Location = new System.Drawing.Point(0, 172);
            this.Panel_Main2.Name = "Panel_Main2";
            this.Panel_Main2.Size = new System.Drawing.Size(1008, 506);
            this.Panel_Main2.TabIndex = 3;
            this.Panel_Main2.VisibleChanged += new System.EventHandler(this.Panel_Main2_VisibleChanged);
            // 
            // btn_filter
            // 
            this.btn_filter.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_filter.Font = new System.Drawing.Font("微軟正黑體", 12F);
            this.btn_filter.Location = new System.Drawing.Point(940, 38);
            this.btn_filter.Name = "btn_filter";
            this.btn_filter.Size = new System.Drawing.Size(58, 30);
            this.btn_filter.TabIndex = 3;
            this.btn_filter.Text = "搜尋";
            this.btn_filter.UseVisualStyleBackColor = true;
            this.btn_filter.Click += new System.EventHandler(this.btn_filter_Click);
            // 
            // textBox_filter
            // 
            this.textBox_filter.Font = new System.Drawing.Font("新細明體", 12F);
            this.textBox_filter.Location = new System.Drawing.Point(805, 40);
            this.textBox_filter.Name = "textBox_filter";
            this.textBox_filter.Size = new System.Drawing.Size(128, 27);
            this.textBox_filter.TabIndex = 2;
            // 
            // listView2
            // 
            this.listView2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listView2.Font = new System.Drawing.Font("微軟正黑體", 11F);
            this.listView2.LargeImageList = this.imageList_Large;
            this.listView2.Location = new System.Drawing.Point(30, 90);
            this.listView2.MultiSelect = false;
            this.listView2.Name = "listView2";
            this.listView2.Size = new System.Drawing.Size(978, 412);
            this.listView2.TabIndex = 1;
            this.listView2.UseCompatibleStateImageBehavior = false;
            this.listView2.ItemActivate += new System.EventHandler(this.listView2_ItemActivate);
            this.listView2.KeyUp += new System.Windows.Forms.KeyEventHandler(this.listView2_KeyUp);
            // 
            // imageList_DownloadBtn
            // 
            this.imageList_DownloadBtn.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList_DownloadBtn.ImageStream")));
            this.imageList_DownloadBtn.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList_DownloadBtn.Images.SetKeyName(0, "繼續");
            this.imageList_DownloadBtn.Images.SetKeyName(1, "暫停");
            this.imageList_DownloadBtn.Images.SetKeyName(2, "安裝");
            this.imageList_DownloadBtn.Images.SetKeyName(3, "刪除");
            // 
            // webBrowser1
            // 
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.ScriptErrorsSuppressed = true;
            this.webBrowser1.Size = new System.Drawing.Size(1008, 681);
            this.webBrowser1.TabIndex = 7;
            this.webBrowser1.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.webBrowser1_Navigated);
            // 
            // webBrowser2
            // 
            this.webBrowser2.Location = new System.Drawing.Point(8, 8);
            this.webBrowser2.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser2.Name = "webBrowser2";
            this.webBrowser2.ScriptErrorsSuppressed = true;
            this.webBrowser2.Size = new System.Drawing.Size(250, 250);
            this.webBrowser2.TabIndex = 8;
            this.webBrowser2.Visible = false;
            this.webBrowser2.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.webBrowser2_Navigated);
            // 
            // pictureBox_loading
            // 
            this.pictureBox_loading.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox_loading.BackgroundImage")));
            this.pictureBox_loading.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox_loading.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox_loading.Location = new System.Drawing.Point(0, 0);
            this.pictureBox_loading.Name = "pictureBox_loading";
            this.pictureBox_loading.Size = new System.Drawing.Size(1008, 681);
            this.pictureBox_loading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox_loading.TabIndex = 9;
            this.pictureBox_loading.TabStop = false;
            // 
            // webBrowser_log
            // 
            this.webBrowser_log.Location = new System.Drawing.Point(0, 0);
            this.webBrowser_log.Name = "webBrowser_log";
            this.webBrowser_log.ScriptErrorsSuppressed = true;
            this.webBrowser_log.Size = new System.Drawing.Size(0, 0);
            this.webBrowser_log.TabIndex = 11;
            this.webBrowser_log.Visible = false;
            // 
            // BW_UpdateProgress
            // 
            this.BW_UpdateProgress.WorkerReportsProgress = true;
            this.BW_UpdateProgress.WorkerSupportsCancellation = true;
            this.BW_UpdateProgress.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BW_UpdateProgress_DoWork);
            this.BW_UpdateProgress.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.BW_UpdateProgress_ProgressChanged);
            this.BW_UpdateProgress.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BW_UpdateProgress_RunWorkerCompleted);
            // 
            // BW_UpdateApp
            // 
            this.BW_UpdateApp.WorkerReportsProgress = true;
            this.BW_UpdateApp.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BW_UpdateApp_DoWork);
            this.BW_UpdateApp.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BW_UpdateApp_RunWorkerCompleted);
            // 
            // Btn_Login
            // 
            this.Btn_Login.BackColor = System.Drawing.Color.Transparent;
            this.Btn_Login.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("Btn_Login.BackgroundImage")));
            this.Btn_Login.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.Btn_Login.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Btn_Login.Location = new System.Drawing.Point(837, 64);
            this.Btn_Login.Name = "Btn_Login";
            this.Btn_Login.Size = new System.Drawing.Size(99, 52);
            this.Btn_Login.TabIndex = 12;
            this.Btn_Login.TabStop = false;
            this.Btn_Login.Click += new System.EventHandler(this.Btn_Login_Click);
            // 
            // Btn_Logout
            // 
            this.Btn_Logout.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("Btn_Logout.BackgroundImage")));
            this.Btn_Logout.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.Btn_Logout.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Btn_Logout.Location = new System.Drawing.Point(828, 126);
            this.Btn_Logout.Name = "Btn_Logout";
            this.Btn_Logout.Size = new System.Drawing.Size(115, 45);
            this.Btn_Logout.TabIndex = 13;
            this.Btn_Logout.TabStop = false;
            this.Btn_Logout.Visible = false;
            this.Btn_Logout.Click += new System.EventHandler(this.Btn_Logout_Click);
            // 
            // BW_PlayAD
            // 
            this.BW_PlayAD.WorkerReportsProgress = true;
            this.BW_PlayAD.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BW_PlayAD_DoWork);
            this.BW_PlayAD.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.BW_PlayAD_ProgressChanged);
            this.BW_PlayAD.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BW_PlayAD_RunWorkerCompleted);
            // 
            // webBrowser_AD
            // 
            this.webBrowser_AD.Location = new System.Drawing.Point(8, 8);
            this.webBrowser_AD.Name = "webBrowser_AD";
            this.webBrowser_AD.ScriptErrorsSuppressed = true;
            this.webBrowser_AD.Size = new System.Drawing.Size(0, 0);
            this.webBrowser_AD.TabIndex = 14;
            this.webBrowser_AD.Url = new System.Uri("", System.UriKind.Relative);
            this.webBrowser_AD.Visible = false;
            this.webBrowser_AD.WebBrowserShortcutsEnabled = false;
            this.webBrowser_AD.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser_AD_DocumentCompleted);
            // 
            // timer_web
            // 
            this.timer_web.Interval = 500;
            this.timer_web.Tick += new System.EventHandler(this.timer_web_Tick);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 680);
            this.Controls.Add(this.pictureBox_loading);
            this.Controls.Add(this.webBrowser_AD);
            this.Controls.Add(this.Btn_Logout);
            this.Controls.Add(this.Btn_Login);
            this.Controls.Add(this.webBrowser_log);
            this.Controls.Add(this.webBrowser1);
            this.Controls.Add(this.pictureBox_baner);
            this.Controls.Add(this.Panel_Main);
            this.Controls.Add(this.Panel_Main2);
            this.Controls.Add(this.panel_MainDownload);
            this.Controls.Add(this.webBrowser2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "康軒載即便";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Shown += new System.EventHandler(this.Form1_Shown);
            this.Panel_Main.ResumeLayout(false);
            this.panel_MainDownload.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_baner)).EndInit();
            this.pictureBox_baner.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.btn_sheet3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btn_sheet2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btn_sheet1)).EndInit();
            this.Panel_Main2.ResumeLayout(false);
            this.Panel_Main2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_loading)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Btn_Login)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Btn_Logout)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Panel Panel_Main;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.ImageList imageList_Small;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ImageList imageList_Large;
        private System.Windows.Forms.PictureBox pictureBox_baner;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Panel panel_MainDownload;
        private System.Windows.Forms.ImageList imageList_SwitchMain;
        private System.Windows.Forms.Panel Panel_Main2;
        private System.Windows.Forms.ListView listView2;
        private System.Windows.Forms.PictureBox btn_sheet1;
        private System.Windows.Forms.PictureBox btn_sheet2;
        private System.Windows.Forms.PictureBox btn_sheet3;
        private System.Windows.Forms.Button btn_filter;
        private System.Windows.Forms.TextBox textBox_filter;
        private System.Windows.Forms.ImageList imageList_DownloadBtn;
        private System.Windows.Forms.ComboBox comboBox_DLfilter;
        private System.Windows.Forms.WebBrowser webBrowser1;
        private System.Windows.Forms.WebBrowser webBrowser2;
        private System.Windows.Forms.PictureBox pictureBox_loading;
        private System.Windows.Forms.Label label_TeacherName;
        private System.Windows.Forms.WebBrowser webBrowser_log;
        private System.ComponentModel.BackgroundWorker BW_UpdateProgress;
        private System.ComponentModel.BackgroundWorker BW_UpdateApp;
        private System.Windows.Forms.PictureBox Btn_Login;
        private System.Windows.Forms.PictureBox Btn_Logout;
        private System.ComponentModel.BackgroundWorker BW_PlayAD;
        private System.Windows.Forms.WebBrowser webBrowser_AD;
        private System.Windows.Forms.Timer timer_web;
    }
}
