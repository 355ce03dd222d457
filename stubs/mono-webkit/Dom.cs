// Stand-in for the browser engine (renderer): Mono.WebBrowser's DOM interfaces over the
// AngleSharp DOM of the current page. It draws nothing: sizes and positions are 0.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AngleSharp.Dom;
using AngleSharp.Dom.Events;
using AngleSharp.Html.Dom;
using Mono.WebBrowser.DOM;
using DomEvent = AngleSharp.Dom.Events.Event;
using INode = Mono.WebBrowser.DOM.INode;
using IElement = Mono.WebBrowser.DOM.IElement;
using IDocument = Mono.WebBrowser.DOM.IDocument;
using IWindow = Mono.WebBrowser.DOM.IWindow;
using NodeType = Mono.WebBrowser.DOM.NodeType;
using INodeList = Mono.WebBrowser.DOM.INodeList;
using IDocumentType = Mono.WebBrowser.DOM.IDocumentType;

namespace Mono.WebKit
{
    class Node : INode
    {
        protected readonly WebBrowser browser;
        readonly AngleSharp.Dom.INode node;
        readonly Dictionary<string, Delegate> handlers = new Dictionary<string, Delegate>();
        AngleSharp.Dom.INode listened;

        public Node(WebBrowser browser, AngleSharp.Dom.INode node)
        {
            this.browser = browser;
            this.node = node;
        }

        internal virtual AngleSharp.Dom.INode Dom { get { return node; } }

        #region Events

        // .NET handlers (Mono's HtmlElement/HtmlDocument events) are DOM event listeners, so
        // they run for events fired by script, by the page's own handlers and by FireEvent.
        void AddHandler(string type, Delegate handler)
        {
            if (handler == null)
                return;
            string key = type.ToLowerInvariant();
            if (key.StartsWith("on"))
                key = key.Substring(2);
            if (listened != Dom) {
                // The document's handlers belong to the page they were attached on.
                handlers.Clear();
                listened = Dom;
            }
            Delegate current;
            if (!handlers.TryGetValue(key, out current))
                Dom.AddEventListener(key, (sender, e) => Raise(key));
            handlers[key] = Delegate.Combine(current, handler);
        }

        void RemoveHandler(string type, Delegate handler)
        {
            string key = type.ToLowerInvariant();
            if (key.StartsWith("on"))
                key = key.Substring(2);
            Delegate current;
            if (handlers.TryGetValue(key, out current))
                handlers[key] = Delegate.Remove(current, handler);
        }

        void Raise(string key)
        {
            Delegate current;
            if (!handlers.TryGetValue(key, out current) || current == null)
                return;
            foreach (var d in current.GetInvocationList()) {
                if (d is NodeEventHandler)
                    ((NodeEventHandler)d)(this, new NodeEventArgs(this));
                else if (d is EventHandler)
                    ((EventHandler)d)(this, EventArgs.Empty);
                else
                    d.DynamicInvoke(this, EventArgs.Empty);
            }
        }

        // Fires a DOM event at this node, as the user's action would: the page's inline
        // handler (on<type> attribute), its script listeners and .NET handlers all run.
        internal virtual void Fire(string type)
        {
            type = type.ToLowerInvariant();
            if (type.StartsWith("on"))
                type = type.Substring(2);
            bool bubbles = type != "focus" && type != "blur" && type != "load" && type != "mouseenter" && type != "mouseleave";
            var ev = new DomEvent(type, bubbles, true);
            var page = browser.Page;
            page.Run(() => Dom.Dispatch(ev));
        }

        public void FireEvent(string eventName) { Fire(eventName); }
        public void AttachEventHandler(string eventName, EventHandler handler) { AddHandler(eventName, handler); }
        public void DetachEventHandler(string eventName, EventHandler handler) { RemoveHandler(eventName, handler); }
        public void AttachEventHandler(string eventName, Delegate handler) { AddHandler(eventName, handler); }
        public void DetachEventHandler(string eventName, Delegate handler) { RemoveHandler(eventName, handler); }

