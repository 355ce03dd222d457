// Stand-in for the printer behind a report page's "print" (WebBrowser.Print): Mono's
// WebBrowser.Print throws NotImplementedException and no printer can be had here, so the page
// as it stands is written to an HTML file in the data folder (Print_<Form>_<time>.htm).
using System;
using System.IO;
using System.Windows.Forms;
using EZMisc;

namespace EZMiscForms
{
    public static class CHtmlPrinter
    {
        /// <summary>
        /// Prints the browser's page to a file in the data folder and returns the file's path.
        /// </summary>
        public static string Print(WebBrowser a_Browser, CInfoToken a_Token)
        {
            Form frm = a_Browser.FindForm();
            string sFile = Path.Combine(a_Token.sDataDir, "Print_" + (frm == null ? a_Browser.Name : frm.Name) + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".htm");
            Directory.CreateDirectory(a_Token.sDataDir);
            File.WriteAllText(sFile, a_Browser.DocumentText);
            return sFile;
        }
    }
}
