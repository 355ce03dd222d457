// Stand-in for the browser's printing (WebBrowser.Print, which Mono's WebBrowser does not
// implement: it throws NotImplementedException). The screens' browser prints the page as it now
// stands to an HTML file in the data folder (Print_yyyyMMdd_HHmmssfff.htm).
using System;
using System.IO;
using System.Windows.Forms;

namespace EZMiscForms
{
    public class CWebBrowser : WebBrowser
    {
        /// <summary>Where printouts go: the data folder, set when the session's token is built.</summary>
        public static string sPrintDir = "";

        public new void Print()
        {
            File.WriteAllText(Path.Combine(sPrintDir, "Print_" + DateTime.Now.ToString("yyyyMMdd_HHmmssfff") + ".htm"), DocumentText);
        }
    }
}
