// Stand-in for the browser engine (renderer): one loaded page, its DOM (AngleSharp) and
// its script engine (AngleSharp.Js on Jint). It draws nothing.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AngleSharp;
using AngleSharp.Browser;
using AngleSharp.Dom;
using AngleSharp.Io;
using AngleSharp.Js;
using AngleSharp.Scripting;
using Jint;
using Jint.Native;
using Jint.Runtime;

namespace Mono.WebKit
{
    /// <summary>
    /// Loads one HTML string into an AngleSharp document on the calling thread, replacing the
    /// default scripting, attribute-observer and navigation services with ScriptRunner and a
    /// Jint-based navigation handler, so each script element runs as soon as it is parsed. Before a
    /// script runs, Boot installs the boot script, skipping the document it last booted. Run, Eval,
    /// Call, CallMethod and RunBodyOnLoad all pass script work through Run, which writes Jint and
    /// parse errors to stderr and returns the default value. Unlike a browser, alert and confirm
    /// show no dialog, confirm always answers true, and nothing is drawn.
    /// </summary>
    class Page
    {
        // Installed before the page's first script: window.external, the page's inline
        // handlers (onclick="..." etc., bound to an element the first time one of its events
        // is dispatched, so that markup added later through innerHTML works too), timers run
        // on the WinForms message loop, and an alert that shows nothing.
        const string BootScript = @"(function (w, d, host) {
    Object.defineProperty(w, 'external', { get: function () { return host.External(); }, configurable: true });
    w.setTimeout = function (f, ms) { return host.SetTimer(f, ms || 0, false); };
    w.setInterval = function (f, ms) { return host.SetTimer(f, ms || 0, true); };
    w.clearTimeout = w.clearInterval = function (id) { host.ClearTimer(id || 0); };
    w.alert = function (s) { host.Log('alert: ' + s); };
    w.confirm = function (s) { host.Log('confirm: ' + s); return true; };
    var cache = {};
    ['click', 'dblclick', 'blur', 'focus', 'change', 'input', 'keypress', 'keydown', 'keyup',
     'mousedown', 'mouseup', 'mouseover', 'mouseout', 'mousemove', 'select', 'submit', 'reset'].forEach(function (t) {
        d.addEventListener(t, function (ev) {
            for (var n = ev.target; n && n.nodeType === 1; n = n.parentNode) {
                if (n['__wk_on' + t])
                    continue;
                n['__wk_on' + t] = true;
                n.addEventListener(t, function (e) {
                    var code = this.getAttribute('on' + t);
                    if (!code)
                        return;
                    var f = cache[code] || (cache[code] = new Function('event', code));
                    var saved = w.event;
                    w.event = e;
                    try {
                        if (f.call(this, e) === false)
                            e.preventDefault();
                    } finally {
                        w.event = saved;
                    }
                });
            }
        }, true);
    });
})(window, document, __wk_host);";

        readonly WebBrowser browser;
        readonly JsScriptingService js = new JsScriptingService();
        readonly Dictionary<int, System.Windows.Forms.Timer> timers = new Dictionary<int, System.Windows.Forms.Timer>();
        AngleSharp.Dom.IDocument booted;
        int timerIds;

        public Page(WebBrowser browser, string html, string url)
        {
            this.browser = browser;
            Html = html;
            Url = url;
            var config = Configuration.Default.WithJs()
                .Without<IAttributeObserver>()
                .Without<IScriptingService>()
                .Without<INavigationHandler>()
                .With(new ScriptRunner(this))
                .With(new JsNavigationHandler(js));
            var context = BrowsingContext.New(config);
            // Parse on this (the UI) thread; no continuation may wait for the message loop.
            var saved = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try {
                Dom = context.OpenAsync(r => r.Content(html)).GetAwaiter().GetResult();
            } finally {
                SynchronizationContext.SetSynchronizationContext(saved);
            }
            Boot(Dom);
        }

        public AngleSharp.Dom.IDocument Dom { get; private set; }
        public string Html { get; private set; }
        public string Url { get; private set; }

        public Engine Jint { get { return js.GetOrCreateJint(Dom); } }

        void Boot(AngleSharp.Dom.IDocument doc)
        {
            if (booted == doc)
                return;
            booted = doc;
            var engine = js.GetOrCreateJint(doc);
            engine.SetValue("__wk_host", new Host(this));
            engine.Execute(BootScript);
            engine.Execute("delete this.__wk_host;");
        }

        // Runs script work, reporting the page's own script errors on stderr the way a
        // browser reports them on its console, without failing the caller. Errors of .NET
        // code called by the script (ObjectForScripting, handlers) reach the caller.
        public T Run<T>(Func<T> work)
        {
            try {
                return work();
            } catch (Exception e) when (e is JintException || e is Acornima.ParseErrorException) {
                Console.Error.WriteLine("mono-webkit: script error: " + e.Message);
                return default(T);
            }
        }

        public void Run(Action work)
        {
            Run<object>(() => { work(); return null; });
        }

        public string Eval(string source)
        {
            return Run(() => ToText(Jint.Evaluate(source)));
        }

        public void RunBodyOnLoad()
        {
            var body = Dom.Body;
            var code = body?.GetAttribute("onload");
            if (!string.IsNullOrEmpty(code))
                Run(() => Jint.Invoke(Jint.Evaluate("(function (event) {\n" + code + "\n})"), Jint.GetValue("window"), new object[] { JsValue.Undefined }));
        }

        // Calls a page function by name (a global function, or "obj.fn").
        public string Call(string name, object[] args)
        {
            return Run(() => {
                var fn = Jint.Evaluate(name);
                return ToText(Jint.Invoke(fn, null, args));
            });
        }

        // Calls a method of an element's script object, e.g. select() or scrollIntoView().
        public string CallMethod(AngleSharp.Dom.INode node, string name, object[] args)
        {
            return Run(() => {
                Jint.SetValue("__wk_target", node);
                var target = Jint.GetValue("__wk_target");
                Jint.Execute("delete this.__wk_target;");
                var fn = target.AsObject().Get(name);
                // HtmlElement.Document.InvokeScript("PageFunction") comes here too.
                if (!(fn is Jint.Native.Function.Function))
                    fn = Jint.Evaluate(name);
                return ToText(Jint.Invoke(fn, target, args));
            });
        }

        static string ToText(JsValue value)
        {
            if (value == null || value.IsUndefined() || value.IsNull())
                return null;
            if (value.IsBoolean())
                return value.AsBoolean() ? "True" : "False";
            if (value.IsNumber())
                return value.AsNumber().ToString(CultureInfo.InvariantCulture);
            return value.ToString();
        }

        // The script side of the stand-in; only the boot script uses it.
        public sealed class Host
        {
            readonly Page page;

            public Host(Page page)
            {
                this.page = page;
            }

            public object External()
            {
                return page.browser.ObjectForScripting;
            }

            public void Log(string text)
            {
                Console.Error.WriteLine("mono-webkit: " + text);
            }

            public int SetTimer(JsValue callback, double ms, bool repeat)
            {
                int id = ++page.timerIds;
                var timer = new System.Windows.Forms.Timer { Interval = Math.Max(1, (int)ms) };
                timer.Tick += (s, e) => {
                    if (!repeat)
                        ClearTimer(id);
                    // A replaced page keeps its timers, and repeating ones go on ticking until
                    // cleared, but their callbacks no longer run; a browser would stop them when
                    // the page unloads.
                    if (page.browser.Page != page)
                        return;
                    page.Run(() => {
                        if (callback.IsString())
                            page.Jint.Evaluate(callback.AsString());
                        else
                            page.Jint.Invoke(callback);
                    });
                };
                page.timers[id] = timer;
                timer.Start();
                return id;
            }

            public void ClearTimer(int id)
            {
                System.Windows.Forms.Timer timer;
                if (page.timers.TryGetValue(id, out timer)) {
                    timer.Stop();
                    timer.Dispose();
                    page.timers.Remove(id);
                }
            }
        }

        // Runs <script> elements synchronously on the parsing thread, after the boot script.
        sealed class ScriptRunner : IScriptingService
        {
            readonly Page page;

            public ScriptRunner(Page page)
            {
                this.page = page;
            }

            public bool SupportsType(string mimeType)
            {
                return ((IScriptingService)page.js).SupportsType(mimeType);
            }

            public Task EvaluateScriptAsync(IResponse response, ScriptOptions options, CancellationToken cancel)
            {
                string source;
                using (var reader = new StreamReader(response.Content, options.Encoding ?? Encoding.UTF8, true))
                    source = reader.ReadToEnd();
                page.Run(() => {
                    page.Boot(options.Document);
                    page.js.EvaluateScript(options.Document, source, options.Element?.Type, options.Element?.Source);
                });
                return Task.FromResult(0);
            }
        }
    }
}
