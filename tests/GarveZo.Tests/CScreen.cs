using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using EZdb;
using EZMisc;
using GarveZo;
using Mono.Data.Sqlite;

[assembly: GarveZo.Tests.CScreen.RemoveFolders]

namespace GarveZo.Tests
{
    /// <summary>
    /// A screen as the start builds it, on a new database made from src/Db, shown and pumped
    /// until its page is loaded. Tests act on the page through Document. Each screen has its own
    /// data folder holding its database (Again reuses them); when the test ends they are removed.
    /// </summary>
    public class CScreen : IDisposable
    {
        public CMdb mdb;
        public CInfoToken Token;
        public Form form;
        public string sDbFile;
        private static List<CScreen> lstScreens = new List<CScreen>();

        public CScreen(params string[] args) : this(null, args) { }

        /// <summary>
        /// A second start on the database of an earlier one.
        /// </summary>
        public static CScreen Again(string a_sDbFile, params string[] args)
        {
            return new CScreen(a_sDbFile, args);
        }

        private CScreen(string a_sDbFile, string[] args)
        {
            sDbFile = a_sDbFile ?? Path.Combine(Path.GetTempPath(), "GarveZo_" + Guid.NewGuid().ToString("N"), "GarveZo.db");
            NameValueCollection settings = new NameValueCollection
            {
                { "DbFile", sDbFile }, { "DataDir", Path.GetDirectoryName(sDbFile) }, { "HtmlDir", "Html" },
                { "ItemId", "1" }, { "ClerkId", "1" }, { "Lang", "Hebrew" }, { "Culture", "he-IL" }
            };
            lstScreens.Add(this);
            Token = Program.Start(settings, out mdb);
            if (args.Length > 0)
                form = Program.Screen(args, Token, mdb);
        }

        public WebBrowser Browser
        {
            get { return (WebBrowser)FindControl(form, c => c is WebBrowser); }
        }

        public HtmlDocument Doc { get { return Browser.Document; } }

        public static Control FindControl(Control parent, Func<Control, bool> match)
        {
            foreach (Control c in parent.Controls)
            {
                if (match(c))
                    return c;
                Control found = FindControl(c, match);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Shows the form modeless and pumps messages until the page has loaded and the form's
        /// DocumentCompleted handlers have run.
        /// </summary>
        public CScreen Show()
        {
            bool bLoaded = false;
            form.Show();
            Browser.DocumentCompleted += (s, e) => bLoaded = true;
            Pump(() => bLoaded);
            Pump(() => false, 200);
            return this;
        }

        /// <summary>
        /// Clicks the page's element, then pumps iPumpMs milliseconds for what the click starts.
        /// </summary>
        public void Click(string sId, int iPumpMs = 0)
        {
            Doc.GetElementById(sId).InvokeMember("click");
            if (iPumpMs > 0)
                Pump(() => false, iPumpMs);
        }

        /// <summary>
        /// The element's value, null when the page has no such element.
        /// </summary>
        public string Value(string sId)
        {
            HtmlElement h = Doc.GetElementById(sId);
            return h == null ? null : h.GetAttribute("value");
        }

        /// <summary>
        /// Types into the element and leaves it.
        /// </summary>
        public void Type(string sId, string sValue)
        {
            Doc.GetElementById(sId).SetAttribute("value", sValue);
            Doc.GetElementById(sId).RaiseEvent("onblur");
        }

        /// <summary>
        /// Picks a dropdown's option: the click (which the screen reads for its own lists), then
        /// the change (which the page's lists send).
        /// </summary>
        public void Choose(string sId, string sValue)
        {
            Doc.GetElementById(sId).SetAttribute("value", sValue);
            Click(sId);
            Doc.GetElementById(sId).RaiseEvent("onchange");
        }

        /// <summary>
        /// Answers every message box (CMsg) with eAnswer while act runs; their texts.
        /// </summary>
        public static string Answering(DialogResult eAnswer, Action act)
        {
            var lst = new System.Collections.Generic.List<string>();
            Timer t = new Timer { Interval = 50 };
            t.Tick += (o, e) =>
            {
                foreach (Form f in new System.Collections.Generic.List<Form>(System.Linq.Enumerable.OfType<Form>(Application.OpenForms)))
                    if (f is EZMiscForms.CMsg && f.Visible)
                    {
                        // A message has its text shown; an options dialog (CMsg.ShowOptions)
                        // takes its first option.
                        Label lblText = (Label)FindControl(f, c => c is Label);
                        if (lblText.Visible)
                            lst.Add(lblText.Text);
                        f.DialogResult = lblText.Visible ? eAnswer : DialogResult.OK;
                    }
            };
            t.Start();
            act();
            t.Stop();
            return string.Join(";", lst);
        }

        public static void Pump(Func<bool> done, int iMs = 10000)
        {
            DateTime dtEnd = DateTime.Now.AddMilliseconds(iMs);
            while (!done() && DateTime.Now < dtEnd)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Answers the next message box (CMsg) with its button of that result, when it shows.
        /// </summary>
        public static void Answer(DialogResult eResult)
        {
            When<EZMiscForms.CMsg>(f => true, f => f.DialogResult = eResult);
        }

        /// <summary>
        /// Acts on the first shown form of type T once bReady says it can: a modal dialog that the
        /// next action opens is answered from a timer.
        /// </summary>
        public static void When<T>(Func<T, bool> bReady, Action<T> act) where T : Form
        {
            Timer t = new Timer { Interval = 50 };
            t.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                    if (f is T && f.Visible && bReady((T)f))
                    {
                        t.Stop();
                        act((T)f);
                        return;
                    }
            };
            t.Start();
        }

        public void Dispose()
        {
            if (form != null && !form.IsDisposed)
                form.Dispose();
            if (mdb != null)
                mdb.Close();
        }

        /// <summary>
        /// After each test: its screens are disposed, their data folders and databases removed
        /// (a second start, Again, may follow a disposed screen within the test).
        /// </summary>
        [AttributeUsage(AttributeTargets.Assembly)]
        public class RemoveFolders : Xunit.Sdk.BeforeAfterTestAttribute
        {
            public override void After(MethodInfo methodUnderTest)
            {
                foreach (CScreen s in lstScreens)
                    s.Dispose();
                SqliteConnection.ClearAllPools();
                foreach (CScreen s in lstScreens)
                    if (Directory.Exists(Path.GetDirectoryName(s.sDbFile)))
                        Directory.Delete(Path.GetDirectoryName(s.sDbFile), true);
                lstScreens.Clear();
            }
        }
    }
}