        public event NodeEventHandler Click { add { AddHandler("click", value); } remove { RemoveHandler("click", value); } }
        public event NodeEventHandler DoubleClick { add { AddHandler("dblclick", value); } remove { RemoveHandler("dblclick", value); } }
        public event NodeEventHandler KeyDown { add { AddHandler("keydown", value); } remove { RemoveHandler("keydown", value); } }
        public event NodeEventHandler KeyPress { add { AddHandler("keypress", value); } remove { RemoveHandler("keypress", value); } }
        public event NodeEventHandler KeyUp { add { AddHandler("keyup", value); } remove { RemoveHandler("keyup", value); } }
        public event NodeEventHandler MouseDown { add { AddHandler("mousedown", value); } remove { RemoveHandler("mousedown", value); } }
        public event NodeEventHandler MouseEnter { add { AddHandler("mouseenter", value); } remove { RemoveHandler("mouseenter", value); } }
        public event NodeEventHandler MouseLeave { add { AddHandler("mouseleave", value); } remove { RemoveHandler("mouseleave", value); } }
        public event NodeEventHandler MouseMove { add { AddHandler("mousemove", value); } remove { RemoveHandler("mousemove", value); } }
        public event NodeEventHandler MouseOver { add { AddHandler("mouseover", value); } remove { RemoveHandler("mouseover", value); } }
        public event NodeEventHandler MouseUp { add { AddHandler("mouseup", value); } remove { RemoveHandler("mouseup", value); } }
        public event NodeEventHandler OnFocus { add { AddHandler("focus", value); } remove { RemoveHandler("focus", value); } }
        public event NodeEventHandler OnBlur { add { AddHandler("blur", value); } remove { RemoveHandler("blur", value); } }

        #endregion

        #region Tree

        /// <summary>
        /// This stub throws NotSupportedException from Attributes, where Mono's DOM returns the
        /// node's attribute collection. Only the single-name GetAttribute, SetAttribute and
        /// HasAttribute of Element reach attributes here.
        /// </summary>
        public IAttributeCollection Attributes { get { throw new NotSupportedException(); } }
        public INodeList ChildNodes { get { return new NodeList(Dom.ChildNodes.Select(browser.Wrap)); } }
        public virtual INode FirstChild { get { return browser.Wrap(Dom.FirstChild); } }
        public virtual INode LastChild { get { return browser.Wrap(Dom.LastChild); } }
        public virtual INode Next { get { return browser.Wrap(Dom.NextSibling); } }
        public virtual INode Previous { get { return browser.Wrap(Dom.PreviousSibling); } }
        public INode Parent { get { return browser.Wrap(Dom.Parent); } }
        public virtual IDocument Owner { get { return (IDocument)browser.Document; } }
        public string LocalName { get { return Dom.NodeName.ToLowerInvariant(); } }
        public NodeType Type { get { return (NodeType)(int)Dom.NodeType; } }
        public IntPtr AccessibleObject { get { return IntPtr.Zero; } }

        public string Value
        {
            get { return Dom.NodeValue; }
            set { Dom.NodeValue = value; }
        }

        static AngleSharp.Dom.INode Of(INode node)
        {
            return node == null ? null : ((Node)node).Dom;
        }

        public INode InsertBefore(INode newChild, INode refChild)
        {
            return browser.Wrap(Dom.InsertBefore(Of(newChild), Of(refChild)));
        }

        public INode ReplaceChild(INode newChild, INode oldChild)
        {
            return browser.Wrap(Dom.ReplaceChild(Of(newChild), Of(oldChild)));
        }

        public INode RemoveChild(INode child)
        {
            return browser.Wrap(Dom.RemoveChild(Of(child)));
        }

        public INode AppendChild(INode child)
        {
            return browser.Wrap(Dom.AppendChild(Of(child)));
        }

        public override bool Equals(object obj)
        {
            var other = obj as Node;
            return other != null && other.Dom == Dom;
        }

        public override int GetHashCode()
        {
            return Dom == null ? 0 : Dom.GetHashCode();
        }

        #endregion
    }

    class Element : Node, IElement
    {
        static readonly string[] ValueTags = { "INPUT", "TEXTAREA", "SELECT", "BUTTON", "OPTION" };
        static readonly string[] BoolProperties = { "checked", "disabled", "selected", "readonly" };

        public Element(WebBrowser browser, AngleSharp.Dom.INode node) : base(browser, node)
        {
        }

        AngleSharp.Dom.IElement El { get { return (AngleSharp.Dom.IElement)Dom; } }

        // Mono's HtmlElement.InvokeMember("click") calls Owner.InvokeScript("eval ('click()');"),
        // so the owner document handed out here remembers this element.
        public override IDocument Owner { get { return new Document(browser, this); } }

