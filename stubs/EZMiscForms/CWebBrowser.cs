// Stand-in for two things Mono's WebBrowser lacks, used as the screens' browser control:
// - printing: Mono's WebBrowser.Print() throws NotImplementedException; here the page as it now
//   stands is printed to an HTML file in the data folder (Print_yyyyMMdd_HHmmssfff.htm);
// - repainting: Mono's Control.OnEnabledChanged calls Refresh(), which on a WebBrowser reloads the
//   page, so every modal dialog (the form is disabled meanwhile) would reload the screen and lose
//   what was entered; here Refresh repaints, as a Control's does.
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

        public override void Refresh()
        {
            Invalidate(true);
            Update();
        }
    }
}
