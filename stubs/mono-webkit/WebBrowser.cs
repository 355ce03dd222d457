// Stand-in for the browser engine (renderer) of Mono's System.Windows.Forms.WebBrowser.
// Mono loads it when MONO_BROWSER_ENGINE=webkit and mono-webkit.dll sits in the program's
// folder. It keeps the page's DOM (AngleSharp), runs the page's scripts (AngleSharp.Js on
// Jint), binds window.external to the control's ObjectForScripting, and draws nothing.

using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    public class WebBrowser : IWebBrowser
    {
        const string BlankPage = "<html><head></head><body></body></html>";

        readonly ConditionalWeakTable<AngleSharp.Dom.INode, Node> wrappers = new ConditionalWeakTable<AngleSharp.Dom.INode, Node>();
        Control control;
        Document document;
        Window window;
        Navigation navigation;
        int loadSerial;

        internal Page Page { get; private set; }

        public bool Load(IntPtr handle, int width, int height)
        {
            control = Control.FromHandle(handle);
            document = new Document(this, null);
            window = new Window(this);
            navigation = new Navigation(this);
            Page = new Page(this, BlankPage, "about:blank");
            return true;
        }

        // The form sets ObjectForScripting after the control is built, so it is read at call time.
        internal object ObjectForScripting
        {
            get { return (control as System.Windows.Forms.WebBrowser)?.ObjectForScripting; }
        }

        internal Node Wrap(AngleSharp.Dom.INode node)
        {
            if (node == null)
                return null;
            if (node is AngleSharp.Dom.IDocument)
                return document;
            return wrappers.GetValue(node, n => n is AngleSharp.Dom.IElement ? new Element(this, n) : new Node(this, n));
        }

        internal Element Wrap(AngleSharp.Dom.IElement element)
        {
            return (Element)Wrap((AngleSharp.Dom.INode)element);
        }

        // Loading a page: like a real engine it completes later, posted to the message loop,
        // so that a DocumentCompleted handler attached after DocumentText= still sees it.
        internal void BeginLoad(string html, string url)
        {
            int serial = ++loadSerial;
            Post(() => {
                if (serial != loadSerial)
                    return;
                var started = new LoadStartedEventArgs(url, "");
                LoadStarted?.Invoke(this, started);
                if (started.Cancel)
                    return;
                Page = new Page(this, html ?? "", url);
                LoadCommited?.Invoke(this, new LoadCommitedEventArgs(url));
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, 100));
                Page.RunBodyOnLoad();
                LoadFinished?.Invoke(this, new LoadFinishedEventArgs(url));
            });
        }

        internal void Navigate(string url)
        {
            if (string.IsNullOrEmpty(url) || url == "about:blank") {
                BeginLoad(BlankPage, "about:blank");
                return;
            }
            Uri uri;
            string path = Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile ? uri.LocalPath : url;
            // Only a local file is read here: any other URL, or a file that does not exist, loads
            // the blank page under that URL, whereas a real engine would fetch the address over
            // the network.
            BeginLoad(File.Exists(path) ? File.ReadAllText(path) : BlankPage, url);
        }

        internal void Reload()
        {
            BeginLoad(Page.Html, Page.Url);
        }

        internal void KeepPage()
        {
            typeof(WebBrowserBase).GetField("documentReady", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(control, true);
        }

        internal void Post(Action action)
        {
            if (control != null && control.IsHandleCreated && !control.IsDisposed)
                control.BeginInvoke(action);
            else
                action();
        }

        #region IWebBrowser

        public bool Initialized { get { return Page != null; } }
        public IWindow Window { get { return window; } }
        public IDocument Document { get { return document; } }
        public bool Offline { get; set; }
        public INavigation Navigation { get { return navigation; } }

        public void Shutdown() { }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        public void Activate() { }
        public void Deactivate() { }
        public void Resize(int width, int height) { }

        public void Render(byte[] data)
        {
            BeginLoad(System.Text.Encoding.UTF8.GetString(data), "about:blank");
        }

        public void Render(string html)
        {
            BeginLoad(html, "about:blank");
        }

        public void Render(string html, string uri, string contentType)
        {
            // contentType is ignored in this stub, so the text is always treated as HTML.
            BeginLoad(html, string.IsNullOrEmpty(uri) ? "about:blank" : uri);
        }

        public void ExecuteScript(string script)
        {
            Page.Eval(script);
        }

#pragma warning disable 0067
        /// <summary>
        /// These input, dialog, status and navigation-request events are declared but never raised
        /// in this stub, unlike a real engine, which raises them as the user and page act.
        /// </summary>
        public event NodeEventHandler KeyDown;
        public event NodeEventHandler KeyPress;
        public event NodeEventHandler KeyUp;
        public event NodeEventHandler MouseClick;
        public event NodeEventHandler MouseDoubleClick;
        public event NodeEventHandler MouseDown;
        public event NodeEventHandler MouseEnter;
        public event NodeEventHandler MouseLeave;
        public event NodeEventHandler MouseMove;
        public event NodeEventHandler MouseUp;
        public event EventHandler Focus;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event AlertEventHandler Alert;
        public event LoadStartedEventHandler LoadStarted;
        public event LoadCommitedEventHandler LoadCommited;
        public event ProgressChangedEventHandler ProgressChanged;
        public event LoadFinishedEventHandler LoadFinished;
        public event StatusChangedEventHandler StatusChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event ContextMenuEventHandler ContextMenuShown;
        public event NavigationRequestedEventHandler NavigationRequested;
#pragma warning restore 0067

        #endregion
    }

    class Navigation : INavigation
    {
        readonly WebBrowser browser;

        public Navigation(WebBrowser browser)
        {
            this.browser = browser;
        }

        /// <summary>
        /// No history is kept in this stub: going back or forward is never possible, and Back,
        /// Forward and Go by index do nothing, unlike a real engine, which records visited pages.
        /// </summary>
        public bool CanGoBack { get { return false; } }
        public bool CanGoForward { get { return false; } }
        public int HistoryCount { get { return 0; } }
        public bool Back() { return false; }
        public bool Forward() { return false; }
        public void Home() { browser.Navigate("about:blank"); }
        public void Reload() { browser.Reload(); }
        // Mono's WebBrowser.Refresh() asks ReloadOption.None (refresh if expired), and Mono calls it
        // from Control.OnEnabledChanged whenever a modal dialog disables or enables the form. A page
        // in memory never expires: it is kept, and the "not ready" mark Refresh() set is undone.
        public void Reload(ReloadOption option)
        {
            if (option == ReloadOption.None)
                browser.KeepPage();
            else
                browser.Reload();
        }
        public void Stop() { }
        public void Go(int index) { }
        public void Go(int index, bool relative) { }
        public void Go(string url) { browser.Navigate(url); }
        public void Go(string url, LoadFlags flags) { browser.Navigate(url); }
    }
}