        // Mono's HtmlElement casts these to IElement: walk elements only.
        public override INode FirstChild { get { return browser.Wrap(El.FirstElementChild); } }
        public override INode LastChild { get { return browser.Wrap(El.LastElementChild); } }
        public override INode Next { get { return browser.Wrap(El.NextElementSibling); } }
        public override INode Previous { get { return browser.Wrap(El.PreviousElementSibling); } }

        // AngleSharp's Type keeps "text" for an input made by CreateElement whose type is set later.
        static string TypeOf(IHtmlInputElement input)
        {
            return (input.GetAttribute("type") ?? "text").ToLowerInvariant();
        }

        internal void DoClick()
        {
            if (Disabled)
                return;
            var input = El as IHtmlInputElement;
            bool toggles = input != null && (TypeOf(input) == "checkbox" || TypeOf(input) == "radio");
            bool was = toggles && input.IsChecked;
            if (toggles)
                input.IsChecked = TypeOf(input) == "radio" || !was;
            var ev = new DomEvent("click", true, true);
            browser.Page.Run(() => El.Dispatch(ev));
            if (toggles && ev.IsDefaultPrevented)
                input.IsChecked = was;
            else if (toggles && was != input.IsChecked)
                Fire("change");
        }

        internal override void Fire(string type)
        {
            string t = type.ToLowerInvariant();
            if (t == "click" || t == "onclick")
                DoClick();
            else
                base.Fire(type);
        }

        #region Attributes

        bool HasValue { get { return ValueTags.Contains(El.TagName); } }

        public bool HasAttribute(string name)
        {
            return El.HasAttribute(Map(name));
        }

        static string Map(string name)
        {
            string n = name.ToLowerInvariant();
            return n == "classname" ? "class" : n == "htmlfor" ? "for" : n;
        }

        // As Internet Explorer: values are live, boolean properties read "True"/"False",
        // a missing attribute reads "".
        public string GetAttribute(string name)
        {
            string n = Map(name);
            if (n == "value" && HasValue)
                return LiveValue ?? "";
            if (BoolProperties.Contains(n))
                return BoolProperty(n) ? "True" : "False";
            if (n == "selectedindex" && El is IHtmlSelectElement)
                return ((IHtmlSelectElement)El).SelectedIndex.ToString(CultureInfo.InvariantCulture);
            if (n == "innertext")
                return InnerText;
            if (n == "innerhtml")
                return InnerHTML ?? "";
            if (n == "tagname")
                return TagName;
            return El.GetAttribute(n) ?? "";
        }

        public void SetAttribute(string name, string value)
        {
            string n = Map(name);
            if (n == "value" && HasValue) {
                LiveValue = value ?? "";
            } else if (BoolProperties.Contains(n)) {
                SetBoolProperty(n, !(string.IsNullOrEmpty(value) || value.Equals("false", StringComparison.OrdinalIgnoreCase) || value == "0"));
            } else if (n == "selectedindex" && El is IHtmlSelectElement) {
                ((IHtmlSelectElement)El).Options.SelectedIndex = int.Parse(value, CultureInfo.InvariantCulture);
            } else if (n == "innertext") {
                InnerText = value;
            } else if (n == "innerhtml") {
                InnerHTML = value;
            } else if (value == null) {
                El.RemoveAttribute(n);
            } else {
                El.SetAttribute(n, value);
            }
        }

        string LiveValue
        {
            get {
                if (El is IHtmlInputElement) return ((IHtmlInputElement)El).Value;
                if (El is IHtmlTextAreaElement) return ((IHtmlTextAreaElement)El).Value;
                if (El is IHtmlSelectElement) return ((IHtmlSelectElement)El).Value;
                if (El is IHtmlOptionElement) return ((IHtmlOptionElement)El).Value;
                return El.GetAttribute("value");
            }
            set {
                if (El is IHtmlInputElement) {
                    El.SetAttribute("value", value);
                    ((IHtmlInputElement)El).Value = value;
                } else if (El is IHtmlTextAreaElement) {
                    ((IHtmlTextAreaElement)El).Value = value;
                } else if (El is IHtmlSelectElement) {
                    ((IHtmlSelectElement)El).Value = value;
                } else {
                    El.SetAttribute("value", value);
                }
            }
        }

        bool BoolProperty(string name)
        {
            if (name == "checked" && El is IHtmlInputElement)
                return ((IHtmlInputElement)El).IsChecked;
            if (name == "selected" && El is IHtmlOptionElement)
                return ((IHtmlOptionElement)El).IsSelected;
            return El.HasAttribute(name);
        }

