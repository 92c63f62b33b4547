/*
 * Runs as either a download manager window or a one-shot worker, depending on how it is started.
 * With no argument, the form signs the user in through an embedded browser and reads an encrypted
 * catalogue (Info.xml) of .iso/.zip archives. It shows the catalogue as a level-by-level tree and
 * file list, and starts copies of its own executable to download and unpack the chosen archives.
 * With an argument whose first letter is D or E, the constructor decrypts the rest, downloads or
 * extracts one file, and exits without showing the window. The window and its workers share state
 * through marker files in sys\temp, the growing archive file, and process exit codes, which timer1
 * and BW_UpdateProgress poll. Progress is saved in two encrypted ini files: app.ini (installed
 * items) and DL.ini (name,state pairs).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using System.Net;

using System.Management;

using System.Security.Cryptography;
using System.Security.Principal;


using SevenZip;

namespace EllaLio
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Compared in BW_UpdateApp_DoWork with the "#version$" value read from Info.xml. When the
        /// two differ, the user is offered an update.
        /// </summary>
        private static string AppVersion_this = "V6";

        /// <summary>
        /// Native library passed to SevenZipBase.SetLibraryPath before any archive is opened. When
        /// it is absent it is downloaded from HttpIP + DllPath, in Init_Server or in E-mode
        /// start-up.
        /// </summary>
        private static string SevenZipDllPath = Application.StartupPath + "\\sys\\7z.dll";
        /// <summary>
        /// Marker-file folder. An FTP-mode download child with Flag "3.tmp" watches P3.tmp (pause),
        /// D3.tmp (delete) and S3.tmp (stop). Init_Local deletes every .tmp file here at start-up,
        /// so stale markers cannot pause or end new children.
        /// </summary>
        private static string TempDir = Application.StartupPath + "\\sys\\temp";
        /// <summary>
        /// Holds one encrypted line per installed item, in the "Local/..." form kept in
        /// FileIniList. Every writer recreates the whole file from the list.
        /// </summary>
        private static string AppIniPath = Application.StartupPath + "\\sys\\app.ini";

        /// <summary>
        /// The start-up value is replaced in Form1_Load by Application.ExecutablePath. Extraction
        /// is therefore always done by another copy of this program, started with an "E" argument.
        /// </summary>
        private static string ExtractorPath = Application.StartupPath + "\\康軒載即便.exe";

        /// <summary>
        /// Only catalogue files with exactly these extensions are collected by GetFtpDirList. The
        /// comparison is case-sensitive, so ".ISO" is skipped.
        /// </summary>
        private static string[] ExtensionOK = new string[] { ".iso", ".zip" };
        /// <summary>
        /// Entries are the label_FileName Tag strings such as "Local/A/B/C/D/x.iso", not bare file
        /// names. ListView2_filter and listView2_ItemActivate depend on that slash-separated form.
        /// </summary>
        public static List<string> FileIniList = new List<string>(); //已下載完&安裝完的檔案
        /// <summary>
        /// Each entry is "fileName,state" with state 0 downloading, 1 paused, 2 downloaded, 3
        /// installed. Lookups use StartsWith(name + ","), so "a.iso" never matches "a.iso.bak,0".
        /// </summary>
        public static List<string> DownloadIniList = new List<string>();//所有下載中&下載完&安裝中&安裝完

        /// <summary>
        /// Decrypted worker argument split on commas. In D mode: source, target, ContMode,
        /// InitState, marker suffix. In E mode: archive path and target folder.
        /// </summary>
        public static string[] para;
        /// <summary>
        /// Marker suffix such as "5.tmp", taken from the D-mode argument. The ftp download loops
        /// append it to P, D and S to find their control files.
        /// </summary>
        private static string Flag;

        /// <summary>
        /// Recreated whenever a host is needed. In Http mode its host is HttpIP and the credentials
        /// are empty.
        /// </summary>
        private ftp ftpClient;
        /// <summary>
        /// Created only when the advertisement list has loaded, in webBrowser_AD_DocumentCompleted.
        /// BW_PlayAD then slides it across the banner.
        /// </summary>
        private Label label_AD;

        /// <summary>
        /// Set on the BW_UpdateApp worker thread once an update has been started.
        /// BW_UpdateApp_RunWorkerCompleted reads it on the UI thread to close the application.
        /// </summary>
        private bool AppExit = false; //是否需關閉程式

        /// <summary>
        /// Parallel to FtpSizeList: index i in both lists describes the same catalogue file.
        /// Entries are full paths that start with DefaultFtpDir.
        /// </summary>
        private List<string> FtpDirList = new List<string>();
        private List<string> FtpSizeList = new List<string>();

        /// <summary>
        /// True after a successful sign-in. It gates the Download and Browse tabs, keeps
        /// BW_UpdateProgress restarting, and makes FormClosing save state.
        /// </summary>
        private bool Login_OK = false;
        /// <summary>
        /// Only the first successful sign-in runs form_init, which loads the server catalogue.
        /// Later sign-ins only rebuild the tree and restart the workers.
        /// </summary>
        private bool Login_first = true;
        private string FtpIP = "";
        /// <summary>
        /// Base URL for every HttpDownloadFile_simple call. Relative paths such as DataFolderName +
        /// "/7z64.dll" are appended directly, so the trailing slash is what separates host and
        /// path.
        /// </summary>
        private string HttpIP = "http://downloads.example/";
        private string UserName = "";
        private string Password = "";

        /// <summary>
        /// This and the next paths are relative to HttpIP and are joined to it by plain
        /// concatenation.
        /// </summary>
        private string CoverZipPath = "Data03/Cover.zip"; //補習版或一般版
        private string InfoXmlPath = "Data03/Info03.xml"; //補習版或一般版
        /// <summary>
        /// Replaced in Form1_Load with the 32-bit or 64-bit file name when the library is missing.
        /// In an E-mode worker that selection never runs, so this initial value is used.
        /// </summary>
        private string DllPath = "Data03/7z64.dll"; //補習版或一般版
        
        private string DataFolderName = "Data03"; //補習版或一般版
        /// <summary>
        /// Prefix of every FtpDirList path. Replacing it with DefaultHttpDir turns a catalogue path
        /// into the path requested from HttpIP, e.g. DefaultFtpDir + "/A/x.iso" becomes
        /// DefaultHttpDir + "/A/x.iso".
        /// </summary>
        private string DefaultFtpDir = "public_html/KNSHEDISC03";
        private string DefaultHttpDir = "KNSHEDISC03";
        /// <summary>
        /// "Http" makes DownloadFile use the HttpDownloadFile methods and "Ftp" uses the ftp
        /// download methods. Any other value leaves the worker to exit without transferring
        /// anything.
        /// </summary>
        private string DownloadProtocol = "Http";

        private string SetupZipPath = "Data03/康軒載即便.zip"; //補習版或一般版

        /// <summary>
        /// Opened by Login. It is opened again whenever the sign-in browser reaches the provider's
        /// home page after signing out.
        /// </summary>
        private string LoginURL = "http://login.example/Home1"; //補習版或一般版
        /// <summary>
        /// While this is empty, Log sends nothing.
        /// </summary>
        private string LogURL = "";
        /// <summary>
        /// A sign-in succeeds only if the response contains "County:" followed by this value.
        /// </summary>
        private string CityIndex = "17"; //補習版或一般版

        private string DefaultSaveDir = Application.StartupPath + "\\Download\\Iso";
        private string CoverDir = Application.StartupPath + "\\sys\\image";
        private string FinalFileDir = Application.StartupPath + "\\Download\\Ebook";
        private string DownloaderPath = Application.StartupPath + "\\康軒載即便.exe";
        private string DownloadIniPath = Application.StartupPath + "\\sys\\DL.ini";
        /// <summary>
        /// Declared folder for unpacked-length data.
        /// </summary>
        private string UnzipLengthIniDir = Application.StartupPath + "\\sys\\ini";
        /// <summary>
        /// Local copy of the catalogue. Init_Server deletes it and downloads it again on every
        /// first sign-in.
        /// </summary>
        private string XmlPath = Application.StartupPath + "\\sys\\Info.xml";

        int DownloadingCnt = 0;
        /// <summary>
        /// One entry per row ever added: { source path relative to HttpIP, local archive path,
        /// expected size in bytes, row index }. timer1 and BW_UpdateProgress walk it to find rows
        /// to poll.
        /// </summary>
        List<string[]> DLingList = new List<string[]>(); //所有下載中檔案:網路位置,本機存檔路徑,檔案總大小,downloader編號
        /// <summary>
        /// Scratch storage for TreeView_init_, one comma-joined list of distinct names per tree
        /// level.
        /// </summary>
        string[] levelNames = new string[4];

        /// <summary>
        /// Indexed by how many times a size was divided by 1024: 0 bytes, 1 KB, 2 MB, 3 GB, 4 TB.
        /// </summary>
        string[] SizeUnit = new string[] { "bytes", "KB", "MB", "GB", "TB" };

        /// <summary>
        /// The lists from here to process_download are parallel: index i is the same download row
        /// in each. Rows are never removed; a deleted row keeps its slot with status "刪除". That is
        /// why the indexes encoded in button names and markers stay valid.
        /// </summary>
        List<Panel> panel_Download = new List<Panel>();
        List<Label> label_FileName = new List<Label>();
        List<Label> label_Progress = new List<Label>();
        List<Label> label_Status = new List<Label>();
        List<Label> label_Speed = new List<Label>();
        List<ProgressBar> progressbar = new List<ProgressBar>();
        List<int> process_value = new List<int>();
        List<PictureBox> btn_delete = new List<PictureBox>();
        List<PictureBox> btn_install = new List<PictureBox>();

        /// <summary>
        /// process_extract[i] unpacks row i's archive into FinalFileDir. process_download[i]
        /// fetches it. Both are copies of this executable started with encrypted E or D arguments.
        /// </summary>
        List<Process> process_extract = new List<Process>();
        List<Process> process_download = new List<Process>();

        //AD廣告
        List<string> AD_List = new List<string>();
        /// <summary>
        /// Index into AD_List of the advertisement shown. BW_PlayAD_DoWork sets it to -1 on its
        /// first run, so the increment in RunWorkerCompleted lands on 0.
        /// </summary>
        int CurrentADIndex = 0;

        //LOG
        string TeacherID = "";

        //登入時取得的老師姓名
        string TeacherName = "";

        //更新下載/解壓縮進度
        List<string> UpdateProgressList = new List<string>();
        /// <summary>
        /// Written on the BW_UpdateProgress worker thread and passed as UserState, so
        /// ProgressChanged knows which row's bar to move.
        /// </summary>
        int UpdateProgressIndex = 0;
        int UnzipLengthIndex = 0;

        /// <summary>
        /// Win32 call from wininet.dll that returns whether the machine reports an Internet
        /// connection. The flags written to conState are not used.
        /// </summary>
        [DllImport("wininet")]
        public extern static bool InternetGetConnectedState(out int conState, int reserved);

        /// <summary>
        /// ImageLastModified comes from the "#image$" line of Info.xml; ImageCurrent is the stamp
        /// last written to sys\LM.txt. When they differ, Init_Server downloads the covers again.
        /// </summary>
        private static string ImageLastModified = "";
        private static string ImageCurrent = "";

        /// <summary>
        /// Catalogue version text from the "#version$" line, or "NoXml" when Info.xml is missing.
        /// </summary>
        private static string AppVersion = "";

        /// <summary>
        /// Set by a timer1 tick that finds no connection. The next tick with a connection restarts
        /// the active downloads once and then clears it.
        /// </summary>
        private static bool DisconnectedToInternet = false;

        /// <summary>
        /// Transfer helper for both FTP and HTTP. Each method builds a new request from host + "/"
        /// + path, but the request, response and stream fields are shared by all calls, so one
        /// instance serves one transfer at a time.
        /// </summary>
        private class ftp
        {
            string host = null;
            string user = null;
            string pass = null;
            FtpWebRequest ftpRequest = null;
            FtpWebResponse ftpResponse = null;
            Stream ftpStream = null;
            /// <summary>
            /// Bytes per read or write in every copy loop.
            /// </summary>
            int bufferSize = 2048;

            public ftp(string hostIP, string userName, string password)
            {
                host = hostIP;
                user = userName;
                pass = password;
            }

            /// <summary>
            /// Full FTP download that recreates localFile. After each block of about 200 reads it
            /// looks at the P/D/S marker files for Flag, so the window can pause, delete or stop
            /// this worker process.
            /// </summary>
            public void download(string remoteFile, string localFile)
            {
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + remoteFile);
                ftpRequest.Credentials = new NetworkCredential(user, pass);
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                ftpRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                FileStream localFileStream = new FileStream(localFile, FileMode.Create);
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                ftpStream = ftpResponse.GetResponseStream();
                byte[] byteBuffer = new byte[bufferSize];
                int bytesRead = ftpStream.Read(byteBuffer, 0, bufferSize);
                try
                {
                    int waitcnt = 0;
                    while (bytesRead > 0)
                    {
                        localFileStream.Write(byteBuffer, 0, bytesRead);
                        // waitcnt reaches 201 after about 201 reads, which is at most 201 × 2048 =
                        // 411,648 bytes. So a pause or stop takes effect within roughly 400 KB of
                        // data.
                        if (waitcnt > 200)
                        {

                            // Stays here, one-second sleeps at a time, while the pause marker
                            // exists. A delete marker removes the partial file and ends the
                            // process. A stop marker keeps the file so a later run can resume it.
                            while (File.Exists(TempDir + "\\P" + Flag)) //暫停中
                            {

                                if (File.Exists(TempDir + "\\D" + Flag)) //有刪除指令
                                {
                                    localFileStream.Close();
                                    File.Delete(TempDir + "\\D" + Flag);
                                    File.Delete(TempDir + "\\P" + Flag);
                                    File.Delete(localFile);
                                    Thread.Sleep(200);
                                    Environment.Exit(0);
                                }
                                else if (File.Exists(TempDir + "\\S" + Flag)) //有終止程式指令
                                {
                                    localFileStream.Close();
                                    File.Delete(TempDir + "\\S" + Flag);
                                    File.Delete(TempDir + "\\P" + Flag);
                                    Thread.Sleep(200);
                                    Environment.Exit(0);
                                }

                                Thread.Sleep(1000);
                            }

                            //1秒後的狀況
                            if (File.Exists(TempDir + "\\D" + Flag)) //有刪除指令
                            {
                                localFileStream.Close();
                                File.Delete(TempDir + "\\D" + Flag);
                                File.Delete(localFile);
                                Thread.Sleep(200);
                                Environment.Exit(0);
                            }


                            // The stop marker is created by Form1_FormClosing. The partial file is
                            // kept, and a leftover pause marker is removed so a resumed worker is
                            // not held.
                            if (File.Exists(TempDir + "\\S" + Flag)) //有終止程式指令
                            {
                                localFileStream.Close();
                                File.Delete(TempDir + "\\S" + Flag);
                                if (File.Exists(TempDir + "\\P" + Flag))
                                {
                                    File.Delete(TempDir + "\\P" + Flag);
                                }
                                Thread.Sleep(200);

                                Environment.Exit(0);
                            }
                            waitcnt = 0;
                        }
                        bytesRead = ftpStream.Read(byteBuffer, 0, bufferSize);
                        waitcnt++;
                    }
                }
                catch (Exception ex)
                {
                    // Errors while reading or writing are only written to the console. The partial
                    // file is then closed as usual and remains for a later resume.
                    Console.WriteLine(ex.ToString());
                }

                localFileStream.Close();
                ftpStream.Flush();
                ftpStream.Close();
                ftpResponse.Close();
                ftpRequest = null;
            }

            /// <summary>
            /// FTP resume: when localFile exists, the request starts at ContentOffset equal to its
            /// length and new bytes are appended. A 1,000,000-byte partial file asks the server to
            /// start at byte 1,000,000. Marker handling matches download.
            /// </summary>
            public void download_cont(string remoteFile, string localFile)
            {
                try
                {
                    ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + remoteFile);
                    ftpRequest.Credentials = new NetworkCredential(user, pass);
                    ftpRequest.UseBinary = true;
                    ftpRequest.UsePassive = true;
                    ftpRequest.KeepAlive = true;
                    ftpRequest.Method = WebRequestMethods.Ftp.DownloadFile;

                    FileInfo fi = new FileInfo(localFile);
                    FileStream localFileStream;
                    if (fi.Exists)
                    {
                        // The server sends bytes from this offset on, and FileMode.Append writes
                        // them after the existing content. The two positions stay equal.
                        ftpRequest.ContentOffset = fi.Length;
                        localFileStream = new FileStream(localFile, FileMode.Append);
                    }
                    else
                    {
                        localFileStream = new FileStream(localFile, FileMode.Create);
                    }

                    ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                    ftpStream = ftpResponse.GetResponseStream();

                    byte[] byteBuffer = new byte[bufferSize];
                    int bytesRead = ftpStream.Read(byteBuffer, 0, bufferSize);
                    try
                    {
                        int waitcnt = 0;
                        while (bytesRead > 0)
                        {
                            localFileStream.Write(byteBuffer, 0, bytesRead);
                            if (waitcnt > 200)
                            {

                                while (File.Exists(TempDir + "\\P" + Flag)) //暫停中
                                {
                                    if (File.Exists(TempDir + "\\D" + Flag)) //有刪除指令
                                    {
                                        localFileStream.Close();
                                        File.Delete(TempDir + "\\D" + Flag);
                                        File.Delete(TempDir + "\\P" + Flag);
                                        File.Delete(localFile);
                                        Thread.Sleep(200);
                                        Environment.Exit(0);
                                    }
                                    else if (File.Exists(TempDir + "\\S" + Flag)) //有終止程式指令
                                    {
                                        localFileStream.Close();
                                        File.Delete(TempDir + "\\S" + Flag);
                                        File.Delete(TempDir + "\\P" + Flag);
                                        Thread.Sleep(200);
                                        Environment.Exit(0);
                                    }

                                    Thread.Sleep(1000);
                                }

                                if (File.Exists(TempDir + "\\D" + Flag)) //有刪除指令
                                {
                                    localFileStream.Close();
                                    File.Delete(TempDir + "\\D" + Flag);
                                    File.Delete(localFile);
                                    Thread.Sleep(200);
                                    Environment.Exit(0);
                                }


                                if (File.Exists(TempDir + "\\S" + Flag)) //有終止程式指令
                                {
                                    localFileStream.Close();
                                    File.Delete(TempDir + "\\S" + Flag);
                                    if (File.Exists(TempDir + "\\P" + Flag))
                                    {
                                        File.Delete(TempDir + "\\P" + Flag);
                                    }
                                    Thread.Sleep(200);

                                    Environment.Exit(0);
                                }
                                waitcnt = 0;
                            }

                            bytesRead = ftpStream.Read(byteBuffer, 0, bufferSize);
                            waitcnt++;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                    localFileStream.Close();
                    ftpStream.Flush();
                    ftpStream.Close();
                    ftpResponse.Close();
                    ftpRequest = null;
                }
                catch (Exception ex)
                {
                    // Any failure, including a refused connection, is only logged. The worker then
                    // returns to DownloadFile and exits with code 0.
                    Console.WriteLine(ex.ToString());
                }
            }

            /// <summary>
            /// HTTP download from scratch. Any existing target is deleted first and the whole
            /// response is copied. The URL is host + "/" + SourceURL. There is no marker polling
            /// here: pause and delete are done by the window killing this worker process.
            /// </summary>
            public void HttpDownloadFile(string SourceURL, string TargetPath)
            {
                FileStream localFileStream = null;
                FileInfo fi = new FileInfo(TargetPath);
                if (fi.Exists)
                {
                    fi.Delete();
                    localFileStream = new FileStream(TargetPath, FileMode.Create);
                }
                else
                {
                    localFileStream = new FileStream(TargetPath, FileMode.Create);
                }
                // On any failure the file is closed with whatever arrived. timer1 later sees it is
                // shorter than expected and restarts the worker in resume mode.
                try
                {
                    HttpWebRequest http = WebRequest.Create(host + "/" + SourceURL) as HttpWebRequest;

                    using (var httpStream = http.GetResponse().GetResponseStream())
                    {
                        byte[] byteBuffer = new byte[bufferSize];
                        int bytesRead = httpStream.Read(byteBuffer, 0, bufferSize);
                        while (bytesRead > 0)
                        {
                            localFileStream.Write(byteBuffer, 0, bytesRead);
                            bytesRead = httpStream.Read(byteBuffer, 0, bufferSize);
                        }
                    }
                    localFileStream.Flush();
                    localFileStream.Close();
                }
                catch
                {
                    localFileStream.Close();
                }
            }

            /// <summary>
            /// HTTP resume. An existing file is kept and written after its current end, and a Range
            /// header asks only for the missing bytes. Without an existing file it behaves like
            /// HttpDownloadFile.
            /// </summary>
            public void HttpDownloadFile_cont(string SourceURL, string TargetPath) //續傳
            {
                FileStream localFileStream = null;
                long length = 0;
                FileInfo fi = new FileInfo(TargetPath);
                if (fi.Exists)
                {
                    // File.OpenWrite opens at position 0, so the seek of length from Current moves
                    // the write position to the end of the existing data.
                    localFileStream = System.IO.File.OpenWrite(TargetPath);
                    length = fi.Length;
                    localFileStream.Seek(length, SeekOrigin.Current);
                }
                else
                {
                    localFileStream = new FileStream(TargetPath, FileMode.Create);
                }

                try
                {
                    // HttpWebRequest rejects a Range header added through the normal Headers API.
                    // The non-public AddWithoutValidate method is called through reflection to
                    // skip that check.
                    System.Reflection.MethodInfo mi = typeof(WebHeaderCollection).GetMethod("AddWithoutValidate", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

                    HttpWebRequest http = WebRequest.Create(host + "/" + SourceURL) as HttpWebRequest;
                    if (length > 0)
                    {
                        string key = "Range";
                        // Requests at most 524,288,000 more bytes (500 × 1024 × 1024). For a
                        // 1,000,000-byte partial file the header is "bytes=1000000-525288000". Any
                        // rest is fetched when timer1 finds the file still short and starts
                        // another resume.
                        string val = string.Format("bytes={0}-{1}", length, length + 524288000);
                        mi.Invoke(http.Headers, new object[] { key, val });
                    }
                    using (var httpStream = http.GetResponse().GetResponseStream())
                    {
                        byte[] byteBuffer = new byte[bufferSize];
                        int bytesRead = httpStream.Read(byteBuffer, 0, bufferSize);
                        while (bytesRead > 0)
                        {
                            localFileStream.Write(byteBuffer, 0, bytesRead);
                            bytesRead = httpStream.Read(byteBuffer, 0, bufferSize);
                        }
                    }
                    localFileStream.Flush();
                    localFileStream.Close();
                }
                catch
                {
                    localFileStream.Close();
                }
            }

            /// <summary>
            /// Same as HttpDownloadFile, except SourceURL is already a full URL and is not prefixed
            /// with host. Used for Info.xml, the 7z library, Cover.zip and the update package.
            /// </summary>
            public void HttpDownloadFile_simple(string SourceURL, string TargetPath)
            {
                FileStream localFileStream = null;
                FileInfo fi = new FileInfo(TargetPath);
                if (fi.Exists)
                {
                    fi.Delete();
                    localFileStream = new FileStream(TargetPath, FileMode.Create);
                }
                else
                {
                    localFileStream = new FileStream(TargetPath, FileMode.Create);
                }
                try
                {
                    HttpWebRequest http = WebRequest.Create(SourceURL) as HttpWebRequest;

                    using (var httpStream = http.GetResponse().GetResponseStream())
                    {
                        byte[] byteBuffer = new byte[bufferSize];
                        int bytesRead = httpStream.Read(byteBuffer, 0, bufferSize);
                        while (bytesRead > 0)
                        {
                            localFileStream.Write(byteBuffer, 0, bytesRead);
                            bytesRead = httpStream.Read(byteBuffer, 0, bufferSize);
                        }
                    }
                    localFileStream.Flush();
                    localFileStream.Close();
                }
                catch
                {
                    localFileStream.Close();
                }
            }

            /// <summary>
            /// FTP upload of the whole local file. The server's response is never read, so failures
            /// show only as logged exceptions during writing.
            /// </summary>
            public void upload(string remoteFile, string localFile)
            {
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + remoteFile);
                ftpRequest.Credentials = new NetworkCredential(user, pass);
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                ftpRequest.Method = WebRequestMethods.Ftp.UploadFile;
                FileStream ifileStream = new FileStream(localFile, FileMode.Open);
                ftpStream = ftpRequest.GetRequestStream();
                byte[] byteBuffer = new byte[bufferSize];
                int bytesSent = ifileStream.Read(byteBuffer, 0, bufferSize);
                try
                {
                    while (bytesSent != 0)
                    {
                        ftpStream.Write(byteBuffer, 0, bytesSent);
                        bytesSent = ifileStream.Read(byteBuffer, 0, bufferSize);
                    }
                }
                catch (Exception ex) { Console.WriteLine(ex.ToString()); }
                ifileStream.Close();
                ftpStream.Close();
                ftpRequest = null;
            }
            /// <summary>
            /// FTP upload resume. ContentOffset tells the server where to continue, and the local
            /// stream is moved to the same byte, so a size of 4096 sends the file from byte 4096
            /// on.
            /// </summary>
            public void upload_cont(string remoteFile, string localFile, long size)
            {
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + remoteFile);
                ftpRequest.Credentials = new NetworkCredential(user, pass);
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                ftpRequest.Method = WebRequestMethods.Ftp.UploadFile;
                ftpRequest.ContentOffset = size;
                FileStream ifileStream = new FileStream(localFile, FileMode.Open);
                ftpStream = ftpRequest.GetRequestStream();
                byte[] byteBuffer = new byte[bufferSize];
                if (size > 0)
                {
                    ifileStream.Seek(size, SeekOrigin.Begin);
                }
                int bytesSent = ifileStream.Read(byteBuffer, 0, bufferSize);
                try
                {
                    while (bytesSent != 0)
                    {
                        ftpStream.Write(byteBuffer, 0, bytesSent);
                        bytesSent = ifileStream.Read(byteBuffer, 0, bufferSize);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
                ifileStream.Close();
                ftpStream.Close();
                ftpRequest = null;
            }

            /// <summary>
            /// This method, rename and createDirectory only log errors and return normally, so a
            /// caller cannot tell whether the server action succeeded.
            /// </summary>
            public void delete(string deleteFile)
            {
                try
                {
                    ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + deleteFile);
                    ftpRequest.Credentials = new NetworkCredential(user, pass);
                    ftpRequest.UseBinary = true;
                    ftpRequest.UsePassive = true;
                    ftpRequest.KeepAlive = true;
                    ftpRequest.Method = WebRequestMethods.Ftp.DeleteFile;
                    ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                    ftpResponse.Close();
                    ftpRequest = null;
                }
                catch (Exception ex) { Console.WriteLine(ex.ToString()); }
                return;
            }

            public void rename(string currentFileNameAndPath, string newFileName)
            {
                try
                {
                    ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + currentFileNameAndPath);
                    ftpRequest.Credentials = new NetworkCredential(user, pass);
                    ftpRequest.UseBinary = true;
                    ftpRequest.UsePassive = true;
                    ftpRequest.KeepAlive = true;
                    ftpRequest.Method = WebRequestMethods.Ftp.Rename;
                    ftpRequest.RenameTo = newFileName;
                    ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                    ftpResponse.Close();
                    ftpRequest = null;
                }
                catch (Exception ex) { Console.WriteLine(ex.ToString()); }
                return;
            }

            public void createDirectory(string newDirectory)
            {
                try
                {
                    ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + newDirectory);
                    ftpRequest.Credentials = new NetworkCredential(user, pass);
                    ftpRequest.UseBinary = true;
                    ftpRequest.UsePassive = true;
                    ftpRequest.KeepAlive = true;
                    ftpRequest.Method = WebRequestMethods.Ftp.MakeDirectory;
                    ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                    ftpResponse.Close();
                    ftpRequest = null;
                }
                catch (Exception ex) { Console.WriteLine(ex.ToString()); }
                return;
            }

            /// <summary>
            /// Not wrapped in try, so network errors reach the caller. The timestamp is returned as
            /// text formatted with the current culture.
            /// </summary>
            public string getFileLastModified(string fileName)
            {
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + fileName);
                ftpRequest.Credentials = new NetworkCredential(user, pass);
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                ftpRequest.Method = WebRequestMethods.Ftp.GetDateTimestamp;
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                DateTime modTime = ftpResponse.LastModified;
                string response = modTime.ToString();
                ftpResponse.Close();
                ftpRequest = null;
                return response;
            }

            /// <summary>
            /// Returns 0 when the request fails, the same as for an empty file.
            /// </summary>
            public long getFileSize(string fileName)
            {
                try
                {
                    ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + fileName);
                    ftpRequest.Credentials = new NetworkCredential(user, pass);
                    ftpRequest.UseBinary = true;
                    ftpRequest.UsePassive = true;
                    ftpRequest.KeepAlive = true;
                    ftpRequest.Method = WebRequestMethods.Ftp.GetFileSize;
                    ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                    ftpStream = ftpResponse.GetResponseStream();
                    ftpResponse.Close();
                    ftpRequest = null;
                    return ftpResponse.ContentLength;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    return 0;
                }
            }

            /// <summary>
            /// Returns the names the server lists, one per line. On failure it returns whatever was
            /// read so far, possibly an empty list.
            /// </summary>
            public List<string> directoryListSimple(string directory)
            {
                List<string> retval = new List<string>();
                try
                {
                    ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + directory);
                    ftpRequest.Credentials = new NetworkCredential(user, pass);
                    ftpRequest.UseBinary = true;
                    ftpRequest.UsePassive = true;
                    ftpRequest.KeepAlive = true;

                    ftpRequest.Method = WebRequestMethods.Ftp.ListDirectory;
                    ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                    ftpStream = ftpResponse.GetResponseStream();
                    StreamReader ftpReader = new StreamReader(ftpStream);
                    try
                    {
                        while (ftpReader.Peek() != -1)
                        {
                            retval.Add(ftpReader.ReadLine());
                        }
                    }
                    catch (Exception ex) { Console.WriteLine(ex.ToString()); }
                    ftpReader.Close();
                    ftpStream.Close();
                    ftpResponse.Close();
                    ftpRequest = null;
                }
                catch (Exception ex) { Console.WriteLine(ex.ToString()); }
                return retval;
            }

            /// <summary>
            /// Joins the detail lines with "|" and splits them again. The trailing "|" always
            /// leaves an empty last element. With no lines, directoryRaw stays null, Split throws,
            /// and the fallback { "" } is returned.
            /// </summary>
            public string[] directoryListDetailed(string directory)
            {
                try
                {
                    ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + directory);
                    ftpRequest.Credentials = new NetworkCredential(user, pass);
                    ftpRequest.UseBinary = true;
                    ftpRequest.UsePassive = true;
                    ftpRequest.KeepAlive = true;
                    ftpRequest.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                    ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                    ftpStream = ftpResponse.GetResponseStream();
                    StreamReader ftpReader = new StreamReader(ftpStream);
                    string directoryRaw = null;
                    try
                    {
                        while (ftpReader.Peek() != -1)
                        {
                            directoryRaw += ftpReader.ReadLine() + "|";
                        }
                    }
                    catch (Exception ex) { Console.WriteLine(ex.ToString()); }
                    ftpReader.Close();
                    ftpStream.Close();
                    ftpResponse.Close();
                    ftpRequest = null;
                    try
                    {
                        string[] directoryList = directoryRaw.Split("|".ToCharArray());
                        return directoryList;
                    }
                    catch (Exception ex) { Console.WriteLine(ex.ToString()); }
                }
                catch (Exception ex) { Console.WriteLine(ex.ToString()); }
                return new string[] { "" };
            }
        }

        /// <summary>
        /// Window mode, used when the program is started without a worker argument.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Worker mode. The first character chooses D (download) or E (extract), and the rest is
        /// decrypted and split on commas. Every path ends in Environment.Exit(0), so the form is
        /// never initialised or shown; an empty parameter exits at once.
        /// </summary>
        public Form1(string parameter)
        {
            if (parameter != "")
            {
                string mode = parameter.Substring(0, 1);
                parameter = parameter.Substring(1);
                if (mode == "D") //下載
                {
                    // The D argument uses the _timeout encryption pair; every E argument and ini
                    // line uses the _normal pair. The prefix letter and the helper pair must match
                    // on both sides.
                    parameter = aesDecrypt_timeout(parameter, "<DOWNLOAD_KEY>", "<DOWNLOAD_IV>");
                    para = parameter.Split(",".ToCharArray());
                    Flag = para[4];
                    DownloadFile(para[0], para[1], para[2], para[3]);
                }
                else if (mode == "E") //解壓縮
                {
                    parameter = aesDecrypt_normal(parameter, "<EXTRACT_KEY>", "<EXTRACT_IV>");
                    para = parameter.Split(",".ToCharArray());
                    // A worker may run before the window has fetched the 7z library, so it fetches
                    // the library itself. HttpDownloadFile_simple ignores the client's host, so
                    // the full HttpIP + DllPath URL is what is used.
                    if (!File.Exists(SevenZipDllPath))
                    {
                        if (!Directory.Exists(Application.StartupPath + "\\sys"))
                        {
                            Directory.CreateDirectory(Application.StartupPath + "\\sys");
                        }
                        ftpClient = new ftp(FtpIP, UserName, Password);
                        ftpClient.HttpDownloadFile_simple(HttpIP + DllPath, SevenZipDllPath);
                    }
                    // ExtractFile ends the process with code 1 on failure. Success falls through
                    // to Exit(0). timer1 reads this exit code to tell a failed install from a
                    // finished one.
                    ExtractFile(para[0], para[1]);
                }
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// ContMode and InitState choose the transfer: "0","0" downloads from scratch and "1","0"
        /// resumes. "1","1", which the window sends for paused rows, matches neither, so the worker
        /// exits at once and the partial file is left untouched.
        /// </summary>
        private void DownloadFile(string DownloadSourcePath, string DownloadTargetPath, string ContMode, string InitState)
        {
            if (DownloadProtocol == "Http")
            {
                ftpClient = new ftp(HttpIP, "", "");
            }
            else if (DownloadProtocol == "Ftp")
            {
                ftpClient = new ftp(FtpIP, UserName, Password);
            }

            if (ContMode == "0" && InitState == "0") //重新下載
            {
                if (DownloadProtocol == "Http")
                {
                    ftpClient.HttpDownloadFile(DownloadSourcePath, DownloadTargetPath);
                }
                else if (DownloadProtocol == "Ftp")
                {
                    ftpClient.download(DownloadSourcePath, DownloadTargetPath);
                }
            }
            else if (ContMode == "1" && InitState == "0") //續傳
            {
                if (DownloadProtocol == "Http")
                {
                    ftpClient.HttpDownloadFile_cont(DownloadSourcePath, DownloadTargetPath);
                }
                else if (DownloadProtocol == "Ftp")
                {
                    ftpClient.download_cont(DownloadSourcePath, DownloadTargetPath);
                }
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// Wipes and recreates the target folder, then unpacks the whole archive into it with
        /// SevenZipExtractor. On any error the folder is removed again and the process exits with
        /// code 1.
        /// </summary>
        private void ExtractFile(string ExtractSourcePath, string ExtractTargetDir)
        {
            try
            {
                if (Directory.Exists(ExtractTargetDir))
                {
                    Directory.Delete(ExtractTargetDir, true);
                }
                Directory.CreateDirectory(ExtractTargetDir);
                SevenZipBase.SetLibraryPath(SevenZipDllPath);
                SevenZipExtractor extractor = new SevenZipExtractor(ExtractSourcePath);
                extractor.ExtractArchive(ExtractTargetDir);
            }
            catch
            {
                Directory.Delete(ExtractTargetDir, true);
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Start-up order matters. Leftover worker processes are cleared first, then the 7z library
        /// and extractor paths are set. Then a pending cover folder is swapped in, and the local
        /// state is loaded and checked against the install folders.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            // Other processes whose name contains the fixed fragment are ended, except this one.
            // That includes workers left over from an earlier run, since workers are copies of
            // this executable.
            ClearProcess(false);
            if (IsAdmin())
            {
                // The browser-emulation value is written under HKEY_LOCAL_MACHINE, which needs
                // administrator rights, so it is attempted only then.
                SetIEVer();
            }

            // A reported address width of "32" selects the 32-bit library. Any other answer,
            // including the empty string returned when the WMI query fails, selects the 64-bit
            // one.
            if (!File.Exists(SevenZipDllPath))
            {
                if (Distinguish64or32System() == "32")
                {
                    DllPath = DataFolderName + "/7z32.dll";
                }
                else
                {
                    DllPath = DataFolderName + "/7z64.dll";
                }
            }

            // Downloads and extractions are both run by starting this same executable with an
            // encrypted argument.
            ExtractorPath = Application.ExecutablePath;
            DownloaderPath = ExtractorPath;

            btn_sheet1.Image = imageList_SwitchMain.Images[0];
            btn_sheet2.Image = imageList_SwitchMain.Images[1];
            btn_sheet3.Image = imageList_SwitchMain.Images[2];

            // Init_Server unpacks new covers into CoverDir + "_new". They are swapped in here,
            // before Init_Local opens any cover image, because Image.FromFile keeps the loaded
            // files open.
            if (Directory.Exists(CoverDir + "_new"))
            {
                if (Directory.Exists(CoverDir))
                {
                    Directory.Delete(CoverDir, true);
                }
                Directory.Move(CoverDir + "_new", CoverDir);
            }

            webBrowser1.Visible = false;
            pictureBox_loading.Visible = false;
            Panel_Main.Visible = false;
            Panel_Main2.Visible = true;
            panel_MainDownload.Visible = false;

            Init_Local();

            // Drops installed entries whose folder under FinalFileDir is gone.
            // "Local/A/B/C/D/x.iso" is checked as FinalFileDir\x. app.ini is rewritten only when
            // something was dropped.
            if (FileIniList.Count > 0)
            {
                List<string> existList = new List<string>();
                foreach (string file in FileIniList)
                {
                    if (Directory.Exists(FinalFileDir + "\\" + Path.GetFileNameWithoutExtension(file)))
                    {
                        existList.Add(file);
                    }
                }
                if (existList.Count != FileIniList.Count)
                {
                    StreamWriter sw = new StreamWriter(AppIniPath);
                    foreach (string file in existList)
                    {
                        sw.Write(aesEncrypt_normal(file, "<APPINI_KEY>", "<APPINI_IV>") + "\r\n");
                    }
                    sw.Close();
                    FileIniList = existList;
                }
                ListView2_filter("");
            }

            ftpClient = new ftp(FtpIP, UserName, Password);
            // The advertisement list is requested only when wininet reports a connection. Its
            // parsing happens in webBrowser_AD_DocumentCompleted.
            if (IsConnectedToInternet())
            {
                webBrowser_AD.Navigate("https://ads.example/AD/AD_List.html");
            }
        }

        /// <summary>
        /// Clicks through the pages of the sign-in flow by searching the page text. A page with
        /// "ISOK:" clicks Button1, then id8b or ide confirmation buttons are clicked, and a page
        /// with "閱讀護照" stops the timer and re-enables the login button. The checks run in this
        /// order. Any failure, such as a missing element, turns the timer off.
        /// </summary>
        private void timer_web_Tick(object sender, EventArgs e)
        {
            try
            {
                string html = webBrowser1.DocumentText;
                if (html.IndexOf("ISOK:") >= 0)
                {
                    try
                    {
                        webBrowser1.Document.GetElementById("Button1").InvokeMember("click");
                    }
                    catch
                    {
                        timer_web.Enabled = false;
                    }
                }
                else if (html.IndexOf("id8b") >= 0 && html.IndexOf("確定") >= 0 && html.IndexOf("登出") >= 0)
                {
                    try
                    {
                        webBrowser1.Document.GetElementById("id8b").InvokeMember("click");
                    }
                    catch
                    {
                        timer_web.Enabled = false;
                    }
                }
                else if (html.IndexOf("ide") >= 0 && html.IndexOf("確定") >= 0)
                {
                    try
                    {
                        webBrowser1.Document.GetElementById("ide").InvokeMember("click");
                    }
                    catch
                    {
                        timer_web.Enabled = false;
                    }
                }
                else if (html.IndexOf("閱讀護照") >= 0)
                {
                    timer_web.Enabled = false;
                    Btn_Login.Enabled = true;
                }
            }
            catch
            {
                timer_web.Enabled = false;
            }
        }

        /// <summary>
        /// Reads the sign-in result from the page. "ISOK:OK" with the matching county code
        /// completes the sign-in, "ISOK:NG" reports a failure, and a wrong county reports a region
        /// error. Either success or region error then sends the browser to sign out of the
        /// provider.
        /// </summary>
        private void webBrowser1_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            string html = webBrowser1.DocumentText;
            if (html.IndexOf("ISOK:OK") >= 0)
            {
                if (html.IndexOf("County:" + CityIndex) >= 0)
                {
                    pictureBox_loading.Visible = true;
                    webBrowser1.Visible = false;
                    this.Refresh();

                    // The name starts 16 characters after the start of "ISOK:" and runs to the
                    // next "<". For "ISOK:OKCounty:17X<br>", the first 16 characters are
                    // "ISOK:OKCounty:17", so the name is "X".
                    TeacherName = html.Substring(html.IndexOf("ISOK:") + 16);
                    if (TeacherName.IndexOf("<") >= 0)
                    {
                        TeacherName = TeacherName.Substring(0, TeacherName.IndexOf("<"));
                    }
                    label_TeacherName.BackColor = Color.Transparent;
                    label_TeacherName.Text = TeacherName + " 老師\r\n您好～";

                    // The first sign-in loads everything through form_init. Later sign-ins rebuild
                    // the tree and restart timer1 and the two workers, without loading the server
                    // catalogue again.
                    if (Login_first)
                    {
                        form_init();
                        if (AD_List.Count == 0)
                        {
                            webBrowser_AD.Navigate("https://ads.example/AD/AD_List.html");
                        }
                    }
                    else
                    {
                        TreeView_init();
                        for (int i = 0; i < label_Status.Count; i++)
                        {
                            if (label_Status[i].Text == "下載中")
                            {
                                // Removes the pause marker of every row shown as "下載中", so an FTP
                                // worker held by that marker carries on.
                                File.Delete(TempDir + "\\P" + i.ToString() + ".tmp");
                            }
                        }
                        treeView1.SelectedNode = null;
                        Login_OK = true;
                        if (!BW_UpdateApp.IsBusy)
                        {
                            BW_UpdateApp.RunWorkerAsync();
                        }
                        timer1.Enabled = true;
                        if (!BW_UpdateProgress.IsBusy)
                        {
                            BW_UpdateProgress.RunWorkerAsync();
                        }

                        // Opens the Download tab when there are saved downloads, otherwise the
                        // Browse tab.
                        if (DownloadIniList.Count > 0)
                        {
                            Panel_Main.Visible = false;
                            Panel_Main2.Visible = false;
                            panel_MainDownload.Visible = true;
                        }
                        else
                        {
                            Panel_Main.Visible = true;
                            Panel_Main2.Visible = false;
                            panel_MainDownload.Visible = false;
                        }
                    }
                    Btn_Logout.Visible = true;
                    webBrowser1.Navigate("https://oidc.tanet.edu.tw/auth-logout");
                    pictureBox_loading.Visible = false;
                }
                else
                {
                    Btn_Login.Visible = true;
                    webBrowser1.Visible = false;
                    pictureBox_loading.Visible = false;
                    MessageBox.Show("地區認證錯誤");
                    webBrowser1.Navigate("https://oidc.tanet.edu.tw/auth-logout");
                }
            }
            else if (html.IndexOf("ISOK:NG") >= 0)
            {
                Btn_Login.Visible = true;
                webBrowser1.Visible = false;
                pictureBox_loading.Visible = false;
                MessageBox.Show("認證失敗");
                timer_web.Enabled = true;
            }

            // Reaching the provider's home page, as happens after signing out, starts the sign-in
            // page again.
            if (e.Url.ToString() == "https://oidc.tanet.edu.tw/home")
            {
                webBrowser1.Navigate(LoginURL);
            }
        }

        private void webBrowser2_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
        }

        private void Form1_Shown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Order matters. Init_Server downloads Info.xml. Init_Local reloads the local state and
        /// catalogue from it. TreeView_init and DownloadList_init both need the filled FtpDirList.
        /// Setting the combo index first fires its change handler, which filters the (still empty)
        /// download list.
        /// </summary>
        private void form_init()
        {
            comboBox_DLfilter.SelectedIndex = 0;
            Init_Server();
            Init_Local();
            TreeView_init();
            DownloadList_init();
            pictureBox_loading.Visible = false;
            Login_OK = true;
            Login_first = false;
            if (!BW_UpdateProgress.IsBusy)
            {
                BW_UpdateProgress.RunWorkerAsync();
            }
            if (!BW_UpdateApp.IsBusy)
            {
                BW_UpdateApp.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Reloads everything kept on disk. It decrypts app.ini into FileIniList and DL.ini into
        /// DownloadIniList, and re-reads the catalogue. It clears marker files and loads cover
        /// images. DL.ini entries whose archive is no longer in DefaultSaveDir are dropped.
        /// </summary>
        private void Init_Local()
        {
            FileIniList.Clear();
            if (File.Exists(AppIniPath))
            {
                using (StreamReader sr = new StreamReader(AppIniPath))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        FileIniList.Add(aesDecrypt_normal(line, "<APPINI_KEY>", "<APPINI_IV>"));
                    }
                }
            }

            DownloadIniList.Clear();
            if (File.Exists(DownloadIniPath))
            {
                using (StreamReader sr = new StreamReader(DownloadIniPath))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        DownloadIniList.Add(aesDecrypt_normal(line, "<DLINI_KEY>", "<DLINI_IV>"));
                    }
                }
            }

            GetFtpList_Xml();

            if (Directory.Exists(TempDir))
            {
                DirectoryInfo tempInfo = new DirectoryInfo(TempDir);
                foreach (FileInfo fi in tempInfo.GetFiles())
                {
                    // Every marker file is removed, since no worker from this session exists yet
                    // to receive it.
                    if (fi.Extension == ".tmp")
                    {
                        File.Delete(fi.FullName);
                    }
                }
            }
            else
            {
                Directory.CreateDirectory(TempDir);
            }

            if (Directory.Exists(CoverDir + "_new"))
            {
                DirectoryInfo coverInfo = new DirectoryInfo(CoverDir + "_new");
                foreach (FileInfo fi in coverInfo.GetFiles())
                {
                    // Cover images are keyed by file name without extension ("x.jpg" becomes "x").
                    // ListView_update and ListView2_filter pass the archive's name without
                    // extension as the image key.
                    imageList_Large.Images.Add(fi.Name.Replace(fi.Extension, ""), Image.FromFile(fi.FullName));
                }
            }
            else if (Directory.Exists(CoverDir))
            {
                DirectoryInfo coverInfo = new DirectoryInfo(CoverDir);
                foreach (FileInfo fi in coverInfo.GetFiles())
                {
                    imageList_Large.Images.Add(fi.Name.Replace(fi.Extension, ""), Image.FromFile(fi.FullName));
                }
            }

            //移除本機已不存在的下載紀錄
            List<string> missingList = new List<string>();
            foreach (string item in DownloadIniList)
            {
                // The file name is the text before the first comma of "name,state".
                string fileName = item.Substring(0, item.IndexOf(","));
                if (!File.Exists(DefaultSaveDir + "\\" + fileName))
                {
                    missingList.Add(item);
                }
            }
            foreach (string item in missingList)
            {
                DownloadIniList.Remove(item);
            }

            if (!Directory.Exists(DefaultSaveDir))
            {
                Directory.CreateDirectory(DefaultSaveDir);
            }
        }

        /// <summary>
        /// Loads the server-side data. It downloads a fresh Info.xml, fetches the 7z library if
        /// missing, and parses the catalogue. When the cover stamp has changed, it downloads
        /// Cover.zip and has a worker unpack it into CoverDir + "_new". That folder is only swapped
        /// in at the next start.
        /// </summary>
        private void Init_Server()
        {
            if (File.Exists(XmlPath))
            {
                File.Delete(XmlPath);
            }
            if (!Directory.Exists(Application.StartupPath + "\\sys"))
            {
                Directory.CreateDirectory(Application.StartupPath + "\\sys");
            }
            ftpClient.HttpDownloadFile_simple(HttpIP + InfoXmlPath, XmlPath);

            if (!File.Exists(SevenZipDllPath))
            {
                if (!Directory.Exists(Application.StartupPath + "\\sys"))
                {
                    Directory.CreateDirectory(Application.StartupPath + "\\sys");
                }
                ftpClient.HttpDownloadFile_simple(HttpIP + DllPath, SevenZipDllPath);
            }

            GetFtpList_Xml();

            // When Info.xml could not be read, ImageLastModified is "NoXml" and usually differs
            // from the saved stamp. The covers are then fetched and "NoXml" is written to LM.txt.
            // GetFtpList_Xml replaces that with the real stamp on a later run.
            if (ImageLastModified != ImageCurrent || !Directory.Exists(CoverDir))
            {
                string coverZip = Application.StartupPath + "\\Cover.zip";
                ftpClient.HttpDownloadFile_simple(HttpIP + CoverZipPath, coverZip);

                if (Directory.Exists(CoverDir + "_new"))
                {
                    Directory.Delete(CoverDir + "_new", true);
                }
                Directory.CreateDirectory(CoverDir + "_new");

                Process ProcessExtract = new Process();
                ProcessExtract.StartInfo.FileName = ExtractorPath;
                ProcessExtract.StartInfo.Arguments = "E" + aesEncrypt_normal(coverZip + "," + CoverDir + "_new", "<EXTRACT_KEY>", "<EXTRACT_IV>");
                ProcessExtract.StartInfo.WorkingDirectory = Path.GetDirectoryName(ExtractorPath);
                ProcessExtract.Start();

                // The UI thread waits here in 200 ms sleeps until the extraction worker exits, so
                // the window does not respond during the cover update.
                while (!ProcessExtract.HasExited)
                {
                    Thread.Sleep(200);
                }

                string lmPath = Application.StartupPath + "\\sys\\LM.txt";
                if (File.Exists(lmPath))
                {
                    File.Delete(lmPath);
                    Thread.Sleep(200);
                }
                StreamWriter sw = new StreamWriter(lmPath);
                sw.Write(ImageLastModified);
                sw.Close();

                File.Delete(coverZip);
            }
        }

        /// <summary>
        /// Builds the level tree. Each top-level node's Name holds the current choice for that
        /// level, and its children are the choices. treeView1_Mark then replaces each node's Text
        /// with the level caption.
        /// </summary>
        private void TreeView_init()
        {
            treeView1.ForeColor = Color.FromArgb(255, 63, 58, 57);
            treeView1.Nodes.Clear();

            string years = "";
            for (int i = 0; i < FtpDirList.Count; i++)
            {
                string path = FtpDirList[i].Replace(DefaultFtpDir + "/", "");
                string year = path.Substring(0, path.IndexOf("/"));
                // Each new year is put in front, so the last distinct year met becomes the
                // default. Catalogue order 111, 111, 112 gives "112,111,", which splits to ["112",
                // "111", ""], and "112" is selected.
                if (years.IndexOf(year) < 0)
                {
                    years = year + "," + years;
                }
            }

            string[] yearList = years.Split(",".ToCharArray());
            // Three placeholder nodes are added. TreeView_update replaces nodes 1 and 2 with real
            // levels and appends level 3 when the product level applies.
            for (int i = 0; i < 3; i++)
            {
                treeView1.Nodes.Add(yearList[0], yearList[0], "collapse");
            }
            foreach (string year in yearList)
            {
                if (year != "")
                {
                    treeView1.Nodes[0].Nodes.Add(year, year, "empty");
                }
            }

            TreeView_update(DefaultFtpDir + "/" + treeView1.Nodes[0].Name, 0, 0);
            ListView_update();
            for (int i = 0; i < treeView1.GetNodeCount(false); i++)
            {
                treeView1_Mark(i);
            }
            treeView1.SelectedNode = null;
        }

        /// <summary>
        /// Recreates a row for each DL.ini entry whose file is still in the catalogue. States 0 and
        /// 1 are restored as downloading or paused. States 2 and 3 are restored only when the
        /// archive is on disk. The short status words are the ones AddDownload_cont expects.
        /// </summary>
        private void DownloadList_init()
        {
            if (DownloadIniList.Count > 0)
            {
                foreach (string item in DownloadIniList)
                {
                    string fileName = item.Substring(0, item.IndexOf(","));
                    int state = Convert.ToInt16(item.Substring(item.IndexOf(",") + 1));
                    // States above 3 are skipped, and so are names not found in FtpDirList. Such
                    // entries stay in DownloadIniList and are saved again on close.
                    if (state > 3)
                    {
                        continue;
                    }

                    foreach (string ftpPath in FtpDirList)
                    {
                        if (Path.GetFileName(ftpPath) == fileName)
                        {
                            //0:下載中 1:暫停 2:完成 3:已安裝
                            string status = "";
                            if (state == 0)
                            {
                                status = "下載";
                            }
                            else if (state == 1)
                            {
                                status = "暫停";
                            }
                            else if (File.Exists(DefaultSaveDir + "\\" + fileName))
                            {
                                if (state == 2)
                                {
                                    status = "完成";
                                }
                                else if (state == 3)
                                {
                                    status = "安裝";
                                }
                            }

                            if (status != "")
                            {
                                // The catalogue path is turned into the HTTP-relative source by
                                // swapping DefaultFtpDir for DefaultHttpDir, as in
                                // listView1_ItemActivate.
                                AddDownload_cont(fileName, GetFtpFileSize(ftpPath), ftpPath.Replace(DefaultFtpDir, DefaultHttpDir), DefaultSaveDir + "\\" + fileName, status);
                            }
                            break;
                        }
                    }
                }
                Panel_Main.Visible = false;
                Panel_Main2.Visible = false;
                panel_MainDownload.Visible = true;
            }
            else
            {
                Panel_Main.Visible = true;
                Panel_Main2.Visible = false;
                panel_MainDownload.Visible = false;
            }
        }

        /// <summary>
        /// Selection is cleared at once so the only highlight is the one painted by treeView1_Mark.
        /// </summary>
        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            treeView1.SelectedNode = null;
        }

        /// <summary>
        /// Clicking a level node opens or closes it. Clicking a choice stores the choice's Name in
        /// its level node and builds the catalogue path down to that level. Deeper levels are then
        /// rebuilt, re-marked and listed. A choice under level 1 gives root DefaultFtpDir/&lt;level
        /// 0 name&gt;/&lt;level 1 name&gt;.
        /// </summary>
        private void treeView1_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            TreeNode node = e.Node;
            if (node.Parent == null)
            {
                if (!node.IsExpanded)
                {
                    node.Expand();
                }
                else
                {
                    node.Collapse();
                }
            }
            else
            {
                node.Parent.Name = node.Name;
                string root = DefaultFtpDir;
                for (int i = 0; i <= node.Parent.Index; i++)
                {
                    root = root + "/" + treeView1.Nodes[i].Name;
                }
                TreeView_update(root, node.Parent.Index, 0);
                for (int i = node.Parent.Index; i < treeView1.GetNodeCount(false); i++)
                {
                    treeView1_Mark(i);
                }
                ListView_update();
                listView1.Visible = true;
                panel_MainDownload.Visible = false;
            }
        }

        /// <summary>
        /// Sets the caption for levels 0 to 3. The choice whose Name equals the level node's Name
        /// is painted green with light text; the others white with grey text.
        /// </summary>
        private void treeView1_Mark(int NodeIndex)
        {
            TreeNode node = treeView1.Nodes[NodeIndex];
            switch (NodeIndex)
            {
                case 0:
                    node.Text = "學年度：";
                    break;
                case 1:
                    node.Text = "學制：";
                    break;
                case 2:
                    node.Text = "領域：";
                    break;
                case 3:
                    node.Text = "產品：";
                    break;
            }

            for (int i = 0; i < node.GetNodeCount(false); i++)
            {
                if (node.Nodes[i].Name == node.Name) //目前選取的項目
                {
                    node.Nodes[i].BackColor = Color.FromArgb(255, 135, 192, 34);
                    node.Nodes[i].ForeColor = Color.FromArgb(255, 244, 253, 228);
                }
                else
                {
                    node.Nodes[i].BackColor = Color.FromArgb(255, 255, 255, 255);
                    node.Nodes[i].ForeColor = Color.FromArgb(255, 160, 160, 160);
                }
            }
            node.Expand();
        }

        /// <summary>
        /// The item's Name is the full catalogue path and its Text is the file name. The download
        /// is saved as DefaultSaveDir\Text.
        /// </summary>
        private void listView1_ItemActivate(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count == 1)
            {
                ListViewItem item = listView1.SelectedItems[0];
                AddDownload(item.Text, GetFtpFileSize(item.Name), item.Name.Replace(DefaultFtpDir, DefaultHttpDir), DefaultSaveDir + "\\" + item.Text);
                Panel_Main.Visible = false;
                Panel_Main2.Visible = false;
                panel_MainDownload.Visible = true;
            }
        }

        /// <summary>
        /// The Name is a "Local/..." path split on "/". dirs[2] is the school level, dirs[4] the
        /// product kind and dirs[5] the file name. AddDownload removed two characters from the
        /// middle parts, so the comparisons are with the shortened names. The path needs at least
        /// six parts.
        /// </summary>
        private void listView2_ItemActivate(object sender, EventArgs e)
        {
            string[] dirs = listView2.SelectedItems[0].Name.Split("/".ToCharArray());
            string path = FinalFileDir + "\\" + Path.GetFileNameWithoutExtension(dirs[5]);
            if (dirs[4] == "題庫")
            {
                if (File.Exists(path + "\\開啟英文題庫.exe"))
                {
                    path += "\\開啟英文題庫.exe";
                }
                else if (File.Exists(path + "\\開啟題庫.exe"))
                {
                    path += "\\開啟題庫.exe";
                }
            }
            else if (dirs[4] == "電子書")
            {
                if (dirs[2] == "國小")
                {
                    DirectoryInfo di = new DirectoryInfo(path);
                    foreach (DirectoryInfo sub in di.GetDirectories())
                    {
                        if (sub.Name.IndexOf("K1") >= 0)
                        {
                            if (File.Exists(sub.FullName + "\\開啟康軒電子教科書.exe"))
                            {
                                path = sub.FullName + "\\開啟康軒電子教科書.exe";
                            }
                            else if (File.Exists(sub.FullName + "\\康軒電子教科書.exe"))
                            {
                                path = sub.FullName + "\\康軒電子教科書.exe";
                            }
                            break;
                        }
                    }
                }
                else
                {
                    path += "\\ebook\\ebook.exe";
                }
            }

            // When no known launcher file is found, the install folder itself is opened through
            // the shell.
            if (File.Exists(path))
            {
                Process.Start(path);
            }
            else
            {
                Process.Start(FinalFileDir + "\\" + Path.GetFileNameWithoutExtension(dirs[5]));
            }
        }

        /// <summary>
        /// Starts a new download row unless DL.ini already lists the name. It records "name,0",
        /// builds the row's controls at the next index, and prepares that row's extract worker.
        /// Then it starts a D worker from scratch and lets timer1 poll it.
        /// </summary>
        private void AddDownload(string FileName, long FileSize, string SourcePath, string TargetPath)
        {
            foreach (string item in DownloadIniList)
            {
                if (item.StartsWith(FileName + ",")) //已在下載清單中
                {
                    return;
                }
            }

            DownloadIniList.Add(FileName + ",0");
            int index = panel_Download.Count;

            panel_Download.Add(new Panel());
            panel_MainDownload.Controls.Add(panel_Download[index]);
            panel_Download[index].Location = new Point(30, 40);
            panel_Download[index].Size = new Size(948, 85);
            panel_Download[index].Visible = false;
            panel_Download[index].BackColor = Color.FromArgb(255, 239, 239, 239);

            process_extract.Add(new Process());
            process_extract[index].StartInfo.FileName = ExtractorPath;
            process_extract[index].StartInfo.UseShellExecute = false;
            // The worker splits this text on the comma back into the archive path and the target
            // folder FinalFileDir\<name without extension>.
            process_extract[index].StartInfo.Arguments = "E" + aesEncrypt_normal(TargetPath + "," + FinalFileDir + "\\" + Path.GetFileNameWithoutExtension(FileName), "<EXTRACT_KEY>", "<EXTRACT_IV>");
            process_extract[index].StartInfo.WorkingDirectory = Path.GetDirectoryName(ExtractorPath);

            label_FileName.Add(new Label());
            panel_Download[index].Controls.Add(label_FileName[index]);
            label_FileName[index].AutoSize = true;
            label_FileName[index].Font = new Font("微軟正黑體", 13F, FontStyle.Bold, GraphicsUnit.Point, 136);
            label_FileName[index].ForeColor = Color.Black;
            label_FileName[index].Location = new Point(30, 9);
            label_FileName[index].Size = new Size(173, 17);
            label_FileName[index].Text = Path.GetFileName(FileName);

            // Turns the source into the installed-item key. "HttpDir/A/01B/02C/03D/x.iso" becomes
            // A, 01B, 02C, 03D, x.iso; the middle parts lose two characters, giving
            // "Local/A/B/C/D/x.iso". The key is stored in the label's Tag.
            string localPath = "Local";
            string[] dirs = SourcePath.Replace(DefaultHttpDir + "/", "").Split("/".ToCharArray());
            for (int i = 0; i < dirs.Length; i++)
            {
                if (i > 0 && i < dirs.Length - 1)
                {
                    dirs[i] = dirs[i].Substring(2);
                }
                localPath = localPath + "/" + dirs[i];
            }
            label_FileName[index].Tag = localPath;

            // Divides by 1024 while above 1000. 3,221,225,472 bytes becomes 3,145,728, then 3,072,
            // then 3.0 after three divisions, shown as "3.0GB".
            int unit = 0;
            float totalSize = FileSize;
            while (totalSize > 1000)
            {
                totalSize /= 1024;
                unit++;
            }

            label_Progress.Add(new Label());
            panel_Download[index].Controls.Add(label_Progress[index]);
            label_Progress[index].Location = new Point(30, 58);
            label_Progress[index].Size = new Size(400, 22);
            label_Progress[index].Font = new Font("微軟正黑體", 11F, FontStyle.Bold, GraphicsUnit.Point, 136);
            // timer1 later replaces the part before " / " with the downloaded amount and keeps the
            // total.
            label_Progress[index].Text = "0MB / " + totalSize.ToString("#0.0") + SizeUnit[unit];
            label_Progress[index].TextAlign = ContentAlignment.MiddleRight;

            label_Speed.Add(new Label());
            panel_Download[index].Controls.Add(label_Speed[index]);
            label_Speed[index].Location = new Point(435, 35);
            label_Speed[index].Size = new Size(85, 22);
            label_Speed[index].Font = new Font("微軟正黑體", 8F, FontStyle.Bold, GraphicsUnit.Point, 136);
            label_Speed[index].Text = "0KB / sec";
            label_Speed[index].TextAlign = ContentAlignment.MiddleLeft;
            label_Speed[index].Tag = "0";

            label_Status.Add(new Label());
            panel_Download[index].Controls.Add(label_Status[index]);
            label_Status[index].Font = new Font("微軟正黑體", 13F, FontStyle.Bold, GraphicsUnit.Point, 136);
            label_Status[index].Location = new Point(590, 0);
            label_Status[index].Size = new Size(66, 85);
            label_Status[index].Text = "下載中";
            label_Status[index].TextAlign = ContentAlignment.MiddleCenter;

            progressbar.Add(new ProgressBar());
            panel_Download[index].Controls.Add(progressbar[index]);
            progressbar[index].Location = new Point(30, 35);
            progressbar[index].Size = new Size(400, 20);
            progressbar[index].Minimum = 0;
            // While downloading, the bar counts kilobytes: Maximum is size / 1024, and
            // BW_UpdateProgress sets Value to the file length / 1024.
            progressbar[index].Maximum = Convert.ToInt32(FileSize / 1024);
            progressbar[index].Value = 0;
            progressbar[index].Style = ProgressBarStyle.Continuous;

            btn_install.Add(new PictureBox());
            panel_Download[index].Controls.Add(btn_install[index]);
            btn_install[index].Location = new Point(738, 24);
            btn_install[index].Size = new Size(80, 40);
            btn_install[index].SizeMode = PictureBoxSizeMode.StretchImage;
            btn_install[index].Image = imageList_DownloadBtn.Images["暫停"];
            btn_install[index].BackColor = Color.Transparent;
            // The name encodes button type and row. "btn0_5" is the pause/resume/install button of
            // row 5, and btn_Click parses both numbers back.
            btn_install[index].Name = "btn0_" + index.ToString();
            btn_install[index].Click += new EventHandler(btn_Click);

            btn_delete.Add(new PictureBox());
            panel_Download[index].Controls.Add(btn_delete[index]);
            btn_delete[index].Location = new Point(838, 24);
            btn_delete[index].Size = new Size(80, 40);
            btn_delete[index].Image = imageList_DownloadBtn.Images["刪除"];
            btn_delete[index].Name = "btn1_" + index.ToString();
            btn_delete[index].Click += new EventHandler(btn_Click);
            btn_delete[index].SizeMode = PictureBoxSizeMode.StretchImage;
            btn_delete[index].BackColor = Color.Transparent;

            process_download.Add(new Process());
            process_download[index].StartInfo.FileName = DownloaderPath;
            process_download[index].StartInfo.WorkingDirectory = Path.GetDirectoryName(DownloaderPath);
            // ",0,0," asks the worker for a fresh download. The last field makes it use markers
            // P5.tmp, D5.tmp and S5.tmp for row 5.
            process_download[index].StartInfo.Arguments = "D" + aesEncrypt_timeout(SourcePath + "," + TargetPath + ",0,0," + index.ToString() + ".tmp", "<DOWNLOAD_KEY>", "<DOWNLOAD_IV>");
            Log(TeacherID, label_FileName[index].Text, "下載");
            process_download[index].Start();

            DLingList.Add(new string[] { SourcePath, TargetPath, FileSize.ToString(), index.ToString() });
            timer1.Enabled = true;
            panel_Download[index].Visible = true;
            DownloadList_filter("");
        }

        /// <summary>
        /// Restores a row from DL.ini without adding a new DL.ini entry. Progress text and bar come
        /// from the partial file or, for finished rows, from the archive's entry count. A resume
        /// worker is started only for "下載". "暫停" starts a worker that exits at once, and finished
        /// rows start none.
        /// </summary>
        private void AddDownload_cont(string FileName, long FileSize, string SourcePath, string TargetPath, string status)
        {
            int index = panel_Download.Count;

            panel_Download.Add(new Panel());
            panel_MainDownload.Controls.Add(panel_Download[index]);
            panel_Download[index].Location = new Point(30, 40);
            panel_Download[index].BackColor = Color.LightBlue;
            panel_Download[index].Size = new Size(948, 85);
            panel_Download[index].Visible = false;

            process_extract.Add(new Process());
            process_extract[index].StartInfo.FileName = ExtractorPath;
            process_extract[index].StartInfo.UseShellExecute = false;
            process_extract[index].StartInfo.Arguments = "E" + aesEncrypt_normal(TargetPath + "," + FinalFileDir + "\\" + Path.GetFileNameWithoutExtension(FileName), "<EXTRACT_KEY>", "<EXTRACT_IV>");
            process_extract[index].StartInfo.WorkingDirectory = Path.GetDirectoryName(ExtractorPath);

            label_FileName.Add(new Label());
            panel_Download[index].Controls.Add(label_FileName[index]);
            label_FileName[index].AutoSize = true;
            label_FileName[index].Font = new Font("微軟正黑體", 13F, FontStyle.Bold, GraphicsUnit.Point, 136);
            label_FileName[index].ForeColor = Color.Black;
            label_FileName[index].Location = new Point(30, 9);
            label_FileName[index].Size = new Size(173, 17);
            label_FileName[index].Text = Path.GetFileName(FileName);

            string localPath = "Local";
            string[] dirs = SourcePath.Replace(DefaultHttpDir + "/", "").Split("/".ToCharArray());
            for (int i = 0; i < dirs.Length; i++)
            {
                if (i > 0 && i < dirs.Length - 1)
                {
                    dirs[i] = dirs[i].Substring(2);
                }
                localPath = localPath + "/" + dirs[i];
            }
            label_FileName[index].Tag = localPath;

            int totalUnit = 0;
            float totalSize = FileSize;
            while (totalSize > 1000)
            {
                totalSize /= 1024;
                totalUnit++;
            }

            //已下載的大小
            int doneUnit = 0;
            float doneSize = 0;
            long doneLength = 0;
            if (File.Exists(TargetPath))
            {
                FileInfo fi = new FileInfo(TargetPath);
                doneLength = fi.Length;
                doneSize = fi.Length;
                while (doneSize > 1000)
                {
                    doneSize /= 1024;
                    doneUnit++;
                }
            }

            label_Progress.Add(new Label());
            panel_Download[index].Controls.Add(label_Progress[index]);
            label_Progress[index].Location = new Point(30, 58);
            label_Progress[index].Size = new Size(400, 22);
            label_Progress[index].Font = new Font("微軟正黑體", 11F, FontStyle.Bold, GraphicsUnit.Point, 136);
            // Partial rows show "done / total", e.g. "1.5GB / 3.0GB". Finished rows show only the
            // total.
            if (status == "下載" || status == "暫停")
            {
                label_Progress[index].Text = doneSize.ToString("#0.0") + SizeUnit[doneUnit] + " / " + totalSize.ToString("#0.0") + SizeUnit[totalUnit];
            }
            else
            {
                label_Progress[index].Text = totalSize.ToString("#0.0") + SizeUnit[totalUnit];
            }
            label_Progress[index].TextAlign = ContentAlignment.MiddleRight;

            label_Speed.Add(new Label());
            panel_Download[index].Controls.Add(label_Speed[index]);
            label_Speed[index].Location = new Point(435, 35);
            label_Speed[index].Size = new Size(85, 22);
            label_Speed[index].Font = new Font("微軟正黑體", 8F, FontStyle.Bold, GraphicsUnit.Point, 136);
            label_Speed[index].Text = "0KB / sec";
            label_Speed[index].TextAlign = ContentAlignment.MiddleLeft;
            label_Speed[index].Tag = "0";

            label_Status.Add(new Label());
            panel_Download[index].Controls.Add(label_Status[index]);
            label_Status[index].Font = new Font("微軟正黑體", 13F, FontStyle.Bold, GraphicsUnit.Point, 136);
            label_Status[index].Location = new Point(590, 0);
            label_Status[index].Size = new Size(66, 85);
            if (status == "下載")
            {
                label_Status[index].Text = "下載中";
                panel_Download[index].BackColor = Color.FromArgb(255, 239, 239, 239);
            }
            else if (status == "暫停")
            {
                label_Status[index].Text = "暫停";
                panel_Download[index].BackColor = Color.FromArgb(255, 239, 239, 239);
            }
            else if (status == "完成")
            {
                label_Status[index].Text = "完成";
                label_Speed[index].Text = "";
                panel_Download[index].BackColor = Color.LightBlue;
                label_Speed[index].Visible = false;
            }
            else
            {
                label_Status[index].Text = "已安裝";
                panel_Download[index].BackColor = Color.FromArgb(255, 213, 239, 211);
                label_Speed[index].Visible = false;
            }
            label_Status[index].TextAlign = ContentAlignment.MiddleCenter;

            progressbar.Add(new ProgressBar());
            panel_Download[index].Controls.Add(progressbar[index]);
            progressbar[index].Location = new Point(30, 35);
            progressbar[index].Size = new Size(400, 20);
            progressbar[index].Minimum = 0;
            if (status == "下載" || status == "暫停")
            {
                progressbar[index].Maximum = Convert.ToInt32(FileSize / 1024);
                // A partial file that already has the full size fills the bar. Otherwise the bar
                // waits for BW_UpdateProgress, which sets it from the file length.
                if (doneLength >= FileSize)
                {
                    progressbar[index].Value = Convert.ToInt32(FileSize / 1024);
                }
            }
            else
            {
                // Downloaded and installed rows count archive entries instead of kilobytes. This
                // matches what BW_UpdateProgress reports during extraction. It needs the 7z
                // library, and it throws if the archive cannot be opened.
                SevenZipBase.SetLibraryPath(SevenZipDllPath);
                SevenZipExtractor extractor = new SevenZipExtractor(DefaultSaveDir + "\\" + label_FileName[index].Text);
                int fileCount = extractor.ArchiveFileData.Count;
                extractor.Dispose();
                progressbar[index].Maximum = fileCount;
                progressbar[index].Value = fileCount;
            }
            progressbar[index].Style = ProgressBarStyle.Continuous;

            btn_install.Add(new PictureBox());
            panel_Download[index].Controls.Add(btn_install[index]);
            btn_install[index].Location = new Point(738, 24);
            btn_install[index].Size = new Size(80, 40);
            btn_install[index].SizeMode = PictureBoxSizeMode.StretchImage;
            btn_install[index].BackColor = Color.Transparent;
            if (status == "下載")
            {
                btn_install[index].Image = imageList_DownloadBtn.Images["暫停"];
            }
            else if (status == "暫停")
            {
                btn_install[index].Image = imageList_DownloadBtn.Images["繼續"];
            }
            else
            {
                btn_install[index].Image = imageList_DownloadBtn.Images["安裝"];
            }
            btn_install[index].Name = "btn0_" + index.ToString();
            btn_install[index].Click += new EventHandler(btn_Click);

            btn_delete.Add(new PictureBox());
            panel_Download[index].Controls.Add(btn_delete[index]);
            btn_delete[index].Location = new Point(838, 24);
            btn_delete[index].Size = new Size(80, 40);
            btn_delete[index].Image = imageList_DownloadBtn.Images["刪除"];
            btn_delete[index].Name = "btn1_" + index.ToString();
            btn_delete[index].Click += new EventHandler(btn_Click);
            btn_delete[index].SizeMode = PictureBoxSizeMode.StretchImage;
            btn_delete[index].BackColor = Color.Transparent;

            process_download.Add(new Process());
            process_download[index].StartInfo.FileName = DownloaderPath;
            process_download[index].StartInfo.WorkingDirectory = Path.GetDirectoryName(DownloaderPath);
            if (status == "暫停")
            {
                // ",1,1," gives a worker that exits at once. The row still gets a started Process,
                // which the Kill and HasExited calls in timer1 and btn_Click use.
                process_download[index].StartInfo.Arguments = "D" + aesEncrypt_timeout(SourcePath + "," + TargetPath + ",1,1," + index.ToString() + ".tmp", "<DOWNLOAD_KEY>", "<DOWNLOAD_IV>");
                process_download[index].Start();
            }
            else if (status == "下載")
            {
                process_download[index].StartInfo.Arguments = "D" + aesEncrypt_timeout(SourcePath + "," + TargetPath + ",1,0," + index.ToString() + ".tmp", "<DOWNLOAD_KEY>", "<DOWNLOAD_IV>");
                Log(TeacherID, label_FileName[index].Text, "自動續傳");
                process_download[index].Start();
            }

            DLingList.Add(new string[] { SourcePath, TargetPath, FileSize.ToString(), index.ToString() });
            DownloadingCnt++;
            timer1.Enabled = true;
            panel_Download[index].Visible = true;
            DownloadList_filter("");
        }

        /// <summary>
        /// Polls every row listed in DLingList. While offline it only shows zero speed and
        /// remembers the disconnect. When online, it restarts downloads after a disconnect and
        /// updates progress and speed for running downloads. It also completes, or resumes,
        /// downloads whose worker has ended, and settles finished extractions.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (!IsConnectedToInternet())
            {
                DisconnectedToInternet = true;
                foreach (string[] item in DLingList)
                {
                    int index = Convert.ToInt16(item[3]);
                    if (label_Status[index].Text == "下載中")
                    {
                        label_Speed[index].Text = "0" + SizeUnit[1] + " / sec";
                    }
                }
                return;
            }

            foreach (string[] item in DLingList)
            {
                int index = Convert.ToInt16(item[3]);
                if (label_Status[index].Text == "下載中")
                {
                    // After a disconnect, every active download is restarted in resume mode.
                    // Nothing checks whether the old worker is still running.
                    if (DisconnectedToInternet) //斷線後重新續傳
                    {
                        process_download[index].StartInfo.Arguments = "D" + aesEncrypt_timeout(item[0] + "," + item[1] + ",1,0," + index.ToString() + ".tmp", "<DOWNLOAD_KEY>", "<DOWNLOAD_IV>");
                        process_download[index].Start();
                    }
                    else if (File.Exists(item[1]))
                    {
                        FileInfo fi = new FileInfo(item[1]);
                        if (!process_download[index].HasExited)
                        {
                            // Unit starts at 1 because the bar value is in kilobytes. A value of
                            // 2,500,000 becomes 2,441.4 and then 2.4 after two divisions, shown as
                            // "2.4GB".
                            int unit = 1;
                            double size = Convert.ToDouble(progressbar[index].Value);
                            while (size > 1000)
                            {
                                size /= 1024;
                                unit++;
                            }
                            label_Progress[index].Text = size.ToString("#0.0") + SizeUnit[unit] + label_Progress[index].Text.Substring(label_Progress[index].Text.IndexOf(" / "));

                            unit = 1;
                            // Speed is the kilobytes added since the previous tick, kept in the
                            // label's Tag. Tag "1200" and Value 3248 give 2048 KB, which becomes
                            // 2.0 and is shown as "2.0MB / sec".
                            size = Convert.ToDouble(progressbar[index].Value) - Convert.ToDouble((string)label_Speed[index].Tag);
                            while (size > 1000)
                            {
                                size /= 1024;
                                unit++;
                            }
                            label_Speed[index].Text = size.ToString("#0.0") + SizeUnit[unit] + " / sec";
                            label_Speed[index].Tag = progressbar[index].Value.ToString();
                        }
                        else if (fi.Length == Convert.ToInt64(item[2])) //下載完成
                        {
                            Log(TeacherID, label_FileName[index].Text, "完成下載");
                            label_Status[index].Text = "完成";
                            // Keeps the text after the first "/", so "3.0GB / 3.0GB" becomes "
                            // 3.0GB".
                            label_Progress[index].Text = label_Progress[index].Text.Substring(label_Progress[index].Text.IndexOf("/") + 1);
                            progressbar[index].Value = progressbar[index].Maximum;
                            btn_install[index].Image = imageList_DownloadBtn.Images["安裝"];
                            label_Speed[index].Visible = false;
                            panel_Download[index].BackColor = Color.LightBlue;
                            for (int i = 0; i < DownloadIniList.Count; i++)
                            {
                                if (DownloadIniList[i].StartsWith(label_FileName[index].Text + ","))
                                {
                                    DownloadIniList[i] = DownloadIniList[i].Substring(0, DownloadIniList[i].IndexOf(",")) + ",2";
                                    break;
                                }
                            }

                            // From here on the bar counts archive entries, the same unit
                            // BW_UpdateProgress uses during extraction.
                            SevenZipBase.SetLibraryPath(SevenZipDllPath);
                            SevenZipExtractor extractor = new SevenZipExtractor(DefaultSaveDir + "\\" + label_FileName[index].Text);
                            int fileCount = extractor.ArchiveFileData.Count;
                            extractor.Dispose();
                            progressbar[index].Maximum = fileCount;
                            progressbar[index].Value = fileCount;
                        }
                        else if (fi.Length < Convert.ToInt64(item[2])) //下載中斷,續傳
                        {
                            // The worker ended with the file still short, because of an error or a
                            // Range limit. A resume worker is started, and the next ticks poll it.
                            process_download[index].StartInfo.Arguments = "D" + aesEncrypt_timeout(item[0] + "," + item[1] + ",1,0," + index.ToString() + ".tmp", "<DOWNLOAD_KEY>", "<DOWNLOAD_IV>");
                            process_download[index].Start();
                        }
                    }
                }
                else if (label_Status[index].Text == "暫停")
                {
                    // Paused rows get a fresh ",1,1," worker after a reconnection. It exits at
                    // once and leaves the partial file unchanged.
                    if (DisconnectedToInternet)
                    {
                        try
                        {
                            process_download[index].Kill();
                        }
                        catch
                        {
                        }
                        process_download[index].StartInfo.Arguments = "D" + aesEncrypt_timeout(item[0] + "," + item[1] + ",1,1," + index.ToString() + ".tmp", "<DOWNLOAD_KEY>", "<DOWNLOAD_IV>");
                        process_download[index].Start();
                    }
                }
                else if (label_Status[index].Text == "安裝中")
                {
                    try
                    {
                        // A non-zero exit code means ExtractFile failed. The row goes back to "完成"
                        // and DL.ini state 2, and the item leaves the installed list. A process
                        // that was never started makes HasExited throw, which the empty catch
                        // absorbs.
                        if (process_extract[index].HasExited && process_extract[index].ExitCode != 0) //安裝失敗
                        {
                            FileIniList.Remove((string)label_FileName[index].Tag);
                            btn_delete[index].Enabled = true;
                            btn_install[index].Enabled = true;
                            progressbar[index].Value = progressbar[index].Maximum;
                            label_Status[index].Text = "完成";
                            panel_Download[index].BackColor = Color.LightBlue;
                            for (int i = 0; i < DownloadIniList.Count; i++)
                            {
                                if (DownloadIniList[i].StartsWith(label_FileName[index].Text + ","))
                                {
                                    DownloadIniList[i] = DownloadIniList[i].Substring(0, DownloadIniList[i].IndexOf(",")) + ",2";
                                    break;
                                }
                            }
                        }
                        else if (process_extract[index].HasExited)
                        {
                            // A clean exit installs the item. Its "Local/..." key goes into
                            // FileIniList once, app.ini is written at once, and the DL.ini state
                            // becomes 3.
                            Log(TeacherID, label_FileName[index].Text, "安裝成功");
                            if (!FileIniList.Contains((string)label_FileName[index].Tag))
                            {
                                FileIniList.Add((string)label_FileName[index].Tag);
                            }

                            StreamWriter sw = new StreamWriter(AppIniPath);
                            foreach (string file in FileIniList)
                            {
                                sw.Write(aesEncrypt_normal(file, "<APPINI_KEY>", "<APPINI_IV>") + "\r\n");
                            }
                            sw.Close();

                            btn_delete[index].Enabled = true;
                            btn_install[index].Enabled = true;
                            progressbar[index].Value = progressbar[index].Maximum;
                            label_Status[index].Text = "已安裝";
                            for (int i = 0; i < DownloadIniList.Count; i++)
                            {
                                if (DownloadIniList[i].StartsWith(label_FileName[index].Text + ","))
                                {
                                    DownloadIniList[i] = DownloadIniList[i].Substring(0, DownloadIniList[i].IndexOf(",")) + ",3";
                                    break;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // Cleared only after the loop, so every row saw the reconnection during this tick.
            DisconnectedToInternet = false;
        }

        /// <summary>
        /// Handles a row's two buttons. Type 0 pauses, resumes, installs or reinstalls depending on
        /// the status text; type 1 deletes. "btn1_12" gives type 1 and row 12. The button is
        /// disabled while the handler runs.
        /// </summary>
        protected void btn_Click(object sender, EventArgs e)
        {
            PictureBox btn = (PictureBox)sender;
            int btnType = Convert.ToInt16(btn.Name.Substring(3, 1)); //0:暫停/繼續/安裝 1:刪除
            int index = Convert.ToInt16(btn.Name.Substring(btn.Name.IndexOf("_") + 1));
            btn.Enabled = false;
            switch (btnType)
            {
                case 0:
                    // Pausing kills the worker and keeps the partial file. The DL.ini state
                    // becomes 1.
                    if (label_Status[index].Text == "下載中")
                    {
                        btn.Image = imageList_DownloadBtn.Images["繼續"];
                        label_Status[index].Text = "暫停";
                        label_Speed[index].Text = "0KB / sec";
                        for (int i = 0; i < DownloadIniList.Count; i++)
                        {
                            if (DownloadIniList[i].StartsWith(label_FileName[index].Text + ","))
                            {
                                DownloadIniList[i] = DownloadIniList[i].Substring(0, DownloadIniList[i].IndexOf(",")) + ",1";
                                break;
                            }
                        }
                        Log(TeacherID, label_FileName[index].Text, "暫停下載");
                        try
                        {
                            process_download[index].Kill();
                        }
                        catch
                        {
                        }
                    }
                    else if (label_Status[index].Text == "暫停")
                    {
                        btn.Image = imageList_DownloadBtn.Images["暫停"];
                        label_Status[index].Text = "下載中";
                        for (int i = 0; i < DownloadIniList.Count; i++)
                        {
                            if (DownloadIniList[i].StartsWith(label_FileName[index].Text + ","))
                            {
                                DownloadIniList[i] = DownloadIniList[i].Substring(0, DownloadIniList[i].IndexOf(",")) + ",0";
                                break;
                            }
                        }
                        Log(TeacherID, label_FileName[index].Text, "繼續下載");
                    }
                    else if (label_Status[index].Text == "完成")
                    {
                        btn_install[index].Enabled = false;
                        btn_delete[index].Enabled = false;
                        Log(TeacherID, label_FileName[index].Text, "開始安裝");
                        string installDir = FinalFileDir + "\\" + Path.GetFileNameWithoutExtension(label_FileName[index].Text);
                        if (Directory.Exists(installDir))
                        {
                            Directory.Delete(installDir, true);
                        }
                        Directory.CreateDirectory(installDir);
                        process_extract[index].Start();
                        label_Status[index].Text = "安裝中";
                        panel_Download[index].BackColor = Color.FromArgb(255, 213, 239, 211);
                        timer1.Enabled = true;
                    }
                    else if (label_Status[index].Text == "已安裝") //重新安裝
                    {
                        btn_install[index].Enabled = false;
                        btn_delete[index].Enabled = false;
                        string installDir = FinalFileDir + "\\" + Path.GetFileNameWithoutExtension(label_FileName[index].Text);
                        if (Directory.Exists(installDir))
                        {
                            Directory.Delete(installDir, true);
                        }
                        Directory.CreateDirectory(installDir);

                        Process reinstall = new Process();
                        reinstall.StartInfo.FileName = process_extract[index].StartInfo.FileName;
                        reinstall.StartInfo.Arguments = process_extract[index].StartInfo.Arguments;
                        reinstall.StartInfo.WorkingDirectory = Path.GetDirectoryName(ExtractorPath);
                        process_extract[index] = reinstall;

                        Log(TeacherID, label_FileName[index].Text, "再次安裝");
                        process_extract[index].Start();
                        label_Status[index].Text = "安裝中";
                        panel_Download[index].BackColor = Color.FromArgb(255, 213, 239, 211);
                        timer1.Enabled = true;
                        DownloadingCnt++;
                    }
                    break;
                // Deletion stops an active worker and removes its partial file; for finished rows
                // it removes the archive. The DL.ini entry is dropped. The row stays in every list
                // with status "刪除", which DownloadList_filter hides.
                case 1:
                    panel_Download[index].Enabled = false;
                    panel_Download[index].BackColor = Color.Gray;
                    progressbar[index].Value = 0;
                    if (label_Status[index].Text == "下載中" || label_Status[index].Text == "暫停")
                    {
                        foreach (string[] item in DLingList)
                        {
                            if (item[3] == index.ToString())
                            {
                                try
                                {
                                    label_Status[index].Text = "刪除";
                                    process_download[index].Kill();
                                    File.Delete(item[1]);
                                }
                                catch
                                {
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        File.Delete(DefaultSaveDir + "\\" + label_FileName[index].Text);
                    }

                    int removeIndex = -1;
                    for (int i = 0; i < DownloadIniList.Count; i++)
                    {
                        if (DownloadIniList[i].StartsWith(label_FileName[index].Text + ","))
                        {
                            removeIndex = i;
                            break;
                        }
                    }
                    DownloadIniList.RemoveAt(removeIndex);

                    Log(TeacherID, label_FileName[index].Text, "刪除檔案");
                    label_Status[index].Text = "刪除";
                    DownloadList_filter("");
                    break;
                case 2:
                    Process.Start(DefaultSaveDir);
                    break;
            }
            btn.Enabled = true;
        }

        /// <summary>
        /// Rebuilds the tree below NodeIndex for the path Root, calling itself one level deeper
        /// each time. It scans FtpDirList from ListIndex, gathers the distinct next path parts
        /// under Root, and makes the first one the default choice. It stops scanning at the first
        /// miss after a run of matches, since the catalogue lists each folder's files together.
        /// </summary>
        private void TreeView_update(string Root, int NodeIndex, int ListIndex)
        {
            bool found = false;
            int firstIndex = -1;
            string children = "";
            for (int i = ListIndex; i < FtpDirList.Count; i++)
            {
                if (FtpDirList[i].IndexOf(Root) >= 0)
                {
                    found = true;
                    if (firstIndex == -1)
                    {
                        firstIndex = i;
                    }
                    // The child is the part after Root up to the next "/". For a file that sits
                    // directly under Root it is empty and is later skipped.
                    string rest = FtpDirList[i].Replace(Root + "/", "");
                    string child = "";
                    if (rest.IndexOf("/") >= 0)
                    {
                        child = rest.Substring(0, rest.IndexOf("/"));
                    }
                    if (children.IndexOf(child) < 0)
                    {
                        children = children + child + ",";
                    }
                }
                else if (found)
                {
                    break;
                }
            }

            string[] childList = children.Split(",".ToCharArray());
            // Level 0 always rebuilds level 1 and goes on to level 2. firstIndex is passed down so
            // deeper scans start at the first matching entry.
            if (NodeIndex < 1)
            {
                treeView1.Nodes[NodeIndex + 1].Remove();
                // The node's Name is the full first child, e.g. "01B". Its Text is the child
                // without its first two characters, "B"; treeView1_Mark later overwrites the Text
                // with the caption.
                treeView1.Nodes.Insert(NodeIndex + 1, childList[0], childList[0].Substring(2), "collapse");
                foreach (string child in childList)
                {
                    if (child != "")
                    {
                        treeView1.Nodes[NodeIndex + 1].Nodes.Add(child, child.Substring(2), "empty");
                    }
                }
                TreeView_update(Root + "/" + treeView1.Nodes[NodeIndex + 1].Name, NodeIndex + 1, firstIndex);
            }
            else if (NodeIndex == 1)
            {
                treeView1.Nodes[NodeIndex + 1].Remove();
                treeView1.Nodes.Insert(NodeIndex + 1, childList[0], childList[0].Substring(2), "collapse");
                foreach (string child in childList)
                {
                    if (child != "")
                    {
                        treeView1.Nodes[NodeIndex + 1].Nodes.Add(child, child.Substring(2), "empty");
                    }
                }
                // Only a level-1 choice containing "國小" has a fourth (product) level. For other
                // choices a leftover fourth node is removed.
                if (treeView1.Nodes[1].Name.IndexOf("國小") >= 0) //國小才有產品層
                {
                    TreeView_update(Root + "/" + treeView1.Nodes[NodeIndex + 1].Name, NodeIndex + 1, firstIndex);
                }
                else if (treeView1.GetNodeCount(false) == 4)
                {
                    treeView1.Nodes[3].Remove();
                }
            }
            else if (NodeIndex == 2)
            {
                // At level 2, a "國小" choice other than "題庫" gets a new product level appended. A
                // "題庫" choice removes it.
                if (treeView1.Nodes[1].Name.IndexOf("國小") >= 0 && treeView1.Nodes[2].Name.IndexOf("題庫") < 0)
                {
                    if (treeView1.GetNodeCount(false) == 4)
                    {
                        treeView1.Nodes[NodeIndex + 1].Remove();
                    }
                    treeView1.Nodes.Add(childList[0], childList[0].Substring(2), "collapse");
                    foreach (string child in childList)
                    {
                        if (child != "")
                        {
                            treeView1.Nodes[NodeIndex + 1].Nodes.Add(child, child.Substring(2), "empty");
                        }
                    }
                }
                else if (treeView1.Nodes[1].Name.IndexOf("國小") >= 0 && treeView1.Nodes[2].Name.IndexOf("題庫") >= 0)
                {
                    if (treeView1.GetNodeCount(false) == 4)
                    {
                        treeView1.Nodes[NodeIndex + 1].Remove();
                    }
                }
            }
        }

        /// <summary>
        /// Lists the catalogue files under the selected choices: four levels for a "國小" non-"題庫"
        /// path, three otherwise. It matches by substring, e.g. "A/01B/02C/03D" finds
        /// DefaultFtpDir/A/01B/02C/03D/x.iso.
        /// </summary>
        private void ListView_update()
        {
            listView1.Items.Clear();
            string filter = "";
            if (treeView1.Nodes[1].Name.IndexOf("國小") >= 0 && treeView1.Nodes[2].Name.IndexOf("題庫") < 0)
            {
                filter = treeView1.Nodes[0].Name + "/" + treeView1.Nodes[1].Name + "/" + treeView1.Nodes[2].Name + "/" + treeView1.Nodes[3].Name;
            }
            else
            {
                filter = treeView1.Nodes[0].Name + "/" + treeView1.Nodes[1].Name + "/" + treeView1.Nodes[2].Name;
            }

            foreach (string path in FtpDirList)
            {
                if (path.IndexOf(filter) >= 0)
                {
                    listView1.Items.Add(path, Path.GetFileName(path), Path.GetFileNameWithoutExtension(path));
                }
            }
        }

        /// <summary>
        /// Shows the installed items whose "Local/..." key contains the keyword; an empty keyword
        /// shows all. The key is kept as the item Name so listView2_KeyUp and
        /// listView2_ItemActivate can find it.
        /// </summary>
        private void ListView2_filter(string keyword)
        {
            listView2.Clear();
            foreach (string file in FileIniList)
            {
                if (keyword == "" || file.IndexOf(keyword) >= 0)
                {
                    listView2.Items.Add(file, Path.GetFileNameWithoutExtension(file), Path.GetFileNameWithoutExtension(file));
                }
            }
        }

        /// <summary>
        /// Lays out the matching rows from newest to oldest, starting at y = 50 and 87 pixels
        /// apart. With rows 0, 1 and 2 where row 1 is deleted, row 2 goes to 50 and row 0 to 137.
        /// An empty keyword or "全部" shows every row not deleted; any other keyword must equal the
        /// status.
        /// </summary>
        private void DownloadList_filter(string keyword)
        {
            int lastIndex = -1;
            bool showAll = (keyword == "" || keyword == "全部");
            for (int i = panel_Download.Count - 1; i >= 0; i--)
            {
                bool show = showAll ? label_Status[i].Text != "刪除" : label_Status[i].Text == keyword;
                if (show)
                {
                    if (lastIndex != -1)
                    {
                        panel_Download[i].Location = new Point(30, panel_Download[lastIndex].Location.Y + 87);
                    }
                    else
                    {
                        panel_Download[i].Location = new Point(30, 50);
                    }
                    panel_Download[i].Visible = true;
                    lastIndex = i;
                }
                else
                {
                    panel_Download[i].Visible = false;
                }
            }
        }

        /// <summary>
        /// Builds all four levels in one pass from the distinct names at each path position, each
        /// level defaulting to its first name. Then it lists the files under that default path.
        /// Every catalogue path needs at least four parts after DefaultFtpDir.
        /// </summary>
        private void TreeView_init_()
        {
            treeView1.Nodes.Clear();
            levelNames[0] = "";
            levelNames[1] = "";
            levelNames[2] = "";
            levelNames[3] = "";
            foreach (string path in FtpDirList)
            {
                string[] dirs = path.Replace(DefaultFtpDir + "/", "").Split("/".ToCharArray());
                for (int i = 0; i < 4; i++)
                {
                    if (levelNames[i].IndexOf(dirs[i]) < 0)
                    {
                        levelNames[i] = levelNames[i] + dirs[i] + ",";
                    }
                }
            }

            for (int i = 0; i < 4; i++)
            {
                if (i == 3 && treeView1.Nodes[1].Text.IndexOf("國小") < 0)
                {
                    break;
                }
                string[] names = levelNames[i].Split(",".ToCharArray());
                treeView1.Nodes.Add(names[0], names[0], "collapse");
                foreach (string name in names)
                {
                    if (name != "")
                    {
                        treeView1.Nodes[i].Nodes.Add(name, name, "empty");
                    }
                }
            }
            treeView1.ExpandAll();

            listView1.Items.Clear();
            string filter = "";
            if (treeView1.Nodes[1].Text.IndexOf("國小") >= 0)
            {
                filter = treeView1.Nodes[0].Text + "/" + treeView1.Nodes[1].Text + "/" + treeView1.Nodes[2].Text + "/" + treeView1.Nodes[3].Text;
            }
            else
            {
                filter = treeView1.Nodes[0].Text + "/" + treeView1.Nodes[1].Text + "/" + treeView1.Nodes[2].Text;
            }
            foreach (string path in FtpDirList)
            {
                if (path.IndexOf(filter) >= 0)
                {
                    listView1.Items.Add(path, Path.GetFileName(path), Path.GetFileNameWithoutExtension(path));
                }
            }
        }

        /// <summary>
        /// Walks an FTP folder tree depth first. Names without an extension are treated as folders
        /// and listed in turn; .iso and .zip files are added to FtpDirList. Only the top folder's
        /// own listing is returned.
        /// </summary>
        private List<string> GetFtpDirList(string Directory)
        {
            List<string> list = ftpClient.directoryListSimple(Directory + "/");
            foreach (string name in list)
            {
                if (Path.GetExtension(name) == "") //資料夾
                {
                    GetFtpDirList(Directory + "/" + name);
                }
                else
                {
                    foreach (string ext in ExtensionOK)
                    {
                        if (Path.GetExtension(name) == ext)
                        {
                            FtpDirList.Add(Directory + "/" + name);
                            break;
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Parses Info.xml line by line after decrypting each line. "#version$" sets AppVersion
        /// from the text after its 9 characters and "#image$" sets ImageLastModified after its 7.
        /// Every other line is "path,size", split at the first comma into the two parallel lists. A
        /// missing file sets both values to "NoXml".
        /// </summary>
        private void GetFtpList_Xml()
        {
            FtpDirList.Clear();
            FtpSizeList.Clear();
            if (File.Exists(XmlPath))
            {
                string lmPath = Application.StartupPath + "\\sys\\LM.txt";
                using (StreamReader sr = new StreamReader(XmlPath))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        line = line.Replace("\r\n", "");
                        line = aesDecrypt_normal(line, "<INFOXML_KEY>", "<INFOXML_IV>");
                        if (line.IndexOf("#version$") >= 0)
                        {
                            AppVersion = line.Substring(9);
                        }
                        else if (line.IndexOf("#image$") >= 0)
                        {
                            ImageLastModified = line.Substring(7);
                            if (!File.Exists(lmPath))
                            {
                                ImageCurrent = "";
                            }
                            else
                            {
                                using (StreamReader lmReader = new StreamReader(lmPath))
                                {
                                    ImageCurrent = lmReader.ReadLine();
                                }
                                // LM.txt holds "NoXml" when the covers were fetched while Info.xml
                                // was missing. It is replaced with the real stamp, so the next
                                // comparison in Init_Server finds the stamps equal.
                                if (ImageCurrent == "NoXml")
                                {
                                    if (File.Exists(lmPath))
                                    {
                                        File.Delete(lmPath);
                                        Thread.Sleep(200);
                                    }
                                    StreamWriter sw = new StreamWriter(lmPath);
                                    sw.Write(ImageLastModified);
                                    sw.Close();
                                }
                            }
                        }
                        else
                        {
                            FtpDirList.Add(line.Substring(0, line.IndexOf(",")));
                            FtpSizeList.Add(line.Substring(line.IndexOf(",") + 1));
                        }
                    }
                }
            }
            else
            {
                ImageLastModified = "NoXml";
                AppVersion = "NoXml";
            }
        }

        /// <summary>
        /// Looks up the size listed next to an exact catalogue path. An unknown path gives 0, and a
        /// non-numeric size text throws.
        /// </summary>
        private long GetFtpFileSize(string FilePath)
        {
            for (int i = 0; i < FtpDirList.Count; i++)
            {
                if (FtpDirList[i] == FilePath)
                {
                    return Convert.ToInt64(FtpSizeList[i]);
                }
            }
            return 0;
        }

        /// <summary>
        /// Follows a path such as "a\b\c" down the tree by node Text. It returns the deepest node
        /// matched, so for "a\b\x" it returns b. Once a part fails to match, the remaining parts
        /// are ignored. It returns null when the first part matches no top-level node.
        /// </summary>
        private TreeNode GetTreeNode(string dir)
        {
            dir = dir.Replace("\\", "/");
            string[] names = dir.Split("/".ToCharArray());
            TreeNode node = null;
            bool found = false;
            for (int i = 0; i < names.Length; i++)
            {
                if (i == 0)
                {
                    found = false;
                    for (int j = 0; j < treeView1.GetNodeCount(false); j++)
                    {
                        if (treeView1.Nodes[j].Text == names[i])
                        {
                            node = treeView1.Nodes[j];
                            found = true;
                            break;
                        }
                    }
                }
                else if (found)
                {
                    found = false;
                    for (int j = 0; j < node.GetNodeCount(false); j++)
                    {
                        if (node.Nodes[j].Text == names[i])
                        {
                            node = node.Nodes[j];
                            found = true;
                            break;
                        }
                    }
                }
            }
            return node;
        }

        /// <summary>
        /// When signed in, it tells running and paused FTP workers to stop by creating S markers,
        /// and stops extraction workers. It then saves app.ini and DL.ini and cancels the progress
        /// worker. Last, it ends every other process whose name contains the fixed fragment.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Login_OK)
            {
                //通知下載程式終止
                for (int i = 0; i < label_Status.Count; i++)
                {
                    if (label_Status[i].Text == "下載中" || label_Status[i].Text == "暫停")
                    {
                        if (label_Status[i].Text == "下載中")
                        {
                            Log(TeacherID, label_FileName[i].Text, "中斷下載");
                        }
                        FileStream fs = File.Create(TempDir + "\\S" + i.ToString() + ".tmp");
                        fs.Close();
                    }
                }

                for (int i = 0; i < process_extract.Count; i++)
                {
                    try
                    {
                        // Only when Kill does not throw is the row put back to DL.ini state 2 and
                        // removed from the installed list. An ended or never-started worker leaves
                        // both lists unchanged.
                        process_extract[i].Kill();
                        for (int j = 0; j < DownloadIniList.Count; j++)
                        {
                            if (DownloadIniList[j].StartsWith(label_FileName[i].Text + ","))
                            {
                                DownloadIniList[j] = DownloadIniList[j].Substring(0, DownloadIniList[j].IndexOf(",")) + ",2";
                                break;
                            }
                        }
                        foreach (string file in FileIniList)
                        {
                            if (file == (string)label_FileName[i].Tag)
                            {
                                // The break right after Remove stops the foreach from continuing
                                // over the changed list.
                                FileIniList.Remove(file);
                                break;
                            }
                        }
                    }
                    catch
                    {
                    }
                    process_extract[i].Dispose();
                    process_extract[i].Close();
                }

                // Both files are written after the changes above, so an interrupted install is
                // saved as "downloaded, not installed".
                StreamWriter sw = new StreamWriter(AppIniPath);
                foreach (string file in FileIniList)
                {
                    sw.Write(aesEncrypt_normal(file, "<APPINI_KEY>", "<APPINI_IV>") + "\r\n");
                }
                sw.Close();

                sw = new StreamWriter(DownloadIniPath);
                foreach (string item in DownloadIniList)
                {
                    sw.Write(aesEncrypt_normal(item, "<DLINI_KEY>", "<DLINI_IV>") + "\r\n");
                }
                sw.Close();

                BW_UpdateProgress.CancelAsync();
                BW_UpdateProgress.Dispose();
            }
            ClearProcess(false);
        }

        /// <summary>
        /// Only level nodes (those without a parent) swap between the "expand" and "collapse"
        /// icons.
        /// </summary>
        private void treeView1_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Node.Parent == null)
            {
                e.Node.ImageKey = "expand";
            }
        }

        private void treeView1_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Node.Parent == null)
            {
                e.Node.ImageKey = "collapse";
            }
        }

        /// <summary>
        /// Hovering shows a tab's highlighted image. Leaving restores the plain image only if that
        /// tab's panel is not the one showing.
        /// </summary>
        private void btn_sheet1_MouseEnter(object sender, EventArgs e)
        {
            btn_sheet1.Image = imageList_SwitchMain.Images[3];
        }

        private void btn_sheet2_MouseEnter(object sender, EventArgs e)
        {
            btn_sheet2.Image = imageList_SwitchMain.Images[4];
        }

        private void btn_sheet3_MouseEnter(object sender, EventArgs e)
        {
            btn_sheet3.Image = imageList_SwitchMain.Images[5];
        }

        private void btn_sheet1_MouseLeave(object sender, EventArgs e)
        {
            if (!Panel_Main.Visible)
            {
                btn_sheet1.Image = imageList_SwitchMain.Images[0];
            }
        }

        private void btn_sheet2_MouseLeave(object sender, EventArgs e)
        {
            if (!panel_MainDownload.Visible)
            {
                btn_sheet2.Image = imageList_SwitchMain.Images[1];
            }
        }

        private void btn_sheet3_MouseLeave(object sender, EventArgs e)
        {
            if (!Panel_Main2.Visible)
            {
                btn_sheet3.Image = imageList_SwitchMain.Images[2];
            }
        }

        /// <summary>
        /// The Browse and Download tabs need a sign-in and offer to start one. The Installed tab in
        /// btn_sheet3_Click is always available.
        /// </summary>
        private void btn_sheet1_Click(object sender, EventArgs e)
        {
            if (Login_OK)
            {
                Panel_Main.Visible = true;
                panel_MainDownload.Visible = false;
                Panel_Main2.Visible = false;
            }
            else
            {
                DialogResult result = MessageBox.Show("此功能需登入才能執行\r\n是否執行登入動作?", "", MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                {
                    Login();
                }
            }
        }

        private void btn_sheet2_Click(object sender, EventArgs e)
        {
            if (Login_OK)
            {
                Panel_Main.Visible = false;
                panel_MainDownload.Visible = true;
                Panel_Main2.Visible = false;
            }
            else
            {
                DialogResult result = MessageBox.Show("此功能需登入才能執行\r\n是否執行登入動作?", "", MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                {
                    Login();
                }
            }
        }

        private void btn_sheet3_Click(object sender, EventArgs e)
        {
            if (FileIniList.Count > 0)
            {
                ListView2_filter("");
            }
            Panel_Main.Visible = false;
            panel_MainDownload.Visible = false;
            Panel_Main2.Visible = true;
        }

        private void btn_filter_Click(object sender, EventArgs e)
        {
            if (FileIniList.Count > 0)
            {
                ListView2_filter(textBox_filter.Text);
            }
        }

        /// <summary>
        /// Whenever one of the three panels becomes visible, its tab image is highlighted and the
        /// other two are reset.
        /// </summary>
        private void Panel_Main_VisibleChanged(object sender, EventArgs e)
        {
            if (Panel_Main.Visible)
            {
                btn_sheet1.Image = imageList_SwitchMain.Images[3];
                btn_sheet2.Image = imageList_SwitchMain.Images[1];
                btn_sheet3.Image = imageList_SwitchMain.Images[2];
            }
        }

        private void panel_MainDownload_VisibleChanged(object sender, EventArgs e)
        {
            if (panel_MainDownload.Visible)
            {
                btn_sheet1.Image = imageList_SwitchMain.Images[0];
                btn_sheet2.Image = imageList_SwitchMain.Images[4];
                btn_sheet3.Image = imageList_SwitchMain.Images[2];
            }
        }

        private void Panel_Main2_VisibleChanged(object sender, EventArgs e)
        {
            if (Panel_Main2.Visible)
            {
                btn_sheet1.Image = imageList_SwitchMain.Images[0];
                btn_sheet2.Image = imageList_SwitchMain.Images[1];
                btn_sheet3.Image = imageList_SwitchMain.Images[5];
            }
        }

        private void comboBox_DLfilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            DownloadList_filter(comboBox_DLfilter.Text);
        }

        /// <summary>
        /// Sends a usage record by opening LogURL + user + "%23%23%23" + item + "%23%23%23" +
        /// action in the hidden log browser. "%23" is the URL escape for "#". The Uri round trip
        /// escapes the remaining characters.
        /// </summary>
        private void Log(string UserID, string BookID, string Action)
        {
            if (LogURL != "")
            {
                string url = LogURL + UserID + "%23%23%23" + BookID + "%23%23%23" + Action;
                Uri uri = new Uri(url);
                url = uri.AbsoluteUri;
                webBrowser_log.Navigate(url);
            }
        }

        /// <summary>
        /// Removes the item from FileIniList and from the view only. The unpacked folder stays, and
        /// app.ini keeps the item until the next time it is written.
        /// </summary>
        private void listView2_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete && listView2.SelectedItems.Count > 0)
            {
                DialogResult result = MessageBox.Show("確定刪除檔案?", "警告", MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                {
                    FileIniList.RemoveAt(FileIniList.IndexOf(listView2.SelectedItems[0].Name));
                    listView2.SelectedItems[0].Remove();
                }
            }
        }

        /// <summary>
        /// Same as ftp.HttpDownloadFile_simple: deletes any existing target, then copies the
        /// response from the full URL.
        /// </summary>
        public void HttpDownloadFile(string SourceURL, string TargetPath)
        {
            int bufferSize = 2048;
            FileStream localFileStream = null;
            FileInfo fi = new FileInfo(TargetPath);
            if (fi.Exists)
            {
                fi.Delete();
            }
            localFileStream = new FileStream(TargetPath, FileMode.Create);
            try
            {
                HttpWebRequest http = WebRequest.Create(SourceURL) as HttpWebRequest;
                Stream httpStream = http.GetResponse().GetResponseStream();
                byte[] byteBuffer = new byte[bufferSize];
                int bytesRead = httpStream.Read(byteBuffer, 0, bufferSize);
                while (bytesRead > 0)
                {
                    localFileStream.Write(byteBuffer, 0, bytesRead);
                    bytesRead = httpStream.Read(byteBuffer, 0, bufferSize);
                }
                localFileStream.Flush();
                localFileStream.Close();
            }
            catch (Exception)
            {
                localFileStream.Close();
            }
        }

        /// <summary>
        /// Makes one pass over the work list. "D,3,x.iso" reports row 3's downloaded size in
        /// kilobytes. "E,3,x.iso" reports the count of files plus folders created so far under the
        /// install folder. The first pass after start has an empty list and ends at once;
        /// RunWorkerCompleted then fills the list and starts the next pass.
        /// </summary>
        private void BW_UpdateProgress_DoWork(object sender, DoWorkEventArgs e)
        {
            foreach (string item in UpdateProgressList)
            {
                try
                {
                    //格式: 類型(D下載/E解壓縮),編號,檔名
                    string[] values = item.Split(",".ToCharArray());
                    if (values[0] == "D")
                    {
                        if (File.Exists(DefaultSaveDir + "\\" + values[2]))
                        {
                            FileInfo fi = new FileInfo(DefaultSaveDir + "\\" + values[2]);
                            UpdateProgressIndex = Convert.ToInt32(values[1]);
                            BW_UpdateProgress.ReportProgress(Convert.ToInt32(fi.Length / 1024), UpdateProgressIndex);
                        }
                    }
                    else if (values[0] == "E")
                    {
                        string installDir = FinalFileDir + "\\" + Path.GetFileNameWithoutExtension(values[2]);
                        if (Directory.Exists(installDir))
                        {
                            DirectoryInfo di = new DirectoryInfo(installDir);
                            int count = di.GetFiles("*", SearchOption.AllDirectories).Length + di.GetDirectories("*", SearchOption.AllDirectories).Length;
                            UpdateProgressIndex = Convert.ToInt32(values[1]);
                            BW_UpdateProgress.ReportProgress(count, UpdateProgressIndex);
                        }
                    }
                    // Waits 100 ms between entries so the disk scans do not run back to back.
                    Thread.Sleep(100);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread. A value above the bar's Maximum throws, and the error is ignored,
        /// so the bar stays where it was.
        /// </summary>
        private void BW_UpdateProgress_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                progressbar[(int)e.UserState].Value = e.ProgressPercentage;
                progressbar[(int)e.UserState].Refresh();
            }
            catch
            {
            }
        }

        /// <summary>
        /// While signed in, it rebuilds the work list from the rows that are downloading, paused or
        /// installing, then starts another pass. After sign-out it stops looping and marks every
        /// "安裝中" row as "完成" with a full bar.
        /// </summary>
        private void BW_UpdateProgress_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (Login_OK)
            {
                try
                {
                    UpdateProgressList.Clear();
                    foreach (string[] item in DLingList)
                    {
                        int index = Convert.ToInt16(item[3]);
                        if (label_Status[index].Text == "下載中" || label_Status[index].Text == "暫停")
                        {
                            UpdateProgressList.Add("D," + index.ToString() + "," + label_FileName[index].Text);
                        }
                        else if (label_Status[index].Text == "安裝中")
                        {
                            UpdateProgressList.Add("E," + index.ToString() + "," + label_FileName[index].Text);
                        }
                    }
                }
                catch
                {
                }
                BW_UpdateProgress.RunWorkerAsync();
            }
            else if (!Login_first)
            {
                UpdateProgressList.Clear();
                for (int i = 0; i < label_Status.Count; i++)
                {
                    if (label_Status[i].Text == "安裝中")
                    {
                        label_Status[i].Text = "完成";
                        progressbar[i].Value = progressbar[i].Maximum;
                    }
                }
            }
        }

        private void Btn_Login_Click(object sender, EventArgs e)
        {
            Login();
        }

        /// <summary>
        /// Shows the sign-in browser and hides the three panels. timer_web and
        /// webBrowser1_Navigated carry the flow on from there.
        /// </summary>
        private void Login()
        {
            Btn_Login.Visible = false;
            webBrowser1.Visible = true;
            webBrowser1.Navigate(LoginURL);
            Panel_Main.Visible = false;
            Panel_Main2.Visible = false;
            panel_MainDownload.Visible = false;
        }

        private void Btn_Logout_Click(object sender, EventArgs e)
        {
            Btn_Login.Visible = true;
            Btn_Logout.Visible = false;
            pictureBox_loading.Visible = false;
            Panel_Main.Visible = false;
            Panel_Main2.Visible = true;
            panel_MainDownload.Visible = false;

            // Clicks the page's sign-out confirmation by its button text.
            HtmlElementCollection buttons = webBrowser1.Document.GetElementsByTagName("button");
            foreach (HtmlElement button in buttons)
            {
                if (button.InnerText == "確定登出")
                {
                    button.InvokeMember("click");
                }
            }

            // Both ini files are saved before the extraction workers are stopped. The state
            // changes made below reach DL.ini only at the next save, such as on closing.
            StreamWriter sw = new StreamWriter(AppIniPath);
            foreach (string file in FileIniList)
            {
                sw.Write(aesEncrypt_normal(file, "<APPINI_KEY>", "<APPINI_IV>") + "\r\n");
            }
            sw.Close();

            sw = new StreamWriter(DownloadIniPath);
            foreach (string item in DownloadIniList)
            {
                sw.Write(aesEncrypt_normal(item, "<DLINI_KEY>", "<DLINI_IV>") + "\r\n");
            }
            sw.Close();

            for (int i = 0; i < process_extract.Count; i++)
            {
                try
                {
                    process_extract[i].Kill();
                    panel_Download[i].BackColor = Color.LightBlue;
                    btn_install[i].Enabled = true;
                    btn_delete[i].Enabled = true;
                    for (int j = 0; j < DownloadIniList.Count; j++)
                    {
                        if (DownloadIniList[j].StartsWith(label_FileName[i].Text + ","))
                        {
                            DownloadIniList[j] = DownloadIniList[j].Substring(0, DownloadIniList[j].IndexOf(",")) + ",2";
                            break;
                        }
                    }
                    foreach (string file in FileIniList)
                    {
                        if (file == (string)label_FileName[i].Tag)
                        {
                            FileIniList.Remove(file);
                            break;
                        }
                    }
                }
                catch
                {
                }
            }

            // Clearing the tree and list together with Login_OK = false means the next sign-in
            // rebuilds them through TreeView_init.
            listView1.Clear();
            treeView1.Nodes.Clear();
            Login_OK = false;
        }

        /// <summary>
        /// The connection flags returned by the call are ignored; only the result is used.
        /// </summary>
        public static bool IsConnectedToInternet()
        {
            int Desc;
            return InternetGetConnectedState(out Desc, 0);
        }

        /// <summary>
        /// Asks WMI for each processor's AddressWidth and returns the last one seen as text ("32"
        /// or "64"). Any failure returns the empty string.
        /// </summary>
        private string Distinguish64or32System()
        {
            try
            {
                string returnVal = string.Empty;
                ConnectionOptions oConn = new ConnectionOptions();
                ManagementScope oMs = new ManagementScope("//localhost", oConn);
                //取得CPU資訊
                ObjectQuery oQuery = new ObjectQuery("select AddressWidth from Win32_Processor");
                //executing the query
                ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(oMs, oQuery);
                ManagementObjectCollection oReturnCollection = oSearcher.Get();
                //CPU可能不只一颗 
                foreach (ManagementObject oReturn in oReturnCollection)
                {
                    //CPU位元
                    returnVal = oReturn["AddressWidth"].ToString();
                }
                //返回作業系統版本類型
                return returnVal;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Runs only when AppVersion contains "V", so a missing catalogue ("NoXml") never triggers
        /// an update. After the user agrees, it downloads and unpacks the update package through an
        /// E worker, copies in the new executable and its config, and updates the desktop shortcut.
        /// It then starts the new copy and sets AppExit.
        /// </summary>
        private void BW_UpdateApp_DoWork(object sender, DoWorkEventArgs e)
        {
            if (AppVersion.IndexOf("V") >= 0)
            {
                if (AppVersion != AppVersion_this)
                {
                    DialogResult result = MessageBox.Show("目前程式版本非最新版\r\n是否下載最新版本?", "更新通知", MessageBoxButtons.YesNo);
                    if (result == DialogResult.Yes)
                    {
                        AppExit = true; //結束程式

                        string DownloadDir = Application.StartupPath;
                        ftpClient.HttpDownloadFile_simple(HttpIP + SetupZipPath, DownloadDir + "\\Update.zip");

                        if (Directory.Exists(DownloadDir + "\\Update"))
                        {
                            Directory.Delete(DownloadDir + "\\Update", true);
                        }

                        Directory.CreateDirectory(DownloadDir + "\\Update");

                        Process ProcessExtract = new Process();
                        ProcessExtract.StartInfo.FileName = ExtractorPath;
                        ProcessExtract.StartInfo.Arguments = "E" + aesEncrypt_normal(DownloadDir + "\\Update.zip," + DownloadDir + "\\Update", "<EXTRACT_KEY>", "<EXTRACT_IV>");
                        ProcessExtract.StartInfo.WorkingDirectory = Path.GetDirectoryName(ExtractorPath);
                        ProcessExtract.Start();

                        while (!ProcessExtract.HasExited)
                        {
                            Thread.Sleep(200);
                        }

                        ProcessExtract = null;
                        File.Delete(DownloadDir + "\\Update.zip");
                        // A running executable cannot be overwritten on Windows. So when this
                        // process already has the fixed file name, the new build is saved under
                        // that name plus "_" and started from there. Otherwise the fixed name is
                        // free to replace.
                        if (Path.GetFileName(Application.ExecutablePath) == "MitaNex.exe") //開登入reset檔案後打開它
                        {
                            File.Copy(DownloadDir + "\\Update\\sys\\MitaNex.exe", Application.StartupPath + "\\MitaNex_.exe", true);
                            File.Copy(DownloadDir + "\\Update\\sys\\MitaNex.exe.config", Application.StartupPath + "\\MitaNex_.exe.config", true);
                            appShortcutToDesktop(Application.StartupPath + "\\MitaNex_.exe");
                            Thread.Sleep(500);
                            Process.Start(Path.Combine(Application.StartupPath, "MitaNex_.exe"));
                        }
                        else
                        {
                            //複製 替換 exe,關閉程式
                            File.Copy(DownloadDir + "\\Update\\sys\\MitaNex.exe", Application.StartupPath + "\\MitaNex.exe", true);
                            File.Copy(DownloadDir + "\\Update\\sys\\MitaNex.exe.config", Application.StartupPath + "\\MitaNex.exe.config", true);
                            appShortcutToDesktop(Application.StartupPath + "\\MitaNex.exe");
                            Thread.Sleep(500);
                            Process.Start(Path.Combine(Application.StartupPath, "MitaNex.exe"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Closes this copy after the new one has been started.
        /// </summary>
        private void BW_UpdateApp_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (AppExit)
            {
                Application.Exit();
            }
        }

        private void label_TeacherName_MouseClick(object sender, MouseEventArgs e)
        {
        }

        private void pictureBox_baner_MouseEnter(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Moves one advertisement across the banner. With the argument "NoData", used only for the
        /// first start, it just sets the index to -1. Otherwise it reports steps 0 to 335 every 100
        /// ms (about 33.6 seconds) and then waits 5 seconds.
        /// </summary>
        private void BW_PlayAD_DoWork(object sender, DoWorkEventArgs e)
        {
            if ((string)e.Argument != "NoData")
            {
                for (int i = 0; i < 336; i++)
                {
                    Thread.Sleep(100);
                    BW_PlayAD.ReportProgress(i);
                }
                Thread.Sleep(5 * 1000); //休息5秒後重跑
            }
            else
            {
                CurrentADIndex = -1;
            }
        }
        private void BW_PlayAD_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // x = 1008 − 3 × step, so step 0 places the label at 1008 and step 335 at 3. The label
            // moves from right to left.
            this.label_AD.Location = new System.Drawing.Point(1008 - e.ProgressPercentage * 3, 0);
        }
        /// <summary>
        /// Moves to the next advertisement, wrapping to 0 after the last. It shows the text before
        /// the first comma and starts the next run with no argument, which scrolls it.
        /// </summary>
        private void BW_PlayAD_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            CurrentADIndex++;
            if (CurrentADIndex > AD_List.Count - 1)
            {
                CurrentADIndex = 0;
            }
            this.label_AD.Location = new System.Drawing.Point(1008, 0);
            // Everything after the first comma is the link, so an advertisement's text cannot
            // contain a comma.
            this.label_AD.Text = AD_List[CurrentADIndex].Substring(0, AD_List[CurrentADIndex].IndexOf(","));

            BW_PlayAD.RunWorkerAsync();
        }

        /// <summary>
        /// Parses a page that must begin with "#Count$N#Count_END$". For each i from 1 to N, it
        /// reads the text between "#ADi$" and "#ADi_END$" and the link between "#LINKi$" and
        /// "#LINKi_END$". "#AD1$x#AD1_END$#LINK1$y#LINK1_END$" adds "x,y". It then builds the
        /// banner strip and starts the player.
        /// </summary>
        private void webBrowser_AD_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            string allDATA = webBrowser_AD.DocumentText;
            string str = "";
            if (allDATA.IndexOf("#Count$") == 0)
            {
                str = allDATA.Substring(allDATA.IndexOf("#Count$") + 7);
                str = str.Substring(0, str.IndexOf("#Count_END$"));
                int ADCnt = Convert.ToInt32(str);
                if (ADCnt > 0)
                {
                    for (int i = 1; i <= ADCnt; i++)
                    {
                        string ADString = "";
                        str = allDATA.Substring(allDATA.IndexOf("#AD" + i.ToString() + "$") + ("#AD" + i.ToString() + "$").Length);
                        str = str.Substring(0, str.IndexOf("#AD" + i.ToString() + "_END$"));

                        ADString = str + ",";

                        str = allDATA.Substring(allDATA.IndexOf("#LINK" + i.ToString() + "$") + ("#LINK" + i.ToString() + "$").Length);
                        str = str.Substring(0, str.IndexOf("#LINK" + i.ToString() + "_END$"));

                        ADString += str;

                        AD_List.Add(ADString);
                    }


                    PictureBox panel_AD = new PictureBox();
                    pictureBox_baner.Controls.Add(panel_AD);
                    panel_AD.Location = new System.Drawing.Point(0, 0);
                    panel_AD.Size = new System.Drawing.Size(pictureBox_baner.Size.Width, 22);
                    // Alpha 160 makes a half-transparent white strip, 22 pixels high, across the
                    // top of the banner.
                    panel_AD.BackColor = Color.FromArgb(160, 255, 255, 255);

                    this.label_AD = new System.Windows.Forms.Label();
                    panel_AD.Controls.Add(this.label_AD);
                    this.label_AD.AutoSize = true;
                    this.label_AD.Location = new System.Drawing.Point(1008, 0);
                    this.label_AD.Font = new System.Drawing.Font("微軟正黑體", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 136);
                    this.label_AD.BackColor = System.Drawing.Color.Transparent;
                    this.label_AD.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                    this.label_AD.Text = "";

                    this.label_AD.Click += new System.EventHandler(this.AD_Click);
                    this.label_AD.Cursor = Cursors.Hand;

                    BW_PlayAD.RunWorkerAsync("NoData");
                }
            }
        }

        /// <summary>
        /// Opens the current advertisement's link in the default browser only if it is an absolute
        /// http or https address.
        /// </summary>
        private void AD_Click(object sender, EventArgs e)
        {
            string link = AD_List[CurrentADIndex].Substring(AD_List[CurrentADIndex].IndexOf(",") + 1);
            Uri linkUri;
            if (Uri.TryCreate(link, UriKind.Absolute, out linkUri) && (linkUri.Scheme == Uri.UriSchemeHttp || linkUri.Scheme == Uri.UriSchemeHttps))
            {
                System.Diagnostics.Process.Start(linkUri.AbsoluteUri);
            }
        }
        /// <summary>
        /// Creates or replaces a desktop shortcut with a fixed name that points to ExePath and uses
        /// its folder as the working directory. Windows Script Host writes the shortcut data into
        /// the file.
        /// </summary>
        private static void appShortcutToDesktop(string ExePath)
        {
            string shortcutPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\康軒載即便" + ".lnk";
            if (!File.Exists(shortcutPath))
            {
                File.Create(shortcutPath).Close();
            }
            else
            {
                File.Delete(shortcutPath);
                Thread.Sleep(200);
                File.Create(shortcutPath).Close();
            }

            IWshRuntimeLibrary.WshShell wsh = new IWshRuntimeLibrary.WshShellClass();
            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(shortcutPath);
            shortcut.TargetPath = ExePath;
            shortcut.WorkingDirectory = Path.GetDirectoryName(ExePath);
            shortcut.Description = "";
            shortcut.Save();
        }

        private static bool IsAdmin()
        {
            WindowsIdentity wi = WindowsIdentity.GetCurrent();

            WindowsPrincipal wp = new WindowsPrincipal(wi);

            return wp.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Reads the Internet Explorer version values from the registry and keeps the highest major
        /// number. It turns that into a browser-emulation value and saves it for this executable's
        /// name. 11 gives 11001, 9 gives 9999 and 8 gives 8888; 7 or less gives 7000. A missing
        /// value reads as "0", and a missing key gives an empty string that fails parsing.
        /// </summary>
        private void SetIEVer()
        {
            try
            {
                string fileName = System.Diagnostics.Process.GetCurrentProcess().MainModule.ModuleName;

                string regKeyAppPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Internet Explorer";

                string[] subKeys ={ @"svcVersion",
                                 @"svcUpdateVersion",
                                   @"Version",
                                   @"W2kVersion" };

                int ieVer = 0;
                for (int i = 0; i < subKeys.Length; i++)
                {
                    object objVal = Microsoft.Win32.Registry.GetValue(
                                    regKeyAppPath, subKeys[i], "0");
                    string strVal = Convert.ToString(objVal);
                    if (strVal != null)
                    {
                        // "11.0.9600" is cut at the first dot to "11" before parsing.
                        int iPos = strVal.IndexOf('.');
                        if (iPos > 0)
                            strVal = strVal.Substring(0, iPos);

                        int res = 0;
                        if (int.TryParse(strVal, out res))
                            ieVer = Math.Max(ieVer, res);
                    }
                }

                int lower10digit;
                if (ieVer > 9)
                {
                    lower10digit = ieVer * 1000 + 1;
                }
                else if (ieVer > 7)
                {
                    lower10digit = ieVer * 1111;
                }
                else
                {
                    lower10digit = 7000;
                }

                // A DWORD under FEATURE_BROWSER_EMULATION named after the executable sets the
                // rendering mode that WebBrowser controls in this process use.
                Microsoft.Win32.Registry.SetValue(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Internet Explorer\MAIN\FeatureControl\FEATURE_BROWSER_EMULATION",
                    fileName, lower10digit,
                    Microsoft.Win32.RegistryValueKind.DWord);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Ends every process whose name contains the fixed fragment. With ClearAll false this
        /// process is skipped. Workers are started from this executable, so they share its process
        /// name. Errors, such as a process that has already ended, are ignored.
        /// </summary>
        private static void ClearProcess(bool ClearAll)
        {
            Process[] Pro = Process.GetProcesses();
            int thisid = Process.GetCurrentProcess().Id;
            for (int i = 0; i < Pro.Length; i++)
            {
                if (Pro[i].ProcessName.IndexOf("MitaNex") >= 0)
                {
                    if ((Pro[i].Id != thisid && !ClearAll) || (ClearAll))
                    {
                        try { Pro[i].Kill(); }
                        catch { }
                    }
                }
            }
        }


    }
}
