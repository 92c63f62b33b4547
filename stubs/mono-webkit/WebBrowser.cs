// Stand-in for the browser engine that Mono's WebBrowser control hosts (chosen with
// MONO_BROWSER_ENGINE=webkit). It renders nothing: Navigation.Go loads an absolute URL with
// WebRequest, so http_proxy applies (an https page is asked for as plain http), keeps the text as
// the document and raises LoadCommited and LoadFinished on the UI thread, as a browser does.
// The document answers GetElementById and GetElementsByTagName from the page's markup.
// Members the program does not reach throw NotImplementedException.
using System;
using System.IO;
using System.Net;
using System.Threading;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    public class WebBrowser : IWebBrowser, INavigation
    {
        private Element document;

        public bool Load(IntPtr handle, int width, int height) { return true; }
        public void Shutdown() { }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        public void Activate() { }
        public void Deactivate() { }
        public void Resize(int width, int height) { }
        public bool Initialized { get { return true; } }
        public bool Offline { get { return false; } set { } }
        public IWindow Window { get { return null; } }
        public IDocument Document { get { return document; } }
        public INavigation Navigation { get { return this; } }

        public void Go(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return;
            }
            SynchronizationContext ui = SynchronizationContext.Current ?? new SynchronizationContext();
            ThreadPool.QueueUserWorkItem(delegate
            {
                string page = Fetch(uri);
                ui.Post(delegate
                {
                    document = new Element(url, page);
                    if (LoadCommited != null) LoadCommited(this, new LoadCommitedEventArgs(url));
                    if (LoadFinished != null) LoadFinished(this, new LoadFinishedEventArgs(url));
                }, null);
            });
        }

        private static string Fetch(Uri uri)
        {
            string url = uri.Scheme == Uri.UriSchemeHttps ? "http" + uri.AbsoluteUri.Substring(5) : uri.AbsoluteUri;
            try
            {
                using (WebResponse response = WebRequest.Create(url).GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException)
            {
                return "";
            }
        }

        public void Go(string url, LoadFlags flags) { Go(url); }
        /// <summary>
        /// Reload does nothing here, not even fetching the page again, unlike a browser, which
        /// loads the current page anew.
        /// </summary>
        public void Reload() { }
        public void Reload(ReloadOption option) { }
        /// <summary>
        /// Stop does nothing: a fetch already queued by Go still finishes, replaces the document
        /// and raises its events, whereas a browser's Stop cancels the load.
        /// </summary>
        public void Stop() { }
        public bool Back() { throw new NotImplementedException(); }
        public bool Forward() { throw new NotImplementedException(); }
        public void Go(int index) { throw new NotImplementedException(); }
        public void Go(int index, bool relative) { throw new NotImplementedException(); }
        public void Home() { throw new NotImplementedException(); }
        /// <summary>
        /// No history is kept, so these stay false after any number of navigations, unlike a
        /// browser.
        /// </summary>
        public bool CanGoBack { get { return false; } }
        public bool CanGoForward { get { return false; } }
        public int HistoryCount { get { throw new NotImplementedException(); } }

        public void ExecuteScript(string script) { throw new NotImplementedException(); }
        public void Render(byte[] data) { throw new NotImplementedException(); }
        public void Render(string html) { throw new NotImplementedException(); }
        public void Render(string html, string uri, string contentType) { throw new NotImplementedException(); }

        public event AlertEventHandler Alert;
        public event ContextMenuEventHandler ContextMenuShown;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event EventHandler Focus;
        public event NodeEventHandler KeyDown;
        public event NodeEventHandler KeyPress;
        public event NodeEventHandler KeyUp;
        public event LoadCommitedEventHandler LoadCommited;
        public event LoadFinishedEventHandler LoadFinished;
        public event LoadStartedEventHandler LoadStarted;
        public event NodeEventHandler MouseClick;
        public event NodeEventHandler MouseDoubleClick;
        public event NodeEventHandler MouseDown;
        public event NodeEventHandler MouseEnter;
        public event NodeEventHandler MouseLeave;
        public event NodeEventHandler MouseMove;
        public event NodeEventHandler MouseUp;
        public event NavigationRequestedEventHandler NavigationRequested;
        public event Mono.WebBrowser.ProgressChangedEventHandler ProgressChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event StatusChangedEventHandler StatusChanged;
    }
}