        void SetBoolProperty(string name, bool on)
        {
            if (name == "checked" && El is IHtmlInputElement) {
                ((IHtmlInputElement)El).IsChecked = on;
            } else if (name == "selected" && El is IHtmlOptionElement) {
                ((IHtmlOptionElement)El).IsSelected = on;
            } else if (on) {
                El.SetAttribute(name, name);
            } else {
                El.RemoveAttribute(name);
            }
        }

        public bool Disabled
        {
            get { return El.HasAttribute("disabled"); }
            set { SetBoolProperty("disabled", value); }
        }

        public string Style
        {
            get { return El.GetAttribute("style") ?? ""; }
            set {
                if (string.IsNullOrEmpty(value))
                    El.RemoveAttribute("style");
                else
                    El.SetAttribute("style", value);
            }
        }

        public int TabIndex
        {
            get {
                int i;
                return int.TryParse(El.GetAttribute("tabindex"), out i) ? i : 0;
            }
            set { El.SetAttribute("tabindex", value.ToString(CultureInfo.InvariantCulture)); }
        }

        public string TagName { get { return El.TagName; } }

        #endregion

        #region Content

        public string InnerText
        {
            get { return El.TextContent; }
            set { El.TextContent = value; }
        }

        // As Internet Explorer: an empty element's innerHTML reads null (the files test "== null"),
        // and the markup carries its controls' current state (values, ticks, chosen options), so
        // markup read and written back keeps what was typed.
        public string InnerHTML
        {
            get {
                foreach (var input in El.QuerySelectorAll("input").OfType<IHtmlInputElement>()) {
                    input.SetAttribute("value", input.Value);
                    if (TypeOf(input) == "checkbox" || TypeOf(input) == "radio") {
                        bool on = input.IsChecked;
                        if (on) input.SetAttribute("checked", "checked"); else input.RemoveAttribute("checked");
                        input.IsChecked = on;
                    }
                }
                foreach (var select in El.QuerySelectorAll("select").OfType<IHtmlSelectElement>())
                    foreach (var option in select.Options) {
                        bool on = option.IsSelected;
                        if (on) option.SetAttribute("selected", "selected"); else option.RemoveAttribute("selected");
                        option.IsSelected = on;
                    }
                return El.InnerHtml.Length == 0 ? null : El.InnerHtml;
            }
            set { El.InnerHtml = value ?? ""; }
        }

        public string OuterText
        {
            get { return El.TextContent; }
            set { El.Parent?.ReplaceChild(El.Owner.CreateTextNode(value ?? ""), El); }
        }

        // The DocumentText setter of Mono's WebBrowser sets the document element's OuterHTML:
        // that loads a new page.
        public string OuterHTML
        {
            get { return El.OuterHtml; }
            set {
                if (El.Owner != null && El == El.Owner.DocumentElement)
                    browser.BeginLoad(value, "about:blank");
                else
                    El.OuterHtml = value;
            }
        }

        public IElementCollection All { get { return new NodeList(El.QuerySelectorAll("*").Select(browser.Wrap)); } }
        public IElementCollection Children { get { return new NodeList(El.Children.Select(browser.Wrap)); } }

        public IElementCollection GetElementsByTagName(string name)
        {
            return new NodeList(El.GetElementsByTagName(name).Select(browser.Wrap));
        }

        public IElement AppendChild(IElement child)
        {
            return browser.Wrap((AngleSharp.Dom.IElement)El.AppendChild(((Element)child).Dom));
        }

        public Stream ContentStream { get { return null; } }

        #endregion

        #region Focus, layout (nothing is drawn)

        public void Blur() { Fire("blur"); }
        public void Focus() { Fire("focus"); }
        public void ScrollIntoView(bool alignWithTop) { }

        public int ClientWidth { get { return 0; } }
        public int ClientHeight { get { return 0; } }
        public int ScrollHeight { get { return 0; } }
        public int ScrollWidth { get { return 0; } }
        /// <summary>
        /// ScrollLeft and ScrollTop only store the number set and give it back. Nothing scrolls,
        /// and no value is clamped to the content's scrollable range, unlike a rendering engine,
        /// where these follow the page's layout.
        /// </summary>
        public int ScrollLeft { get; set; }
        public int ScrollTop { get; set; }
        public int OffsetHeight { get { return 0; } }
        public int OffsetWidth { get { return 0; } }
        public int OffsetLeft { get { return 0; } }
        public int OffsetTop { get { return 0; } }
        public IElement OffsetParent { get { return null; } }

        #endregion
    }

    // The page's document. Element.Owner hands out one that remembers its element
    // (target), so that HtmlElement.InvokeMember reaches that element.
    class Document : Node, IDocument
    {
        static readonly Regex MonoEval = new Regex(@"^\s*eval\s*\(\s*'(?<name>[^(]*)\((?<args>.*)\)'\s*\)\s*;?\s*$", RegexOptions.Singleline);
        readonly Element target;

        public Document(WebBrowser browser, Element target) : base(browser, null)
        {
            this.target = target;
        }

        internal override AngleSharp.Dom.INode Dom { get { return Doc; } }
        AngleSharp.Dom.IDocument Doc { get { return browser.Page.Dom; } }

        public override IDocument Owner { get { return this; } }

        // Mono's HtmlDocument.InvokeScript(name, args) sends  eval ('name("a",5)');
        // (strings in double quotes, others by ToString()); HtmlElement.InvokeMember(name)
        // sends  eval ('name()');  to the element's owner.
        public string InvokeScript(string script)
        {
            var m = MonoEval.Match(script);
            if (!m.Success)
                return browser.Page.Eval(script);
            string name = m.Groups["name"].Value.Trim();
            object[] args = ParseArgs(m.Groups["args"].Value);
            if (target == null)
                return browser.Page.Call(name, args);
            switch (name.ToLowerInvariant()) {
                case "click":
                    target.DoClick();
                    return null;
                case "blur":
                case "focus":
                case "change":
                case "submit":
                    target.Fire(name);
                    return null;
                default:
                    return browser.Page.CallMethod(target.Dom, name, args);
            }
        }

        static object[] ParseArgs(string text)
        {
            var args = new List<object>();
            int i = 0;
            while (i < text.Length) {
                while (i < text.Length && char.IsWhiteSpace(text[i]))
                    i++;
                if (i >= text.Length)
                    break;
                string token;
                bool quoted = text[i] == '"';
                if (quoted) {
                    // A string ends at a quote followed by a comma or the end.
                    int end = i + 1;
                    while (end < text.Length && !(text[end] == '"' && Regex.IsMatch(text.Substring(end + 1), @"^\s*(,|$)")))
                        end++;
                    token = text.Substring(i + 1, Math.Min(end, text.Length) - i - 1);
                    i = text.IndexOf(',', Math.Min(end, text.Length - 1));
                    i = i < 0 ? text.Length : i + 1;
                } else {
                    int end = text.IndexOf(',', i);
                    if (end < 0)
                        end = text.Length;
                    token = text.Substring(i, end - i).Trim();
                    i = end + 1;
                }
                double number;
                if (quoted)
                    args.Add(token);
                else if (token == "True" || token == "False")
                    args.Add(token == "True");
                else if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    args.Add(number);
                else
                    args.Add(token);
            }
            return args.ToArray();
        }

        public IElement GetElementById(string id)
        {
            return browser.Wrap(Doc.GetElementById(id));
        }

        public IElement CreateElement(string tagName)
        {
            // Internet Explorer also takes markup: CreateElement("<input name='x'>").
            if (tagName.TrimStart().StartsWith("<")) {
                var holder = Doc.CreateElement("div");
                holder.InnerHtml = tagName;
                return browser.Wrap(holder.FirstElementChild);
            }
            return browser.Wrap(Doc.CreateElement(tagName));
        }

        public IElementCollection GetElementsByTagName(string name)
        {
            return new NodeList(Doc.GetElementsByTagName(name).Select(browser.Wrap));
        }

        public void Write(string text)
        {
            if (Doc.Body != null)
                Doc.Body.InnerHtml += text;
        }

        public IElement Active { get { return browser.Wrap(Doc.ActiveElement); } }
        public IElement Body { get { return browser.Wrap(Doc.Body); } }
        public IElement DocumentElement { get { return browser.Wrap(Doc.DocumentElement); } }
        public IElementCollection Anchors { get { return Select("a[name]"); } }
        public IElementCollection Applets { get { return Select("applet"); } }
        public IElementCollection Forms { get { return Select("form"); } }
        public IElementCollection Images { get { return Select("img"); } }
        public IElementCollection Links { get { return Select("a[href], area[href]"); } }
        public IWindow Window { get { return browser.Window; } }
        public string Url { get { return browser.Page.Url; } }
        /// <summary>
        /// Domain is always "" in this stub, whatever Url the page has. A browser derives it from
        /// the page's host.
        /// </summary>
        public string Domain { get { return ""; } }

        public string Title
        {
            get { return Doc.Title ?? ""; }
            set { Doc.Title = value; }
        }

        IElementCollection Select(string selector)
        {
            return new NodeList(Doc.QuerySelectorAll(selector).Select(browser.Wrap));
        }

        // Colours, cookies and the rest of what a renderer keeps: neutral values.
        public string ActiveLinkColor { get; set; } = "";
        public string Background { get; set; } = "";
        public string BackColor { get; set; } = "";
        public string Charset { get; set; } = "UTF-8";
        public string Cookie { get; set; } = "";
        public string ForeColor { get; set; } = "";
        public string LinkColor { get; set; } = "";
        public string VisitedLinkColor { get; set; } = "";
        /// <summary>
        /// This stub gives DocType as null even when the loaded markup has a doctype.
        /// Implementation, Stylesheets and CreateAttribute throw NotSupportedException.
        /// GetElement(x, y) always returns null, where a rendering engine returns the element drawn
        /// at that point.
        /// </summary>
        public IDocumentType DocType { get { return null; } }
        public IDOMImplementation Implementation { get { throw new NotSupportedException(); } }
        public IStylesheetList Stylesheets { get { throw new NotSupportedException(); } }
        public IAttribute CreateAttribute(string name) { throw new NotSupportedException(); }
        public IElement GetElement(int x, int y) { return null; }

#pragma warning disable 0067
        /// <summary>
        /// LoadStopped is declared but never raised in this stub, so handlers attached to it never
        /// run.
        /// </summary>
        public event EventHandler LoadStopped;
#pragma warning restore 0067

        public override bool Equals(object obj)
        {
            return obj is Document && ((Document)obj).browser == browser;
        }

        public override int GetHashCode()
        {
            return browser.GetHashCode();
        }
    }

    class Window : IWindow
    {
        readonly WebBrowser browser;

        public Window(WebBrowser browser)
        {
            this.browser = browser;
        }

        public IDocument Document { get { return browser.Document; } }
        /// <summary>
        /// Frames is always empty, and Parent and Top return this same window even when the page
        /// holds iframes. A browser gives one window per frame and the enclosing windows above it.
        /// </summary>
        public IWindowCollection Frames { get { return new WindowList(); } }
        public string Name { get; set; } = "";
        public IWindow Parent { get { return this; } }
        public IWindow Top { get { return this; } }
        /// <summary>
        /// StatusText is always "" here, with no status line kept.
        /// </summary>
        public string StatusText { get { return ""; } }
        /// <summary>
        /// History throws NotSupportedException instead of giving the navigation history.
        /// </summary>
        public IHistory History { get { throw new NotSupportedException(); } }

        /// <summary>
        /// AttachEventHandler and DetachEventHandler ignore the handler given, and Focus and
        /// ScrollTo do nothing. The events declared below are never raised, so window load, unload,
        /// focus, blur, error and scroll handlers never run, unlike a browser window.
        /// </summary>
        public void AttachEventHandler(string eventName, EventHandler handler) { }
        public void DetachEventHandler(string eventName, EventHandler handler) { }
        public void Focus() { }
        public void Open(string url) { browser.Navigate(url); }
        public void ScrollTo(int x, int y) { }

#pragma warning disable 0067
        public event EventHandler Load;
        public event EventHandler Unload;
        public event EventHandler OnFocus;
        public event EventHandler OnBlur;
        public event EventHandler Error;
        public event EventHandler Scroll;
#pragma warning restore 0067
    }

    class NodeList : ArrayList, IElementCollection, IAttributeCollection
    {
        public NodeList(IEnumerable<Node> nodes)
        {
            foreach (var node in nodes)
                Add(node);
        }

        IElement IElementCollection.this[int index]
        {
            get { return (IElement)this[index]; }
            set { this[index] = value; }
        }

        INode INodeList.this[int index]
        {
            get { return (INode)this[index]; }
            set { this[index] = value; }
        }

        /// <summary>
        /// Looking up an attribute by name through IAttributeCollection always gives null, and
        /// Exists always gives false, even when the element has that attribute.
        /// </summary>
        IAttribute IAttributeCollection.this[string name] { get { return null; } }

        public bool Exists(string name) { return false; }
    }

    class WindowList : ArrayList, IWindowCollection
    {
        IWindow IWindowCollection.this[int index]
        {
            get { return (IWindow)this[index]; }
            set { this[index] = value; }
        }
    }
}
